/*
 * Builds a new numbered set of parameter tables and localized strings from a base set, working on
 * copies of a SQLite database and two XAML resource dictionaries kept in a local Target folder.
 * Init copies the source files and opens them. StartUpgrade, UpdateIOParameter, UpdatePnParameter
 * and the Add, Update and Delete members then change the copies. SaveAndClose writes the
 * dictionaries and disposes the SQL client, and ReplaceFile or MoveForNextUpgrade copies the
 * results out. Table copies rely on TableMapper, which maps each entity type to one physical table
 * at a time, so the order of remap and query calls matters.
 */
using Ixdelia.Db.Orm;
using Ixdelia.Db.Orm.Interfaces;
using IXDELIA.PriraDex.Models.DbEntities;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace IXDELIA.PriraDex.Infrastructure.Upgrade
{
    public class UpgradeHelper
    {
        private ISql sqlClient;
        private SqlUpgadeHelper sqlHelper;
        private XamlHelper enXamlHelper;
        private XamlHelper zhXamlHelper;
        /// <summary>
        /// Gets its file path and table prefix in Init, but receives the SQL client and both
        /// dictionaries only when StartUpgrade runs.
        /// </summary>
        private PnParameterProcesser pnParameterProcesser = new PnParameterProcesser();

        /// <summary>
        /// 需要升级的库名
        /// </summary>
        public string BaseTableNo { get; set; }

        /// <summary>
        /// Suffix for the new tables: with BaseTableNo "A" and TargetTableNo "B", AlarmParameter_A
        /// is copied to AlarmParameter_B.
        /// </summary>
        public string TargetTableNo { get; set; }

        /// <summary>
        /// 输入的数据库路径
        /// </summary>
        public string DbSourceFile { get; set; }
        /// <summary>
        /// 基准库的英文资源文件
        /// </summary>
        public string LocalizSourceENPath { get; set; }
        /// <summary>
        /// 基准库的中文资源文件
        /// </summary>
        public string LocalizSourceZHPath { get; set; }

        public string IOParameterPath { get; set; }
        public string PnParameterPath { get; set; }
                
        public UpgradeType UpgradeType { get; set; }

        /// <summary>
        /// Working copies sit under Target, relative to the current working directory, and each
        /// Init overwrites them.
        /// </summary>
        private string nativeDbPath = @"Target/PriraDex.sqlite";
        private string nativezhPath = @"Target/Resource.zh-CN.xaml";
        private string nativeenPath = @"Target/Resource.en-US.xaml";

        public ISql SqlClient
        {
            get
            {
                return sqlClient;
            }
        }

        public XamlHelper ENXamlHelper
        {
            get
            {
                return enXamlHelper;
            }
        }

        public XamlHelper ZHXamlHelper
        {
            get
            {
                return zhXamlHelper;
            }
        }

        /// <summary>
        /// Must run before any other member, since it creates the SQL client and both xaml helpers.
        /// Earlier copies in Target are deleted so that each Init starts again from the source
        /// files. Both the English and the Chinese files are loaded here.
        /// </summary>
        public void Init()
        {
            if (!string.IsNullOrEmpty(PnParameterPath))
                pnParameterProcesser.FilePath = PnParameterPath;
            pnParameterProcesser.TablePrefix = TargetTableNo;
            if (!Directory.Exists(@"Target"))
            {
                Directory.CreateDirectory(@"Target");
            }
            if (File.Exists(nativeDbPath))
            {
                File.Delete(nativeDbPath);
            }
            // File.Copy throws if DbSourceFile is missing, and by then the earlier copy has
            // already been deleted.
            File.Copy(DbSourceFile, nativeDbPath);
            if (File.Exists(nativeenPath))
            {
                File.Delete(nativeenPath);
            }
            File.Copy(LocalizSourceENPath, nativeenPath);
            if (File.Exists(nativezhPath))
            {
                File.Delete(nativezhPath);
            }
            File.Copy(LocalizSourceZHPath, nativezhPath);
            SQLiteConnection connection = new SQLiteConnection(@"Data Source=" + nativeDbPath + "; Read Only=False");
            connection.SetPassword("DB_PASSWORD");
            sqlClient = new SqliteSql(connection);
            // These Init-time patterns hold only until the first UpgradeCommon call, which sets
            // its own OldPart and ReplacePart.
            sqlHelper = new SqlUpgadeHelper()
            {
                SqlClient = this.sqlClient,
                ReplacePart = TargetTableNo + "_",
                OldPart = BaseTableNo + "_"
            };
            enXamlHelper = new XamlHelper
            {
                FilePath = nativeenPath
            };
            enXamlHelper.StartLoad();
            zhXamlHelper = new XamlHelper
            {
                FilePath = nativezhPath
            };
            zhXamlHelper.StartLoad();
        }

        /// <summary>
        /// UpgradeType is read as bit flags, and each set bit runs its step in the fixed order Pn,
        /// alarm, monitor, oscilloscope, IO, pin, whatever order the flags were combined in. For
        /// example, PnParameter | IOParameter runs UpgradePnParaeter and then copies the IO table.
        /// Init must run first, since the processor gets the client and dictionaries here.
        /// </summary>
        public void StartUpgrade(UpgradeType type)
        {
            pnParameterProcesser.sqlClient = sqlClient;
            pnParameterProcesser.EnXamlHelper = enXamlHelper;
            pnParameterProcesser.ZhXamlHelper = zhXamlHelper;
            if ((type & UpgradeType.PnParameter) != 0)
            {
                UpgradePnParaeter();
            }
            if ((type & UpgradeType.AlarmParameter) != 0)
            {
                UpgradeAlarm();
            }
            if ((type & UpgradeType.MonitorParameter) != 0)
            {
                UpgradeMonitor();
            }
            if ((type & UpgradeType.OscilloscopeParameter) != 0)
            {
                UpgradeOscilloscope();
            }
            if ((type & UpgradeType.IOParameter) != 0)
            {
                CopyTable<IOParameter_E>("IOParameter");
            }
            if ((type & UpgradeType.PinParameter) != 0)
            {
                CopyTable<PinParameter_E>("PinParameter");
            }
        }

        /// <summary>
        /// Rebuilds the target pin and IO tables from the first sheet of the workbook at
        /// IOParameterPath. Both tables are copied from the base, their Di rows are removed,
        /// yellow-filled sheet rows are inserted as new Di rows, and then fixed rows are edited and
        /// added.
        /// </summary>
        public void UpdateIOParameter()
        {
            if (!File.Exists(IOParameterPath))
            {
                throw new Exception("IO文件路径不存在");
            }
            using (FileStream fs = new FileStream(IOParameterPath, FileMode.Open, FileAccess.Read))
            {
                var workbook = new XSSFWorkbook(fs);
                var sheet = workbook.GetSheetAt(0);
                CopyTable<PinParameter_E>("PinParameter");
                CopyTable<IOParameter_E>("IOParameter");
                // Type is matched with and without a trailing CR LF, so Di rows stored either way
                // are removed before the sheet rows replace them.
                sqlClient.Delete<PinParameter_E>(s => s.Type == "Di" || s.Type== "Di\r\n");
                sqlClient.Delete<IOParameter_E>(s => s.Type == "Di" || s.Type == "Di\r\n");
                // New rows take Ids counting up from each table's current maximum. Max throws
                // InvalidOperationException if a table is empty after the delete.
                long maxPnid = sqlClient.FindAll<PinParameter_E>().Max(s => s.Id);
                long maxIOid = this.SqlClient.FindAll<IOParameter_E>().Max(s => s.Id);
                // LastRowNum is zero-based and inclusive, hence <=. Missing rows and rows without
                // a first cell are skipped.
                for (int i = 0; i <= sheet.LastRowNum;i++)
                {
                    var row = sheet.GetRow(i);
                    if (row == null || row.GetCell(0) == null)
                        continue;
                    // Only filled cells whose foreground colour is pure yellow (255, 255, 0) are
                    // imported; unfilled cells and other colours are ignored.
                    if( row.GetCell(0).CellStyle.FillPattern == FillPattern.NoFill)
                    {
                        continue;
                    }
                    var bgColor =row.GetCell(0).CellStyle.FillForegroundColorColor.RGB;
                    if(bgColor[0]==255&&bgColor[1]==255 && bgColor[2] == 0)
                    {
                        // Rows whose first cell starts with Pn become PinParameter rows with the
                        // next pin Id; all other yellow rows become IOParameter rows with the next
                        // IO Id.
                        if (row.GetCell(0).StringCellValue.StartsWith("Pn"))
                        {
                            ProcessIORow(row, ++maxPnid);
                        }
                        else
                        {
                            ProcessPinIORow(row, ++maxIOid);
                        }
                    }
                }
                // First throws InvalidOperationException if no pin row has these numbers. The two
                // rows are renamed and their StateSubNo set, and then a further Do row with Id 16
                // is inserted.
                var input3 = sqlClient.FindAll<PinParameter_E>().First(s => s.PrimaryNo == 511 && s.SubNo == 0);
                input3.Name = "CN1_11/12";
                input3.StateSubNo = 3;
                this.sqlClient.Update(input3);

                var input4= sqlClient.FindAll<PinParameter_E>().First(s => s.PrimaryNo == 511 && s.SubNo == 1);
                input4.Name = "CN1_05/06";
                input4.StateSubNo = 0;
                this.sqlClient.Update(input4);

                PinParameter_E pin = new PinParameter_E();
                pin.Id = 16;
                pin.Name = "CN1_09/10";
                pin.PrimaryNo = 511;
                pin.SubNo = 2;
                pin.Type = "Do";
                pin.StatePrimaryNo = 528;
                pin.StateSubNo = 2;
                this.sqlClient.Insert(pin);


                // Do rows are ordered by Id and the ninth to thirteenth (indexes 8 to 12) renamed,
                // so at least 13 Do rows must exist or indexing throws
                // ArgumentOutOfRangeException.
                var cns = sqlClient.Query<IOParameter_E>(s => s.Type == "Do").OrderBy(s => s.Id).ToList();
                cns[8].Name = "Home";
                cns[9].Name = "TCR";
                cns[10].Name = "R_OUT1";
                cns[11].Name = "R_OUT2";
                cns[12].Name = "R_OUT3";
                for (int i = 8; i < 13; i++)
                {
                    sqlClient.Update(cns[i]);
                }
            }
        }

        /// <summary>
        /// Parses a yellow Pn row into a Di PinParameter row. Split with a char array splits on
        /// each of the four characters, not on the whole phrase, and empty pieces are dropped: "Pn
        /// 10.2 对应端口 X1" becomes "10.2对应端口X1", giving "10.2" and "X1", so PrimaryNo 10, SubNo 2 and
        /// Name X1. Column 1, such as "Pn20.3", gives StatePrimaryNo 20 and StateSubNo 3, and
        /// int.Parse throws on non-numeric parts.
        /// </summary>
        private void ProcessIORow(IRow row,long id)
        {
            var value =row.GetCell(0).StringCellValue.Replace(" ", "").Replace("Pn", "").Split("对应端口".ToArray(), StringSplitOptions.RemoveEmptyEntries);
            var primaryNo = value[0].Split('.')[0];
            var subNo = value[0].Split('.')[1];
            var name = value[1];
            var type = "Di";
            var state = row.GetCell(1).StringCellValue.Replace(" ", "").Replace("Pn", "");
            var statePrimaryn = state.Split('.')[0];
            var stateSubn = state.Split('.')[1];
            var pinParams = new PinParameter_E()
            {
                Id = id,
                Name = name,
                PrimaryNo = int.Parse(primaryNo),
                SubNo = int.Parse(subNo),
                Type = type,
                StatePrimaryNo = int.Parse(statePrimaryn),
                StateSubNo = int.Parse(stateSubn)
            };
            sqlClient.Insert(pinParams);
        }

        /// <summary>
        /// Builds a Di IOParameter row from the text between the first and second colon, after
        /// removing spaces and tabs and turning full-width colons into ASCII ones: "IN1：Servo On"
        /// gives the name "ServoOn". A cell without a colon makes index 1 throw.
        /// </summary>
        private void ProcessPinIORow(IRow row,long id)
        {
            var value = row.GetCell(0).StringCellValue.Replace(" ", "").Replace("\t", "").Replace("：", ":");
            var name = value.Split(':')[1];
            var pinParams = new IOParameter_E()
            {
                Name = name,
                Id = id,
                Type = "Di",
            };
            SqlClient.Insert(pinParams);
            
        }

        /// <summary>
        /// Only this writes the dictionaries to the Target copies, so it must run after all changes
        /// and before ReplaceFile or MoveForNextUpgrade copy those files out.
        /// </summary>
        public void SaveAndClose()
        {
            enXamlHelper.Save();
            zhXamlHelper.Save();
            ((IDisposable)this.sqlClient).Dispose();
        }

        /// <summary>
        /// Runs the Pn processor with the client and dictionaries it last received, and only
        /// StartUpgrade hands them over.
        /// </summary>
        public void UpdatePnParameter()
        {
            this.pnParameterProcesser.StartProcess();
        }

        /// <summary>
        /// Shared path for the four numbered tables. The table name is the type name before its
        /// first underscore, so AlarmParameter_E gives AlarmParameter. The base table is copied and
        /// the type left mapped to the target, the SQL helper's patterns are set, the action
        /// rewrites the chosen text columns, and every resource key containing the base pattern is
        /// copied under the target pattern in both languages.
        /// </summary>
        private void UpgradeCommon<T>(string baseKeyPattern,string targetKeyPattern,Action action) where T:new()
        {
            var tableName = typeof(T).Name.Split('_')[0]; ;
            CopyTable<T>(tableName);
            TableMapper.AddOrUpdate(typeof(T), tableName + "_" + TargetTableNo);
            sqlHelper.ReplacePart = targetKeyPattern;
            sqlHelper.OldPart = baseKeyPattern;
            action();
            enXamlHelper.AddFromBase(baseKeyPattern, targetKeyPattern);
            zhXamlHelper.AddFromBase(baseKeyPattern, targetKeyPattern);
        }


        #region Private Methods

        /// <summary>
        /// Key patterns include the section prefix and a trailing underscore: base A and target B
        /// copy Oscilloscope_A_ keys to Oscilloscope_B_ keys. Only the Name column is rewritten.
        /// </summary>
        private void UpgradeOscilloscope()
        {
            string baseKeyPattern = "Oscilloscope_" + BaseTableNo + "_";
            string targetKeyPattern = "Oscilloscope_" + TargetTableNo + "_";
            UpgradeCommon<OscilloscopeParameter_E>(baseKeyPattern, targetKeyPattern, ()=> {
                sqlHelper.Update<OscilloscopeParameter_E, string>(s => s.Name);
            });            
        }

        private void UpgradeMonitor()
        {
            string baseKeyPattern = "Monitor_" + BaseTableNo + "_";
            string targetKeyPattern = "Monitor_" + TargetTableNo + "_";
            UpgradeCommon<MonitorParameter_E>(baseKeyPattern, targetKeyPattern, () =>
            {
                sqlHelper.Update<MonitorParameter_E, string>(s => s.Name);
            });
        }

        /// <summary>
        /// Alarm rows have three text columns rewritten by the SQL helper: Name, Description and
        /// Correction_Measures.
        /// </summary>
        private void UpgradeAlarm()
        {
            string baseKeyPattern = "Alarm_" + BaseTableNo + "_";
            string targetKeyPattern = "Alarm_" + TargetTableNo + "_";
            UpgradeCommon<AlarmParameter_E>(baseKeyPattern, targetKeyPattern, () => {
                sqlHelper.Update<AlarmParameter_E, string, string, string>(s => s.Name, s => s.Description, s => s.Correction_Measures);
            });
        }

        /// <summary>
        /// Unlike the other steps, the patterns are the bare table numbers with no prefix or
        /// underscore, and a null number becomes an empty string, so AddFromBase copies every key
        /// that merely contains the base number.
        /// </summary>
        private void UpgradePnParaeter()
        {
            string baseKeyPattern = (BaseTableNo??"");
            string targetKeyPattern = (TargetTableNo??"");
            UpgradeCommon<Parameter_E >(baseKeyPattern, targetKeyPattern,()=> {
                sqlHelper.Update<Parameter_E, string, string>(s => s.Name, s => s.Description);
            });
        }

        /// <summary>
        /// Creates the target table from the base table's CREATE statement with the name swapped,
        /// reads all rows while the type is mapped to the base table, then remaps to the target and
        /// inserts the rows one by one. With tableName IOParameter, base A and target B,
        /// IOParameter_A is copied to IOParameter_B and T stays mapped to IOParameter_B for later
        /// queries.
        /// </summary>
        private void CopyTable<T>(string tableName)where T:new()
        {
            var newTableName = tableName + "_" + TargetTableNo;
            var originalTableName = tableName + "_" + BaseTableNo;
            string sql = sqlClient.GetCreateSql(originalTableName);
            sql = sql.Replace(originalTableName, newTableName);
            sqlClient.ExecuteSql(sql);
            TableMapper.AddOrUpdate(typeof(T), originalTableName);
            var sourceList = sqlClient.FindAll<T>();
            TableMapper.AddOrUpdate(typeof(T), newTableName);
            sourceList.ForEach(s => sqlClient.Insert(s));
        }
        #endregion

        /// <summary>
        /// 新增数据
        /// </summary>
        /// <param name="t"></param>
        public void Add<T>(T t)
        {
            // Only the four numbered parameter types pass; IOParameter_E and PinParameter_E throw
            // NotSupportedException.
            VerifyType<T>();
            sqlClient.Insert(t);
        }
                
        public virtual void ReplaceFile()
        {
            // Writes over the source paths with "/Bak" removed, e.g. "Data/Bak/PriraDex.sqlite"
            // becomes "Data/PriraDex.sqlite".
            ReplaceFileSinglePattern(@"/Bak");
        }

        /// <summary>
        /// The same pattern is removed from all three source paths.
        /// </summary>
        public virtual void ReplaceFileSinglePattern(string singlePattern)
        {
            ReplaceFilePattern(singlePattern, singlePattern, singlePattern);
        }

        /// <summary>
        /// String.Replace removes every occurrence of each pattern. If a path lacks its pattern,
        /// the target equals the source path and the source file itself is overwritten.
        /// </summary>
        public virtual void ReplaceFilePattern(string targetDbPattern,string targetzhPateren,string targetenPateren)
        {
            string targetdb = DbSourceFile.Replace(targetDbPattern, "");
            string targetzh = LocalizSourceZHPath.Replace(targetzhPateren, "");
            string targeten = LocalizSourceENPath.Replace(targetenPateren, "");
            ReplaceFile(targetdb, targetzh, targeten);
        }

        /// <summary>
        /// Copies with overwrite; the database goes to targetdb, the English file to targeten and
        /// the Chinese file to targetzh.
        /// </summary>
        public virtual void ReplaceFile(string targetdb, string targetzh, string targeten)
        {
            File.Copy(nativeDbPath, targetdb, true);
            File.Copy(nativeenPath, targeten, true);
            File.Copy(nativezhPath, targetzh, true);
        }

        /// <summary>
        /// With directoryName V2, the database is copied to
        /// ../../../IXDELIA.PriraDex.Data.Sqlite/Data/Bak/V2/PriraDex.sqlite and both dictionaries
        /// to the Localization Bak/V2 folder. These paths are relative to the working directory,
        /// and earlier copies are overwritten.
        /// </summary>
        public void MoveForNextUpgrade(string directoryName)
        {
            var dbdirectory = @"../../../IXDELIA.PriraDex.Data.Sqlite/Data/Bak/" + directoryName + "";
            if (!Directory.Exists(dbdirectory))
            {
                Directory.CreateDirectory(dbdirectory);
            }
            var resdirectory = @"../../../IXDELIA.PriraDex.Localization/Bak/" + directoryName + "";
            if (!Directory.Exists(resdirectory))
            {
                Directory.CreateDirectory(resdirectory);
            }
            File.Copy(nativeDbPath, dbdirectory + "/PriraDex.sqlite",true);
            File.Copy(nativezhPath, resdirectory + "/Resource.zh-CN.xaml",true);
            File.Copy(nativeenPath, resdirectory + "/Resource.en-US.xaml",true);
        }

        /// <summary>
        /// Each tuple is key, Chinese text, English text, and existing keys are overwritten in both
        /// dictionaries. The row is inserted first, so a type rejected by VerifyType leaves the
        /// dictionaries unchanged.
        /// </summary>
        public void Add<T>(T t,List<Tuple<string,string,string>> keyValues)
        {
            Add(t);
            foreach(var keyValue in keyValues)
            {
                var key = keyValue.Item1;
                var cnValue = keyValue.Item2;
                var enValue = keyValue.Item3;
                ENXamlHelper.AddOrUpdate(key, enValue);
                ZHXamlHelper.AddOrUpdate(key, cnValue);
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="t"></param>
        public void Delete<T>(T t)
        {
            VerifyType<T>();
            sqlClient.Delete(t);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="t"></param>
        public void Delete<T>(T t, Func<string> keyProvider)
        {
            // The key is requested only after the row is deleted, then removed from both
            // dictionaries.
            Delete(t);
            string key = keyProvider();
            ENXamlHelper.Remove(key);
            ZHXamlHelper.Remove(key);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="t"></param>
        public void Update<T>(T t)
        {
            VerifyType<T>();
            sqlClient.Update(t);
        }
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="t"></param>
        public void Update<T>(T t, List<Tuple<string, string, string>> keyValues)
        {
            // Tuples follow the same order as in Add: key, Chinese text, English text.
            Update(t);
            foreach (var keyValue in keyValues)
            {
                var key = keyValue.Item1;
                var cnValue = keyValue.Item2;
                var enValue = keyValue.Item3;
                enXamlHelper.AddOrUpdate(key, enValue);
                zhXamlHelper.AddOrUpdate(key, cnValue);
            }
        }
      
        private void VerifyType<T>()
        {
            Type type = typeof(T);
            if (type != typeof(OscilloscopeParameter_E) && type != typeof(Parameter_E) && type != typeof(AlarmParameter_E) && type != typeof(MonitorParameter_E))
            {
                throw new NotSupportedException("不支持的操作类型!");
            }
        }
    }
}
