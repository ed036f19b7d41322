/*
 * Loads an error-correction file, shows its corrections as a table and a line plot, and writes
 * them into ten pairs of servo parameters. On navigation, InitParameter reads parameter numbers
 * 966–975 and 976–985 for the current axis from the servo into PnDataSource. LoadFile picks a
 * parser by file extension and fills DataSource with positions and corrections through FillData,
 * then builds and draws the plot. DownLoad copies table rows into the parameter values by index,
 * and Apply sends those values to the servo, so DownLoad has to run before Apply for the file data
 * to reach the drive.
 */
using IXDELIA.PriraDex.Functions.Common;
using IXDELIA.PriraDex.Functions.Models;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Common;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    public class ErrorCorrectionViewModel : DocumentViewModel
    {
        #region Parameter
        /// <summary>
        /// Set by the file parser on each load: point count, spacing and first position of the
        /// measured run; FillData derives each row's position from them.
        /// </summary>
        private int _numberPoints;
        private double _interval;
        private double _startPosition;
        /// <summary>
        /// Row shift applied in FillData; LoadFile resets it to 0, so the shift leaves the start
        /// position unchanged there.
        /// </summary>
        private int _offset;
        #endregion

        public ICommand LoadFileCommand { get; }
        public ICommand DownLoadCommand { get; }
        public ICommand NavigateToSelectCommand { get; }
        public ICommand ApplyCommand { get; }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        public ObservableCollection<ErrCorrectTableData> DataSource { get; } = new();

        public ObservableCollection<CorrectionModel> PnDataSource { get; } = new();

        private PlotModel _plotModel;
        public PlotModel PlotModel
        {
            get => _plotModel;
            set => SetProperty(ref _plotModel, value);
        }

        public IContainerProvider ContainerProvider { get; }

        /// <summary>
        /// Takes the servo that is current when the view is created and listens for connect events;
        /// OnClosing removes that subscription.
        /// </summary>
        public ErrorCorrectionViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;


            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            TitleKey = "Functions_Homing";

            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.Homing;

            NavigateToSelectCommand = new DelegateCommand<object>(NavigateToSelectPage);

            LoadFileCommand = new DelegateCommand(LoadFile);

            DownLoadCommand = new DelegateCommand(DownLoad);

            ApplyCommand = new DelegateCommand(Apply);

            ContainerProvider = containerProvider;

        }

        /// <summary>
        /// Pairs table row k with parameter model k and stops when the table runs out, so at most
        /// the first ten rows are used. Position is cast to long, which drops the fraction (12.345
        /// becomes 12). The correction is scaled by 10000 and truncated, so 0.0123 becomes 123.
        /// </summary>
        private void DownLoad()
        {
            foreach (var item in PnDataSource)
            {
                if (PnDataSource.IndexOf(item) >= DataSource.Count)
                    break;
                item.DPosParameter.Value = (long)DataSource[PnDataSource.IndexOf(item)].Position;

                item.FEParameter.Value = (long)(DataSource[PnDataSource.IndexOf(item)].Corrections * 10000);
            }

        }

        /// <summary>
        /// Sends each model's position parameter and then its correction parameter, one awaited
        /// write at a time. Values are narrowed to int. Multi-axis drives get the current axis as
        /// well.
        /// </summary>
        private async void Apply()
        {

            foreach (var model in PnDataSource)
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.Download(model.DPosParameter.PrimaryNo, (int)model.DPosParameter.Value);

                    await _servo.Download(model.FEParameter.PrimaryNo, (int)model.FEParameter.Value);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(model.DPosParameter.PrimaryNo, (int)model.DPosParameter.Value, CurAxis);

                    await _servo.MultiAxisProvider.Download(model.FEParameter.PrimaryNo, (int)model.FEParameter.Value, CurAxis);

                }
            }
        }


        /// <summary>
        /// Reacts only when the connected servo equals the one this view holds, then takes the new
        /// reference and updates the servo-on state.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetSonEnabled(args);
            }
        }

        private void NavigateToSelectPage(object obj)
        {
            // The command parameter arrives as an object and is turned into an int through its
            // string form, so "2" selects index 2.
            SelectedIndex = Convert.ToInt32(obj.ToString());
        }

        private void LoadFile()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new();
            // Only files with these two extensions can be picked; their extension later chooses
            // the parser.
            fileDialog.Filter = "Renishaw Files|*.RTL;*.REN";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LoadFile(fileDialog.FileName);
            }
        }

        private void LoadFile(string fileName)
        {
            try
            {
                var ext = Path.GetExtension(fileName);
                // The lowercased extension, such as ".rtl", is the registration name used to
                // resolve the parser, so each supported extension needs its own registered
                // IFileParser.
                var parser = ContainerProvider.Resolve<IFileParser>(ext.ToLower());
                parser.ReadFile(fileName, out _numberPoints, out _interval, out _startPosition, out List<double> runData);
                _offset = 0;
                // A file without run data leaves the earlier table and plot in place.
                if (runData == null)
                {
                    return;
                }
                FillData(runData);

                // InitPlot has to come before Plot, because Plot clears and fills the series of
                // the PlotModel that InitPlot creates.
                InitPlot();

                Plot();
            }
            catch (Exception e)
            {

                // Only the message is kept; the original exception type and stack trace are lost.
                throw new Exception(e.Message);
            }


        }

        /// <summary>
        /// Redraws the whole series from DataSource. X is the 1-based row order and Y is the
        /// correction, so three rows plot at x = 1, 2 and 3.
        /// </summary>
        private void Plot()
        {
            PlotModel.Series.Clear();
            var LineSeries = new LineSeries();
            for (int i = 0; i < DataSource.Count; i++)
            {

                LineSeries.Points.Add(new DataPoint(i + 1, DataSource[i].Corrections));
            }
            PlotModel.Series.Add(LineSeries);
            PlotModel.InvalidatePlot(true);

        }

        private void InitPlot()
        {
            // A new PlotModel is created on each load, and the setter notifies the view to bind to
            // it.
            PlotModel = new PlotModel { Title = "误差分析", TitleColor = OxyColors.Black };

            PlotModel.Axes.Add(new LinearAxis
            {
                Key = "Index",
                Position = AxisPosition.Bottom,
                Title = "Index",

                AxislineColor = OxyColors.White,
                ExtraGridlineColor = OxyColors.White,
                MajorGridlineColor = OxyColors.White.ChangeIntensity(0.5),
                MajorGridlineStyle = OxyPlot.LineStyle.DashDotDot,
                MinorGridlineColor = OxyColors.White,
                MinorTicklineColor = OxyColors.White,
                TextColor = OxyColors.Black,
                TicklineColor = OxyColors.White,
                TitleColor = OxyColors.Black,
            });
            PlotModel.Axes.Add(new LinearAxis
            {
                Key = "Error Correction",
                Position = AxisPosition.Left,
                Title = "Error Correction",

                AxislineColor = OxyColors.White,
                ExtraGridlineColor = OxyColors.White,
                MajorGridlineColor = OxyColors.White.ChangeIntensity(0.5),
                MajorGridlineStyle = OxyPlot.LineStyle.DashDotDot,
                MinorGridlineColor = OxyColors.White,
                MinorTicklineColor = OxyColors.White,
                TextColor = OxyColors.Black,
                TicklineColor = OxyColors.White,
                TitleColor = OxyColors.Black,
            });

        }

        /// <summary>
        /// Rebuilds the table from the parsed run. With start 0, interval 25, three points and
        /// offset 0, rows 1 to 3 get positions 0, 25 and 50. runData needs at least _numberPoints +
        /// _offset entries, or the indexing throws and the exception is rethrown.
        /// </summary>
        private void FillData(List<double> runData)
        {
            try
            {
                DataSource.Clear();
                _startPosition -= _interval * _offset;
                for (int i = _offset + 1; i <= _numberPoints + _offset; i++)
                {
                    ErrCorrectTableData item = new();
                    item.Index = i;
                    double currentPosition = _startPosition + (i - 1) * _interval;
                    item.Position = Math.Round(currentPosition, 3);

                    var currentCorrection = "";
                    if (runData != null)
                    {
                        // Each value is turned into a string and parsed back, so a row is added
                        // only when that round trip succeeds.
                        currentCorrection = runData[i - 1].ToString();
                    }

                    if (double.TryParse(currentCorrection, out double cur))
                    {
                        item.Corrections = Math.Round(cur, 3);

                        DataSource.Add(item);


                    }
                    // Every row, added or not, redraws the plot on any property change, so edits
                    // in the table show at once.
                    item.PropertyChanged += ErrCorrectTableData_PropertyChanged;

                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// Redraws the plot for any property change on a row, whatever the property.
        /// </summary>
        private void ErrCorrectTableData_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Plot();
        }

        /// <summary>
        /// Runs as async void, and exceptions from loading parameters are discarded, so a failed
        /// upload leaves the parameter list short without a message.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                await InitParameter();
            }
            catch (Exception)
            {
            }
        }

        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            // Returning true lets the region close.
            _eventAggregator.GetEvent<Utility.Localization.LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }

        /// <summary>
        /// Runs only while PnDataSource is empty, so parameters are read once per view. Models
        /// already added before an exception stop later calls from retrying.
        /// </summary>
        private async Task InitParameter()
        {
            if (PnDataSource.Count > 0)
                return;
            try
            {
                for (int i = 0; i < 10; i++)
                {
                    CorrectionModel model = new CorrectionModel();
                    // Model i uses position parameter 966 + i and correction parameter 976 + i on
                    // the current axis: i = 0 gives 966 and 976, and i = 9 gives 975 and 985.
                    // First throws when one is missing.
                    model.DPosParameter = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == i + 966);

                    model.FEParameter = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == i + 976);
                    // Reflection finds every Parameter-typed property on the model and fills each
                    // with the value read from the drive, using the axis-aware call on multi-axis
                    // servos.
                    foreach (var pro in model.GetType().GetProperties())
                    {
                        if (pro.PropertyType == typeof(Parameter))
                        {
                            Parameter pn = (Parameter)pro.GetValue(model);
                            int val;
                            if (!_servo.SupportMultiAxies)
                            {
                                val = await _servo.Upload(pn);
                            }
                            else
                            {
                                val = await _servo.MultiAxisProvider.Upload(pn, CurAxis);
                            }
                            pn.Value = val;
                        }

                    }
                    // The model is listed only after all its parameters are read, so PnDataSource
                    // order matches i and the row pairing in DownLoad.
                    PnDataSource.Add(model);
                }
            }
            catch (Exception)
            {
                throw;
            }


        }
    }
}
