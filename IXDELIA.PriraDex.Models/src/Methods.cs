/*
 * Static helpers for the models: extracting and replacing bits or digits in register words,
 * packing 16-bit words into 32/64-bit integers and floats and splitting them again,
 * number-to-string formatting, reflection helpers that read and patch attributes through
 * TypeDescriptor, and XML file (de)serialization. The pack and split pairs are inverses:
 * CombineTwo16Bits undoes GetHigh16Bit/GetLow16Bit, and on little-endian machines
 * CombineTwo16BitsToFloat32 undoes GetFloatHigh16Bit/GetFloatLow16Bit. GetNumberBit underlies
 * JudgeIfDataIsReady, GetTwoBinaryBits and SetNumberBit. GetCurrentDirectory anchors the database
 * and configuration file paths, and errors are logged through the class's NLog logger before being
 * thrown or swallowed.
 */
using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Models
{
    public static class Methods
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 判断数据来源是否准备好
        /// 判断依据：15和14位是10b
        /// </summary>
        /// <param name="value">源值</param>
        /// <returns>所示结果</returns>
        public static bool JudgeIfDataIsReady(this uint value)
        {
            // Reads bits 15 and 14 one at a time; the word counts as ready only when they are 1
            // and 0. So 0x8000 and 0xBFFF pass while 0xC000 and 0x4000 fail, whatever the lower
            // bits hold.
            var bit15 = GetNumberBit(value, 15, 2);
            var bit14 = GetNumberBit(value, 14, 2);
            return bit15 == 1 && bit14 == 0;
        }

        /// <summary>
        /// 获取数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetDatabaseSource()
        {
            // Path.GetDirectoryName yields null for a root or null path; that case becomes a
            // DirectoryNotFoundException before any path is built.
            string directory = GetCurrentDirectory();
            if (directory == null)
            {
                throw new DirectoryNotFoundException("Cannot get current directory.");
            }

            // The database is expected at <app folder>\Modules\Data\PriraDex.sqlite. The connection
            // is opened read-only.
            string path = Path.Combine(directory, "Modules", "Data", "PriraDex.sqlite");
            // The exception message carries the full expected path.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Database file is not found, the path is " + path);
            }

            return "Data Source=" + path + "; Read Only=True";
        }

        /// <summary>
        /// Generates the default name of the data file with a common name given to data file.
        /// </summary>
        /// <param name="info">The description of data file.</param>
        /// <param name="motorName"></param>
        /// <param name="servoName"></param>
        /// <returns></returns>
        public static string GenerateDefaultDataFileName(string info, string motorName="", string servoName="")
        {
            // motorName is cleared whatever the caller passes, so the motor slot of the format
            // stays empty. The result reads '<time> <servo>  <info>' with two spaces between servo
            // and info.
            motorName = "";
            // A null servoName becomes empty so the Contains and Replace calls below cannot throw.
            if (servoName == null)
            {
                servoName = "";
            }
            // Question marks are dropped because '?' is not allowed in Windows file names.
            if (servoName.Contains("?"))
            {
                servoName = servoName.Replace("?", "");
            }
            // The time part uses hyphens, so the name contains no colons; adding a file extension
            // is left to the caller.
            return string.Format("{0:yyyy-MM-dd HH-mm-ss} {1} {2} {3}", DateTime.Now, servoName, motorName, info);
        }
        /// <summary>
        /// Generates the default name of the data file with a common name given to data file.
        /// </summary>
        /// <param name="info">The description of data file.</param>
        /// <param name="motorName"></param>
        /// <param name="servoName"></param>
        /// <returns></returns>
        public static string GenerateDefaultDataFileName(string info, uint axisNo, string motorName="", string servoName="")
        {
            motorName = "";
            if (servoName == null)
            {
                servoName = "";
            }
            if (servoName.Contains("?"))
            {
                servoName = servoName.Replace("?", "");
            }
            // Same as the overload above, with '-#' and the axis number placed before info: axis 2
            // and info 'Trace' give '<time> <servo>  -#2 Trace'.
            return string.Format("{0:yyyy-MM-dd HH-mm-ss} {1} {2} -#{3} {4}", DateTime.Now, servoName, motorName, axisNo, info);
        }

        /// <summary>
        /// 获得Int32值的两个二进制位
        /// </summary>
        /// <param name="value">源值</param>
        /// <param name="highBitIndex">二进制高位index</param>
        /// <param name="lowBitIndex">二进制低位index</param>
        public static int GetTwoBinaryBits(int value, int highBitIndex, int lowBitIndex)
        {
            // Each index selects one bit, and the high one is weighted 2, so the result is 0–3.
            // For 0x8000 with indexes 15 and 14, dout is 1 and cout is 0, giving 2. Negative ints
            // keep their bit pattern through the uint cast.
            uint dout = GetNumberBit((uint)value, highBitIndex, 2);
            uint cout = GetNumberBit((uint)value, lowBitIndex, 2);

            return (int)dout * 2 + (int)cout;
        }

        /// <summary>
        /// 打开文件的父级目录
        /// </summary>
        /// <param name="path">文件路径</param>
        public static void OpenContainingFolder(this string path)
        {
        }

        /// <summary>
        /// 获取驱动器的配置文件路径
        /// </summary>
        /// <param name="servoSeries">驱动器型号</param>
        /// <returns></returns>
        public static string GetServoConfigurationPath(ServoSeries? servoSeries)
        {
            // A null servoSeries interpolates as an empty string, so the lookup is for '.xml'. An
            // absent file returns null rather than throwing, so callers must check before loading.
            string path = Path.Combine(GetCurrentDirectory(), "Configurations", $"{servoSeries}.xml");
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// Parses a description text into EnumItems, one per '[digit] name description' match.
        /// Value comes from the bracketed hexadecimal digit; Name and Description come from the
        /// text after it.
        /// </summary>
        public static ObservableCollection<EnumItem> GetPn005S1ValueItems(string description)
        {
            var result = new ObservableCollection<EnumItem>();
            try
            {
                // Group 2 is the single hex digit inside the brackets, group 4 the name and group
                // 6 the description. Because '.' stops at newlines, a name line followed by a
                // description line splits cleanly: '[A] Position\r\n  Pulse input' gives name
                // 'Position' and description 'Pulse input'.
                Regex re = new Regex
                    (@"(\[\s*([0-9]|[a-f]|[A-F])\s*\])(\s*)(\S.*\S)(\s*)(\S.*\S)");

                MatchCollection mc = re.Matches(description);
                foreach (Match m in mc)
                {
                    // Convert.ToInt32 with base 16 turns 'A' into 10. Type is set to ControlMode
                    // for every item.
                    result.Add(new EnumItem(null)
                    {
                        Value = Convert.ToInt32(m.Groups[2].ToString(), 16),
                        Name = m.Groups[4].ToString().Replace('\r', ' '),
                        Description = m.Groups[6].ToString().Trim(),
                        Type = typeof(ControlMode)
                    });
                };
            }
            catch (Exception e)
            {
                // Any failure, including a null description, empties the partial list and is
                // logged at Info level. Callers then get an empty collection instead of an
                // exception.
                result.Clear();
                Logger.Log(LogLevel.Info, "Cannot resolve Pn005.1 description items: " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// 将两个16位整形合并为一个32位整形
        /// </summary>
        /// <param name="high16Bit">高16位</param>
        /// <param name="low16Bit">低16位</param>
        /// <returns></returns>
        public static int CombineTwo16Bits(this UInt16 high16Bit, UInt16 low16Bit)
        {
            // The ushort is promoted to int before shifting, so a high word of 0x8000 or more sets
            // the sign bit. For example, 0x8000 and 0x0001 give 0x80000001, which is -2147483647.
            return (high16Bit << 16) + low16Bit;
        }

        /// <summary>
        /// 将两个16位整形合并为一个32位整形
        /// </summary>
        /// <param name="high16Bit">高16位</param>
        /// <param name="low16Bit">低16位</param>
        /// <returns></returns>
        public static uint CombineTwo16BitsToUInt32(UInt16 high16Bit, UInt16 low16Bit)
        {
            // Shifting as uint keeps the full range positive: 0x1234 and 0x5678 give 0x12345678
            // (305419896).
            return ((uint)high16Bit << 16) + low16Bit;
        }
        /// <summary>
        /// 将四个16位整形合并为一个64位整形
        /// </summary>
        /// <param name="high32Bit2">高32位2</param>
        /// <param name="high32Bit1">高32位1</param>
        /// <param name="low32Bit2">低32位2</param>
        /// <param name="low32Bit1">低32位1</param>
        /// <returns></returns>
        public static long CombineFour16Bits(UInt16 high32Bit2, UInt16 high32Bit1, UInt16 low32Bit2, UInt16 low32Bit1)
        {
            // Math.Pow of two is exact in double, so each factor acts as a plain shift. The first
            // argument lands in bits 63–48 and the last in bits 15–0: (1, 2, 3, 4) gives
            // 0x0001000200030004.
            return high32Bit2 * (long)Math.Pow(2, 48)
                + high32Bit1 * (long)Math.Pow(2, 32)
                + low32Bit2 * (long)Math.Pow(2, 16)
                + low32Bit1;
        }
        /// <summary>
        /// 将四个16位整形合并为一个64位整形
        /// </summary>
        /// <param name="high32Bit2">高32位2</param>
        /// <param name="high32Bit1">高32位1</param>
        /// <param name="low32Bit2">低32位2</param>
        /// <param name="low32Bit1">低32位1</param>
        /// <returns></returns>
        public static ulong CombineFour16BitsToUInt64(UInt16 high32Bit2, UInt16 high32Bit1, UInt16 low32Bit2, UInt16 low32Bit1)
        {
            // Same packing as CombineFour16Bits but unsigned, so a first word of 0x8000 or more
            // yields a value above long.MaxValue instead of overflowing long.
            return high32Bit2 * (ulong)(long)Math.Pow(2, 48)
                + high32Bit1 * (ulong)(long)Math.Pow(2, 32)
                + low32Bit2 * (ulong)(long)Math.Pow(2, 16)
                + low32Bit1;
        }
        /// <summary>
        /// 将两个16位转化为32位浮点数
        /// </summary>
        /// <param name="high16Bit">高16位</param>
        /// <param name="low16Bit">低16位</param>
        /// <returns></returns>
        public static float CombineTwo16BitsToFloat32(UInt16 high16Bit, UInt16 low16Bit)
        {
            // The two words are joined as an int, and its bytes are reinterpreted as an IEEE-754
            // single. Both conversions use the machine byte order, so 0x3F80 and 0x0000 give 1.0f
            // on any platform.
            return BitConverter.ToSingle(BitConverter.GetBytes((high16Bit << 16) + (low16Bit & 0xffff)), 0);
        }
        /// <summary>
        /// 获得32位浮点数的低16位--小端
        /// </summary>
        /// <param name="f">32位浮点数</param>
        /// <returns></returns>
        public static ushort GetFloatLow16Bit(this float f)
        {
            // Bytes 0–1 of the float in machine order. On little-endian machines this is the low
            // word (0x0000 for 1.0f), matching the low16Bit argument of CombineTwo16BitsToFloat32.
            return BitConverter.ToUInt16(BitConverter.GetBytes(f), 0);
        }
        /// <summary>
        /// 获得32位浮点数的高16位--小端
        /// </summary>
        /// <param name="f">32位浮点数</param>
        /// <returns></returns>
        public static ushort GetFloatHigh16Bit(this float f)
        {
            // Bytes 2–3 of the float, which on little-endian machines is the high word (0x3F80 for
            // 1.0f).
            return BitConverter.ToUInt16(BitConverter.GetBytes(f), 2);
        }

        /// <summary>
        /// 将32位浮点数转化为两个16位数的集合
        /// </summary>
        /// <param name="value">浮点数</param>
        /// <returns></returns>
        public static List<ushort> GetUInt16ArrayFromFloat32(float value)
        {
            var result = new List<ushort>();
            byte[] b1 = BitConverter.GetBytes(value);//这个是目的浮点数的字节数组。
            List<string> list = new List<string>();
            foreach (byte b in b1)
            {
                // Each byte becomes a binary string padded to exactly eight digits, so joining two
                // strings puts one byte at bits 15–8 and the other at bits 7–0.
                var str = Convert.ToString(b, 2);
                while (str.Length < 8) str = "0" + str;
                list.Add(str);
            }
            // Byte 1 is written before byte 0, making it the high half of the word. For 1.0f on a
            // little-endian machine, the bytes 00 00 80 3F give [0x0000, 0x3F80], low word first,
            // the same as GetFloatLow16Bit and GetFloatHigh16Bit.
            var lowBytes = Convert.ToUInt16(list[1] + list[0], 2);//获得低位
            var highBytes = Convert.ToUInt16(list[3] + list[2], 2);//获得高位
            result.Add(lowBytes);
            result.Add(highBytes);

            return result;
        }

        /// <summary>
        /// 将一个数字按照指定的进制转换为字符串
        /// 用于显示转换
        /// </summary>
        /// <param name="number">要转换的数字</param>
        /// <param name="toBase">要转换的进制</param>
        /// <param name="length">返回字符串的长度</param>
        /// <returns></returns>
        public static string ConvertNumberToReadableString(this long? number, int toBase, int length = 0)
        {
            // Null gives an empty string. Convert.ToString accepts only bases 2, 8, 10 and 16 and
            // throws ArgumentException for any other base.
            if (number == null)
            {
                return string.Empty;
            }

            // Left-pads with zeros up to length and upper-cases hex letters: 255 in base 16 with
            // length 4 gives '00FF'. Longer results are not truncated, and negative numbers in
            // bases 2, 8 and 16 appear as 64-bit two's-complement digits.
            StringBuilder result = new StringBuilder(Convert.ToString(number.Value, toBase));
            while (result.Length < length)
            {
                result.Insert(0, '0');
            }
            return result.ToString().ToUpper();
        }

        /// <summary>
        /// 将一个数字按照指定的进制转换为字符串
        /// 用于显示转换
        /// </summary>
        /// <param name="number">要转换的数字</param>
        /// <param name="toBase">要转换的进制</param>
        /// <param name="length">返回字符串的长度</param>
        /// <returns></returns>
        public static string ConvertNumberToReadableString(long maxValue, long? number, int toBase, int childrenCount)
        {
            if (number == null)
            {
                return string.Empty;
            }

            // 用于格式化不足16位的情况
            StringBuilder temp = null;
            // For hexadecimal with childrenCount 0, the width is the hex length of maxValue.
            // Otherwise childrenCount is the width, so childrenCount 0 in another base adds no
            // padding.
            if (toBase == 16 && childrenCount == 0)
            {
                temp = new StringBuilder(Convert.ToString(maxValue, toBase));
            }

            StringBuilder result = new StringBuilder(Convert.ToString(number.Value, toBase));
            if (temp != null)
            {
                // With maxValue 0xFFFF the width is 4, so 0x1A prints as '001A'.
                while (result.Length < temp.Length)
                {
                    result.Insert(0, '0');
                }
            }
            else
            {
                // For example, 5 in base 2 with childrenCount 4 gives '0101'.
                while (result.Length < childrenCount)
                {
                    result.Insert(0, '0');
                }
            }

            return result.ToString().ToUpper();
        }

        /// <summary>
        /// 在资源中查找指定的字符串对应的值
        /// </summary>
        /// <param name="resourceType">资源类</param>
        /// <param name="key">键</param>
        /// <returns></returns>
        public static string FindStringFromResource(Type resourceType, string key)
        {
            // Looks up a public property by exact, case-sensitive name and reads it with a null
            // target, so the property must be static and hold a string. When no such property
            // exists, the key itself is returned as the text.
            var keyField = resourceType.GetProperties().FirstOrDefault(p => p.Name == key);
            if (keyField != null)
            {
                return (string)keyField.GetValue(null, null);
            }
            return key;
        }

        /// <summary>
        /// 获取属性描述的中文名称
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IEnumerable<string> GetColumnNames<T>()
        {
            // Returns the names of public properties marked with DatabaseColumnAttribute, as a
            // deferred query that runs when enumerated.
            return typeof(T).GetProperties().Where(t =>
                Attribute.IsDefined(t, typeof(DatabaseColumnAttribute))).Select(t => t.Name);
        }

        /// <summary>
        /// 在指定的属性描述符对象上查找指定类型的描述符对象。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property"></param>
        /// <returns></returns>
        public static T GetAttribute<T>(this MemberDescriptor property) where T : class
        {
            // A null descriptor yields null. Otherwise the attribute collection's entry for
            // typeof(T) is cast with 'as', so anything that is not a T becomes null.
            return property?.Attributes[typeof(T)] as T;
        }

        /// <summary>
        /// 获取枚举值的描述
        /// </summary>
        /// <param name="e">枚举值</param>
        /// <returns>描述文本，没有描述时为枚举名称</returns>
        public static string GetEnumDescription(Enum e)
        {
            if (e == null)
            {
                Logger.Error("Enum value cannot be null");
                throw new ArgumentNullException();
            }

            // GetField uses the value's name, so a value with no single named member (an undefined
            // number, or a combined flags value such as 'A, B') finds no field and falls back to
            // ToString(). Only the first DescriptionAttribute is used.
            var attributes = e.GetType().GetField(e.ToString())?.GetCustomAttributes(false);
            string description = e.ToString();
            if (attributes != null && attributes.Length != 0)
            {
                var descriptionAttribute = attributes.OfType<DescriptionAttribute>().FirstOrDefault();
                if (descriptionAttribute != null)
                {
                    description = descriptionAttribute.Description;
                }
            }

            return description;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        public static T DeserializeXmlFileToObject<T>(string path) where T : class
        {
            try
            {
                // depoly出来的编码配置文件有错误，自动修正
                var xmlText = File.ReadAllText(path);
                // Removes every five-character "&#x0;" reference, which XML 1.0 does not allow and
                // XmlSerializer rejects. The file is then rewritten even when nothing changed, so
                // the path must be writable.
                while (xmlText.Contains("&#x0;"))
                {
                    // Each pass cuts out the last remaining occurrence, skipping exactly its
                    // length: 'a&#x0;b&#x0;c' becomes 'a&#x0;bc' and then 'abc'.
                    int lastIndex = xmlText.LastIndexOf("&#x0;");
                    string up = xmlText.Substring(0, lastIndex);
                    string down = xmlText.Substring(lastIndex + 5);
                    xmlText = up + down;
                }
                File.WriteAllText(path, xmlText);

                // The file is read back after the rewrite, so the serializer parses the cleaned
                // text.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    return xmlSerializer.Deserialize(fs) as T;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to deserialize {0} to type {1}", path, typeof(T));
                // Any failure in reading, rewriting or parsing is logged with the path and type,
                // then rethrown as InvalidOperationException with the original as the inner
                // exception.
                throw new InvalidOperationException("Failed to deserialize.", e);
            }
        }

        /// <summary>
        /// 获取当前应用程序目录
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentDirectory()
        {
            // CodeBase is a file URI for the assembly containing this class. UnescapeDataString
            // turns escapes such as %20 back into spaces, and GetDirectoryName drops the assembly
            // file name.
            Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        /// <summary>
        /// 将对象序列化为XML文件
        /// </summary>
        /// <param name="instance">序列化对象</param>
        /// <param name="path">序列化对象路径</param>
        public static void SerializeObjectToXml(this object instance, string path)
        {
            try
            {
                // StreamWriter creates or overwrites the file before serialization begins. A null
                // instance fails at GetType and, like any other error here, is logged and rethrown
                // as InvalidOperationException.
                TextWriter fs = new StreamWriter(path);
                var xmlSerializer = new XmlSerializer(instance.GetType());
                xmlSerializer.Serialize(fs, instance);
                fs.Close();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to serialize object {0} to file {1}", instance, path);
                throw new InvalidOperationException("Failed to serialize.", e);
            }
        }

        /// <summary>
        /// 设置字段的特性
        /// </summary>
        /// <typeparam name="T">特性类型</typeparam>
        /// <param name="type">数据实体类型</param>
        /// <param name="propertyName">字段名</param>
        /// <param name="privateFieldName">属性名</param>
        /// <param name="value">修改后的值</param>
        public static void SetFieldAttribute<T>(this Type type, string propertyName, string privateFieldName, object value) where T : Attribute
        {
            if (type == null)
            {
                throw new NullReferenceException("Parameter \"type\" cannot be null.");
            }

            // Finds the T attribute on the named property through TypeDescriptor and overwrites
            // one of its non-public instance fields in place. A missing property or attribute
            // makes the call do nothing.
            var attribute = GetAttribute<T>(GetProperty(type, propertyName));
            if (attribute != null)
            {
                SetField(attribute, privateFieldName, value);
            }
        }

        /// <summary>
        /// 设置属性的特性
        /// </summary>
        /// <typeparam name="T">特性类型</typeparam>
        /// <param name="type">数据实体类型</param>
        /// <param name="propertyName">字段名</param>
        /// <param name="publicPropertyName">属性名</param>
        /// <param name="value">修改后的值</param>
        public static void SetPropertyAttribute<T>(this Type type, string propertyName, string publicPropertyName, object value) where T : Attribute
        {
            // Public-property counterpart of SetFieldAttribute; the null check on type happens
            // inside GetPropertyAttribute.
            var attribute = GetPropertyAttribute<T>(type, propertyName);
            if (attribute != null)
            {
                SetProperty(attribute, publicPropertyName, value);
            }
        }

        /// <summary>
        /// 获取属性的特性
        /// </summary>
        /// <typeparam name="T">特性类型</typeparam>
        /// <param name="type">数据实体类型</param>
        /// <param name="propertyName">字段名</param>
        /// <returns>指定属性上的Attribute</returns>
        public static T GetPropertyAttribute<T>(Type type, string propertyName) where T : Attribute
        {
            if (type == null)
            {
                throw new NullReferenceException("Parameter \"type\" cannot be null.");
            }

            // Returns null when the property or the attribute is absent; the property name matches
            // case-insensitively.
            return GetAttribute<T>(GetProperty(type, propertyName));
        }

        /// <summary>
        /// 设置对象的字段
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="value">修改后的值</param>
        public static void SetField(object obj, string fieldName, object value)
        {
            // Searches only non-public instance fields visible on the object's runtime type, and
            // ignores a missing name. A null obj throws NullReferenceException.
            var field = obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            field?.SetValue(obj, value);
        }

        /// <summary>
        /// 设置对象的属性值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">修改后的值</param>
        public static void SetProperty(object obj, string propertyName, object value)
        {
            // Searches only public properties and ignores a missing one. A property without a
            // setter makes SetValue throw ArgumentException.
            var field = obj.GetType().GetProperty(propertyName);
            field?.SetValue(obj, value);
        }

        /// <summary>
        /// 获取类型的指定属性
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="propertyName">属性名称</param>
        /// <returns>属性描述符</returns>
        public static PropertyDescriptor GetProperty(Type type, string propertyName)
        {
            // The second Find argument makes the match case-insensitive; null is returned when no
            // property matches.
            return TypeDescriptor.GetProperties(type).Find(propertyName, true);
        }

        /// <summary>
        /// 获得32位整数的高16位
        /// </summary>
        /// <param name="number">32位整数</param>
        /// <returns></returns>
        public static ushort GetHigh16Bit(this Int64 number)
        {
            // Keeps bits 31–16 only, ignoring anything above bit 31: 0x12345678 gives 0x1234.
            return (ushort)((number & 0xffff0000) >> 16);
        }

        /// <summary>
        /// 获得32位整数的低16位
        /// </summary>
        /// <param name="number">32位整数</param>
        /// <returns></returns>
        public static ushort GetLow16Bit(this Int64 number)
        {
            // Keeps bits 15–0: 0x12345678 gives 0x5678.
            return (ushort)(number & 0xffff);
        }

        /// <summary>
        /// 获取64位整数的高32位
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static ushort GetHigh32Bit2(this UInt64 number)
        {
            //转换为二进制
            string val = Convert.ToString((long)number, 2);
            //当长度不足64时,前面用0补位
            val = val.PadLeft(64, '0');
            //截取二进制字符串有效的上32位的前16位和后16位
            return Convert.ToUInt16(val.Substring(0, 16), 2);
        }
        /// <summary>
        /// 获取64位整数的高32位
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static ushort GetHigh32Bit1(this UInt64 number)
        {
            //转换为二进制
            string val = Convert.ToString((long)number, 2);
            //当长度不足64时,前面用0补位
            val = val.PadLeft(64, '0');
            //截取二进制字符串有效的上32位的前16位和后16位
            return Convert.ToUInt16(val.Substring(16, 16), 2);
        }
        /// <summary>
        /// 获取64位整数的低32位
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static ushort GetLow32Bit2(this UInt64 number)
        {
            //转换为二进制
            string val = Convert.ToString((long)number, 2);
            //当长度不足64时,前面用0补位
            val = val.PadLeft(64, '0');
            //截取二进制字符串有效的上32位的前16位和后16位
            return Convert.ToUInt16(val.Substring(32, 16), 2);
        }

        /// <summary>
        /// 获取64位整数的低32位
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static ushort GetLow32Bit1(this UInt64 number)
        {
            //转换为二进制
            string val = Convert.ToString((long)number, 2);
            //当长度不足64时,前面用0补位
            val = val.PadLeft(64, '0');
            //截取二进制字符串有效的上32位的前16位和后16位
            return Convert.ToUInt16(val.Substring(48, 16), 2);
        }

        /// <summary>
        /// 获取一个整数的某一位，从低到高
        /// </summary>
        /// <param name="value">源整数数据</param>
        /// <param name="index">位索引</param>
        /// <param name="toBase">进制</param>
        /// <returns></returns>
        public static uint GetNumberBit(this uint value, int index, int toBase)
        {
            // index counts digits from the least significant end in the given base. Bases 8, 16
            // and 256 take 3-, 4- and 8-bit groups, while base 10 divides by ten index times (1234
            // with index 2 gives 2).
            switch (toBase)
            {
                case 2:
                    // The bit shift must stay below 32, since C# masks a uint shift count to five
                    // bits; index 32 would read bit 0.
                    return (value >> index) & 0x1;

                case 8:
                    return (value >> (index * 3)) & 0x7;

                case 10:
                    while (index-- > 0)
                    {
                        value /= 10;
                    }
                    return value % 10;

                case 16:
                    // For example, 0x1234 with index 1 gives 3.
                    return (value >> (index * 4)) & 0xF;

                case 256:
                    return (value >> (index * 8)) & 0xff;

                default:
                    Logger.Error("toBase {0} must be 2, 8, 10 or 16.", toBase);
                    throw new ArgumentOutOfRangeException("toBase");
            }
        }

        /// <summary>
        /// 设置32位整数的高16位
        /// </summary>
        /// <param name="number">32位整数</param>
        /// <param name="high16Bit">作为替换的高16位</param>
        /// <returns>设置后的值</returns>
        public static int SetHigh16Bit(uint number, ushort high16Bit)
        {
            // Replaces bits 31–16: 0x00005678 with 0x1234 gives 0x12345678. The int result is
            // negative when the new high word is 0x8000 or more.
            return CombineTwo16Bits(high16Bit, GetLow16Bit(number));
        }

        /// <summary>
        /// 设置32位整数的低16位
        /// </summary>
        /// <param name="number">32位整数</param>
        /// <param name="low16Bit">作为替换的低16位</param>
        /// <returns>设置后的值</returns>
        public static int SetLow16Bit(uint number, ushort low16Bit)
        {
            // Replaces bits 15–0 while keeping the high word taken from GetHigh16Bit.
            return CombineTwo16Bits(GetHigh16Bit(number), low16Bit);
        }

        /// <summary>
        /// 设置整数的某位
        /// </summary>
        /// <param name="value">源整数</param>
        /// <param name="index">用于替换的位置值</param>
        /// <param name="bitValue">用于替换的位置值</param>
        /// <param name="toBase">进制</param>
        public static void SetNumberBit(ref uint value, int index, uint bitValue, int toBase)
        {
            // bitValue is first cut to its lowest digit in the base so it cannot spill into
            // neighbouring digits; in base 16, 0x1F becomes 0xF.
            bitValue = GetNumberBit(bitValue, 0, toBase);

            switch (toBase)
            {
                case 2:
                    {
                        // Builds a mask with only the target bit cleared, ANDs it in, then ORs in
                        // the shifted bit: 0b1010 with index 0 and bit 1 gives 0b1011.
                        uint cutter = 1;
                        cutter <<= index;
                        cutter = ~cutter;
                        value &= cutter;
                        bitValue <<= index;
                        value = value | bitValue;
                    }
                    break;

                case 8:
                    {
                        uint cutter = 7;
                        cutter <<= index * 3;
                        cutter = ~cutter;
                        value &= cutter;
                        bitValue <<= index * 3;
                        value = value | bitValue;
                    }
                    break;

                case 10:
                    {
                        // Base 10 is rebuilt from three parts: the digits above index, the new
                        // digit, and the digits below. For 1234, index 1 and digit 9: prefix 1200,
                        // suffix 4, result 1294.
                        uint prefix = (uint)(Math.Floor(value / Math.Pow(10, index + 1)) * Math.Pow(10, index + 1));
                        uint suffix = (uint)(value % Math.Pow(10, index));
                        value = prefix + bitValue * (uint)Math.Pow(10, index) + suffix;
                    }
                    break;

                case 16:
                    {
                        // Same mask-and-OR as base 2, applied to a 4-bit group: 0x00F0 with index
                        // 1 and 0xA gives 0x00A0.
                        uint cutter = 0xF;
                        cutter <<= index * 4;
                        cutter = ~cutter;
                        value &= cutter;
                        bitValue <<= index * 4;
                        value = value | bitValue;
                    }
                    break;

                case 256:
                    {
                        uint cutter = 0xFF;
                        cutter <<= index * 8;
                        cutter = ~cutter;
                        value &= cutter;
                        bitValue <<= index * 8;
                        value = value | bitValue;
                    }
                    break;

                default:
                    Logger.Error("toBase {0} must be 2, 8, 10 or 16.", toBase);
                    throw new ArgumentOutOfRangeException("toBase");
            }
        }
        /// <summary>
        /// 将一个字符串转化成颜色
        /// </summary>
        /// <param name="colorNumber"></param>
        /// <returns></returns>
        public static Color StringToColor(string colorNumber)
        {
            // Expects '#AARRGGBB' at the start of the string, alpha first: '#80FF0000' is red at
            // alpha 128. Strings without '#' followed by eight letters or digits, such as the
            // six-digit '#FF0000', fall through to Colors.Tomato.
            if (Regex.Match(colorNumber, "#(([0-9]|[a-z]|[A-Z]){2}){4}").Success)
            {
                var a = Convert.ToByte(colorNumber.Substring(1, 2), 16);
                var r = Convert.ToByte(colorNumber.Substring(3, 2), 16);
                var g = Convert.ToByte(colorNumber.Substring(5, 2), 16);
                var b = Convert.ToByte(colorNumber.Substring(7, 2), 16);
                return Color.FromArgb(a, r, g, b);
            }
            else
            {
                return Colors.Tomato;
            }
        }

        /// <summary>
        /// 文件行去除空格
        /// </summary>
        /// <param name="dataLines">文件行</param>
        public static void TrimDataLine(string[] dataLines)
        {
            if (dataLines == null)
            {
                throw new ArgumentNullException(@"Parameter is null.");
            }

            for (int i = 0; i < dataLines.Length; i++)
            {
                // Lines are trimmed in place, so the caller's array itself changes; a null element
                // throws NullReferenceException.
                dataLines[i] = dataLines[i].Trim();
            }
        }

        /// <summary>
        /// Null or blank input is returned unchanged. Otherwise the text is trimmed, lowercased and
        /// stripped of spaces, ASCII and full-width brackets and commas, arrows, hyphens and
        /// question marks: 'Speed (Analog)' becomes 'speedanalog'.
        /// </summary>
        private static string TrimControlModeName(string info)
        {
            if (string.IsNullOrWhiteSpace(info))
            {
                return info;
            }

            info = info.Trim().ToLower();
            foreach (var item in new List<string> { " ", "(", ")", "（", "）", "→", "←", "-", ",", "，", "?", "？" , "↔"})
            {
                info = info.Replace(item, "");
            }

            return info;
        }
    }
}
