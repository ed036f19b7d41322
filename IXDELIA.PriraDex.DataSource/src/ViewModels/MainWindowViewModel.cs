/*
 * Turns a servo parameter workbook into a JSON parameter list plus Chinese and English XAML string
 * resources. OpenExcel picks the workbook, stores its path in FilePath and sets IsReady from
 * CheckExcel, which runs CheckEachRow over the data rows of the first sheet; FromExcelCommand can
 * only run while IsReady is true. FromExcelToBin reads that sheet, and an optional second sheet of
 * update entries, through the column-specific Get helpers into the shared parameters list. It then
 * hands that list to CheckResources and writes the JSON. OpenBin goes the other way, loading such
 * a JSON file back into the Parameter collection, and notifications go through the interaction
 * request with text from the localization manager.
 */
using IXDELIA.PriraDex.DataSource.Enums;
using IXDELIA.PriraDex.DataSource.Model;
using IXDELIA.PriraDex.Infrastructure.Upgrade;
using IXDELIA.PriraDex.Models.Enums;
using Authority = IXDELIA.PriraDex.Models.Enums.Authority;
using DataType = IXDELIA.PriraDex.Models.Enums.DataType;
using IXDELIA.PriraDex.Utility.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.DataSource.ViewModels
{
    /// <summary>
    /// Path, log and readiness are kept in bindable properties so the view sees their changes;
    /// FilePath is also read inside CheckEachRow, so it must be set before validation runs.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// 暂时无用
        /// </summary>
        [Obsolete]
        public ObservableCollection<Parameter> Parameter
        {
            get => _parameters;
            set
            {
                // The change notice is raised with a literal name, so renaming the property needs
                // the string changed too; OpenBin appends loaded items to the collection behind
                // this property.
                _parameters = value;
                OnPropertyChanged("Parameter");
            }
        }


        /// <summary>
        /// Full path of the selected workbook; its file name also supplies the servo prefix used
        /// for the JSON name, the resource file names and the expected resource keys.
        /// </summary>
        private string _filePath;

        public string FilePath
        {
            get => _filePath;
            set => SetProperty(ref _filePath, value);
        }

        /// <summary>
        /// Supplies every user-facing notification string by key; set once in the constructor.
        /// </summary>
        private ILocalizationManager _localizationManager;

        /// <summary>
        /// Path of the JSON file chosen in OpenBin; it is kept when the dialog is cancelled, so the
        /// previous file is read again.
        /// </summary>
        private string _binfilePath;

        public string BinFilePath
        {
            get => _binfilePath;
            set => SetProperty(ref _binfilePath, value);
        }

        /// <summary>
        /// Conversion log: emptied at the start of each FromExcelToBin run and appended to from a
        /// background task once the JSON is written.
        /// </summary>
        private string _PosterLog;

        public string PosterLog
        {
            get => _PosterLog;
            set => SetProperty(ref _PosterLog, value);
        }

        private string _binPosterLog;

        public string BinPosterLog
        {
            get => _binPosterLog;
            set => SetProperty(ref _binPosterLog, value);
        }

        /// <summary>
        /// Result of the last CheckExcel run; FromExcelCommand observes it, so each change
        /// re-queries whether the conversion command can run.
        /// </summary>
        private bool _isReady;

        public bool IsReady
        {
            get => _isReady;
            set => SetProperty(ref _isReady, value);
        }

        /// <summary>
        /// Working list filled by FromExcelToBin and serialized to JSON; OpenBin replaces the
        /// reference with its deserialized list. It is a different collection from the one behind
        /// Parameter.
        /// </summary>
        ObservableCollection<Parameter> parameters = new ObservableCollection<Parameter>();
        private ObservableCollection<Parameter> _parameters = new ObservableCollection<Parameter>();

        public DelegateCommand OpenExcelCommand { get; }
        public DelegateCommand FromExcelCommand { get; }

        public DelegateCommand ReadBinCommand { get; }

        /// <summary>
        /// Takes the TextBox to clear as its command parameter.
        /// </summary>
        public DelegateCommand<object> ClearCommand { get; }
        public DelegateCommand OpenBinCommand { get; }

        public DelegateCommand ProductCommand { get; }
        /// <summary>
        /// Carries every notification this class shows; the title is always the localized Info
        /// string.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;

        string XamlFilePre = Environment.CurrentDirectory + "\\Resources\\";

        /// <summary>
        /// Resolves the localization manager through the global service locator, so the container
        /// must already be registered there when this view model is created.
        /// </summary>
        [Obsolete]
        public MainWindowViewModel()
        {
            IContainerProvider containerProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IContainerProvider>();
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
            OpenExcelCommand = new DelegateCommand(OpenExcel);
            // ObservesProperty makes the command re-check CanExecuteMethod whenever IsReady raises
            // a change, so the command follows the validation result.
            FromExcelCommand = new DelegateCommand(FromExcelToBin, CanExecuteMethod).ObservesProperty(() => IsReady);
            ClearCommand = new DelegateCommand<object>(ClearLog);
            OpenBinCommand = new DelegateCommand(OpenBin);


        }

        private bool CanExecuteMethod()
        {

            return IsReady;


        }

        /// <summary>
        /// Lets the user pick a parameter JSON file from Modules\DataJson and loads it. The working
        /// list is cleared even when the dialog is cancelled; a missing file then ends the method,
        /// while an earlier existing path is loaded again.
        /// </summary>
        [Obsolete]
        private void OpenBin()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Json Files|*.json*";
            openFileDialog.InitialDirectory = Environment.CurrentDirectory + "\\Modules\\DataJson\\";
            if (openFileDialog.ShowDialog() == true)
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileName);
                BinFilePath = openFileDialog.FileName;
            }

            parameters.Clear();

            if (File.Exists(BinFilePath))
            {
                // Deserializes a whole collection and replaces the field's reference, so the list
                // cleared above is discarded rather than refilled.
                parameters = JsonConvert.DeserializeObject<ObservableCollection<Parameter>>(File.ReadAllText(BinFilePath));
                foreach (var par in parameters)
                {
                    // Appends to the bound collection, which this method does not clear, so items
                    // from successive loads accumulate.
                    Parameter.Add(par);
                }





            }
            else { return; }


        }

        /// <summary>
        /// The parameter must be a TextBox; anything else makes the as-cast yield null and the
        /// Clear call throw NullReferenceException.
        /// </summary>
        private void ClearLog(object obj)
        {
            (obj as TextBox).Clear();
        }


        /// <summary>
        /// Rows become Parameter objects, their texts go to the XAML resources, then the list is
        /// written as JSON. Any exception, including the row-numbered ones from the Get helpers, is
        /// caught at the end and shown with the ErrorTable text.
        /// </summary>
        private void FromExcelToBin()
        {
            try
            {
                PosterLog = "";
                parameters.Clear();
                if (File.Exists(FilePath))
                {
                    // The servo prefix is the file name up to the first "_Pn", e.g.
                    // C:\Excel\ABC_Pn.xlsx gives ABC; with no "_Pn" the whole file name, extension
                    // included, is used.
                    string ServoNum = FilePath.Split(new char[] { '\\' }).Last().Split(new string[] { "_Pn" }, StringSplitOptions.None)[0];
                    using (FileStream fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        // XSSFWorkbook reads only the .xlsx format; an .xls file picked in the
                        // dialog throws here and ends in the outer catch.
                        XSSFWorkbook workbook = new XSSFWorkbook(fileStream);

                        ISheet sheet = workbook.GetSheetAt(0);
                        // Row 0 holds headers; LastRowNum is zero-based, so the +1 bound includes
                        // the last row. Rows that NPOI returns as null are skipped.
                        for (int i = 1; i < sheet.LastRowNum + 1; i++)
                        {
                            IRow row = sheet.GetRow(i);
                            Parameter parameter = new Parameter();
                            if (row != null)
                            {
                                // Column layout: 0 Pn, 1 sub number, 2 authority, 3 data type, 4/5
                                // Chinese/English name, 6 min, 7 max, 8 default, 9 unit, 10/11
                                // Chinese/English description, 12 address, 13 name key, 14
                                // description key, 15 restart flag, 16 property.
                                parameter.PrimaryNo = GetPn(row);
                                parameter.SubNo = GetSub(row);

                                parameter.Authority = GetAut(row);
                                parameter.DataType = GetDataType(row);
                                parameter.Name = GetNameKey(row);
                                // Min, max and default are parsed in the base given by column 3,
                                // so GetDataType runs again inside each of them.
                                parameter.MinValue = GetMinValue(row);
                                parameter.MaxValue = GetMaxValue(row);
                                parameter.DefaultValue = GetDefaultValue(row);
                                parameter.Unit = GetUnit(row);
                                parameter.Address = GetAddress(row);
                                parameter.Description = GetDesKey(row);
                                parameter.Name_ZH = GetZH_EN(row, 4);
                                parameter.Name_EN = GetZH_EN(row, 5);
                                parameter.Des_ZH = GetZH_EN(row, 10);
                                parameter.Des_EN = GetZH_EN(row, 11);
                                parameter.NeedRestart = GetNeedRestart(row, 15);
                                parameter.Property = GetProperty(row, 16);

                                parameter.IsInRecipe = true;
                                parameters.Add(parameter);
                            }
                        }
                        #region 更新显示
                        // The optional second sheet has the same first columns plus 16 update
                        // type, 17 voltage, 18 power range, 19 series and 20 property. Its data
                        // goes on a ParameterUpdate; the outer Parameter only gets the restart
                        // flag, property and recipe flag.
                        if (workbook.Count > 1)
                        {
                            ISheet sheet1 = workbook.GetSheetAt(1);
                            for (int i = 1; i < sheet1.LastRowNum + 1; i++)
                            {
                                IRow row = sheet1.GetRow(i);
                                Parameter parameter = new Parameter();
                                ParameterUpdate parameterUpdate = new ParameterUpdate();
                                parameter.ParameterUpdate = parameterUpdate;
                                if (row != null)
                                {
                                    parameterUpdate.PrimaryNo = GetPn(row);
                                    parameterUpdate.SubNo = GetSub(row);

                                    parameterUpdate.Authority = GetAut(row);
                                    parameterUpdate.DataType = GetDataType(row);
                                    parameterUpdate.Name = GetNameKey(row);
                                    parameterUpdate.MinValue = GetMinValue(row);
                                    parameterUpdate.MaxValue = GetMaxValue(row);
                                    parameterUpdate.DefaultValue = GetDefaultValue(row);
                                    parameterUpdate.Unit = GetUnit(row);
                                    parameterUpdate.Address = GetAddress(row);
                                    parameterUpdate.Description = GetDesKey(row);
                                    parameterUpdate.ParameterUpdateType = GetUpdateType(row);
                                    parameterUpdate.Voltage = GetVoltage(row);
                                    parameterUpdate.Power = GetPowers(row);
                                    parameterUpdate.Series = GetSeries(row);

                                    parameterUpdate.Name_ZH = GetZH_EN(row, 4);
                                    parameterUpdate.Name_EN = GetZH_EN(row, 5);
                                    parameterUpdate.Des_ZH = GetZH_EN(row, 10);
                                    parameterUpdate.Des_EN = GetZH_EN(row, 11);

                                    parameter.NeedRestart = GetNeedRestart(row, 15);
                                    // Property comes from column 20 here because column 16 of this
                                    // sheet holds the update type.
                                    parameter.Property = GetProperty(row, 20);

                                    parameter.IsInRecipe = true;
                                    parameters.Add(parameter);
                                }
                            }
                        }
                        #endregion
                    }
                    // Resource files are written before the JSON, so an error there leaves no JSON
                    // file for this run.
                    CheckResources(parameters, ServoNum);
                    string a = JsonConvert.SerializeObject(parameters, Formatting.Indented);

                    #region 生成json

                    try
                    {
                        // The relative path resolves against the current directory, e.g.
                        // Modules/DataJson/ABC_Pn.json; the directory has to exist, and an
                        // existing file is overwritten.
                        File.WriteAllText($"Modules/DataJson/{ServoNum}_Pn.json", a);
                        _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString("Info"), Content = _localizationManager.GetString("SuccessSave") });
                    }
                    catch (Exception ex)
                    {
                        // Rethrown with the full exception text as its message, which the outer
                        // catch then shows.
                        throw new Exception(ex.ToString());
                    }
                    #endregion

                    #region Task写出
                    // Starts after the success notice and is not awaited, so log lines may still
                    // arrive after the method returns; exceptions inside it do not reach the user.
                    Task.Run(() =>
                      {
                          foreach (var p in parameters)
                          {
                              if (p.Name != null)
                              {
                                  // Logs the text between the first "Pn" and "_Name" of the name
                                  // key, e.g. ABC_Pn100_Name logs Saved: Pn100. The split is
                                  // case-sensitive, so a key without "Pn" fails the index inside
                                  // the task.
                                  PosterLog += "\r\nSaved: Pn" + p.Name.Split(new string[] { "Pn" }, StringSplitOptions.None)[1].Split(new string[] { "_Name" }, StringSplitOptions.None)[0] + "\r\n";
                                  Console.WriteLine(string.Format("Save :{0} {1} {2} {3}", p.PrimaryNo, p.SubNo, p.Name, p.Description));
                              }

                          }
                      }
                      );
                    #endregion
                }
                else
                {
                    // Reached when FilePath does not point to an existing file.
                    _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString("Info"), Content = _localizationManager.GetString("NoFile") });
                }
            }
            catch (Exception ex)
            {
                // ErrorTable is a format string whose placeholder receives the exception message.
                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString("Info"), Content = string.Format(_localizationManager.GetString("ErrorTable"), ex.Message) });
            }

        }



        /// <summary>
        /// Reads a ParameterProperty by member name or number from the given column. An empty cell
        /// gives the enum's zero value, and text that Enum.Parse rejects throws with the 1-based
        /// sheet row, since RowNum is zero-based.
        /// </summary>
        private ParameterProperty GetProperty(IRow row, int col)
        {
            ICell cell = row.GetCell(col);
            ParameterProperty result;
            if (NPOIEx.GetStringValue(cell) != string.Empty)
            {
                try
                {
                    result = (ParameterProperty)Enum.Parse(typeof(ParameterProperty), NPOIEx.GetStringValue(cell));
                }
                catch (Exception ex)
                {

                    throw new Exception($"错误系列类型：{ex},当前行号：{row.RowNum + 1}");
                }
            }
            else
            { return 0; }

            return result;
        }

        /// <summary>
        /// Parses the restart flag with bool.Parse, which accepts True or False in any casing; an
        /// empty cell gives false and other text throws with the row number.
        /// </summary>
        private bool GetNeedRestart(IRow row, int col)
        {

            ICell cell = row.GetCell(col);
            bool result;
            if (NPOIEx.GetStringValue(cell) != string.Empty)
            {
                try
                {
                    result = bool.Parse(NPOIEx.GetStringValue(cell));
                }
                catch (Exception)
                {

                    throw new Exception($"错误系列类型,当前行号：{row.RowNum + 1}");
                }
            }
            else
            { return default; }

            return result;
        }

        /// <summary>
        /// Loads the Chinese and English resource files for the servo prefix, e.g.
        /// Resources\Resource.ABC_Pn.zh-CN.xaml, and passes each parameter's name key and
        /// description key with the text in that language. Both files are saved after all
        /// parameters are processed, so an exception in the loop leaves neither saved.
        /// </summary>
        private void CheckResources(ObservableCollection<Parameter> parameters, string servoNum)
        {
            string ch_path = Path.Combine(Environment.CurrentDirectory, $"Resources\\Resource.{servoNum}_Pn.zh-CN.xaml");
            string en_path = Path.Combine(Environment.CurrentDirectory, $"Resources\\Resource.{servoNum}_Pn.en-US.xaml");

            XamlHelper en_item = new XamlHelper() { FilePath = en_path };
            XamlHelper ch_item = new XamlHelper() { FilePath = ch_path };
            en_item.StartLoad();
            ch_item.StartLoad();
            foreach (var par in parameters)
            {
                string parName_key;
                string parName_ZH;
                string parName_EN;
                string parDes_key;
                string parDes_ZH;
                string parDes_EN;
                // Update entries keep their keys and texts on ParameterUpdate, because
                // FromExcelToBin does not fill those fields on the outer Parameter.
                if (par.ParameterUpdate == null)
                {
                    parName_key = par.Name;
                    parName_ZH = par.Name_ZH;
                    parName_EN = par.Name_EN;
                    parDes_key = par.Description;
                    parDes_ZH = par.Des_ZH;
                    parDes_EN = par.Des_EN;
                }
                else
                {
                    parName_key = par.ParameterUpdate.Name;
                    parName_ZH = par.ParameterUpdate.Name_ZH;
                    parName_EN = par.ParameterUpdate.Name_EN;
                    parDes_key = par.ParameterUpdate.Description;
                    parDes_ZH = par.ParameterUpdate.Des_ZH;
                    parDes_EN = par.ParameterUpdate.Des_EN;
                }

                //name
                en_item.AddOrUpdate(parName_key, parName_EN);
                // Keys are passed once per parameter, so a key repeated in the sheet reaches the
                // helper once per row, in sheet order.
                ch_item.AddOrUpdate(parName_key, parName_ZH);
                //des
                en_item.AddOrUpdate(parDes_key, parDes_EN);
                ch_item.AddOrUpdate(parDes_key, parDes_ZH);
            }
            // Saving happens only after both helpers have received every entry.
            en_item.Save();
            ch_item.Save();
        }

        /// <summary>
        /// Returns the text of any column; used for the four translation columns.
        /// </summary>
        private string GetZH_EN(IRow row, int col)
        {

            return NPOIEx.GetStringValue(row.GetCell(col));

        }

        /// <summary>
        /// Reads the series from column 19 by Enum.Parse; an empty cell yields null, and unknown
        /// text throws with the row number.
        /// </summary>
        private Series? GetSeries(IRow row)
        {
            ICell cell = row.GetCell(19);
            Series? result;
            if (NPOIEx.GetStringValue(cell) != string.Empty)
            {
                try
                {
                    result = (Series)Enum.Parse(typeof(Series), NPOIEx.GetStringValue(cell));
                }
                catch (Exception)
                {

                    throw new Exception($"错误系列类型,当前行号：{row.RowNum + 1}");
                }
            }
            else
            { return default; }

            return result;
        }

        /// <summary>
        /// Expands a power range written as min~max in column 18 into Power members. Both ends go
        /// through GetRangePower, and the result holds every member whose value is greater than the
        /// lower end's and no greater than the upper end's, e.g. "400~1000" keeps the values above
        /// P04 up to and including P10. An empty cell gives an empty list; a missing "~", a
        /// non-number or an unmapped end throws with the row number.
        /// </summary>
        private List<Power> GetPowers(IRow row)
        {
            ICell cell = row.GetCell(18);

            List<Power> result = new List<Power>();
            if (NPOIEx.GetStringValue(cell) != string.Empty)
            {
                try
                {
                    int minValue = int.Parse(cell.ToString().Split(new char[] { '~' })[0]);
                    int maxValue = int.Parse(cell.ToString().Split(new char[] { '~' })[1]);
                    Power power_Min = GetRangePower(minValue);
                    Power power_Max = GetRangePower(maxValue);

                    foreach (var item in Enum.GetValues(typeof(Power)))
                    {
                        if ((Power)item > power_Min && (Power)item <= power_Max)
                        {
                            // Enum.Parse of a member's own name returns that member, so the list
                            // follows Enum.GetValues order.
                            result.Add((Power)Enum.Parse(typeof(Power), item.ToString()));
                        }
                    }
                }
                catch (Exception)
                {

                    throw new Exception($"错误电压类型,当前行号：{row.RowNum + 1}");
                }
            }
            else
            { return result; }

            return result;
        }

        /// <summary>
        /// Maps exactly 0, 50, 100, 200, 400, 800, 1000, 1500, 2000, 3000, 3500, 5000 and 7500 to
        /// Power members. Any other number throws, and GetPowers turns that into its row-numbered
        /// error.
        /// </summary>
        private Power GetRangePower(int value)
        {
            switch (value)
            {
                case 0:
                    return Power.P00;
                case 50:
                    return Power.PA5;
                case 100:
                    return Power.P01;
                case 200:
                    return Power.P02;
                case 400:
                    return Power.P04;
                case 800:
                    return Power.P08;
                case 1000:
                    return Power.P10;
                case 1500:
                    return Power.P15;
                case 2000:
                    return Power.P20;
                case 3000:
                    return Power.P30;
                case 3500:
                    return Power.P35;
                case 5000:
                    return Power.P50;
                case 7500:
                    return Power.P75;
                default:
                    throw new Exception("未找到与之相对应的电压等级");
            }
        }

        /// <summary>
        /// Reads the voltage from column 17: exactly "200V" gives Shine and "400V" gives Summit. An
        /// empty cell or any other text gives null without an error.
        /// </summary>
        private Voltage? GetVoltage(IRow row)
        {
            ICell cell = row.GetCell(17);

            if (NPOIEx.GetStringValue(cell) != string.Empty)
            {
                try
                {
                    switch (NPOIEx.GetStringValue(cell))
                    {
                        case "200V":
                            return Voltage.Shine;
                        case "400V":
                            return Voltage.Summit;
                        default:
                            break;
                    }
                }
                catch (Exception)
                {

                    throw new Exception($"错误电压类型,当前行号：{row.RowNum + 1}");
                }


            }
            return default;
        }

        /// <summary>
        /// Reads the update type from column 16 of the second sheet by Enum.Parse; an empty cell
        /// gives null, and unknown text throws with the row number.
        /// </summary>
        private ParameterUpdateType? GetUpdateType(IRow row)
        {
            ICell cell = row.GetCell(16);
            ParameterUpdateType? result;
            if (NPOIEx.GetStringValue(cell) != string.Empty)
            {
                try
                {
                    result = (ParameterUpdateType)Enum.Parse(typeof(ParameterUpdateType), NPOIEx.GetStringValue(cell));
                }
                catch (Exception)
                {

                    throw new Exception($"错误更新类型,当前行号：{row.RowNum + 1}");
                }
            }
            else
            { return default; }

            return result;
        }

        /// <summary>
        /// Picks a workbook from Modules\Excel and validates it from row 1, skipping the header. A
        /// cancelled dialog returns before validation, so FilePath and IsReady keep their earlier
        /// values.
        /// </summary>
        private void OpenExcel()
        {
            //Excel 文件打开
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel Files|*.xls;*.xlsx";
            openFileDialog.InitialDirectory = Environment.CurrentDirectory + "\\Modules\\Excel\\";
            if (openFileDialog.ShowDialog() == true)
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileName);
                FilePath = openFileDialog.FileName;
            }
            else { return; }
            IsReady = CheckExcel(FilePath, 1);


        }


        /// <summary>
        /// Reads the description key from column 14, which becomes a resource key.
        /// </summary>
        private string GetDesKey(IRow row)
        {
            return NPOIEx.GetStringValue(row.GetCell(14));
        }

        /// <summary>
        /// Reads the address from column 12; int.Parse throws on empty or non-numeric text, and
        /// that message carries no row number.
        /// </summary>
        private int GetAddress(IRow row)
        {
            return int.Parse(NPOIEx.GetStringValue(row.GetCell(12)));
        }

        /// <summary>
        /// Unit text from column 9, stored as is.
        /// </summary>
        private string GetUnit(IRow row)
        {
            return NPOIEx.GetStringValue(row.GetCell(9));
        }

        /// <summary>
        /// Reads the default from column 8 in base 10 for UnsignedInt and Int, base 2 for Binary
        /// and base 16 for Hex. If column 8 is empty, the minimum in column 6 minus 1 is used, e.g.
        /// Int with min 0 gives -1, and Hex with min 10 gives 16 - 1 = 15. Every other data type
        /// ends in the row-numbered unknown-type error.
        /// </summary>
        private int GetDefaultValue(IRow row)
        {

            ICell cell8 = row.GetCell(8);
            DataType dataType = GetDataType(row);
            if (NPOIEx.GetStringValue(cell8) != string.Empty)
            {
                switch (dataType)
                {
                    case DataType.UnsignedInt:
                        return Convert.ToInt32(NPOIEx.GetStringValue(cell8), 10);
                    case DataType.Int:
                        return Convert.ToInt32(NPOIEx.GetStringValue(cell8), 10);
                    case DataType.Binary:
                        return Convert.ToInt32(NPOIEx.GetStringValue(cell8), 2);
                    case DataType.Hex:
                        return Convert.ToInt32(NPOIEx.GetStringValue(cell8), 16);
                    default:
                        break;
                }
            }
            else
            {

                switch (dataType)
                {
                    case DataType.UnsignedShort:
                        break;
                    case DataType.UnsignedInt:
                        return Convert.ToInt32(NPOIEx.GetStringValue(row.GetCell(6)), 10) - 1;
                    case DataType.Int:
                        return Convert.ToInt32(NPOIEx.GetStringValue(row.GetCell(6)), 10) - 1;
                    case DataType.Binary:
                        return Convert.ToInt32(NPOIEx.GetStringValue(row.GetCell(6)), 2) - 1;
                    case DataType.Hex:
                        return Convert.ToInt32(NPOIEx.GetStringValue(row.GetCell(6)), 16) - 1;
                    case DataType.Short:
                        break;

                    case DataType.Int64:
                        break;
                    case DataType.UInt64:
                        break;
                    default:
                        break;
                }
            }

            throw new Exception($"默认值未知数据类型,当前行号：{row.RowNum + 1}");
        }

        /// <summary>
        /// Reads the maximum from column 7 as a 64-bit value in the same bases as the default, e.g.
        /// Hex "FF" gives 255, and other types give 0. GetDataType runs inside the try, so an
        /// unknown type also surfaces as this row-numbered maximum error, like any parse failure.
        /// </summary>
        private long GetMaxValue(IRow row)
        {
            try
            {
                ICell cell = row.GetCell(7);

                switch (GetDataType(row))
                {
                    case DataType.UnsignedInt:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 10);
                    case DataType.Int:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 10);
                    case DataType.Binary:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 2);
                    case DataType.Hex:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 16);
                    case DataType.UnsignedShort:
                        break;
                    case DataType.UInt64:
                        break;
                    default:
                        break;
                }
                return 0;
            }
            catch (Exception)
            {

                throw new Exception($"最大值未知数据类型,当前行号：{row.RowNum + 1}");
            }

        }
        /// <summary>
        /// Reads the minimum from column 6, parsed exactly like GetMaxValue; an unknown data type
        /// or unparsable text surfaces as the row-numbered minimum error.
        /// </summary>
        private long GetMinValue(IRow row)
        {
            try
            {
                ICell cell = row.GetCell(6);

                switch (GetDataType(row))
                {
                    case DataType.UnsignedInt:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 10);
                    case DataType.Int:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 10);
                    case DataType.Binary:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 2);
                    case DataType.Hex:
                        return Convert.ToInt64(NPOIEx.GetStringValue(cell), 16);
                    case DataType.UnsignedShort:
                        break;
                    case DataType.UInt64:
                        break;
                    default:
                        break;
                }
                return 0;

            }
            catch (Exception)
            {

                throw new Exception($"最小值未知数据类型,当前行号：{row.RowNum + 1}");
            }


        }

        /// <summary>
        /// Reads the name key from column 13; it becomes the resource key and the source of the log
        /// text.
        /// </summary>
        private string GetNameKey(IRow row)
        {

            return NPOIEx.GetStringValue(row.GetCell(13));
        }

        /// <summary>
        /// Reads the data type from column 3 by Enum.Parse, which is case-sensitive. CheckEachRow
        /// compares upper-cased text, so a cell passes both steps only when its casing matches the
        /// member name; any failure becomes the row-numbered unknown-type error.
        /// </summary>
        private DataType GetDataType(IRow row)
        {
            ICell cell3 = row.GetCell(3);

            try
            {
                return (DataType)Enum.Parse(typeof(DataType), NPOIEx.GetStringValue(cell3));
            }
            catch (Exception)
            {
                throw new Exception($"未知数据类型,当前行号：{row.RowNum + 1}");
            }
        }

        /// <summary>
        /// Compares after upper-casing, so any casing of Common, Advanced or Developer is accepted;
        /// other text throws with the row number.
        /// </summary>
        private Authority GetAut(IRow row)
        {
            string aut = NPOIEx.GetStringValue(row.GetCell(2)).ToUpper();
            switch (aut)
            {
                case "COMMON":
                    return Authority.Common;
                case "ADVANCED":
                    return Authority.Advanced;
                case "DEVELOPER":
                    return Authority.Developer;
                default:
                    throw new Exception($"未知权限,当前行号：{row.RowNum + 1}");
            }
        }

        /// <summary>
        /// Reads the sub number from column 1: blank or all-space text gives null, and anything
        /// else goes through Convert.ToInt32 on the cell text.
        /// </summary>
        private int? GetSub(IRow row)
        {
            ICell cell2 = row.GetCell(1);
            if (string.IsNullOrEmpty(NPOIEx.RemoveAllSpace(NPOIEx.GetStringValue(cell2))))
            {
                return null;
            }
            else
            {
                return Convert.ToInt32(NPOIEx.GetStringValue(cell2));
            }
        }

        /// <summary>
        /// Takes the text after the first 'N' of upper-cased column 0, e.g. Pn100 gives 100 and
        /// Pn1001 gives 1001. With column 0 empty, the name key in column 13 is split instead:
        /// ABC_Pn100_Name becomes ABC_PN100_NAME, splits into ABC_P, 100_ and AME, and yields 100.
        /// A prefix containing N would shift this split.
        /// </summary>
        private int GetPn(IRow row)
        {
            ICell cell1 = row.GetCell(0);
            int result;


            if (string.IsNullOrEmpty(NPOIEx.GetStringValue(cell1)))
            {
                cell1 = row.GetCell(13);
                result = Convert.ToInt32(NPOIEx.GetStringValue(cell1).ToUpper().Split(new char[] { 'N' })[1].Split(new char[] { '_' })[0].ToString());

                if (string.IsNullOrEmpty(cell1.ToString()))
                {
                    throw new Exception($"No Pn,当前行号：{row.RowNum + 1}");
                }
            }
            else
            {
                result = Convert.ToInt32(NPOIEx.GetStringValue(cell1).ToUpper().Split(new char[] { 'N' })[1].ToString());
            }

            return result;



        }

        /// <summary>
        /// Validates rows from index i to the last with CheckEachRow and returns true when none
        /// throws. A FormatException shows WrongWrite with the 1-based sheet row i + 1 and the
        /// message. Any other exception, such as a locked file or a missing row or cell, shows
        /// CloseExcel; both failures return false.
        /// </summary>
        private bool CheckExcel(string excelFile, int i)
        {
            try
            {
                // Opening the stream first makes a file held open for writing elsewhere fail with
                // an IOException, which lands in the CloseExcel branch; the workbook itself is
                // read from the path argument.
                using (FileStream file = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    ISheet sheet = new XSSFWorkbook(excelFile).GetSheetAt(0);

                    // i is the method's parameter, so after a failure it still holds the failing
                    // row index for the message.
                    for (; i < sheet.LastRowNum + 1; i++)
                    {
                        IRow row = sheet.GetRow(i);
                        CheckEachRow(row);
                    }
                    return true;
                }
            }
            catch (FormatException ex)
            {

                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString("Info"), Content = string.Format(_localizationManager.GetString("WrongWrite"), i + 1, ex.Message) });
                return false;
            }
            catch (Exception)
            {

                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString("Info"), Content = _localizationManager.GetString("CloseExcel") });
                return false;

            }

        }
        /// <summary>
        /// Throws FormatException at the first broken rule, in the order below. A null cell in a
        /// checked column other than 1 throws NullReferenceException instead, which CheckExcel
        /// reports with CloseExcel.
        /// </summary>
        private void CheckEachRow(IRow row)
        {
            // Column 0 must read PN followed by three or four digits, ignoring case and
            // surrounding spaces, e.g. pn100 or Pn1001.
            if (!(Regex.IsMatch(row.GetCell(0).ToString().Trim().ToUpper(), "^PN[0-9]{3,4}$")))
            {
                throw new FormatException("Wrong PnNo!");
            }

            // The sub number may be empty or one digit from 0 to 3.
            if (!(Regex.IsMatch(row.GetCell(1)?.ToString().Trim() ?? string.Empty, "^$|^[0-3]{1}$")))
            {

                throw new FormatException("Wrong SubNo!");
            }

            // Authority must be COMMON, ADVANCED or DEVELOPER in any casing.
            if (row.GetCell(2).ToString().Trim().ToUpper() != "COMMON" & row.GetCell(2).ToString().Trim().ToUpper() != "ADVANCED" && (row.GetCell(2).ToString().Trim().ToUpper() != "DEVELOPER"))

            {
                throw new FormatException("Wrong Authority!");
            }

            // The data type must be one of nine names in any casing. Passing here does not ensure
            // conversion, as GetDefaultValue handles only UnsignedInt, Int, Binary and Hex.
            if ((row.GetCell(3).ToString().Trim().ToUpper() != "UNSIGNEDSHORT" && row.GetCell(3).ToString().Trim().ToUpper() != "SHORT" && row.GetCell(3).ToString().Trim().ToUpper() != "UNSIGNEDINT" && row.GetCell(3).ToString().Trim().ToUpper() != "INT" && row.GetCell(3).ToString().Trim().ToUpper() != "FLOAT32" && row.GetCell(3).ToString().Trim().ToUpper() != "BINARY" && row.GetCell(3).ToString().Trim().ToUpper() != "HEX" && row.GetCell(3).ToString().Trim().ToUpper() != "INT64" && row.GetCell(3).ToString().Trim().ToUpper() != "UINT64"))
            {
                throw new FormatException("Wrong DataType!");
            }

            // Only emptiness is checked for min and max; their format is checked during
            // conversion.
            if (string.IsNullOrEmpty(row.GetCell(6).ToString().Trim()))
            {
                throw new FormatException("Wrong MinValue!");
            }

            if (string.IsNullOrEmpty(row.GetCell(7).ToString().Trim()))
            {
                throw new FormatException("Wrong MaxValue!");
            }

            // Digits after the N, e.g. 100 from PN100.
            string pn = (row.GetCell(0).ToString()).ToUpper().Trim().Split(new char[] { 'N' })[1];

            string sub = row.GetCell(1)?.ToString().Trim() ?? string.Empty;

            int intPn = Convert.ToInt32(pn);
            string address = row.GetCell(12).ToString().Trim();
            // The address must equal the Pn number times two plus 496, e.g. Pn100 needs 696 and
            // Pn1001 needs 2498.
            if (string.IsNullOrEmpty(address) || Convert.ToInt32(address) <= 0 || Convert.ToInt32(address) != (intPn * 2) + 496)
            {
                throw new FormatException("Wrong Address!");
            }

            // The prefix here is the last path segment before the first "Pn" of the whole path,
            // upper-cased. C:\Excel\ABC_Pn.xlsx gives ABC_ with its underscore, unlike the ABC
            // used for file names in FromExcelToBin.
            string ServoNum = FilePath.Split(new string[] { "Pn" }, StringSplitOptions.None)[0].Split(new char[] { '\\' }).Last().ToUpper();

            if (pn.Length == 3)
            {
                if (sub != string.Empty)
                {
                    // Keys compare upper-cased, e.g. Pn100 with sub 2 needs ABC_PN100_2_NAME and
                    // ABC_PN100_2_DESCRIPTION.
                    if (row.GetCell(13).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn + "_" + sub + "_NAME"))
                    {
                        throw new FormatException("Wrong NameKey!");
                    }
                    if (row.GetCell(14).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn + "_" + sub + "_DESCRIPTION"))
                    {
                        throw new FormatException("Wrong DescriptionKey!");
                    }
                }
                else
                {
                    // Without a sub number the keys are e.g. ABC_PN100_NAME and
                    // ABC_PN100_DESCRIPTION.
                    if (row.GetCell(13).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn + "_NAME"))
                    {
                        throw new FormatException("Wrong NameKey!");
                    }
                    if (row.GetCell(14).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn + "_DESCRIPTION"))
                    {
                        throw new FormatException("Wrong DescriptionKey!");
                    }
                }

            }

            if (pn.Length == 4)
            {

                // For four digits the first two are written in hexadecimal, e.g. 1001 becomes A01
                // and the name key ABC_PNA01_NAME.
                var pn16 = ((Convert.ToInt32(pn.Substring(0, 2)))).ToString("X") + pn.Substring(2, 2);
                if (sub != string.Empty)
                {
                    if (row.GetCell(13).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn16 + "_" + sub + "_NAME"))
                    {
                        throw new FormatException("Wrong NameKey!");
                    }
                    if (row.GetCell(14).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn16 + "_" + sub + "_DESCRIPTION"))
                    {
                        throw new FormatException("Wrong DescriptionKey!");
                    }
                }
                else
                {
                    if (row.GetCell(13).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn16 + "_NAME"))
                    {
                        throw new FormatException("Wrong NameKey!");
                    }
                    if (row.GetCell(14).ToString().Trim().ToUpper() != (ServoNum + "PN" + pn16 + "_DESCRIPTION"))
                    {
                        throw new FormatException("Wrong DescriptionKey!");
                    }
                }

            }

            // The restart flag in column 15 must be TRUE or FALSE in any casing; surrounding
            // spaces are not trimmed here.
            if ((row.GetCell(15).ToString().ToUpper() != "TRUE") && (row.GetCell(15).ToString().ToUpper() != "FALSE"))
            {
                throw new FormatException("Wrong PowerOn!");
            }

        }


    }
}
