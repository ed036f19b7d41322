/*
 * Builds, edits and writes back a servo axis's error-compensation table and charts it. On
 * navigation, InitParameter reads from the drive for the current axis: the header values (point
 * count, start position, interval), the switch parameter and its enable child, a home state, and
 * the scaling unit. DataSource is filled either from the drive's per-point parameters
 * (CalculateData) or from a file parsed by extension and scaled by the chosen resolution
 * (LoadFile, FillData). Every row edit redraws the OxyPlot chart. DownLoad writes the header and
 * each point back, and each drive call uses the multi-axis provider when the servo supports it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.Controls;
using IXDELIA.PriraDex.Functions.Common;
using IXDELIA.PriraDex.Functions.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using System.IO;
using System.Windows.Forms;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    public class PositionCompensationViewModel : DocumentViewModel
    {
        /// <summary>
        /// Error compensation switch parameter
        /// </summary>
        private Parameter _pn009;
        /// <summary>
        /// Error compensation point parameter
        /// </summary>
        private Parameter _pnC80;
        /// <summary>
        /// Error correction starting position parameter
        /// </summary>
        private Parameter _pnC81;
        /// <summary>
        /// Error correction mean distance parameter
        /// </summary>
        private Parameter _pnC82;
        /// <summary>
        /// Scaling unit read from parameter 215 in InitParameter and used by FillData to quantize
        /// file values; stays null until InitParameter reaches it.
        /// </summary>
        private Parameter _pn215;
        /// <summary>
        /// Backing value for both ConnectEnableRes and ConnectEnableBool, filled from sub-parameter
        /// 1 of _pn009.
        /// </summary>
        private int _connectEnableRes;

        public int ConnectEnableRes
        {
            get => _connectEnableRes;
            set
            {
                if (SetProperty(ref _connectEnableRes, value))
                {
                    // The bool view reads the same field, so a change here must also notify the
                    // bound checkbox.
                    RaisePropertyChanged(nameof(ConnectEnableBool));
                }
            }
        }

        public bool ConnectEnableBool
        {
            // Only 1 maps to true; any other value, such as 2, shows as false.
            get { return _connectEnableRes == 1; }
            set { SetProperty(ref _connectEnableRes, (value ? 1 : 0)); }
        }

        public IList<CompensationResolution> CompensationResolutions { get; } = new List<CompensationResolution>();
        public ObservableCollection<ErrCorrectTableData> DataSource { get; } = new ObservableCollection<ErrCorrectTableData>();

        private const string Index_AXIS = "Index";
        private const string Position_AXIS = "Position";
        private const string Correction_AXIS = "Correction";
        private readonly IContainerProvider containerProvider;

        private int _homeState;
        private int _numberPoints;
        private double _interval;
        private double _startPosition;
        /// <summary>
        /// Shifts the window of file values that FillData copies into the table; LoadFile resets it
        /// to 0.
        /// </summary>
        private int _offset;
        private PlotModel _plotModel;
        /// <summary>
        /// Chosen scale factor applied to raw file values in FillData.
        /// </summary>
        private CompensationResolution resolution;

        public PositionCompensationViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The servo is captured once here; OnConnect replaces the reference when the same
            // servo reconnects.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            this.containerProvider = containerProvider;
            TitleKey = "Functions_PositionCompensation";
            Icon = Controls.XamlIcon.XamlEnum.Bar_simpchart;
            _eventAggregator.GetEvent<ConnectEvent>()
                 .Subscribe(OnConnect);
            ToggleCommand = new DelegateCommand<bool?>(CorrectToggleCommand);
            LoadFileCommand = new DelegateCommand(LoadFile);
            DownLoadCommand = new DelegateCommand(DownLoad);
            CalculateCommand = new DelegateCommand(CalculateData);

            // The plot must exist before anything calls Plot, which clears PlotModel.Series
            // without a null check.
            InitPlot();
            CompensationResolutions.Add(new CompensationResolution(0.01));
            CompensationResolutions.Add(new CompensationResolution(0.1));
            CompensationResolutions.Add(new CompensationResolution(0.5));
            CompensationResolutions.Add(new CompensationResolution(1));
            // Default 0.1; RunDates is still null here, so the Resolution setter does not fill or
            // plot yet.
            Resolution = CompensationResolutions[1];
        }

        private OxyColor _dpositionColor = OxyColor.FromRgb(243, 67, 54);
        private OxyColor _mpositionColor = OxyColor.FromRgb(33, 149, 242);

        /// <summary>
        /// Rebuilding the plot re-reads the localized title; Plot then redraws the series from the
        /// current table.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            InitPlot();
            Plot();
        }
        /// <summary>
        /// Rebuilds the table from the correction values stored on the drive. Row i takes position
        /// StartPosition + (i - 1) * Interval and the value of parameter 1100 + i - 1. Example:
        /// start 10, interval 2.5 and 3 points give positions 10, 12.5 and 15, read from parameters
        /// 1100, 1101 and 1102.
        /// </summary>
        private async void CalculateData()
        {
            try
            {
                DataSource.Clear();
                // The table is already cleared, so a count above 180 leaves it empty and nothing
                // is read.
                if (_numberPoints > 180)
                {
                    return;
                }
                for (int i = 1; i <= _numberPoints; i++)
                {
                    var errData = new ErrCorrectTableData();
                    errData.Index = i;
                    var position = _startPosition + (i - 1) * _interval;
                    errData.Position = Math.Round(position, 3);
                    // First throws if the axis has no such parameter; the catch logs it, and the
                    // rows read before that stay in the table.
                    var correctionParameter = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == 1100 + i - 1);
                    errData.Corrections = _servo.SupportMultiAxies
                        ? await _servo.MultiAxisProvider.Upload(correctionParameter, CurAxis)
                        : await _servo.Upload(correctionParameter);
                    DataSource.Add(errData);
                    // Subscribing lets edits to Corrections in the grid redraw the chart.
                    errData.PropertyChanged += ErrCorrectTableData_PropertyChanged;
                }
                Plot();
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to calculate data: {ex.Message}");
            }
        }

        private async void DownLoad()
        {
            try
            {
                // Same 180-point limit as CalculateData. Here nothing is written when the count is
                // larger, or when the table holds fewer rows than the count.
                if (_numberPoints > 180 || DataSource.Count < _numberPoints)
                {
                    return;
                }
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.Download(_pnC80.PrimaryNo, _numberPoints);
                    // The casts truncate toward zero, so a start position of 12.7 is written as
                    // 12.
                    await _servo.Download(_pnC81.PrimaryNo, (int)_startPosition);
                    await _servo.Download(_pnC82.PrimaryNo, (int)_interval);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(_pnC80.PrimaryNo, _numberPoints, CurAxis);
                    await _servo.MultiAxisProvider.Download(_pnC81.PrimaryNo, (int)_startPosition, CurAxis);
                    await _servo.MultiAxisProvider.Download(_pnC82.PrimaryNo, (int)_interval, CurAxis);
                }
                // Points are written after the three header parameters, one per parameter from
                // 1100 upward. DataSource holds at least _numberPoints rows, as checked above.
                for (int i = 0; i < _numberPoints; i++)
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        // Corrections are truncated the same way: 2.5 becomes 2 and -2.5 becomes
                        // -2.
                        await _servo.Download(1100 + i, (int)DataSource[i].Corrections);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.Download(1100 + i, (int)DataSource[i].Corrections, CurAxis);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to download: {ex.Message}");
            }

        }

        public int HomeState
        {
            get => _homeState;
            set => SetProperty(ref _homeState, value);
        }

        public int NumberPoints
        {
            get => _numberPoints;
            set => SetProperty(ref _numberPoints, value);
        }

        public double Interval
        {
            get => _interval;
            set => SetProperty(ref _interval, value);
        }


        public double StartPosition
        {
            get => _startPosition;
            set => SetProperty(ref _startPosition, value);
        }

        public int Offset
        {
            get => _offset;
            set => SetProperty(ref _offset, value);
        }

        public PlotModel PlotModel
        {
            get => _plotModel;
            set => SetProperty(ref _plotModel, value);
        }

        /// <summary>
        /// Changing the resolution re-scales and replots the loaded file values. It does nothing
        /// when no file has been loaded.
        /// </summary>
        public CompensationResolution Resolution
        {
            get => resolution;
            set
            {
                if (SetProperty(ref resolution, value) && RunDates != null)
                {
                    FillData(RunDates);
                    Plot();
                }
            }
        }

        public ICommand ToggleCommand { get; }
        public ICommand LoadFileCommand { get; }
        public ICommand DownLoadCommand { get; }
        public ICommand CalculateCommand { get; }

        private void LoadFile()
        {
            var dialog = new OpenFileDialog();
            // Only .RTL and .REN files are offered; the extension later picks the parser.
            dialog.Filter = "Renishaw Files|*.RTL;*.REN";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LoadFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Raw values from the last parsed file; filled by the out argument of ReadFile and kept so
        /// a resolution change can re-scale them.
        /// </summary>
        public List<double> RunDates;

        private void LoadFile(string fileName)
        {
            try
            {

                var extension = Path.GetExtension(fileName);
                // The parser is a named registration keyed by the lower-cased extension including
                // its dot, so "A.RTL" resolves ".rtl". An unregistered extension throws, and the
                // catch logs it.
                var fileParser = containerProvider.Resolve<IFileParser>(extension.ToLower());

                fileParser.ReadFile(fileName, out int number, out double interval, out double startPosition, out RunDates);

                NumberPoints = number;
                Interval = interval;
                StartPosition = startPosition;
                // Set on the field, so no property change is raised for Offset.
                _offset = 0;
                if (RunDates != null)
                {
                    FillData(RunDates);
                    Plot();
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to load file: {ex.Message}");
            }
        }

        /// <summary>
        /// Redraws three series against the shared Index axis: corrections on the right-hand axis,
        /// and position and position plus correction on the left-hand axis. Example: a row at
        /// position 10 with correction 0.5 plots 0.5, 10 and 10.5 at its index. The x value is the
        /// row's place in the table plus one, not its Index property.
        /// </summary>
        private void Plot()
        {
            PlotModel.Series.Clear();
            var lineSeriesI = new LineSeries
            {
                XAxisKey = Index_AXIS,
                YAxisKey = Correction_AXIS
            };
            for (int i = 0; i < DataSource.Count; i++)
            {
                lineSeriesI.Points.Add(new DataPoint(i + 1, DataSource[i].Corrections));
            }
            PlotModel.Series.Add(lineSeriesI);


            var lineSeriesD = new LineSeries
            {
                XAxisKey = Index_AXIS,
                YAxisKey = Position_AXIS,
                Color = _dpositionColor
            };
            for (int i = 0; i < DataSource.Count; i++)
            {
                lineSeriesD.Points.Add(new DataPoint(i + 1, DataSource[i].Position));
            }
            PlotModel.Series.Add(lineSeriesD);


            var lineSeriesM = new LineSeries
            {
                XAxisKey = Index_AXIS,
                YAxisKey = Position_AXIS,
                Color = _mpositionColor
            };
            for (int i = 0; i < DataSource.Count; i++)
            {
                lineSeriesM.Points.Add(new DataPoint(i + 1, DataSource[i].Position + DataSource[i].Corrections));
            }
            PlotModel.Series.Add(lineSeriesM);


            // updateData makes OxyPlot re-read the newly added points before rendering.
            PlotModel.InvalidatePlot(updateData: true);
        }

        /// <summary>
        /// Scales each raw value by Resolution and rounds it to a multiple of the unit from _pn215.
        /// Then it copies _numberPoints values, starting after _offset, into new table rows.
        /// </summary>
        private void FillData(List<double> runData)
        {
            try
            {
                List<double> dates = new List<double>();
                // A null or zero unit falls back to 1, so the division below never divides by
                // zero.
                double unit = (_pn215.Value ?? 1) != 0 ? _pn215.Value ?? 1 : 1;
                runData.ForEach(d =>
                {
                    // Example: raw 12345 at resolution 0.01 with unit 1 gives 123.45. Raw 25 at
                    // resolution 0.1 with unit 2 gives 1.25, which stays 1.25 after rounding and
                    // becomes 2.5 after multiplying back.
                    dates.Add(Math.Round(d * Resolution.Value / unit, 3) * unit);
                });
                DataSource.Clear();

                // Row indexes run from _offset + 1 to _offset + _numberPoints. When the file has
                // fewer values, dates[i - 1] throws, the catch logs it, and the rows added before
                // that stay.
                for (int i = _offset + 1; i <= _numberPoints + _offset; i++)
                {
                    var errData = new ErrCorrectTableData()
                    {
                        Index = i
                    };
                    // Same position formula as CalculateData, applied to the shifted index.
                    var position = _startPosition + (i - 1) * _interval;
                    errData.Position = Math.Round(position, 3);
                    string strData = "";
                    if (dates != null)
                    {
                        strData = dates[i - 1].ToString();
                    }
                    // The value is formatted and parsed back; only rows that parse are added to
                    // the table.
                    if (double.TryParse(strData, out double corrections))
                    {
                        errData.Corrections = Math.Round(corrections, 3);
                        DataSource.Add(errData);
                    }
                    errData.PropertyChanged += ErrCorrectTableData_PropertyChanged;

                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to fill data: {ex.Message}");
            }
        }

        /// <summary>
        /// Any property change on any row rebuilds the whole chart.
        /// </summary>
        private void ErrCorrectTableData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Plot();
        }

        /// <summary>
        /// Sets or clears bits of the switch parameter and writes the whole value to the drive. A
        /// null argument throws on param.Value and is caught, so nothing is written.
        /// </summary>
        private async void CorrectToggleCommand(bool? param)
        {
            try
            {
                if (param.Value)
                {
                    // Sets bit 4: 0x0001 becomes 0x0011.
                    _pn009.Value = _pn009.Value | 16;
                }
                else
                {
                    // The mask keeps the low four bits and the high byte and clears bits 4 to 7:
                    // 0x12F3 becomes 0x1203.
                    _pn009.Value = _pn009.Value & 0xFF0F;
                }

                if (!_servo.SupportMultiAxies)
                {
                    // _pn009 is only set by InitParameter; before that this line throws and the
                    // catch logs it.
                    await _servo.Download(_pn009.PrimaryNo, (int)_pn009.Value);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(_pn009.PrimaryNo, (int)_pn009.Value, CurAxis);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to download " + ex.Message);
            }
        }


        private void OnConnect(ConnectEventArgs args)
        {
            // Events for other servos are ignored; the equal but newly delivered instance replaces
            // the stored reference.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetSonEnabled(args);
            }
        }
        /// <summary>
        /// Detaches both event handlers so the closed view is no longer called back; returning true
        /// lets the region close.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
        /// <summary>
        /// The handler is async void, so InitParameter's exceptions are caught here rather than
        /// passed to the caller.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                await InitParameter();
            }
            catch (Exception e)
            {
                _logger.Error("PositionCompensation Init fail " + e.Message);
            }
        }

        /// <summary>
        /// Creates a new PlotModel, which drops any existing series, with three keyed axes. Plot
        /// refers to these axes through the keys Index, Position and Correction.
        /// </summary>
        private void InitPlot()
        {
            PlotModel = new PlotModel
            {
                Title = _localizationManager.GetString("ErrorTrend"),
                TitleColor = OxyColors.Black,
            };
            PlotModel.Axes.Add(new LinearAxis() { Key = Index_AXIS, Position = AxisPosition.Bottom, Title = Index_AXIS, MajorGridlineStyle = LineStyle.DashDotDot, AxislineColor = OxyColors.White, ExtraGridlineColor = OxyColors.White, MajorGridlineColor = OxyColors.White.ChangeIntensity(0.5), MinorGridlineColor = OxyColors.White, MinorTicklineColor = OxyColors.White, TextColor = OxyColors.Black, TicklineColor = OxyColors.White, TitleColor = OxyColors.Black });
            PlotModel.Axes.Add(new LinearAxis() { Key = Position_AXIS, Position = AxisPosition.Left, Title = Position_AXIS, MajorGridlineStyle = LineStyle.DashDotDot, AxislineColor = OxyColors.White, ExtraGridlineColor = OxyColors.White, MajorGridlineColor = OxyColors.White.ChangeIntensity(0.5), MinorGridlineColor = OxyColors.White, MinorTicklineColor = OxyColors.White, TextColor = OxyColors.Black, TicklineColor = OxyColors.White, TitleColor = OxyColors.Black });
            PlotModel.Axes.Add(new LinearAxis() { Key = Correction_AXIS, Position = AxisPosition.Right, Title = Correction_AXIS, MajorGridlineStyle = LineStyle.DashDotDot, AxislineColor = OxyColors.White, ExtraGridlineColor = OxyColors.White, MajorGridlineColor = OxyColors.White.ChangeIntensity(0.5), MinorGridlineColor = OxyColors.White, MinorTicklineColor = OxyColors.White, TextColor = OxyColors.Black, TicklineColor = OxyColors.White, TitleColor = OxyColors.Black });

        }
        /// <summary>
        /// Reads the header and support values in a fixed order. An exception stops the sequence
        /// and is logged, so the parameter fields after the failing step stay unset. DownLoad and
        /// the toggle then throw when they reach them, and their own catches log it.
        /// </summary>
        private async Task InitParameter()
        {
            try
            {
                var parameters = _servo.Parameters;
                // Run before reading _pn009.Children, which the enable value below comes from.
                parameters.LinkParentAndChildren();
                _pn009 = parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == 9);
                int val;
                if (_servo.SupportMultiAxies)
                {
                    val = await _servo.MultiAxisProvider.Upload(_pn009, CurAxis);
                    _pn009.Value = val;
                }
                else
                {
                    val = await _servo.Upload(_pn009);
                    _pn009.Value = val;
                }
                // Read from the child parameter after the parent upload, so the child value must
                // reflect the uploaded parent value.
                ConnectEnableRes = (int)_pn009.Children.Where(s => s.SubNo == 1).First().Value;
                // Parameter 1281 supplies the start position; DownLoad writes StartPosition back
                // to it.
                _pnC81 = parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == 1281);
                if (_servo.SupportMultiAxies)
                {
                    val = await _servo.MultiAxisProvider.Upload(_pnC81, CurAxis);
                    StartPosition = val;
                }
                else
                {
                    val = await _servo.Upload(_pnC81);
                    StartPosition = val;
                }
                // Parameter 1280 supplies the point count, which bounds both CalculateData and
                // DownLoad.
                _pnC80 = parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == 1280);
                if (_servo.SupportMultiAxies)
                {
                    
                    val = await _servo.MultiAxisProvider.Upload(_pnC80, CurAxis);
                    NumberPoints = val;
                }
                else
                {
                    val = await _servo.Upload(_pnC80);
                    NumberPoints = val;
                }
                // Parameter 1282 supplies the interval between positions; it is read as an
                // integer, so fractional intervals only arrive from a file.
                _pnC82 = parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == 1282);
                if (_servo.SupportMultiAxies)
                {
                    
                    val = await _servo.MultiAxisProvider.Upload(_pnC82, CurAxis);
                    Interval = val;
                }
                else
                {
                    val = await _servo.Upload(_pnC82);
                    Interval = val;
                }
                if (_servo.SupportMultiAxies)
                {
                    // Read by address rather than through a parameter object; its value is only
                    // shown through HomeState.
                    HomeState = await _servo.MultiAxisProvider.ReadAsync(5889, CurAxis);
                }
                else
                {
                    HomeState = await _servo.ReadAsync(5889);
                }
                // Read last; FillData uses it as the rounding unit.
                _pn215 = parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(s => s.PrimaryNo == 215);
                if (_servo.SupportMultiAxies)
                {
                    val = await _servo.MultiAxisProvider.Upload(_pn215, CurAxis);
                    _pn215.Value = val;
                }
                else
                {
                    val = await _servo.Upload(_pn215);
                    _pn215.Value = val;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to initialize related paramters: {ex.Message}");
            }
        }
    }
}
