/*
 * Reads a parameter workbook whose Chinese sheet (index 1) and English sheet (index 2) share row
 * numbers, and syncs each marked row into Parameter_E records and two language resource helpers.
 * StartProcess picks rows that have a filled cell, builds an ExcelParameterEntity from fixed
 * columns and passes it to ProcessRow. ProcessRow takes a sub-parameter's main code from the rows
 * above, turns codes, range and default into integers through FilterString and the Cal helpers,
 * then updates the matching record or inserts a new one. New Ids come from maxId, which
 * StartProcess seeds and inserts advance, so sqlClient and both XamlHelpers must be set before
 * StartProcess runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXDELIA.PriraDex.Models.DbEntities;
using Ixdelia.Db.Orm.Interfaces;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using static IXDELIA.PriraDex.Infrastructure.Upgrade.NPOIEx;

namespace IXDELIA.PriraDex.Infrastructure.Upgrade
{
    public class PnParameterProcesser
    {
        public ISql sqlClient { get; set; }
        private ISheet enSheet;
        private ISheet zhSheet;
        /// <summary>
        /// Gets each entity StartProcess builds; ProcessRow later fills in PrimaryNo and rewrites
        /// both descriptions on those same entities.
        /// </summary>
        private List<ExcelParameterEntity> addpns = new List<ExcelParameterEntity>();


        public string  FilePath { get; set; } = @"C:\项目\PriraDex\Waltz\Waltz参数列表20210326bak.xlsx";
        public string TablePrefix { get; set; } = "10_2";
        public bool PrintProcess { get; set; }
        public XamlHelper EnXamlHelper { get; set; }
        public XamlHelper ZhXamlHelper { get; set; }
        /// <summary>
        /// Holds the highest Id in use; each insert pre-increments it, so if the table's maximum is
        /// 120 the first new record gets 121 and the next 122.
        /// </summary>
        private int maxId;
        public void StartProcess()
        {
            var pns1 = sqlClient.FindAll<Parameter_E>();
            // Must come before any row is processed, because ProcessRow's inserts take their Ids
            // from maxId.
            maxId = (int)pns1.Max(s => s.Id);
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                IWorkbook xssfworkbook = new XSSFWorkbook(fs);
                enSheet = xssfworkbook.GetSheetAt(2);
                zhSheet = xssfworkbook.GetSheetAt(1);
                List<Tuple<IRow, byte[], ExcelParameterEntity>> modifyValue = new List<Tuple<IRow, byte[], ExcelParameterEntity>>();
                // Skips the header row and uses one row number to read both sheets, so the two
                // sheets must list the same parameters in the same order.
                for (int row = zhSheet.FirstRowNum + 1; row <= enSheet.LastRowNum; row++)
                {
                    IRow enRow = enSheet.GetRow(row);
                    IRow zhRow = zhSheet.GetRow(row);
                    if (zhRow == null)
                    {
                        continue;
                    }
                    // A first-column value of "end" ends the whole import, and returning from
                    // inside the using block still closes the file stream.
                    if (NPOIEx.GetStringValue(zhRow.GetCell(0)) == "end")
                    {
                        return;
                    }
                    for (int column = 0; column < zhRow.LastCellNum; column++)
                    {
                        ICell cell = zhRow.GetCell(column);
                        if (cell != null)
                        {
                            // A row is chosen when any of its cells has a fill pattern; the break
                            // below means a row with several filled cells is handled only once.
                            if (cell.CellStyle.FillPattern != FillPattern.NoFill)
                            {
                                var calor = cell.CellStyle.FillForegroundColorColor.RGB;
                                var value = GetCellString(cell);
                                var celltype = zhRow.GetCell(6)?.CellType;
                                ExcelParameterEntity entity = new ExcelParameterEntity();
                                entity.RowNo = row;
                                // Column layout: 0 main code, 1 sub code, 3 name, 4 data type
                                // (taken from the English sheet), 5 range, 6 default, 7 unit, 8
                                // description; spaces are removed from both codes so they can be
                                // parsed.
                                entity.PrimaryNo = NPOIEx.GetStringValue(zhRow.GetCell(0)).Replace(" ", "");
                                entity.SubNo = zhRow.GetCell(1).StringCellValue.Replace(" ", "");
                                entity.Name_ZH = zhRow.GetCell(3).StringCellValue;
                                entity.Name_EN = enRow.GetCell(3).StringCellValue;
                                entity.Range = zhRow.GetCell(5).StringCellValue;
                                // Default and descriptions are read merge-aware, because a value
                                // merged over several rows is stored only in the top cell.
                                entity.DefaultValue = GetIfMergeCellString(zhSheet, zhRow, 6);
                                entity.Unit = NPOIEx.GetStringValue(zhRow.GetCell(7));
                                entity.Desc_ZH = GetIfMergeCellString(zhSheet, zhRow, 8);
                                entity.Desc_EN = GetIfMergeCellString(enSheet, enRow, 8);
                                entity.DataType = enRow.GetCell(4).StringCellValue;
                                modifyValue.Add(Tuple.Create(zhRow, calor, entity));
                                addpns.Add(entity);
                                ProcessRow(entity, enSheet);
                                if (PrintProcess)
                                {
                                    Console.WriteLine("处理完成" + entity.PrimaryNo + " " + entity.SubNo);
                                }
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Works like NPOIEx.GetStringValue but throws on Boolean cells instead of converting them.
        /// </summary>
        private string GetCellString(ICell cell)
        {
            if (cell == null)
            {
                return string.Empty;
            }
            switch (cell.CellType)
            {
                case CellType.Blank:
                    return string.Empty;
                case CellType.Numeric:
                    return cell.NumericCellValue.ToString();
                case CellType.String:
                    return cell.StringCellValue.ToString();
                default:
                    throw new NotSupportedException($"不支持的表格类型{cell.CellType}");
            }
        }

        /// <summary>
        /// For a merged cell that reads empty, walks up the same column and returns the first
        /// non-empty text; with rows 10 to 12 merged, a read on row 12 returns row 10's text. Other
        /// cells go to GetStringValue.
        /// </summary>
        private string GetIfMergeCellString(ISheet sheet, IRow row, int column)
        {
            ICell cell = row.GetCell(column);
            if (cell == null)
            {
                return "";
            }

            if (cell.IsMergedCell)
            {
                if (string.IsNullOrEmpty(cell.StringCellValue))
                {
                    for (int currentRow = row.RowNum - 1; currentRow >= 0; currentRow--)
                    {
                        var c = sheet.GetRow(currentRow);
                        var cell1 = c.GetCell(column);
                        if (!string.IsNullOrEmpty(cell1.StringCellValue))
                        {
                            return cell1.StringCellValue;
                        }
                    }

                }
            }

            return NPOIEx.GetStringValue(cell);
        }

        private void ProcessRow(ExcelParameterEntity entity, ISheet sheet)
        {
            // An empty main code marks a sub-parameter row; FindMainPn fills it from the nearest
            // row above, and the check requires the sub code to contain it, e.g. main "xxA05" with
            // sub "xxA05.3".
            if (string.IsNullOrEmpty(entity.PrimaryNo))
            {
                FindMainPn(entity, sheet);

                if (!entity.SubNo.Contains(entity.PrimaryNo))
                {
                    throw new Exception("在处理子参数时找到的主参数错误，主参数:" + entity.PrimaryNo + " 子参数" + entity.SubNo);
                }
            }

            long mainPnNo = CalPnNo(entity.PrimaryNo);
            var subPNoV = CalSubNo(entity.SubNo);
            // Widens the sub number so the query can compare it with the record's SubNo; null
            // stands for a main-parameter row with no sub code.
            long? subPNo = subPNoV == null ? null : (long?)subPNoV.Value;
            Parameter_E pa = null;
            List<Parameter_E> pas;
            pas =
                sqlClient.Query<Parameter_E>(s => s.PrimaryNo == mainPnNo && s.SubNo == subPNo);

            // Update path: only the first match is changed. Range, default and unit are
            // overwritten, and Property becomes 1 unless the trimmed Chinese name is 保留; Name and
            // Description keep their stored keys.
            if (pas.Count > 0)
            {
                pa = pas[0];

                // Item1 is the minimum and Item2 the maximum.
                var maxminTuple = CalMaxAndMin(entity.DataType, entity.Range);
                pa.MaxValue = maxminTuple.Item2;
                pa.MinValue = maxminTuple.Item1;
                if(entity.Name_ZH.Trim()!="保留")
                {
                    pa.Property = 1;
                }

                pa.DefaultValue = CalMainDefault(entity.DataType, entity.DefaultValue);
                pa.Unit = entity.Unit;
                sqlClient.Update(pa);
            }
            else
            {
                // Insert path: builds a full record. For PrimaryNo 1005 the Address is 1005 * 2 +
                // 496 = 2506.
                pa = new Parameter_E();
                pa.PrimaryNo = CalPnNo(entity.PrimaryNo);
                pa.SubNo = CalSubNo(entity.SubNo);
                var maxminTuple = CalMaxAndMin(entity.DataType, entity.Range);
                pa.MaxValue = maxminTuple.Item2;
                pa.MinValue = maxminTuple.Item1;
                pa.DefaultValue = CalMainDefault(entity.DataType, entity.DefaultValue);


                // Must run after SubNo is set, since the sub number is part of the generated keys.
                var keyTuple = ParseNameAndDescKey(entity, pa);
                pa.Name = keyTuple.Item1;
                pa.Description = keyTuple.Item2;
                pa.Property = 1;
                pa.Address = (pa.PrimaryNo * 2) + 496;
                pa.Authority = "Common";
                pa.Unit = entity.Unit;
                pa.Id = ++maxId;
                pa.Name_zh_CN = pa.Name;
                pa.Description_zh_CN = pa.Description;
                // Must follow the MinValue assignment, because for INT_TYPE a negative minimum
                // selects "Int".
                pa.DataType = GetDataType(entity, pa);
                sqlClient.Insert(pa);
            }

            // Display text is code, ".sub" when there is a sub number, two spaces, name, CRLF,
            // description, e.g. "xxA05.3  <name>\r\n<description>".
            StringBuilder enBuilder = new StringBuilder();
            enBuilder.Append((entity.PrimaryNo ?? "") + (pa.SubNo == null ? "" : string.Format(".{0}", pa.SubNo)) + "  " +
                             entity.Name_EN + "\r\n" + entity.Desc_EN);



            StringBuilder zhBulder = new StringBuilder();
            zhBulder.Append((entity.PrimaryNo ?? "") + (pa.SubNo == null ? "" : string.Format(".{0}", pa.SubNo)) + "  " +
                            entity.Name_ZH + "\r\n" + entity.Desc_ZH);



            // Both descriptions are overwritten with the composed text, then each helper gets the
            // name and the composed description under the record's Name and Description keys.
            entity.Desc_ZH = zhBulder.ToString();
            entity.Desc_EN = enBuilder.ToString();
            EnXamlHelper.AddOrUpdate(pa.Name, entity.Name_EN);
            EnXamlHelper.AddOrUpdate(pa.Description, entity.Desc_EN);
            ZhXamlHelper.AddOrUpdate(pa.Name, entity.Name_ZH);
            ZhXamlHelper.AddOrUpdate(pa.Description, entity.Desc_ZH);



        }

        /// <summary>
        /// Scans upward from the sub row itself to the first row with text in column 0, taking the
        /// main code and data type from it. If the entity already has a default the scan stops
        /// there; if none is found, PrimaryNo stays empty.
        /// </summary>
        private void FindMainPn(ExcelParameterEntity entity, ISheet sheet)
        {
            for (int row = entity.RowNo; row >= 0; row--)
            {
                IRow tempRow = sheet.GetRow(row);
                if (!string.IsNullOrEmpty(tempRow.GetCell(0)?.StringCellValue))
                {
                    entity.PrimaryNo = tempRow.GetCell(0).StringCellValue.Replace(" ", "");
                    // Replaces the data type read from the sub row with the main row's, so the
                    // range and default below are parsed in the main parameter's base.
                    entity.DataType = tempRow.GetCell(4).StringCellValue.Replace(" ", "");
                    var subno = CalSubNo(entity.SubNo);

                    //如果参数不为空 不进行赋值，等到下面方法中赋值
                    if (!string.IsNullOrEmpty(entity.DefaultValue))
                    {
                        break;
                    }

                    // subno.Value throws if the sub code is empty. The sub default is one digit of
                    // the main default, written back as that digit (hex, so A stays A) for
                    // CalMainDefault to read in the data type's base.
                    entity.DefaultValue = Convert.ToString(CalSubDefault(subno.Value, entity.DataType, tempRow.GetCell(6).StringCellValue), 16);
                    return;
                }
            }
        }

        /// <summary>
        /// Skips two characters and reads the next three: the first as one hex digit times 100, the
        /// other two as decimal. For "xxA05": 10 * 100 + 5 = 1005. Codes shorter than five
        /// characters throw.
        /// </summary>
        private int CalPnNo(string pnstr)
        {
            var pns = pnstr.Skip(2).Take(3).ToArray();
            int firstpnno = Convert.ToInt32(pns[0].ToString(), 16) * 100;
            int secondpnno = Convert.ToInt32(new string(pns.Skip(1).Take(2).ToArray()));
            return firstpnno + secondpnno;
        }

        /// <summary>
        /// 计算子参数的偏移
        /// </summary>
        /// <param name="subPtr"></param>
        /// <returns></returns>
        private int? CalSubNo(string subPtr)
        {
            if (string.IsNullOrEmpty(subPtr))
            {
                return null;
            }
            // Returns the number after the first '.', so "xxA05.3" gives 3; a sub code without a
            // '.' throws.
            return Convert.ToInt32(subPtr.Split('.')[1]);
        }

        /// <summary>
        /// 计算参数范围的最大值和最小值
        /// </summary>
        /// <param name="_mmstr"></param>
        /// <returns></returns>
        private Tuple<int, int> CalMaxAndMin(string dtype, string _mmstr)
        {
            char tildaChar = '~';
            // A range "0~FF" splits into min and max; without a '~' the single value is both, so
            // "7" gives (7, 7). Spaces are removed first, and a null range becomes empty.
            string mmstr = _mmstr.RemoveAllSpace();
            string minstr = mmstr.Split(tildaChar)[0];
            string minStr = FilterString(minstr, dtype);
            string maxStr = mmstr.Contains(tildaChar) ? FilterString(mmstr.Split(tildaChar)[1], dtype) : FilterString(mmstr.Split(tildaChar)[0], dtype);
            int min;
            int max;
            // Each part is parsed in the base of its data type, so HEX_TYPE "0~FF" gives (0, 255)
            // and BIT_TYPE "0~11" gives (0, 3).
            switch (dtype)
            {
                case "HEX_TYPE":
                    min = Convert.ToInt32(minStr, 16);
                    max = Convert.ToInt32(maxStr, 16);
                    break;
                case "BIT_TYPE":
                    min = Convert.ToInt32(minStr, 2);
                    max = Convert.ToInt32(maxStr, 2);
                    break;
                case "INT_TYPE":
                    min = Convert.ToInt32(minStr);
                    max = Convert.ToInt32(maxStr);
                    break;
                default: throw new Exception("不支持的数据类型:" + dtype);
            }
            return Tuple.Create(min, max);
        }

        /// <summary>
        /// 过滤出参数中对应数据类型的值
        /// 比如特殊字体下用 *替换位数
        /// 比如十六进制下 ABC1F0
        /// 数值中可能带着特殊空格
        /// </summary>
        private string FilterString(string str, string dataType)
        {
            StringBuilder sb = new StringBuilder();
            // Upper-cases, then keeps only the digits valid for the type plus '-', so negative
            // values survive. HEX_TYPE "0x1F h" gives "01F". An unknown type throws only when the
            // string has at least one character, because the check sits inside the loop.
            var st = str.ToUpper();
            for (int i = 0; i < st.Length; i++)
            {
                char c = st[i];
                switch (dataType)
                {
                    case "HEX_TYPE":
                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || c == '-')
                        {
                            sb.Append(c);
                        }

                        break;
                    case "BIT_TYPE":
                        if ((c >= '0' && c <= '1') || c == '-')
                        {
                            sb.Append(c);
                        }

                        break;
                    case "INT_TYPE":
                        if ((c >= '0' && c <= '9') || c == '-')
                        {
                            sb.Append(c);
                        }

                        break;
                    default: throw new Exception("不支持的数据类型:" + dataType);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 解析特殊字体过滤出子参数的默认值
        /// </summary>
        /// <param name="sub_index">子地址的索引，子参数0 是最后一位，子参数1是第二位 依次类推</param>
        /// <param name="dataType"></param>
        /// <param name="pnDefault"></param>
        /// <returns></returns>
        private int CalSubDefault(int sub_index, string dataType, string pnDefault)
        {
            string str = FilterString(pnDefault, dataType);
            // Picks the character at position 3 - sub_index, so with four filtered digits sub 0 is
            // the last one. HEX_TYPE "1A2B": sub 0 gives 'B' = 11 and sub 2 gives 'A' = 10. Fewer
            // than 4 - sub_index digits throws.
            var firstStr = str[3 - sub_index].ToString();
            int subdefault;
            switch (dataType)
            {
                case "HEX_TYPE":
                    subdefault = Convert.ToInt32(firstStr, 16);
                    break;
                case "BIT_TYPE":
                    subdefault = Convert.ToInt32(firstStr, 2);
                    break;
                case "INT_TYPE":
                    subdefault = Convert.ToInt32(firstStr);
                    break;
                default: throw new Exception("不支持的数据类型:" + dataType);
            }
            return subdefault;
        }

        /// <summary>
        /// 解析特殊字体过滤出主参数的默认值
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="pnDefault"></param>
        /// <returns></returns>
        private int CalMainDefault(string dataType, string pnDefault)
        {
            // Filters the default, then parses it in the type's base, so BIT_TYPE "1 0 1" gives 5;
            // a default with no valid digit left cannot be parsed and throws.
            string str = FilterString(pnDefault, dataType);
            int mainDefalut;
            switch (dataType)
            {
                case "HEX_TYPE":
                    mainDefalut = Convert.ToInt32(str, 16);
                    break;
                case "BIT_TYPE":
                    mainDefalut = Convert.ToInt32(str, 2);
                    break;
                case "INT_TYPE":
                    mainDefalut = Convert.ToInt32(str);
                    break;
                default: throw new Exception("不支持的数据类型:" + dataType);
            }
            return mainDefalut;
        }

        private Tuple<string, string> ParseNameAndDescKey(ExcelParameterEntity entity, Parameter_E pa)
        {
            // Key is TablePrefix + main code text, plus "_sub_" when a record is given. Prefix
            // "10_2", code "xxA05", SubNo 3 gives "10_2xxA05_3_Name"; a null SubNo formats as
            // empty, giving "10_2xxA05__Name".
            StringBuilder baseStr = new StringBuilder();
            baseStr.Append(TablePrefix + entity.PrimaryNo);
            if (pa != null)
            {
                baseStr.Append(string.Format("_{0}_", pa.SubNo));
            }

            string baseString = baseStr.ToString();
            return Tuple.Create(baseString + "Name", baseString + "Description");
        }

        private string GetDataType(ExcelParameterEntity entity, Parameter_E pn)
        {
            // Case-insensitive here, unlike the other helpers; any type other than hex or bit
            // becomes "Int" when the minimum is negative, otherwise "UnsignedInt".
            switch (entity.DataType.ToUpper())
            {
                case "HEX_TYPE":
                    return "Hex";
                case "BIT_TYPE":
                    return "Binary";
                default:
                    if (pn.MinValue < 0)
                    {
                        return "Int";
                    }
                    break;
            }
            return "UnsignedInt";
        }
    }

    public static class NPOIEx
    {
        /// <summary>
        /// Null and blank cells give an empty string; Boolean and numeric values go through
        /// ToString, which uses the current culture; formula and error cells throw.
        /// </summary>
        public static string GetStringValue(this ICell cell)
        {
            if (cell == null)
            {
                return string.Empty;
            }
            switch (cell.CellType)
            {
                case CellType.Blank:
                    return string.Empty;
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                case CellType.Numeric:
                    return cell.NumericCellValue.ToString();
                case CellType.String:
                    return cell.StringCellValue;
                default:
                    throw new NotSupportedException($"不支持的单元格格式{cell.CellType}");
            }
        }

        /// <summary>
        /// Removes only ASCII spaces, and returns an empty string for null so that callers can
        /// split the result.
        /// </summary>
        public static string RemoveAllSpace(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            return str.Replace(" ", "");
        }
    }
}
