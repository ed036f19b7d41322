/*
 * Collects small static helpers used across the application: reflection helpers that find a
 * property's attribute through TypeDescriptor and overwrite its members by name, packing and
 * unpacking of 16-bit words into 32- and 64-bit integers or a float, number-to-string formatting
 * with zero padding, snapshots of WPF elements rendered to PNG, XML file serialization, and small
 * path, colour and string utilities. The localization methods sit on top of the reflection chain:
 * LocalizeProperty resolves ILocalizationManager from the service locator, fetches the
 * DisplayAttribute through GetPropertyAttribute, and rewrites its GroupName, Name and Description
 * through SetProperty. The class has no fields, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Models;

namespace IXDELIA.PriraDex.Infrastructure
{
    /// <summary>
    /// 常用小工具
    /// </summary>
    public static class MethodsToolkit
    {
        /// <summary>
        /// 本地化属性
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="propertyName">属性名</param>
        public static void LocalizeProperty(Type type, string propertyName)
        {
            // The manager is fetched from the service locator on every call, so the locator must
            // be configured before any property is localized; the as cast gives null if the
            // registered object is not an ILocalizationManager.
            var localizationManager = 
                CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(ILocalizationManager)) as ILocalizationManager;

            // Lookup goes through TypeDescriptor with a case-insensitive name match; the code
            // expects the property to exist and carry a DisplayAttribute, otherwise displayAttr is
            // null and the next line throws.
            var displayAttr = MethodsToolkit.GetPropertyAttribute<DisplayAttribute>(type, propertyName);
            // Prompt serves as the resource key for the group name; when it is empty the existing
            // GroupName is left untouched.
            if (!string.IsNullOrEmpty(displayAttr.Prompt))
            {
                MethodsToolkit.SetProperty(displayAttr, "GroupName", localizationManager.GetString(displayAttr.Prompt));
            }
            // ShortName is the resource key for the displayed name and is looked up
            // unconditionally.
            MethodsToolkit.SetProperty(displayAttr, "Name", localizationManager.GetString(displayAttr.ShortName));
            //description的命名是在name的后面拼接Description
            var description = localizationManager.GetString(displayAttr.ShortName + "Description");
            if (string.IsNullOrEmpty(description))
            {
                // Fallback key: TrimEnd removes any trailing run of the characters N, a, m and e,
                // not the word as a unit; for ShortName "SpeedName" the first key tried is
                // "SpeedNameDescription", then "SpeedDescription".
                description = localizationManager.GetString(displayAttr.ShortName.TrimEnd("Name".ToCharArray()) + "Description");
            }
            // Description is written even when both lookups returned null or empty.
            MethodsToolkit.SetProperty(displayAttr, "Description", description);
        }

        /// <summary>
        /// 本地化属性
        /// </summary>
        /// <param name="type">类型</param>
        public static void LocalizeProperty(Type type)
        {
            // Filtering uses reflection on public properties, while the per-property overload
            // reads the attribute through TypeDescriptor; each public property carrying a
            // DisplayAttribute is localized.
            type.GetProperties()
                .Where(p => p.GetCustomAttribute(typeof(DisplayAttribute)) != null)
                .ToList()
                .ForEach(p =>
                {
                    LocalizeProperty(type, p.Name);
                });
        }

        /// <summary>
        /// 根据Control生成RenderTargetBitmap对象
        /// </summary>
        /// <param name="control">Control对象</param>
        /// <returns>包含control快照的对象</returns>
        public static RenderTargetBitmap GetRenderTargetBitmap(this FrameworkElement control)
        {
            // Pixel size is the truncated ActualWidth and ActualHeight at 96 DPI, so one
            // device-independent unit maps to one pixel; the element must already be laid out with
            // a non-zero size or the bitmap cannot be created.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                (int)control.ActualWidth,
                (int)control.ActualHeight,
                96,
                96,
                PixelFormats.Pbgra32);
            // Painting the element through a VisualBrush into a separate DrawingVisual draws it
            // from (0,0), so its offset inside its parent does not shift the snapshot as rendering
            // the element directly would.
            VisualBrush vb = new VisualBrush(control);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                context.PushTransform(new ScaleTransform(1, 1));
                context.DrawRectangle(vb,
                        null,
                        new Rect(new Point(0, 0),
                            new Point((int)control.ActualWidth, (int)control.ActualHeight)));
            }

            renderTarget.Render(drawingVisual);
            return renderTarget;
        }

        /// <summary>
        /// 保存对象快照到文件PNG
        /// </summary>
        /// <param name="control">对象</param>
        /// <param name="filePath">文件路径，需要设置保存为PNG</param>
        public static void SaveControlSnapShotToImage(this FrameworkElement control, string filePath)
        {
            RenderTargetBitmap targetBmp = GetRenderTargetBitmap(control);

            // A single PNG frame is encoded whatever the file extension is.
            PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(targetBmp));

            // FileMode.Create overwrites an existing file at filePath.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                pngEncoder.Save(stream);
            }
        }

        /// <summary>
        /// 将两个16位的数合并在一起组成一个32位的数
        /// </summary>
        /// <param name="high16Bit">高16位数</param>
        /// <param name="low16Bit">低16位数</param>
        /// <returns>32位的数</returns>
        public static int CombineTwo16Bits(ushort high16Bit, ushort low16Bit)
        {
            // high16Bit is widened to int before the shift; (0x0001, 0x0002) gives 0x00010002 =
            // 65538, and a high word of 0x8000 or more sets the sign bit, e.g. (0x8000, 0) gives
            // int.MinValue.
            return (int)((high16Bit << 16) + low16Bit);
        }

        /// <summary>
        /// 将两个16位的数合并在一起组成一个32位的数
        /// </summary>
        /// <param name="high16Bit">高16位数</param>
        /// <param name="low16Bit">低16位数</param>
        /// <returns>32位的数</returns>
        public static uint CombineTwo16BitsToUInt32(ushort high16Bit, ushort low16Bit)
        {
            // Same packing computed in int and then cast, so (0xFFFF, 0xFFFF) gives 4294967295
            // here where CombineTwo16Bits returns -1.
            return (uint)((high16Bit << 16) + low16Bit);
        }

        /// <summary>
        /// 将四个16位的数合并在一起组成一个64位的数
        /// </summary>
        /// <param name="high32Bit2">最高位16位数</param>
        /// <param name="high32Bit1">第二高位16位数</param>
        /// <param name="low32Bit2">第二低位16位数</param>
        /// <param name="low32Bit1">最低位16位数</param>
        /// <returns>64位的数</returns>
        public static long CombineFour16Bits(ushort high32Bit2, ushort high32Bit1, ushort low32Bit2, ushort low32Bit1)
        {
            // Math.Pow with powers of two is exact in double, so each factor acts as a shift by
            // 48, 32 or 16 bits; (1, 2, 3, 4) gives 0x0001000200030004.
            return high32Bit2 * (long)Math.Pow(2, 48) + high32Bit1 * (long)Math.Pow(2, 32) + low32Bit2 * (long)Math.Pow(2, 16) + low32Bit1;
        }

        /// <summary>
        /// 将四个16位的数合并在一起组成一个64位的数
        /// </summary>
        /// <param name="high32Bit2">最高位16位数</param>
        /// <param name="high32Bit1">第二高位16位数</param>
        /// <param name="low32Bit2">第二低位16位数</param>
        /// <param name="low32Bit1">最低位16位数</param>
        /// <returns>64位的数</returns>
        public static ulong CombineFour16BitsToUInt64(ushort high32Bit2, ushort high32Bit1, ushort low32Bit2, ushort low32Bit1)
        {
            // Unsigned counterpart, so a top word of 0x8000 or more stays positive; (0xFFFF, 0, 0,
            // 0) gives 0xFFFF000000000000.
            return high32Bit2 * (ulong)Math.Pow(2, 48) + high32Bit1 * (ulong)Math.Pow(2, 32) + low32Bit2 * (ulong)Math.Pow(2, 16) + low32Bit1;
        }

        /// <summary>
        /// 将两个16位的数合并在一起组成一个float类型32位的数
        /// </summary>
        /// <param name="high16Bit">高16位数</param>
        /// <param name="low16Bit">低16位数</param>
        /// <returns>32位的数</returns>
        public static float CombineTwo16BitsToFloat32(ushort high16Bit, ushort low16Bit)
        {
            // The packed int's bytes are read back as a float in the same byte order, so the two
            // words become the IEEE 754 bit pattern; (0x3F80, 0x0000) yields 1.0f.
            return BitConverter.ToSingle(BitConverter.GetBytes((high16Bit << 16) + (low16Bit & 0xffff)), 0);
        }

        /// <summary>
        /// 转换数字为可以阅读的字符串
        /// </summary>
        /// <param name="number">数字</param>
        /// <param name="toBase">转换进制</param>
        /// <param name="length">长度</param>
        /// <returns>可以阅读的字符串</returns>
        public static string ConvertNumberToReadableString(long? number, int toBase, int length = 0)
        {
            if (number.HasValue)
            {
                // Convert.ToString accepts only bases 2, 8, 10 and 16; for bases other than 10 a
                // negative value comes out as its two's-complement digits.
                StringBuilder builder = new StringBuilder(Convert.ToString(number.Value, toBase));
                // Left-pads with zeros up to length but never cuts a longer result; 10 in base 16
                // with length 4 gives "a", then "000A" after ToUpper.
                while (builder.Length < length)
                {
                    builder.Insert(0, '0');
                }

                return builder.ToString().ToUpper();
            }

            // A null number gives an empty string rather than a run of padding zeros.
            return string.Empty;
        }

        /// <summary>
        /// 转换数字为可以阅读的字符串
        /// </summary>
        /// <param name="maxValue">最大值</param>
        /// <param name="number">数字</param>
        /// <param name="toBase">转换进制</param>
        /// <param name="childrenCount">子项个数</param>
        /// <returns>可以阅读的字符串</returns>
        public static string ConvertNumberToReadableString(long maxValue, long? number, int toBase, int childrenCount)
        {
            if (number.HasValue)
            {
                StringBuilder maxBuilder = null;
                if(toBase == 16 && childrenCount == 0) //16进制并且没有子项的情况下要保证长度和MaxValue一致
                {
                    // The digit count of maxValue in the same base sets the padded width; maxValue
                    // 0xFFFF and number 0x1F give "001F".
                    maxBuilder = new StringBuilder(Convert.ToString(maxValue, toBase));
                }
                StringBuilder builder = new StringBuilder(Convert.ToString(number.Value, toBase));
                // set length
                if(maxBuilder != null)
                {
                    while (builder.Length < maxBuilder.Length)
                    {
                        builder.Insert(0, '0');
                    }
                }
                else
                {
                    // Otherwise childrenCount is the minimum width: 0x1F in base 16 with
                    // childrenCount 3 gives "01F", and with childrenCount 0 in base 10 nothing is
                    // padded.
                    while (builder.Length < childrenCount)
                    {
                        builder.Insert(0, '0');
                    }
                }

                return builder.ToString().ToUpper();
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取资源文件中的内容
        /// </summary>
        /// <param name="resourceType">资源类型</param>
        /// <param name="key">键值</param>
        /// <returns>返回字符串</returns>
        public static string FindStringFromResource(Type resourceType, string key)
        {
            // Matching is exact and case-sensitive on public property names; the value is read
            // with a null target, which suits static properties.
            var property = resourceType.GetProperties().FirstOrDefault(p => p.Name == key);

            if (property != null)
            {
                return property.GetValue(null) as string;
            }

            // When no property matches, the key itself is returned so callers still have text to
            // show; a matching property whose value is not a string gives null.
            return key;
        }

        /// <summary>
        /// 根据类型获取属性的特性
        /// </summary>
        /// <typeparam name="T">特性的类型</typeparam>
        /// <param name="property">属性</param>
        /// <returns>该属性的对应特性</returns>
        public static T GetAttribute<T>(MemberDescriptor property)
            where T : class
        {
            // A null descriptor, such as a failed GetProperty lookup, gives null instead of
            // throwing.
            return (property?.Attributes[typeof(T)]) as T;
        }

        /// <summary>
        /// 获取枚举的描述值
        /// </summary>
        /// <param name="e">枚举值</param>
        /// <returns>描述值</returns>
        public static string GetEnumDescription(Enum e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("Enum value cannot be null");
            }
            // ToString yields the member name, so GetField finds the field holding the attributes;
            // for an undefined or combined flags value the string is no field name, field is null,
            // and that string is returned as is, e.g. "5".
            var field = e.GetType().GetField(e.ToString());
            var attributes = field?.GetCustomAttributes(false);
            var description = e.ToString();

            if (attributes != null && attributes.Length > 0)
            {
                // Only the first DescriptionAttribute counts; other attributes on the field are
                // ignored.
                var attribute = attributes.OfType<DescriptionAttribute>().FirstOrDefault();
                if (attribute != null)
                {
                    description = attribute.Description;
                }
            }

            return description;
        }

        /// <summary>
        /// 获取pos32位的高16位
        /// </summary>
        /// <param name="number">32位数</param>
        /// <returns>高16位数</returns>
        public static ushort GetHigh16Bit(long number)
        {
            // The uint mask keeps bits 16 to 31 only, so anything above bit 31 is dropped;
            // 0x12345678 gives 0x1234.
            return (ushort)((number & 0xFFFF0000) >> 16);
        }

        /// <summary>
        /// 获取pos32位的低16位
        /// </summary>
        /// <param name="number">32位数</param>
        /// <returns>低16位数</returns>
        public static ushort GetLow16Bit(long number)
        {
            // 0x12345678 gives 0x5678; together with GetHigh16Bit this splits any result of
            // CombineTwo16Bits back into its two words.
            return (ushort)(number & 0xFFFF);
        }

        /// <summary>
        /// 根据属性名查找指定类型内的属性
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性</returns>
        public static PropertyDescriptor GetProperty(Type type, string propertyName)
        {
            // Find ignores case and returns null when no property matches, which GetAttribute
            // passes on as a null attribute.
            return TypeDescriptor.GetProperties(type).Find(propertyName, true);
        }

        /// <summary>
        /// 根据类型与属性名，查找类型内的字段变量
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="type">类型实例</param>
        /// <param name="propertyName">属性名字</param>
        /// <param name="privateFieldName">字段名字</param>
        /// <param name="value">表示的设定值</param>
        public static void SetFieldAttribute<T>(Type type, string propertyName, string privateFieldName, object value)
             where T : Attribute
        {
            if (type == null)
            {
                throw new NullReferenceException("Parameter \"type\" cannot be null.");
            }
            // Unlike SetPropertyAttribute this writes a non-public instance field of the
            // attribute, so it reaches members without a setter; a missing property or attribute
            // makes the call do nothing.
            var attr = GetAttribute<T>(GetProperty(type, propertyName));
            if (attr != null)
            {
                SetField(attr, privateFieldName, value);
            }
        }

        /// <summary>
        /// 根据类型和属性名查找属性
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="type">类型</param>
        /// <param name="propertyName">属性名字</param>
        /// <param name="publicPropertyName">公用的属性名字</param>
        /// <param name="value">值</param>
        public static void SetPropertyAttribute<T>(Type type, string propertyName, string publicPropertyName, object value)
            where T : Attribute
        {
            // Does nothing when the attribute is absent; a null type still throws from
            // GetPropertyAttribute.
            var attr = GetPropertyAttribute<T>(type, propertyName);
            if (attr != null)
            {
                SetProperty(attr, publicPropertyName, value);
            }
        }

        /// <summary>
        /// 根据类型和属性名查找属性
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="type">类型</param>
        /// <param name="propertyName">属性名字</param>
        /// <returns>属性</returns>
        public static T GetPropertyAttribute<T>(Type type, string propertyName)
            where T : Attribute
        {
            if (type == null)
            {
                // A null type is reported as NullReferenceException, not ArgumentNullException,
                // which matters to callers catching by type.
                throw new NullReferenceException("Parameter \"type\" cannot be null.");
            }
            return GetAttribute<T>(GetProperty(type, propertyName));
        }

        /// <summary>
        /// 根据类型的对象查找对应的字段变量
        /// </summary>
        /// <param name="obj">类型的对象</param>
        /// <param name="fieldName">字段变量</param>
        /// <param name="value">要赋予的值</param>
        public static void SetField(object obj, string fieldName, object value)
        {
            // Only non-public instance fields visible on the runtime type are searched; an unknown
            // name is ignored, while a null obj or a value of the wrong type throws.
            obj.GetType()
                .GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance)
                ?.SetValue(obj, value);
        }

        /// <summary>
        /// 根据属性名查找对象内的属性
        /// </summary>
        /// <param name="obj">属性名</param>
        /// <param name="propertyName">属性名字</param>
        /// <param name="value">值</param>
        public static void SetProperty(object obj, string propertyName, object value)
        {
            // Only public properties are found; a missing name is ignored, while a property
            // without a setter or a value of the wrong type makes SetValue throw.
            obj.GetType()
                .GetProperty(propertyName)
                ?.SetValue(obj, value);
        }

        /// <summary>
        /// 序列化对象到XML文件
        /// </summary>
        /// <param name="instance">序列化对象</param>
        /// <param name="path">序列化之后的XML文件的位置</param>
        public static void SerializeObjectToXml(object instance, string path)
        {
            try
            {
                // StreamWriter overwrites an existing file, and the serializer is built for the
                // runtime type of instance, so a derived object is written with its own members.
                TextWriter xmlStream = new StreamWriter(path);
                XmlSerializer xmlFormat = new XmlSerializer(instance.GetType());
                xmlFormat.Serialize(xmlStream, instance);
                xmlStream.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including a null instance or an unwritable path, surfaces as
                // InvalidOperationException with the cause as inner exception.
                throw new InvalidOperationException("Failed to serialize.", ex);
            }

        }

        /// <summary>
        /// 反序列化XML文件到对象
        /// </summary>
        /// <typeparam name="T">返回的对象类型</typeparam>
        /// <param name="path">XML文件路径</param>
        /// <returns>对象</returns>
        public static T DeserializeXmlFileToObject<T>(this string path)
            where T : class
        {
            try
            {
                // Opened read-only, so a missing file fails here and is reported through the
                // wrapper below.
                FileStream xmlFileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                XmlSerializer xmlFormat = new XmlSerializer(typeof(T));
                object result = xmlFormat.Deserialize(xmlFileStream);
                xmlFileStream.Close();
                // The serializer is built for T, so the result is a T or the call has already
                // thrown.
                return result as T;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to deserialize.", ex);
            }
        }

        /// <summary>
        /// 获取当前程序目录
        /// </summary>
        /// <returns>当前程序目录</returns>
        public static string GetCurrentDirectory()
        {
            // CodeBase is a file URI of the assembly holding this class, so the result is that
            // assembly's folder, not the process working directory; unescaping turns sequences
            // such as %20 back into spaces.
            Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        /// <summary>
        /// 生成默认的数据文件名
        /// </summary>
        /// <param name="info">文件附加信息</param>
        /// <param name="motorName">电机名</param>
        /// <param name="servoName">驱动器名</param>
        /// <returns>文件名</returns>
        public static string GenerateDefaultDataFileName(string info, string motorName = "",string servoName = "")
        {
            motorName = "";
            // A null servo name becomes empty so Contains and the format below do not fail.
            servoName = servoName ?? "";
            if (servoName.Contains("?"))
            {
                // A question mark is not allowed in Windows file names, so it is stripped.
                servoName=servoName.Replace("?", ""); 
            }
            // Parts are separated by single spaces and the time uses hyphens instead of colons so
            // the result works as a file name; empty parts leave consecutive spaces.
            return string.Format("{0:yyyy-MM-dd HH-mm-ss} {1} {2} {3}",DateTime.Now, servoName, motorName, info);
        }

        /// <summary>
        /// 获取配置文件的路径
        /// </summary>
        /// <param name="servoSeries">驱动器型号</param>
        /// <returns>驱动器对应的配置文件路径</returns>
        public static string GetServoConfigurationPath(ServoSeries? servoSeries)
        {
            // The enum name becomes the file name under the Configurations folder beside the
            // assembly; a null servoSeries formats as an empty string, giving a file named just
            // ".xml".
            var configPath = Path.Combine(MethodsToolkit.GetCurrentDirectory(), "Configurations", $"{servoSeries}.xml");
            if (!File.Exists(configPath))
            {
                // Callers get null instead of a path when the file does not exist.
                return null;
            }

            return configPath;
        }

        /// <summary>
        /// 根据字符串转换为颜色值
        /// </summary>
        /// <param name="colorNumber">颜色字符串</param>
        /// <returns>Color颜色对象</returns>
        public static Color StringToColor(string colorNumber)
        {
            // Expects alpha first, as #AARRGGBB: "#80FF0000" gives A=128, R=255, G=0, B=0, while a
            // six-digit "#RRGGBB" does not match and falls through to Tomato.
            Match regexMatch = Regex.Match(colorNumber, "#(([0-9]|[a-z]|[A-Z]){2}){4}");
            if (regexMatch.Success)
            {
                // The substring offsets assume the # is the first character of colorNumber.
                var a = Convert.ToByte(colorNumber.Substring(1, 2), 16);
                var r = Convert.ToByte(colorNumber.Substring(3, 2), 16);
                var g = Convert.ToByte(colorNumber.Substring(5, 2), 16);
                var b = Convert.ToByte(colorNumber.Substring(7, 2), 16);

                return Color.FromArgb(a, r, g, b);
            }

            return Colors.Tomato;

        }

        /// <summary>
        /// Trim掉字符串数组中每一个字符的空格
        /// </summary>
        /// <param name="dataLines">字符串数组</param>
        public static void TrimDataLine(string[] dataLines)
        {
            if (dataLines == null)
            {
                throw new ArgumentNullException("Parameter is null.");
            }

            for (int i = 0; i < dataLines.Length; i++)
            {
                // Trims in place, so the caller's array changes; every element must be non-null.
                dataLines[i] = dataLines[i].Trim();
            }
        }

        /// <summary>
        /// 转换控制选项中的所有的字中英文括号是，空格，？等
        /// </summary>
        /// <param name="info">字符串</param>
        /// <returns>从字符串中清除了各种符号后的字符串</returns>
        private static string TrimControlModeName(string info)
        {
            if (string.IsNullOrWhiteSpace(info))
            {
                return info;
            }

            // Lowercases, then removes spaces, ASCII and full-width brackets and commas, hyphens,
            // question marks and arrows; "Speed (Position)" becomes "speedposition".
            info = info.Trim().ToLower();
            foreach (var item in new List<string>
                         {" ", "(", ")", "（", "）", "→", "←", "-", ",", "，", "?", "？", "↔"})
            {
                info = info.Replace(item, "");
            }

            return info;
        }

        /// <summary>
        /// Adds the items in order to a collection that has no AddRange of its own, such as an
        /// ObservableCollection of plot points.
        /// </summary>
        public static void AddRange<T>(this System.Collections.ObjectModel.Collection<T> collection, IEnumerable<T> items)
        {
            // Each item goes through Add, so an ObservableCollection raises one change
            // notification per item; a null items sequence throws.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
