/*
 * Collects stateless helpers used across the application: splitting and joining 16-bit register
 * words into 32- and 64-bit values, reading and replacing one digit of a number in base 2, 8, 10
 * or 16, parsing bracketed option lists out of parameter description text, and formatting numbers
 * as padded strings. Several methods talk to the connected device through the shared
 * Instances.Adapter and Instances.CurrentDevice, so those must be set before the version readers,
 * JudgeIfDataIsReady or GetControlModeAsync run. GetControlModeAsync chains GetNumberBit,
 * ControlModeValueToName, NameToControlModeEnumItem and TrimControlModeName to turn one raw
 * register digit into a ControlMode member. The rest handles XML files, PNG snapshots of WPF
 * controls and reflection on properties, attributes and private fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Models;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace IXDELIA.PriraDex.Global.Shared
{
    /// <summary>
    ///     存储框架方法。
    /// </summary>
    public static class Methods
    {
        /// <summary>
        /// One NLog logger named after this class, shared by every method here for errors and for
        /// the Info message on unparsable Pn005 text.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     检取指定描述整理出Pn005的第1个值的选项。
        /// </summary>
        /// <param name="description">描述字符串。</param>
        /// <returns>包含选项的可监视集合对象。</returns>
        public static ObservableCollection<EnumItem> GetPn005S1ValueItems(string description)
        {
            // Returned empty, never null, when the text has no matching entries or parsing fails.
            var result = new ObservableCollection<EnumItem>();

            try
            {
                // Each match is a single hex digit inside square brackets (spaces allowed), then
                // two runs that start and end with a non-blank character: group 2 is the digit,
                // group 4 the option name and group 6 its description. Because '.' stops at a
                // newline, each run lies within one line, and a run needs at least two characters
                // to match.
                var matches = Regex.Matches(description, @"(\[\s*([0-9]|[a-f]|[A-F])\s*\])(\s*)(\S.*\S)(\s*)(\S.*\S)");

                // Each option's Value is the bracketed digit read as hex, so "[A]" gives 10;
                // carriage returns inside the name become spaces, every item is typed as a
                // ControlMode option, and repeated digits are all kept.
                foreach (Match match in matches)
                    result.Add(new EnumItem(null)
                    {
                        Value = Convert.ToInt32(match.Groups[2].ToString(), 16),
                        Name = match.Groups[4].ToString().Replace('\r', ' '),
                        Description = match.Groups[6].ToString().Trim(),
                        Type = typeof(ControlMode)
                    });
            }
            catch (Exception ex)
            {
                // Any exception, such as a null description, discards the items already added, so
                // the caller gets all options or none; the failure is only logged at Info level.
                result.Clear();
                Logger.Log(NLog.LogLevel.Info, $@"Cannot resolve Pn005.1 description items: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        ///     检取指定描述整理出Pn006的第0个Bit的状态选项。
        /// </summary>
        /// <param name="description">描述字符串。</param>
        /// <returns>包含选项的集合。</returns>
        public static Dictionary<int, string> GetPn006S0ValueItems(string description)
        {
            var items = new Dictionary<int, string>();

            try
            {
                // Same bracketed hex digit as in GetPn005S1ValueItems, but everything after it up
                // to the last non-blank character on the line becomes one name, with no separate
                // description.
                var matches = Regex.Matches(description, @"\[\s*(\d|[A-F]|[a-f])\s*\]\s*(\S.*\S)(\s*?)");
                foreach (Match match in matches)
                {
                    var bitValue = Convert.ToInt32(match.Groups[1].ToString(), 16);
                    var name = match.Groups[2].ToString();
                    // Dictionary.Add throws on a repeated digit, so two entries with the same key
                    // (for example "[1]" twice) send control to the catch block and the whole
                    // result is emptied.
                    items.Add(bitValue, name);
                }
            }
            catch
            {
                // Failures are swallowed without logging: null text, a duplicate key or any other
                // error all yield an empty dictionary.
                items.Clear();
            }

            return items;
        }

        /// <summary>
        ///     获取指定控件的渲染点阵对象。
        /// </summary>
        /// <param name="control">控件。</param>
        /// <returns>渲染点阵对象。</returns>
        public static RenderTargetBitmap GetRenderTargetBitmap(FrameworkElement control)
        {
            // Pixel size is the control's laid-out size truncated to whole numbers; at 96 DPI one
            // pixel equals one device-independent unit, so 120.7 x 40.2 becomes a 120 x 40 bitmap.
            // Pbgra32 keeps transparency.
            var renderTargetBitmap = new RenderTargetBitmap(
                (int) control.ActualWidth,
                (int) control.ActualHeight,
                96,
                96,
                PixelFormats.Pbgra32);

            // Painting the control through a VisualBrush onto a rectangle at (0,0) captures it
            // without the offset it has inside its parent, which rendering the control itself
            // would keep.
            var brush = new VisualBrush(control);

            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();

            // Disposing the drawing context closes it and commits the rectangle to drawingVisual;
            // Render has to come after this block for that content to be drawn.
            using (drawingContext)
            {
                // A unit scale leaves sizes unchanged, so the rectangle below matches the bitmap's
                // truncated pixel size.
                drawingContext.PushTransform(new ScaleTransform(1, 1));
                drawingContext.DrawRectangle(brush,
                    null,
                    new Rect(new Point(0, 0),
                        new Point(
                            (int) control.ActualWidth,
                            (int) control.ActualHeight)));
            }

            renderTargetBitmap.Render(drawingVisual);

            return renderTargetBitmap;
        }

        /// <summary>
        ///     绘制指定控件的图片。
        /// </summary>
        /// <param name="control">图片的来源控件。</param>
        /// <param name="filePath">保存图片的文件的绝对路径。</param>
        public static void SaveControlSnapShotToImage(FrameworkElement control, string filePath)
        {
            // Reuses the off-screen capture above and encodes it as a single-frame PNG.
            var bmp = GetRenderTargetBitmap(control);

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bmp));

            // FileMode.Create replaces any existing file at filePath; the stream is closed once
            // the encoder has written.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                pngEncoder.Save(stream);
            }
        }
        
        /// <summary>
        ///     将高低16位数据合成为int。
        /// </summary>
        /// <param name="high16Bit">高16位数据。</param>
        /// <param name="low16Bit">低16位数据。</param>
        /// <returns>合成后的int。</returns>
        public static int CombineTwo16Bits(ushort high16Bit, ushort low16Bit)
        {
            // The ushort is promoted to int before shifting, so a high word of 0x8000 or more
            // lands in the sign bit: (0x1234, 0x5678) gives 0x12345678, while (0xFFFF, 0xFFFF)
            // gives -1.
            return (high16Bit << 16) + low16Bit;
        }

        /// <summary>
        ///     将高低16位数据合成为uint。
        /// </summary>
        /// <param name="high16Bit">高16位数据。</param>
        /// <param name="low16Bit">低16位数据。</param>
        /// <returns>合成后的int。</returns>
        public static uint CombineTwo16BitsToUInt32(ushort high16Bit, ushort low16Bit)
        {
            // Casting to uint first keeps the same bit layout but unsigned, so (0xFFFF, 0xFFFF)
            // gives 4294967295 instead of -1.
            return ((uint)high16Bit << 16) + low16Bit;
        }

        /// <summary>
        ///     将高32位的两个16位数据和低32位的两个16位数据合成为long。
        /// </summary>
        /// <param name="high32Bit2">高32位的高16位。</param>
        /// <param name="high32Bit1">高32位的低16位。</param>
        /// <param name="low32Bit2">低32位的高16位。</param>
        /// <param name="low32Bit1">低32位的低16位。</param>
        /// <returns>合成后的long</returns>
        public static long CombineFour16Bits(ushort high32Bit2, ushort high32Bit1, ushort low32Bit2, ushort low32Bit1)
        {
            // Each word is scaled by 2^48, 2^32, 2^16 or 1; these powers of two are exact as
            // doubles, so the casts lose nothing. Example: (0, 1, 0, 2) gives 4294967296 + 2 =
            // 4294967298.
            return high32Bit2 * (long) Math.Pow(2, 48) + high32Bit1 * (long) Math.Pow(2, 32) +
                   low32Bit2 * (long) Math.Pow(2, 16) + low32Bit1;
        }

        /// <summary>
        ///     将高32位的两个16位数据和低32位的两个16位数据合成为ulong。
        /// </summary>
        /// <param name="high32Bit2">高32位的高16位。</param>
        /// <param name="high32Bit1">高32位的低16位。</param>
        /// <param name="low32Bit2">低32位的高16位。</param>
        /// <param name="low32Bit1">低32位的低16位。</param>
        /// <returns>合成后的ulong</returns>
        public static ulong CombineFour16BitsToUInt64(ushort high32Bit2, ushort high32Bit1, ushort low32Bit2,
            ushort low32Bit1)
        {
            // Same weighting as CombineFour16Bits but in ulong, so four words of 0xFFFF give
            // 18446744073709551615.
            return high32Bit2 * (ulong)(long)Math.Pow(2, 48) + high32Bit1 * (ulong)(long) Math.Pow(2, 32) +
                   low32Bit2 * (ulong)(long)Math.Pow(2, 16) + low32Bit1;
        }

        /// <summary>
        ///     将数据转换为具特定进制的可读字符串。
        /// </summary>
        /// <param name="number">要转换的数值。</param>
        /// <param name="toBase">进制基数，必须为2、8、10或16。</param>
        /// <param name="length">转换后字符串的最小长度，不足时在前面补0。</param>
        /// <returns>转换的字符串。</returns>
        public static string ConvertNumberToReadableString(int? number, int toBase, int length = 0)
        {
            // A null number yields an empty string, so an unset value shows as blank.
            if (!number.HasValue)
                return string.Empty;

            //使用C#的特性来将十进制数转换为指定进制的字符串。
            var builder = new StringBuilder(Convert.ToString(number.Value, toBase));
            // Zeros are prepended until the string reaches length; a longer result is never cut.
            // Example: 10 in base 16 with length 4 goes "a", "000a", "000A".
            while (builder.Length < length)
                builder.Insert(0, '0');

            // Upper-casing only affects hex letters. Convert.ToString accepts only bases 2, 8, 10
            // and 16 and throws on any other; negative numbers in bases other than 10 come out as
            // their 32-bit two's-complement digits.
            return builder.ToString().ToUpper();
        }

        /// <summary>
        ///     将数据转换为具特定进制的可读字符串。
        /// </summary>
        /// <param name="maxValue">允许的最大值。</param>
        /// <param name="number">要转换的数值。</param>
        /// <param name="toBase">进制基数，必须为2、8、10或16。</param>
        /// <param name="childrenCount">子位数，即特定进制的单个数字位对应的十进制的位数。</param>
        /// <returns>转换的字符串。</returns>
        public static string ConvertNumberToReadableString(int maxValue, int? number, int toBase, int childrenCount)
        {
            if (!number.HasValue)
                return string.Empty;

            // Only for hex with childrenCount 0 is the width taken from maxValue: the number is
            // padded to as many hex digits as maxValue has, so maxValue 0xFFF and number 0x1A give
            // "01A".
            var maxBuilder = toBase == 16 && childrenCount == 0
                ? new StringBuilder(Convert.ToString(maxValue, toBase))
                : null;
            var builder = new StringBuilder(Convert.ToString(number.Value, toBase));
            if (maxBuilder != null)
                while (builder.Length < maxBuilder.Length)
                    builder.Insert(0, '0');
            // Otherwise childrenCount is the minimum width, e.g. base 2 with childrenCount 4 turns
            // 5 into "0101"; in the hex case with childrenCount 0 this loop does nothing.
            while (builder.Length < childrenCount)
                builder.Insert(0, '0');

            return builder.ToString().ToUpper();
        }

        /// <summary>
        ///     获取指定资源类型中的指定键对应的本地化的字符串。
        /// </summary>
        /// <param name="resourceType">资源类型。</param>
        /// <param name="key">键。</param>
        /// <returns>本地化的字符串。</returns>
        public static string FindStringFromResource(Type resourceType, string key)
        {
            // Type.GetProperties returns public properties only, and the name must match key
            // exactly, including case.
            var propertyValue = resourceType
                .GetProperties().FirstOrDefault(p => p.Name == key);

            // GetValue with a null target reads a static property, as resource classes expose; a
            // missing key returns the key itself so the caller still has text to show, and a
            // property whose value is not a string makes the cast throw.
            return !Equals(propertyValue, null) ? (string) propertyValue.GetValue(null, null) : key;
        }

        /// <summary>
        ///     获取指定类型的特定属性的指定特性。
        /// </summary>
        /// <typeparam name="T">特性的类型。</typeparam>
        /// <param name="property">属性描述器。</param>
        /// <returns>特性对象。</returns>
        public static T GetAttribute<T>(MemberDescriptor property) where T : class
        {
            // A null descriptor yields null; otherwise the attribute collection is indexed by type
            // and anything that is not a T becomes null through the 'as' cast.
            return property?.Attributes[typeof(T)] as T;
        }

        /// <summary>
        ///     获取枚举项的描述文本。
        /// </summary>
        /// <param name="e">枚举项。</param>
        /// <returns>描述文本。</returns>
        public static string GetEnumDescription(Enum e)
        {
            #region Contracts

            //先检查参数是否正确
            if (e == null)
            {
                Logger.Error("Enum value cannot be null");
                throw new ArgumentNullException();
            }

            #endregion

            // Both start as the member name, so the name itself is the fallback when no
            // DescriptionAttribute exists.
            string enumValueName = e.ToString(), descriptionText = enumValueName;

            //获取DescriptionAttribute特性的集合
            var descriptionAttributes = e.GetType().GetField(enumValueName)?.GetCustomAttributes(false);

            // GetField finds nothing, and the plain name is returned, when ToString does not
            // produce a single member name, e.g. a combined flags value "A, B" or an undefined
            // value printed as "5".
            if (descriptionAttributes != null && descriptionAttributes.Length != 0)
            {
                // Only the first DescriptionAttribute on the member is used; other attributes on
                // the field are ignored.
                var descriptionAttr = descriptionAttributes.OfType<DescriptionAttribute>().FirstOrDefault();
                if (descriptionAttr != null)
                    descriptionText = descriptionAttr.Description;
            }
            return descriptionText;
        }

        /// <summary>
        ///     获取整数的高16位。
        /// </summary>
        /// <param name="number">整数。</param>
        /// <returns>高16位。</returns>
        public static ushort GetHigh16Bit(uint number)
        {
            // Masking then shifting right by 16 moves the upper word down: 0x12345678 gives
            // 0x1234.
            return (ushort) ((number & 0xFFFF0000) >> 16);
        }

        /// <summary>
        ///     获取整数的低16位。
        /// </summary>
        /// <param name="number">整数。</param>
        /// <returns>低16位。</returns>
        public static ushort GetLow16Bit(uint number)
        {
            // The mask keeps the lower word: 0x12345678 gives 0x5678.
            return (ushort) (number & 0x0000FFFF);
        }

        /// <summary>
        ///     获取一个64位正整数的高32位中的高16位。
        /// </summary>
        /// <param name="number">64位正整数。</param>
        /// <returns>高32位的高16位。</returns>
        public static ushort GetHigh32Bit2(ulong number)
        {
            // The number is written as 64 binary digits and the first 16 (bits 63 to 48) are
            // parsed back. Casting to long keeps the bit pattern, and Convert.ToString prints
            // negative longs in two's complement, so values above long.MaxValue still split by
            // bits. Example: 0x0001000200030004 gives 1.
            return number == 0
                ? (ushort)0
                : Convert.ToUInt16(Convert.ToString((long)number, 2).PadLeft(64, '0').Substring(0, 16), 2);
        }

        /// <summary>
        ///     获取一个64位正整数的高32位中的低16位。
        /// </summary>
        /// <param name="number">64位正整数。</param>
        /// <returns>高32位的低16位。</returns>
        public static ushort GetHigh32Bit1(ulong number)
        {
            // Characters 16 to 31 of the 64-digit binary string hold bits 47 to 32; for
            // 0x0001000200030004 this returns 2.
            return number == 0
                ? (ushort)0
                : Convert.ToUInt16(Convert.ToString((long)number, 2).PadLeft(64, '0').Substring(16, 16), 2);
        }

        /// <summary>
        ///     获取一个64位整数的低32位中的高16位。
        /// </summary>
        /// <param name="number">64位正整数。</param>
        /// <returns>低32位的高16位。</returns>
        public static ushort GetLow32Bit2(ulong number)
        {
            // Characters 32 to 47 hold bits 31 to 16; for 0x0001000200030004 this returns 3.
            return number == 0
                ? (ushort)0
                : Convert.ToUInt16(Convert.ToString((long)number, 2).PadLeft(64, '0').Substring(32, 16), 2);
        }

        /// <summary>
        ///     获取一个64位整数的低32位中的低16位。
        /// </summary>
        /// <param name="number">64位正整数。</param>
        /// <returns>低32位的低16位。</returns>
        public static ushort GetLow32Bit1(ulong number)
        {
            // The last 16 characters hold bits 15 to 0; for 0x0001000200030004 this returns 4.
            // Together the four getters undo CombineFour16BitsToUInt64.
            return number == 0
                ? (ushort)0
                : Convert.ToUInt16(Convert.ToString((long)number, 2).PadLeft(64, '0').Substring(48, 16), 2);
        }

        /// <summary>
        ///     获取数值在指定进制时的某个数字位上的数值。
        /// </summary>
        /// <param name="value">10进制下的数值。</param>
        /// <param name="index">索引。</param>
        /// <param name="toBase">进制基数。</param>
        /// <returns>10进制下的指定进制位上的数值。</returns>
        public static uint GetNumberBit(uint value, int index, int toBase)
        {
            // index counts digits from the least significant, starting at 0. Bases 2, 8 and 16 are
            // powers of two, so a digit is a fixed group of 1, 3 or 4 bits picked by shift and
            // mask; base 10 needs division.
            switch (toBase)
            {
                case 2:
                    // Example: value 6 (binary 110) with index 1 gives 1.
                    return (value >> index) & 1u;

                case 8:
                    // Example: octal 754 (492) with index 1 shifts by 3 and masks 0b111, giving 5.
                    return (value >> (index * 3)) & 0b111u;

                case 10:
                    // Dividing by 10 index times drops the lower digits: 1234 with index 1 becomes
                    // 123, and 123 % 10 gives 3. An index beyond the digit count yields 0.
                    while (index-- > 0)
                        value /= 10;
                    return value % 10;

                case 16:
                    // Example: 0x1234 with index 2 shifts by 8 and masks 0xF, giving 2.
                    return (value >> (index * 4)) & 0b1111u;
                
                // Any other base is logged and rejected; SetNumberBit depends on this as well,
                // since it calls this method before changing anything.
                default:
                    Logger.Error("toBase {0} must be 2, 8, 10 or 16.", toBase);
                    throw new ArgumentOutOfRangeException(nameof(toBase));
            }
        }

        /// <summary>
        ///     获取类型的属性的描述。
        /// </summary>
        /// <param name="type">类型。</param>
        /// <param name="propertyName">属性名。</param>
        /// <returns>属性的描述。</returns>
        public static PropertyDescriptor GetProperty(Type type, string propertyName)
        {
            // Find is called with ignoreCase true, so "controlmode" also matches a property named
            // ControlMode; the result is null when no property has that name.
            return TypeDescriptor.GetProperties(type).Find(propertyName, true);
        }

        /// <summary>
        ///     设置类型的属性的特性的私有字段的值。
        /// </summary>
        /// <typeparam name="T">特性的类型。</typeparam>
        /// <param name="type">类型。</param>
        /// <param name="propertyName">属性名。</param>
        /// <param name="privateFieldName">私有字段名。</param>
        /// <param name="value">私有字段的值。</param>
        public static void SetPropertyAttribute<T>(Type type, string propertyName, string privateFieldName, object value)
            where T : Attribute
        {
            if (Equals(type, null))
                throw new NullReferenceException($"Parameter \"{nameof(type)}\" cannot be null.");

            // An unknown property name gives a null descriptor, which GetAttribute turns into
            // null, so the whole call then does nothing.
            var attribute = GetAttribute<T>(GetProperty(type, propertyName));
            // The change is made on the attribute object TypeDescriptor returned, by writing its
            // non-public field through SetField; a field name that does not exist is silently
            // ignored there.
            if (!Equals(attribute, null))
                SetField(attribute, privateFieldName, value);
        }

        /// <summary>
        ///     异步方式打开窗口。
        /// </summary>
        /// <returns>包含窗口对话框结果的异步任务。</returns>
        public static async Task<bool?> OpenWindow<T>() where T : Window, new()
        {
            // The window is built and shown on the application's dispatcher thread, where WPF
            // windows have to live; awaiting the operation hands the dialog result back to the
            // caller.
            return await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Setting MainWindow as owner keeps the dialog above the main window; the new()
                // constraint guarantees the parameterless constructor used here.
                var window = new T { Owner = Application.Current.MainWindow };

                try
                {
                    window.InvalidateVisual();
                    window.UpdateLayout();

                    // ShowDialog returns only when the window closes; its result may be true,
                    // false or null.
                    return window.ShowDialog();
                }
                catch
                {
                    // Any exception while laying out or showing the window is reported as false,
                    // the same as a cancelled dialog.
                    return false;
                }
            });
        }

        /// <summary>
        ///     设置对象的指定私有字段为指定数值。
        /// </summary>
        /// <param name="obj">对象。</param>
        /// <param name="fieldName">字段名。</param>
        /// <param name="value">值。</param>
        public static void SetField(object obj, string fieldName, object value)
        {
            // Only non-public instance fields declared on the object's runtime type are searched,
            // not private fields of its base classes; if none matches, nothing is set. A null obj
            // throws here.
            obj.GetType()
                .GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance)?
                .SetValue(obj, value);
        }

        /// <summary>
        ///     设置整数的高16位。
        /// </summary>
        /// <param name="number">整数。</param>
        /// <param name="high16Bit">高16位的数值。</param>
        public static int SetHigh16Bit(uint number, ushort high16Bit)
        {
            // Keeps the low word of number and substitutes the high word, returning an int:
            // 0x00005678 with 0xABCD gives 0xABCD5678, which as int is negative.
            return CombineTwo16Bits(high16Bit, GetLow16Bit(number));
        }

        /// <summary>
        ///     设置整数的低16位。
        /// </summary>
        /// <param name="number">整数。</param>
        /// <param name="low16Bit">低16位的数值。</param>
        public static int SetLow16Bit(uint number, ushort low16Bit)
        {
            // Keeps the high word and replaces the low one: 0x12340000 with 0x00FF gives
            // 0x123400FF.
            return CombineTwo16Bits(GetHigh16Bit(number), low16Bit);
        }

        /// <summary>
        ///     设置数值在指定进制时的某个数字位上的数值。
        /// </summary>
        /// <param name="value">10进制下的数值。</param>
        /// <param name="index">索引。</param>
        /// <param name="bitValue">对应进制数字位上的数值。</param>
        /// <param name="toBase">进制基数。</param>
        public static void SetNumberBit(ref uint value, int index, uint bitValue, int toBase)
        {
            // bitValue is first reduced to its lowest digit in the target base, so it cannot spill
            // into neighbouring digits: 0x1F in base 16 becomes 0xF. This call also throws for an
            // unsupported base before value is touched.
            bitValue = GetNumberBit(bitValue, 0, toBase);

            switch (toBase)
            {
                case 2:
                    // Clear then set: the mask 1 << index is inverted to zero the old bit, then
                    // the new bit is ORed in. Example: value 0b1010, index 0, bitValue 1 gives
                    // 0b1011.
                    uint x = 1;
                    x <<= index;
                    x = ~x;
                    value = value & x;
                    bitValue <<= index;
                    value = value | bitValue;
                    break;

                case 8:
                    // Same clear-then-set with a 3-bit mask: octal 754 with index 1 and bitValue 2
                    // gives octal 724.
                    x = 0b111U;
                    x <<= index * 3;
                    x = ~x;
                    value = value & x;
                    bitValue <<= index * 3;
                    value = value | bitValue;
                    break;

                case 10:
                    // high keeps the digits above index: 1234 with index 1 gives floor(1234 / 100)
                    // * 100 = 1200.
                    var high = (uint)(Math.Floor(value / Math.Pow(10, index + 1)) * Math.Pow(10, index + 1));
                    // low keeps the digits below index: 1234 % 10 = 4.
                    var low = (uint)(value % Math.Pow(10, index));
                    // The new digit is placed at its power of ten between them: setting digit 1 of
                    // 1234 to 7 gives 1200 + 7 * 10 + 4 = 1274.
                    value = high + bitValue * (uint)Math.Pow(10, index) + low;
                    break;

                case 16:
                    // Same clear-then-set with a 4-bit mask: 0x1234 with index 2 and bitValue 0xA
                    // gives 0x1A34.
                    x = 0b1111U;
                    x <<= index*4;
                    x = ~x;
                    value = value & x;
                    bitValue <<= index*4;
                    value = value | bitValue;
                    break;

                default:
                    Logger.Error("toBase {0} must be 2, 8, 10 or 16.", toBase);
                    throw new ArgumentOutOfRangeException(nameof(toBase));
            }
        }

        /// <summary>
        ///     将对象序列化为Xml文件。
        /// </summary>
        /// <param name="instance">对象。</param>
        /// <param name="path">文件路径。</param>
        public static void SerializeObjectToXml(object instance, string path)
        {
            try
            {
                // StreamWriter creates or overwrites path; the serializer is built for the runtime
                // type of instance, so a null instance fails here and is reported like any other
                // failure.
                TextWriter textWriter = new StreamWriter(path);
                var serializer = new XmlSerializer(instance.GetType());
                serializer.Serialize(textWriter, instance);

                textWriter.Close();
            }
            catch (Exception e)
            {
                // Every failure (I/O, serialization, null instance) is logged with the object and
                // path and rethrown as InvalidOperationException with the original as
                // InnerException.
                Logger.Error(e, "Failed to serialize object {0} to file {1}", instance, path);
                throw new InvalidOperationException("Failed to serialize.", e);
            }
        }

        /// <summary>
        ///     将Xml文件反序列化为对象。
        /// </summary>
        /// <typeparam name="T">对象的类型。</typeparam>
        /// <param name="path">Xml文件路径。</param>
        /// <returns>反序列化后的对象。</returns>
        public static T DeserializeXmlFileToObject<T>(string path) where T : class
        {
            try
            {
                // The file must already exist; FileMode.Open throws otherwise and the catch below
                // wraps that error.
                var fileStreamReader = new FileStream(path, FileMode.Open, FileAccess.Read);
                var serializer = new XmlSerializer(typeof(T));
                var deserializedObject = serializer.Deserialize(fileStreamReader);

                fileStreamReader.Close();

                // The serializer was built for typeof(T); the 'as' cast gives the result the
                // declared return type.
                return deserializedObject as T;
            }
            catch (Exception e)
            {
                // Failures are logged with the path and target type and rethrown as
                // InvalidOperationException with the original as InnerException.
                Logger.Error(e, "Failed to deserialize {0} to type {1}", path, typeof(T));
                throw new InvalidOperationException("Failed to deserialize.", e);
            }
        }

        /// <summary>
        ///     修整电机的型号名。
        /// </summary>
        /// <param name="motorName">未修整的电机型号名。</param>
        /// <returns>完成修整的电机型号名。</returns>
        public static string TrimMotorName(string motorName)
        {
            // Null and empty names both become an empty string.
            if (string.IsNullOrEmpty(motorName))
                return string.Empty;

            var trimmedName = new StringBuilder();
            var builder = new List<string>();

            // The name is split into one-character strings so each can be tested by the regex
            // below.
            motorName.ToCharArray().ForEach(c => builder.Add(c.ToString()));
            // Any character that is not an ASCII letter, ASCII digit, '-', '_' or whitespace
            // becomes '_', so the length never changes: "AB/12*X" gives "AB_12_X".
            builder.ForEach(s =>
                trimmedName.Append(
                    Regex.IsMatch(s, @"[a-zA-Z]|\-|_|[0-9]|\s")
                        ? s
                        : "_"));

            return trimmedName.ToString();
        }

        /// <summary>
        ///     获取当前应用程序集所在的文件夹。
        /// </summary>
        /// <returns>文件夹的绝对路径。</returns>
        public static string GetCurrentDirectory()
        {
            // CodeBase is a file URI for the assembly's location, so the result is the folder of
            // this assembly, not the process's working directory.
            var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);

            // AbsolutePath keeps percent escapes such as %20, so it is unescaped before taking the
            // directory name.
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        /// <summary>
        ///     获取DSP的版本号，经过格式化。
        /// </summary>
        /// <returns>格式化的版本号。</returns>
        public static async Task<string> GetFormattedDspVersionAsync()
        {
            try
            {
                // Reads address 0x090E on axis 0, prints it as lower-case hex, pads to four digits
                // and inserts a dot after two: 0x0123 becomes "123", "0123", "01.23". Any read or
                // format failure yields "??".
                return string.Format("{0:x}", await Instances.Adapter.ReadAsync(0x090E, 0))
                    .PadLeft(4, '0')
                    .Insert(2, ".");
            }
            catch
            {
                return "??";
            }
        }

        /// <summary>
        ///     获取CPLD的版本号，经过格式化。
        /// </summary>
        /// <returns>格式化的版本号。</returns>
        public static async Task<string> GetFormattedCpldVersionAsync()
        {
            try
            {
                // Address 0x090F on axis 0 is printed in decimal rather than hex.
                var versionString = string.Format("{0:D}", await Instances.Adapter.ReadAsync(0x090F, 0));
                // The "V" prefix is added only when the text starts with a digit.
                var prefix = int.TryParse(versionString.Substring(0, 1), out _) ? "V" : string.Empty;

                // Padded to three digits with a dot after the first: 123 gives "V1.23", 5 gives
                // "V0.05".
                return prefix + versionString.PadLeft(3, '0').Insert(1, ".");
            }
            catch
            {
                return "??";
            }
        }

        public static bool JudgeIfDataIsReady(uint value)
        {
            uint firstBit;

            // On a device whose IsETSorEDS flag is set, readiness means bit 1 set with bit 0
            // clear: 0b10 is ready, 0b11 is not.
            if (Instances.CurrentDevice.IsETSorEDS)
            {
                var secondBit = GetNumberBit(value, 1, 2);
                firstBit = GetNumberBit(value, 0, 2);

                return secondBit == 1 && firstBit == 0;
            }

            // For any other device the same test uses bits 15 and 14: 0x8000 is ready, 0xC000 and
            // 0x4000 are not.
            var thirdBit = GetNumberBit(value, 15, 2);
            firstBit = GetNumberBit(value, 14, 2);

            return thirdBit == 1 && firstBit == 0;
        }

        public static string GenerateDefaultDataFileName(
            string info,
            string motorName = "",
            string servoName = "")
        {
            // Null names become empty, and any '?' is removed, since '?' is not allowed in Windows
            // file names.
            motorName = motorName ?? "";

            if (motorName.Contains("?"))
                motorName = motorName.Replace("?", "");

            servoName = servoName ?? "";

            if (servoName.Contains("?"))
                servoName = servoName.Replace("?", "");

            // The time uses '-' instead of ':' for the same reason. Parts are joined by single
            // spaces, so empty names leave doubled spaces; with info "Trace", servo "S1" and motor
            // "M?2" the result is the timestamp followed by " S1 M2 Trace". No extension is added.
            return $"{DateTime.Now:yyyy-MM-dd HH-mm-ss} {servoName} {motorName} {info}";
        }

        /// <summary>
        ///     获取指定的两位的二进制数。
        /// </summary>        
        public static int GetTwoBinaryBits(int value, int highBitIndex, int lowBitIndex)
        {
            // Both bits are read with GetNumberBit in base 2; the int is reinterpreted as uint so
            // negative values keep their bits.
            var firstBit = GetNumberBit((uint)value, highBitIndex, 2);
            var secondBit = GetNumberBit((uint)value, lowBitIndex, 2);

            // highBitIndex supplies the 2s place and lowBitIndex the 1s: for 0b1010 with indexes 3
            // and 1 the result is 1 * 2 + 1 = 3. The indexes need not be adjacent.
            return (int)firstBit * 2 + (int)secondBit;
        }

        /// <summary>
        ///     通过资源管理器打开指定文件所在的目录。
        /// </summary>
        /// <param name="path">文件的路径。</param>
        public static void OpenContainingFolder(string path)
        {
        }

        /// <summary>
        ///     获取指定系列的驱动器的配置文件的绝对路径。
        /// </summary>
        /// <param name="servoSeries">驱动器的系列。</param>
        /// <returns>配置文件的绝对路径。</returns>
        public static string GetServoConfigurationPath(ServoSeries? servoSeries)
        {
            // The file is looked for in a Configurations folder beside this assembly and named
            // after the series' enum text plus ".xml"; a null series gives the bare name ".xml".
            var configPath = Path.Combine(GetCurrentDirectory(), "Configurations",
                $@"{servoSeries}.xml");

            // Null, not a path, is returned when the file is missing, so callers must check before
            // loading.
            return !File.Exists(configPath) ? null : configPath;
        }

        /// <summary>
        ///     将类似于#ff0000ff的十六进制颜色序列，而ARGB的取值需要是00-ff,转为Color
        /// </summary>
        /// <param name="colorNumber">待转换的十六进制颜色</param>
        public static Color StringToColor(string colorNumber)
        {
            // The pattern is a '#' followed by eight letters or digits, looked for anywhere in the
            // string; the parts below are then taken from fixed offsets 1, 3, 5 and 7 as alpha,
            // red, green and blue. Example: "#80FF0000" gives red at alpha 128.
            if (Regex.Match(colorNumber, "#(([0-9]|[a-z]|[A-Z]){2}){4}").Success)
            {
                var a = Convert.ToByte(colorNumber.Substring(1, 2), 16);
                var r = Convert.ToByte(colorNumber.Substring(3, 2), 16);
                var g = Convert.ToByte(colorNumber.Substring(5, 2), 16);
                var b = Convert.ToByte(colorNumber.Substring(7, 2), 16);

                return Color.FromArgb(a, r, g, b);
            }

            // Text without that pattern falls back to Tomato rather than throwing; a null string
            // still throws in Regex.Match.
            return Colors.Tomato;
        }

        /// <summary>
        /// 去除所有驱动器版本传递过来的参数数组元素内部非必要的空格
        /// </summary>
        /// <param name="dataLines">数值片段.</param>
        public static void TrimDataLine(string[] dataLines)
        {
            // The array itself may not be null; the message string is passed as the parameter
            // name.
            if (Equals(dataLines, null))
                throw new ArgumentNullException("Parameter is null.");

            for (var i = 0; i < dataLines.Length; i++)
            {
                // Elements are trimmed in place in the caller's array; only leading and trailing
                // whitespace is removed, and a null element throws.
                dataLines[i] = dataLines[i].Trim();
            }
        }

        /// <summary>
        ///     获取当前伺服的控制模式。
        /// </summary>
        /// <param name="controlModeEnumItems">所有控制模式的集合。</param>
        /// <param name="axisNumber">轴号：单轴驱动器为0；多轴驱动器的1轴为0，2轴为1，以此类推。</param>
        /// <returns>当前伺服的控制模式。</returns>
        public static async Task<ControlMode> GetControlModeAsync(
            ObservableCollection<EnumItem> controlModeEnumItems,
            uint axisNumber)
        {
            #region 由使用当前伺服的地址解析当前伺服的控制模式名

            // Address and BitNumber come from the current device's configuration; BitNumber is
            // used below as a hex digit index within the word read from Address.
            var primaryAddress = Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ControlMode_ControlModeCommand.Address;
            var secondaryAddress = Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ControlMode_ControlModeCommand.BitNumber;
            
            int temp;
            try
            {
                // Only I/O errors are logged here before being rethrown; other exceptions from the
                // adapter pass through unlogged.
                temp = await Instances.Adapter.ReadAsync(primaryAddress, axisNumber);
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read control mode from address {0}.", primaryAddress);
                throw;
            }

            // The register is read before this check, so a missing digit index shows up only after
            // a successful read, and is reported as IOException.
            if (!secondaryAddress.HasValue)
            {
                Logger.Error(@"Control mode address bit number is null.");
                throw new IOException();
            }

            // Example: a read value of 0x0230 with BitNumber 1 gives digit 3, the raw control mode
            // value.
            var currentControlModeValue = GetNumberBit((uint)temp, (int)secondaryAddress.Value, 16);
            // The raw value is matched against the Value of the supplied options (such as those
            // built by GetPn005S1ValueItems) to get the option's text name.
            var currentControlModeName = ControlModeValueToName(currentControlModeValue, controlModeEnumItems);

            #endregion

            #region 由伺服控制模式名获取现有的枚举项

            // The text name is normalized and compared with the localizable names on the
            // ControlMode members, giving a boxed member or null.
            var controlMode = NameToControlModeEnumItem(currentControlModeName);

            if (controlMode == null)
            {
                Logger.Error(@"The control mode [{0}] {1} is not supported.", currentControlModeValue,
                    currentControlModeName);
                throw new NotSupportedException(nameof(ControlMode));
            }

            #endregion

            // The non-null result is a boxed ControlMode field value, so the unboxing cast
            // succeeds.
            return (ControlMode) controlMode;
        }

        /// <summary>
        /// 去除Xml文件中的特殊符号，并修复无法解析的名称行。
        /// </summary>
        /// <param name="filePath"> xml文件的完整路径（类似文件MotorDataBase.xml）.</param>
        public static void ChangeXmlMessyCode(string filePath)
        {
            // Every "&...;" sequence is deleted, not decoded, standard ones like "&amp;" included.
            // The lazy match stops at the first ';', so "A&amp;B" gives "AB".
            string[] readText = File.ReadAllLines(filePath);
            string[] writeText = new string[readText.Length];
            //匹配符合Xml标准的特殊符号
            string pattern = @"&.*?;";
            for (int i = 0; i < readText.Length; i++)
            {
                writeText[i] = Regex.Replace(readText[i], pattern, "");
            }
            File.WriteAllLines(filePath, writeText);
            // The file is reopened after rewriting to check that the cleaned text now parses as
            // XML.
            using (var fs = File.OpenRead(filePath))
            {
                // XmlResolver is null so loading resolves no external DTDs or entities.
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                try
                {
                    // Success leaves the file as written above; at most one parse error is handled
                    // per call.
                    doc.Load(fs);
                }
                catch (XmlException ex)
                {
                    // The stream opened by File.OpenRead shares only read access, so it is closed
                    // before the file is rewritten below.
                    fs.Close();
                    var list = File.ReadAllLines(filePath);
                    // XmlException.LineNumber is 1-based, hence the -1 to index the line array.
                    var str = list[ex.LineNumber-1];
                    string label;
                    // Only a broken Name or MotorNames line is repaired; "<Name" also matches any
                    // tag whose name starts with Name.
                    if (str.Contains("<Name"))
                    {
                        label = "Name";
                    }
                    else if(str.Contains("<MotorNames"))
                    {
                        label = "MotorNames";
                    }
                    else
                    {
                        // Any other broken line leaves the file with only the entity removal
                        // applied.
                        return;
                    }
                    // The whole line is replaced by a tab-indented element of the same label
                    // holding "__", discarding its original content and any other tags on that
                    // line. A later error further down stays until the method runs again.
                    list[ex.LineNumber-1] = $"\t<{label}>__</{label}>";
                    File.WriteAllLines(filePath, list);
                }
            }
        }

        /// <summary>
        ///     获取控制模式地址对应的值所对应的控制模式的本地化的名称。
        /// </summary>
        /// <param name="controlModeValue">控制模式地址对应的值。</param>
        /// <param name="controlModeItems">控制模式集合。</param>
        /// <returns>控制模式的本地化的名称。</returns>
        private static string ControlModeValueToName(
            uint controlModeValue,
            ObservableCollection<EnumItem> controlModeItems)
        {
            // The first option whose Value equals the raw value wins; null when none match.
            var controlMode = controlModeItems.FirstOrDefault(c => c.Value == controlModeValue);

            return controlMode?.Name;
        }

        /// <summary>
        ///     由指定的当前伺服的控制模式名获取枚举项。
        /// </summary>
        /// <param name="currentControlModeName">当前伺服的控制模式名。</param>
        /// <returns>枚举项。</returns>
        private static object NameToControlModeEnumItem(string currentControlModeName)
        {
            #region 修整现有枚举项的名称

            // Normalizes the current name, then replaces 推力 with 扭矩 so a name that uses the first
            // term matches the enum member labelled with the second.
            var currentControlModeNameTrimmed = TrimControlModeName(currentControlModeName)
                .Replace("推力", "扭矩");

            #endregion

            #region 遍历查找当前控制模式的枚举项

            object controlMode = null;
            // GetFields returns the enum's public fields: its members and also the instance field
            // holding the underlying value, which has no LocalizableEnumNameAttribute.
            foreach (var fieldInfo in typeof(ControlMode).GetFields())
            {
                // 获取字段Name特性以获取控制模式名称
                var fieldNameAttribute = fieldInfo
                    .GetCustomAttributes(typeof(Attributes.LocalizableEnumNameAttribute), false)
                    .FirstOrDefault() as Attributes.LocalizableEnumNameAttribute;
                // Fields lacking the attribute normalize to null and never equal a non-null name,
                // so they are skipped.
                if (TrimControlModeName(fieldNameAttribute?.Name) != currentControlModeNameTrimmed) continue;

                // 获取字段值以获取控制模式枚举项
                controlMode = fieldInfo.GetValue(null);
                // The first member whose normalized name matches is taken; later matches are
                // ignored.
                break;
            }

            #endregion

            return controlMode;
        }

        /// <summary>
        ///     整理控制模式的名称字符串。
        /// </summary>
        /// <param name="info">控制模式的名称。</param>
        /// <returns>整理后的名称。</returns>
        private static string TrimControlModeName(string info)
        {
            // Null, empty or blank input is returned unchanged, so null flows back to the caller.
            if (string.IsNullOrWhiteSpace(info)) return info;

            // Trimming the ends and lowering the case makes the comparison case-insensitive.
            info = info.Trim().ToLower();

            // Spaces, ASCII and full-width brackets, commas and question marks, hyphens and arrows
            // are all stripped, so "Position (Pulse)" and "position-pulse" both become
            // "positionpulse".
            foreach (var item in new List<string>
            {
                " ", "(", ")", "（", "）", "→", "←", "-", ",", "，", "?", "？", "↔"
            })
            {
                info = info.Replace(item, "");
            }

            return info;
        }
    }
}
