/*
 * Popup view model that plots stored trace samples as up to four line series against time.
 * Construction builds a dark plot with a time axis at the bottom. It then reads the channel names
 * and units to add one Y axis and one series per named channel, and reads the stored time range to
 * size the slider in seconds. Moving the slider converts the seconds into a start time and fetches
 * that batch on a worker thread. The batch replaces all series points under the plot's SyncRoot,
 * and the plot is then redrawn.
 */
using IXDELIA.PriraDex.Data.Sqlite.TraceModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using Prism.Events;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Utility.Models;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    public class TraceFaultAnalysisViewModel : BindableBase, IPopupViewModel
    {
        #region 属性

        public ImageSource Icon { get; }

        /// <summary>
        /// Localized once in the constructor; it does not follow a later language change.
        /// </summary>
        public string Title { get; }

        public ICommand CenterCommand { get; }

        /// <summary>
        /// Also invoked once directly from the constructor to load the first window.
        /// </summary>
        public ICommand OnSliderChangedCommand { get; }

        public PlotModel MyPlotModel
        {
            get => _myPlotModel;
            set => SetProperty<PlotModel>(ref _myPlotModel, value);
        }

        /// <summary>
        /// Length of the stored time range in seconds, set by CheckTimeRange.
        /// </summary>
        public double TotalSeconds
        {
            get => _totalSeconds;
            set => SetProperty<double>(ref _totalSeconds, value);
        }

        /// <summary>
        /// Seconds offset from _minDateTime; OnSliderChanged truncates it to whole seconds, so 12.8
        /// loads from the 12 s mark.
        /// </summary>
        public double SlideValue
        {
            get => _slideValue;
            set => SetProperty<double>(ref _slideValue, value);
        }
        /// <summary>
        /// Shell width minus 150, fixed at construction; a shell width of 1200 gives 1050.
        /// </summary>
        public double SlideWidth
        {
            get => _slideWidth;
            set => SetProperty<double>(ref _slideWidth, value);
        }

        #endregion



        #region 私有成员

        /// <summary>
        /// A field stays null when its channel is named "NULL"; AddPoint ignores null series, so
        /// data for unused channels is dropped.
        /// </summary>
        private LineSeries _lineSeries1;
        private LineSeries _lineSeries2;
        private LineSeries _lineSeries3;
        private LineSeries _lineSeries4;
        /// <summary>
        /// Earliest and latest stored sample times, built from tick values returned by
        /// GetTimeRange.
        /// </summary>
        private DateTime _minDateTime;
        private DateTime _maxDateTime;
        private readonly ILocalizationManager _localizationManager;
        
        private PlotModel _myPlotModel;
        private double _totalSeconds;
        private double _slideValue;
        private double _slideWidth;

        /// <summary>
        /// Serializes point insertion in AddPoint, in addition to the SyncRoot lock held by its
        /// only caller.
        /// </summary>
        private object _addPointLock = new object();

        /// <summary>
        /// Both services are created directly rather than resolved from the container.
        /// </summary>
        private TraceSampleTypeDataService typeDataService = new TraceSampleTypeDataService();
        private TraceChannelsValueDataService dataService = new TraceChannelsValueDataService();
        #endregion



        #region 构造方法

        public TraceFaultAnalysisViewModel(IContainerProvider containerProvider)
        {
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
            var shellWindowInfo = containerProvider.Resolve<ShellWindowInfo>();
            SlideWidth = shellWindowInfo.Width - 150;
            Title = _localizationManager.GetString("Monitor_TraceFaultAnalysis");
            MyPlotModel = GetPlotModel();
            var table=typeDataService.GetTraceSampleTypeNames();

            // Order matters: the plot model must exist before axes and series are added, and
            // CheckTimeRange must set _minDateTime before the first OnSliderChanged uses it.
            GenerateAxesAndLineseries(table);
            CheckTimeRange();
            // Undoes user pan and zoom on every axis, then redraws with data ranges recomputed.
            CenterCommand = new DelegateCommand(() => {
                MyPlotModel.ResetAllAxes();
                MyPlotModel.InvalidatePlot(true);
            });
            OnSliderChangedCommand = new DelegateCommand(OnSliderChanged);
            // SlideValue is 0 here, so the first batch starts at _minDateTime.
            OnSliderChanged();

        }

        #endregion

        #region 方法

        /// <summary>
        /// Example: _minDateTime 10:00:00 and SlideValue 90.6 give 10:01:30, whose ticks select the
        /// batch. The fetch and point rebuild run on the thread pool.
        /// </summary>
        private async void OnSliderChanged()
        {
            var currentDateTime = _minDateTime.Add(new TimeSpan(0, 0, (int)SlideValue));
            await Task.Run(()=> {
                var datas = dataService.GetBatchValue(currentDateTime.Ticks);
                // The plot's SyncRoot keeps rendering from reading series while they are cleared
                // and refilled.
                lock (MyPlotModel.SyncRoot)
                {
                foreach (var values in MyPlotModel.Series)
                {
                    (values as LineSeries)?.Points.Clear();
                }
                foreach (var value in datas)
                {
                    AddPoint(_lineSeries1, value.GenerateDateTime, value.Channel1Data);
                    AddPoint(_lineSeries2, value.GenerateDateTime, value.Channel2Data);
                    AddPoint(_lineSeries3, value.GenerateDateTime, value.Channel3Data);
                    AddPoint(_lineSeries4, value.GenerateDateTime, value.Channel4Data);
                }
                }
            });
            // Runs after the await on the caller's context. Passing true recomputes axis ranges
            // from the new points.
            MyPlotModel.InvalidatePlot(true);




        }

        /// <summary>
        /// Example: a stored range from 10:00:00 to 10:05:30 gives TotalSeconds 330.
        /// </summary>
        private void CheckTimeRange()
        {

            var result = dataService.GetTimeRange();
            _minDateTime = new DateTime(result.Item1);
            _maxDateTime = new DateTime(result.Item2);
            TotalSeconds = _maxDateTime.Subtract(_minDateTime).TotalSeconds;


        }

        /// <summary>
        /// Clears series but not axes. Channels 1 and 2 get left axes and channels 3 and 4 get
        /// right axes, each on its own tier. Each series' YAxisKey matches the "YAxis" plus tier
        /// key built in AddYAxes.
        /// </summary>
        private void GenerateAxesAndLineseries(TraceSampleTypeTable table)
        {
            MyPlotModel.Series.Clear();
            _lineSeries1 = null;
            _lineSeries2 = null;
            _lineSeries3 = null;
            _lineSeries4 = null;

            // The literal "NULL" marks an unused channel: no axis and no series are created for
            // it.
            if(table.Channel1Name != "NULL")
            {
                AddYAxes(table.Channel1Name, table.Channel1Unit, 1, AxisPosition.Left, OxyColor.Parse("#FFF34336"));
                _lineSeries1 = new LineSeries()
                {
                     
                    Title = _localizationManager.GetString(table.Channel1Name),
                    Color = OxyColor.Parse("#FFF34336"),
                    YAxisKey = "YAxis1",
                };
                MyPlotModel.Series.Add(_lineSeries1);
            }

            if (table.Channel2Name != "NULL")
            {
                AddYAxes(table.Channel2Name, table.Channel2Unit, 2, AxisPosition.Left, OxyColor.Parse("#FF2195F2"));
                _lineSeries2 = new LineSeries()
                {
                    Title = _localizationManager.GetString(table.Channel2Name),
                    Color = OxyColor.Parse("#FF2195F2"),
                    YAxisKey = "YAxis2"
                };
                MyPlotModel.Series.Add(_lineSeries2);
            }

            if (table.Channel3Name != "NULL")
            {
                AddYAxes(table.Channel3Name, table.Channel3Unit, 3, AxisPosition.Right, OxyColor.Parse("#FFDB9515"));
                _lineSeries3 = new LineSeries()
                {
                    Title = _localizationManager.GetString(table.Channel3Name),
                    Color = OxyColor.Parse("#FFDB9515"),
                    YAxisKey = "YAxis3"
                };
                MyPlotModel.Series.Add(_lineSeries3);

            }
            if (table.Channel4Name != "NULL")
            {
                AddYAxes(table.Channel4Name, table.Channel4Unit, 4, AxisPosition.Right, OxyColor.Parse("#FF4CAE50"));
                _lineSeries4 = new LineSeries()
                {
                    Title = _localizationManager.GetString(table.Channel4Name),
                    Color = OxyColor.Parse("#FF4CAE50"),
                    YAxisKey = "YAxis4"
                };
                MyPlotModel.Series.Add(_lineSeries4);
            }
            
        }
        /// <summary>
        /// The axis key is derived from tier and must equal the series YAxisKey, or the series
        /// cannot find its axis. MinimumRange 0.1 and MaximumRange 1e20 limit how far the visible
        /// span can be zoomed.
        /// </summary>
        private void AddYAxes(string cname,string unit,int tier,AxisPosition pos,OxyColor color)
        {
            var yaxis= new LinearAxis
            {
                Position = pos,
                PositionTier = tier,
                MajorGridlineStyle = LineStyle.Solid,
                Key = $"YAxis{tier}",
                Angle = -90,
                MaximumRange = Math.Pow(10, 20),
                MinimumRange = Math.Pow(10, -1),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                FontWeight = 800,
                TitleFontWeight = 800,
                AxislineStyle = LineStyle.Solid,
                Title = _localizationManager.GetString(cname),
                IsAxisVisible = true,
                AxislineColor = color,
                TicklineColor = color,
                TitleColor = color,
                TextColor = color,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                MajorGridlineThickness = 1,
           };
            // A unit of "NULL" means the axis is shown without a unit.
            if (unit != "NULL")
            {
                yaxis.Unit = unit;
            }
            MyPlotModel.Axes.Add(yaxis);
        
        }
        /// <summary>
        /// Creates only the bottom time axis, labelled HH:mm:ss; the Y axes are added later per
        /// channel.
        /// </summary>
        private PlotModel GetPlotModel()
        {

            return new PlotModel()
            {
                Background = OxyColor.Parse("#000000"),
                PlotAreaBorderColor = OxyColor.Parse("#C5C5C5"),
                LegendTextColor = OxyColor.Parse("#FFFFFF"),
                LegendFontWeight = 800,
                LegendPosition = LegendPosition.TopLeft,
                LegendPlacement = LegendPlacement.Outside,
                LegendItemAlignment = HorizontalAlignment.Right,
                LegendOrientation = LegendOrientation.Horizontal,
                DefaultFont = "Microsoft YaHei",
                DefaultFontSize = 12,
                Axes =
                {
                    new DateTimeAxis
                    {
                        Position = AxisPosition.Bottom,
                        IsAxisVisible = true,
                        TicklineColor =OxyColor.Parse("#C6C6C6" ),
                        AxislineColor =OxyColor.Parse("#C6C6C6" ),
                        TextColor = OxyColor.Parse("#C6C6C6"),
                        MajorGridlineColor = OxyColor.Parse("#282828"),
                        MinorGridlineColor = OxyColor.Parse("#C6C6C6"),
                        ExtraGridlineColor =OxyColor.Parse("#C6C6C6" ),
                        MinorTicklineColor = OxyColor.Parse("#C6C6C6"),
                        TitleColor =OxyColor.Parse("#C6C6C6" ),
                        StringFormat="HH:mm:ss",
                        IntervalLength=60,
                        MinorIntervalType= DateTimeIntervalType.Milliseconds,
                        IntervalType=DateTimeIntervalType.Milliseconds,

                    }
                }
            };


        }

        private  void AddPoint(LineSeries series, DateTime gTime, double value)
        {
            if(series == null)
            {
                return;
            }
            lock (_addPointLock)
            {
                var datapoint = new DataPoint(DateTimeAxis.ToDouble(gTime), value);
                series.Points.Add(datapoint);
            }
            
        }
        #endregion
    }
}
