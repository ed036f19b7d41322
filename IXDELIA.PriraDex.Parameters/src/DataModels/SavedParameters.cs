/*
 * Builds the objects saved for a servo's parameters and recipes, and writes parameter values as a
 * fixed binary table. CreateSavedParameters and CreateSavedRecipe copy parameters into
 * serializable containers tagged with servo number, motor, name and version 1. SaveBin turns each
 * stored address/value pair into an index/value record through toModel, then writes a 32-byte CRC
 * block, a 128-byte type name, a count with a value CRC, the records and an end marker, followed
 * by the JSON of the whole object. SaveCheck writes the same layout as a hex text report.
 * GettotalCrc must assemble the same bytes that getRowData writes after the first block.
 */
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Parameters.DataModels;
using IXDELIA.PriraDex.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// 需要保存的内容
    /// </summary>
    [XmlRootAttribute]
    public class SavedParameters
    {
        /// <summary>
        /// 当前版本号
        /// </summary>
        [JsonIgnore]
        private const int CurrentVersionNumber = 1;

        /// <summary>
        /// 参数的值列表
        /// </summary>
        [XmlArray]
        public List<ParameterValue> ParameterValues { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        [XmlElement]
        public ServoNumber ServoNumber { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [XmlElement]
        public int VersionNumber { get; set; }

        /// <summary>
        /// 电机
        /// </summary>
        [XmlElement]
        public Motor Motor { get; set; }

        /// <summary>
        /// 伺服名字
        /// </summary>
        [XmlElement]
        public string ServoName { get; set; }

        /// <summary>
        /// Create.
        /// </summary>
        /// <param name="servoNumber">Servo number.</param>
        /// <param name="motor">Motor.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="servoName">Servo name.</param>
        /// <returns>The save parameters.</returns>
        public static SavedParameters CreateSavedParameters(ServoNumber servoNumber,Motor motor, IEnumerable<Parameter> parameters, string servoName)
        {
            List<ParameterValue> list = new List<ParameterValue>();
            foreach (var p in parameters)
            {
                // Only parameters with no SubNo that also carry an EditValue are saved;
                // sub-numbered and unedited ones are skipped, and empty input yields an empty
                // list.
                if (p.SubNo == null)
                {
                    if (p.EditValue != null)
                        list.Add(new ParameterValue()
                        {
                            Address = p.Address,
                            Value = p.EditValue.Value
                        });
                }
            }

            return new SavedParameters()
            {
                ServoName = servoName,
                ServoNumber = servoNumber,
                Motor = motor,
                VersionNumber = CurrentVersionNumber,
                ParameterValues = list
            };
        }
    }

    /// <summary>
    /// 共用参数配方对象.
    /// </summary>
    [XmlRoot]
    public class SavedRecipe
    {
        /// <summary>
        /// The current version number.
        /// </summary>
        [JsonIgnore]
        private const int CurrentVersionNumber = 1;

        /// <summary>
        /// Gets or sets the parameter recipes.
        /// </summary>
        /// <value>The parameter recipes.</value>
        public List<ParameterRecipe> ParameterRecipes { get; set; }

        /// <summary>
        /// Gets or sets the servo number.
        /// </summary>
        /// <value>The servo number.</value>
        [XmlElement]
        public ServoNumber ServoNumber { get; set; }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        /// <value>The version number.</value>
        [XmlElement]
        public int VersionNumber { get; set; }

        /// <summary>
        /// Gets or sets the motor.
        /// </summary>
        /// <value>The motor.</value>
        [XmlElement]
        public Motor Motor { get; set; }

        /// <summary>
        /// Gets or sets the name of the servo.
        /// </summary>
        /// <value>The name of the servo.</value>
        [XmlElement]
        public string ServoName { get; set; }

        /// <summary>
        /// Create.
        /// </summary>
        /// <param name="servoNumber">Servo number.</param>
        /// <param name="motor">Motor.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="servoName">Servo name.</param>
        /// <returns>The save parameters.</returns>
        public static SavedRecipe CreateSavedRecipe(ServoNumber servoNumber, Motor motor, IEnumerable<Parameter> parameters, string servoName)
        {
            List<ParameterRecipe> list = new List<ParameterRecipe>();
            foreach (var p in parameters)
            {
                // Unlike CreateSavedParameters, every parameter is recorded, sub-numbered ones
                // included, with its address, recipe flag and SubNo, in enumeration order.
                list.Add(new ParameterRecipe()
                {
                    Address = p.Address,
                    InRecipe = p.IsInRecipe,
                    SubNo = p.SubNo
                });
            }

            return new SavedRecipe()
            {
                ServoName = servoName,
                ServoNumber = servoNumber,
                Motor = motor,
                VersionNumber = CurrentVersionNumber,
                ParameterRecipes = list
            };
        }
    }

    /// <summary>
    /// ParameterValue扩展到二进制文件中.
    /// </summary>
    public static class SaveParametersEx
    {
        /// <summary>
        /// One table record derived from a ParameterValue: Address is kept, Pn and Index are
        /// computed from it, and Value is the int written after the index.
        /// </summary>
        internal class Model
        {
            /// <summary>
            /// 地址
            /// </summary>
            public int Address { get; set; }

            /// <summary>
            /// PnParameterNumber
            /// </summary>
            public int Pn { get; set; }

            /// <summary>
            /// Index
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// 值
            /// </summary>
            public int Value { get; set; }
        }

        private static Model toModel(ParameterValue value)
        {
            Model m = new Model
            {
                Address = value.Address
            };
            // Integer division truncates toward zero: address 500 gives Pn 2 and Index 12646,
            // address 501 also gives Pn 2, and address 495 gives Pn 0 because -1/2 is 0.
            m.Pn = (m.Address - 496) / 2;
            // Index is later written as a 16-bit value, so it fits only while Pn is at most 20123;
            // larger results are cast down to Int16.
            m.Index = m.Pn + 12644;
            m.Value = (int)value.Value;
            return m;
        }

        /// <summary>
        /// 打印列表
        /// </summary>
        /// <param name="builder">输出内容的Builder对象</param>
        /// <param name="colmun">一行打印多少列</param>
        /// <param name="data">要打印的数据列表</param>
        /// <param name="isparameter">是否是参数</param>
        private static void AppendBuilder(StringBuilder builder, int colmun, byte[] data, bool isparameter = false)
        {
            for (int i = 0; i < data.Length; i++)
            {
                //如果不是第一个数据，并且数据个数达到colmun个，换行
                if (i > 0 && i % colmun == 0)
                {
                    // With isparameter set, the offsets i - 6 and i - 4 read back the row just
                    // finished as a 2-byte index followed by a 4-byte value, so the record area is
                    // printed with colmun 6; at i = 6 this reads the Int16 at offset 0 and the
                    // Int32 at offset 2.
                    if (isparameter)
                    {
                        builder.Append(string.Format("Index:{0} Value:{1}", BitConverter.ToInt16(data, i - 6), BitConverter.ToInt32(data, i - 4)));
                    }
                    builder.AppendLine();
                }
                //如果是第一个数据或者达到个数，打印前缀
                if ((i == 0 || (i % colmun) == 0) && isparameter)
                {
                    // Row labels count from 1: with colmun 6, i = 12 prints Parameter[3]: padded
                    // to 15 characters.
                    builder.Append(string.Format("Parameter[{0}]:", i / colmun + 1).PadRight(15, ' '));
                }
                //打印16进制数据
                builder.Append(Convert.ToString(data[i], 16).PadLeft(2, '0').ToUpper() + "  ");
            }
            // Each byte was printed as two upper-case hex digits and two spaces, so 10 becomes 0A;
            // the two line breaks leave a blank line before the next part's heading.
            builder.AppendLine();
            builder.AppendLine();
        }

        //定义文件类型
        static string FileTypeName = "IXDELIA_PARA_TABLE_Vxxx_Bxx";

        /// <summary>
        /// 保存为可视化的二进制文件
        /// </summary>
        /// <returns>The check.</returns>
        /// <param name="sp">Sp.</param>
        /// <param name="filePath">File path.</param>
        public static bool SaveCheck(this SavedParameters sp, String filePath)
        {
            // A null ParameterValues makes Select throw before anything is written; SaveCheck has
            // no catch, so this and File.WriteAllText failures reach the caller, unlike in
            // SaveBin.
            List<Model> list = sp.ParameterValues.Select(toModel).ToList();
            int totalcrc = GettotalCrc(list);
            int valcrc = GetValCrc(list);
            StringBuilder builder = new StringBuilder();
            totalcrc = GettotalCrc(list);

            //part1
            builder.AppendLine(string.Format("Part1(总校验和):{0}", totalcrc));
            List<byte> alltotalcrc = new List<byte>();
            // The 4-byte CRC is followed by 28 bytes of 0xFF to fill the 32-byte block, as
            // getRowData does.
            AppendBytes(alltotalcrc, BitConverter.GetBytes(totalcrc), 32);
            AppendBuilder(builder, 16, alltotalcrc.ToArray());

            //part2
            builder.AppendLine("Part2(文件类型名)://" + FileTypeName);
            List<byte> allfiletype = new List<byte>();
            // The 27-character name plus 101 bytes of 0xFF fills the 128-byte block.
            AppendString(allfiletype, FileTypeName, 128);
            AppendBuilder(builder, 16, allfiletype.ToArray());

            //part3
            valcrc = GetValCrc(list);
            builder.AppendLine(string.Format("Part3(参数数量与值校验和)://参数个数:{0},校验和:{1}", list.Count, valcrc));
            List<byte> all3 = new List<byte>();
            // The count is cast to Int16, so it is exact only up to 32767 values; together with
            // the 4-byte value CRC it forms one 6-byte row.
            Int16 count = (Int16)list.Count;
            all3.AddRange(BitConverter.GetBytes(count));
            all3.AddRange(BitConverter.GetBytes(valcrc));
            AppendBuilder(builder, 6, all3.ToArray());

            //part4
            builder.AppendLine("Part4(参数区):");
            List<byte> valueRowdata = new List<byte>();
            foreach (Model model in list)
            {
                valueRowdata.AddRange(BitConverter.GetBytes((Int16)model.Index));
                valueRowdata.AddRange(BitConverter.GetBytes(model.Value));
            }
            AppendBuilder(builder, 6, valueRowdata.ToArray(), true);

            //part5
            builder.AppendLine("Part5(结束区):");
            List<byte> lastrowdata = new List<byte>();
            // The end marker is the Int16 771 followed by four 0xFF bytes from UInt32.MaxValue,
            // the same 6-byte shape as a record.
            lastrowdata.AddRange(BitConverter.GetBytes((Int16)771));
            lastrowdata.AddRange(BitConverter.GetBytes(UInt32.MaxValue));
            AppendBuilder(builder, 6, lastrowdata.ToArray());

            //part6
            builder.AppendLine("Part6(全部数据):");
            var rowdata1 = getRowData(sp);
            // Part6 prints, in rows of 20, the same table bytes that SaveBin writes, without the
            // JSON that SaveBin appends after them.
            AppendBuilder(builder, 20, rowdata1);

            var check_content = builder.ToString();
            File.WriteAllText(filePath, check_content);
            Xceed.Wpf.Toolkit.MessageBox.Show("Success!");
            // The method only ever returns true; failures surface as exceptions instead.
            return true;
        }

        /// <summary>
        /// 获取要保存的二进制数据
        /// </summary>
        /// <returns>The row data.</returns>
        /// <param name="sp">Sp.</param>
        private static byte[] getRowData(SavedParameters sp)
        {
            //获取Crc校验码，我们调试用的是Crc32
            List<byte> rowdata = new List<byte>();

            //part1 Crc校验码
            List<Model> list = sp.ParameterValues.Select(toModel).ToList();
            // The CRC stored in the first block is computed by GettotalCrc over parts two to five,
            // so it does not cover itself; any change to the layout below must be repeated there.
            int totalcrc = GettotalCrc(list);
            int valcrc = GetValCrc(list);
            AppendBytes(rowdata, BitConverter.GetBytes(totalcrc), 32);

            //part2 文件类型名
            AppendString(rowdata, FileTypeName, 128);

            //part3 参数个数与值校验和
            Int16 count = (Int16)sp.ParameterValues.Count;
            // BitConverter writes in the machine's byte order, little-endian on x86 and x64, and
            // every multi-byte field in the file follows it.
            rowdata.AddRange(BitConverter.GetBytes(count));
            rowdata.AddRange(BitConverter.GetBytes(valcrc));

            //part4参数区
            foreach (Model model in list)
            {
                rowdata.AddRange(BitConverter.GetBytes((Int16)model.Index));
                rowdata.AddRange(BitConverter.GetBytes(model.Value));
            }

            //part5 结束区
            rowdata.AddRange(BitConverter.GetBytes((Int16)771));
            rowdata.AddRange(BitConverter.GetBytes(UInt32.MaxValue));
            return rowdata.ToArray();

        }

        /// <summary>
        /// 保存为二进制文件
        /// </summary>
        /// <returns>是否成功</returns>
        /// <param name="sp">Sp.</param>
        /// <param name="filePath">保存的文件路径</param>
        public static bool SaveBin(this SavedParameters sp, String filePath)
        {
            try
            {
                // The JSON copy of sp starts right after the 172 + 6n table bytes. It is written as
                // UTF-8, so non-ASCII characters, such as Chinese in ServoName, are kept.
                List<byte> rowdata = new List<byte>(getRowData(sp));
                //在二进制文件的后面追加了sp的Json结构，用来在加载二进制文件的时候可以使用反序列化来加载。
                rowdata.AddRange(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(sp)));
                // File.WriteAllBytes creates or overwrites filePath; any exception from building,
                // serializing or writing is shown in a message box and reported as false.
                File.WriteAllBytes(filePath, rowdata.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("保存二进制文件错误:"+ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Gets the value crc.
        /// </summary>
        /// <returns>The value crc.</returns>
        /// <param name="list">List.</param>
        private static int GetValCrc(List<Model> list)
        {
            List<byte> list_valoumn = new List<byte>();
            foreach (Model model in list)
            {
                list_valoumn.AddRange(BitConverter.GetBytes(model.Value));
            }
            // The value CRC covers only the 4-byte values in list order, not the indexes; an empty
            // list gives the CRC of no bytes, which is 0, and in the default unchecked context the
            // cast to int keeps all 32 bits, so CRCs at or above 2^31 come out negative but are
            // written back as the same four bytes.
            return (int)(Crc32.GetCrc32(list_valoumn.ToArray()));
        }

        /// <summary>
        /// Gets the total crc.
        /// </summary>
        /// <returns>The total crc.</returns>
        /// <param name="list">List.</param>
        private static int GettotalCrc(List<Model> list)
        {
            // Rebuilds parts two to five exactly as getRowData lays them out, starting from the
            // 128-byte name block, and returns their CRC-32 as an int.
            List<byte> rowdata = new List<byte>();
            AppendString(rowdata, FileTypeName, 128);
            Int16 count = (Int16)list.Count;
            rowdata.AddRange(BitConverter.GetBytes(count));
            rowdata.AddRange(BitConverter.GetBytes(GetValCrc(list)));
            foreach (Model model in list)
            {
                rowdata.AddRange(BitConverter.GetBytes((Int16)model.Index));
                rowdata.AddRange(BitConverter.GetBytes(model.Value));
            }
            rowdata.AddRange(BitConverter.GetBytes((Int16)771));
            rowdata.AddRange(BitConverter.GetBytes(UInt32.MaxValue));
            return (int)Crc32.GetCrc32(rowdata.ToArray());
        }

        /// <summary>
         /// 追加字符串命令
         /// </summary>
         /// <param name="rowdata"></param>
         /// <param name="str"></param>
         /// <param name="size"></param>
        private static void AppendString(List<byte> rowdata, String str, int size)
        {
            // Encoding.ASCII turns any non-ASCII character into '?'; a string of size bytes or
            // more is appended whole, so the block has a fixed width only for shorter strings.
            byte[] databyte = Encoding.ASCII.GetBytes(str);
            rowdata.AddRange(databyte);
            if (databyte.Length >= size)
                return;
            for (int i = 0; i < size - databyte.Length; i++)
            {
                rowdata.Add(0XFF);
            }
        }

        /// <summary>
        /// 追加字节命令
        /// </summary>
        /// <param name="rowdata"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        private static void AppendBytes(List<byte> rowdata, byte[] data, int size)
        {
            // Pads with 0xFF, not zeros, up to size; data of size bytes or more is kept whole.
            rowdata.AddRange(data);
            if (data.Length >= size)
                return;
            for (int i = 0; i < size - data.Length; i++)
            {
                rowdata.Add(0XFF);
            }
        }
    }
}
