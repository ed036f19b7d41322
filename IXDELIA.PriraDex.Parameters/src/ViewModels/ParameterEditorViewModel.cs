/*
 * Backs the parameter editor page: after the base class loads parameters, it removes Pn030 and
 * Pn1200 and above for VDN500 servos of sub-series 2. Its commands export every stored parameter
 * to an .xlsx workbook with English and Chinese names and descriptions, run a write-then-read test
 * on top-level parameters, and show or hide the recipe column. Connection and authentication
 * events feed the servo reference and the authority. OnClosing unsubscribes both handlers plus the
 * base's localization handler.
 */
using Ixdelia.DataModel.Generic;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Parameters.DataModels;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParameterEditorViewModel : ParameterViewModel
    {
        /// <summary>
        /// 获取或设置用户获取电机参数的权限。
        /// </summary>
        private Authority _authority;

        #region Commands
        /// <summary>
        /// 读取、写入并验证下载在伺服中的参数值，写入失败的参数将会被记录到错误日志中。
        /// </summary>
        public ICommand ReadWriteTestCommand { get; }

        /// <summary>
        /// Runs ExportToExcel, which writes "&lt;servo number&gt;_Pn.xlsx" to the current working
        /// directory.
        /// </summary>
        public ICommand ExportToExcelCommand { get; }
        /// <summary>
        /// Runs OnToggleRecipe, which flips RecipeVisibility and saves recipe membership when the
        /// column is hidden again.
        /// </summary>
        public ICommand RecipeToggleCommand { get; }

        public Authority Authority
        {
            get { return _authority; }
            set
            {
                // A new value is taken only when a servo is connected, that servo is in CoreStop
                // and the value differs. Otherwise the assignment is dropped and the previous
                // authority stays.
                if (_connectedServo != null && _connectedServo.Status == ServoStatus.CoreStop && value != _authority)
                {
                    _authority = value;
#pragma warning disable 4014
                    // The returned task is not awaited, so the setter returns before the
                    // editability update completes.
                    OnUserAuthorityEditChanged();
#pragma warning restore 4014
                }
            }
        }

        #endregion Commands

        #region Constructors

        public ParameterEditorViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            TitleKey = "Parameters_ParaEditor";
            Icon = Controls.XamlIcon.XamlEnum.Setting;
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(AuthorityChanged);
            ReadWriteTestCommand = new DelegateCommand(ReadWriteTest);
            ExportToExcelCommand = new DelegateCommand(ExportToExcel);
            RecipeToggleCommand = new DelegateCommand(OnToggleRecipe);


        }

        #endregion Constructors


        protected override void LoadParametersFromDatabaseAsync(ServoNumber servoNumber)
        {
            base.LoadParametersFromDatabaseAsync(servoNumber);
            // For this sub-series it drops exactly the set that ParameterPDOMappingViewModel
            // keeps: Pn030 and every number from 1200 up.
            if (_connectedServo.ServoNumber.Series == ServoSeries.VDN500 && _connectedServo.ServoNumber.SubSeries == 2)
            {
                // ToList takes a snapshot first, because removing items from Model.Parameters
                // while the Where query enumerates it would break the enumeration.
                foreach (var p in Model.Parameters.Where(s => s.PrimaryNo == 30 || s.PrimaryNo >= 1200).ToList())
                {
                    Model.Parameters.Remove(p);
                }
            }

        }






        private async void ExportToExcel()
        {
            // The always-true predicate fetches every stored Parameter, not only those in
            // Model.Parameters, so the sub-series filtering does not apply to the export.
            var all = await base.GetItemAsync<Parameter>(s => true);
            all.Sort();
            // On multi-axis drives each parameter is stamped with the current axis and passed
            // through every registered IParameterCopyProcess. The process list is resolved again
            // for each parameter.
            if (_connectedServo.SupportMultiAxies)
            {
                all.ForEach(s => s.AxisNo = (int)CurAxis.AxisNumber);
                foreach (var param in all)
                {
                    foreach (var process in _containerProvider.Resolve<List<Models.Interfaces.IParameterCopyProcess<Parameter>>>())
                    {
                        process.Process(param, _connectedServo);
                    }
                }
            }
            // Both resource dictionaries are loaded so that each name and description key fills an
            // English column and a Chinese column.
            Infrastructure.Upgrade.XamlHelper _enRes = new Infrastructure.Upgrade.XamlHelper()
            {
                FilePath = "Resources/Resource.en-US.xaml",
            };
            _enRes.StartLoad();
            Infrastructure.Upgrade.XamlHelper _cnRes = new Infrastructure.Upgrade.XamlHelper()
            {
                FilePath = "Resources/Resource.zh-CN.xaml",
            };
            _cnRes.StartLoad();
            var list = new List<ParameterEntity>();
            foreach (var model in all)
            {
                ParameterEntity entity = ParameterEntity.FromParameter(model);
                entity.Name_EN = _enRes.GetString(entity.Name_Key);
                entity.Name_ZH = _cnRes.GetString(entity.Name_Key);
                entity.Desc_EN = _enRes.GetString(entity.Desc_Key);
                entity.Desc_ZH = _cnRes.GetString(entity.Desc_Key);
                // NeedRestart is true unless the Chinese description contains the phrase saying no
                // power cycle is needed.
                entity.NeedRestart = !entity.Desc_ZH.Contains("不需要重新上电");
                list.Add(entity);
            }

            var workbook = new XSSFWorkbook();
            var style = workbook.CreateCellStyle();
            style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            style.BorderLeft = style.BorderRight = style.BorderTop = style.BorderBottom = BorderStyle.Thin;
            style.WrapText = true;
            var sheet = workbook.CreateSheet("Pn参数");
            var header = sheet.CreateRow(0);
            int index = 0;
            // The header gets one cell per public ParameterEntity property, labelled with its
            // Description attribute. A property without one gets an empty styled cell, keeping the
            // columns aligned with the data rows.
            foreach (var prop in typeof(ParameterEntity).GetProperties())
            {
                var cell = header.CreateCell(index++);
                var desc = prop.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                if (desc != null)
                {
                    cell.SetCellValue(desc.Description);
                }
                cell.CellStyle = style;
            }
            int n = 1;
            foreach (var item in list)
            {
                index = 0;
                var row = sheet.CreateRow(n++);
                foreach (var prop in typeof(ParameterEntity).GetProperties())
                {
                    var cell = row.CreateCell(index++);
                    // Null property values are written as a single space.
                    var val = prop.GetValue(item)?.ToString() ?? " ";
                    // index has already been incremented, so 1 means the first column. Example: 5
                    // with no SubNumber becomes "Pn005", 1234 stays "Pn1234" since PadLeft never
                    // truncates, and sub-number rows get a blank cell.
                    if (index == 1)
                    {
                        if (!item.SubNumber.HasValue)
                            val = "Pn" + val.PadLeft(3, '0');
                        else val = "";
                    }
                    cell.SetCellValue(val);
                    cell.CellStyle = style;
                }
            }
            var fileName = $"{_connectedServo.ServoNumber}_Pn.xlsx";
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            // Widths are in 1/256 of a character, so 8000 is about 31 characters.
            sheet.SetColumnWidth(3, 3000);
            sheet.SetColumnWidth(4, 8000);
            sheet.SetColumnWidth(5, 8000);

            sheet.SetColumnWidth(10, 8000);
            sheet.SetColumnWidth(11, 8000);

            sheet.SetColumnWidth(13, 8000);
            sheet.SetColumnWidth(14, 8000);

            using (var filestream = File.Create($"{_connectedServo.ServoNumber}_Pn.xlsx"))
            {
                workbook.Write(filestream);
            }
        }


        /// <summary>
        /// For each top-level parameter it writes the minimum, the maximum and then the default,
        /// checking each by read-back. An exception skips that parameter's remaining writes. On
        /// full success the servo ends at the defaults, and the summary is logged at error level
        /// even when empty.
        /// </summary>
        private async void ReadWriteTest()
        {
            var builder = new StringBuilder();
            foreach (var par in Model.Parameters)
            {
                try
                {
                    if (par.Parent != null) continue;
                    // The int casts drop any fractional part of the limits.
                    if (!await WriteSucess(par, (int)par.MinValue))
                        builder.AppendLine($"Pn{par.PrimaryNo} write minValue failed!");
                    if (!await WriteSucess(par, (int)par.MaxValue))
                        builder.AppendLine($"Pn{par.PrimaryNo} write maxValue failed!");
                    if (!await WriteSucess(par, (int)par.DefaultValue))
                        builder.AppendLine($"Pn{par.PrimaryNo} write defaultValue failed!");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message);
                }
            }
            this._logger.Error("ReadWrite Test Result:\r\n" + builder.ToString());
        }
        private void OnToggleRecipe()
        {
            RecipeVisibility = RecipeVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            UpdateAllParametersVisibility();
            if(RecipeVisibility==Visibility.Collapsed)
            {
                UpdateSavedInRecipe();
            }
        }
        /// <summary>
        /// Downloads the value and uploads it back through the single-axis path or the multi-axis
        /// path on CurAxis. It returns true only if the read-back equals the written value exactly.
        /// </summary>
        private async Task<bool> WriteSucess(Parameter param, int value)
        {

            if (!_connectedServo.SupportMultiAxies)
            {
                await _connectedServo.Download(param.PrimaryNo, value);
            }
            else
            {
                await _connectedServo.MultiAxisProvider.Download(param.PrimaryNo, value, CurAxis);
            }
            int v;
            if (_connectedServo.SupportMultiAxies)
            {
                v = await _connectedServo.MultiAxisProvider.Upload(param, CurAxis);
            }
            else
            {
                v = await _connectedServo.Upload(param);
            }
            return v == value;
        }


        /// <summary>
        /// Acts only for the servo already held. The stored reference is replaced by the event's
        /// instance, since Equals can match a different object, before SetNoneSonEnabled runs.
        /// </summary>
        private void OnConnected(ConnectEventArgs args)
        {

            if (args.ConnectedServo.Equals(_connectedServo))
            {
                _connectedServo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }

        }

        /// <summary>
        /// The event's int is cast to Authority and goes through the setter's CoreStop and change
        /// guard.
        /// </summary>
        protected virtual void AuthorityChanged(int obj)
        {
            Authority = (Authority)obj;
        }
        /// <summary>
        /// Always returns true, so closing is never blocked.
        /// </summary>
        public override bool OnClosing(Prism.Regions.IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Unsubscribe(AuthorityChanged);
            _eventAggregator.GetEvent<Utility.Localization.LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }


    }


}
