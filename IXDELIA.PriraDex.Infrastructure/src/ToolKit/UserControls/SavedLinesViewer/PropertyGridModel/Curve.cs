/*
 * Presents one plotted curve to a property grid and keeps the grid and the OxyPlot axis in step in
 * both directions. When the user sets range, midpoint, half-range, visibility or colour, the
 * change is pushed onto the Y axis or line series and the plot is invalidated. A background loop
 * started in the constructor polls the axis's actual range every 100 ms, for example after zooming
 * or panning, and writes the rounded values straight into the backing fields, raising
 * PropertyChanged without going back through the setters. Dispose cancels that loop.
 */
using IXDELIA.Controls.UserControls;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer.PropertyGridModel
{
    [TypeConverter(typeof(CurveTypeConverter))]
    [HideTypePropertyValue]
    public sealed class Curve : INotifyPropertyChanged, IDisposable
    {

        #region Private Fields

        private bool _browsable;

        /// <summary>
        /// _minimumY and _maximumY are written both by the setters and by the polling loop on a
        /// thread-pool thread.
        /// </summary>
        private double _minimumY;

        private double _maximumY;

        /// <summary>
        /// One token source serves the polling task and its delay; Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _cts;

        #endregion


        #region Constructor

        /// <summary>
        /// _cts must exist and YAxis must be assigned before StartMonitorYRange runs, because the
        /// loop reads both straight away. Colour and ShowCurve are not set here, so their fields
        /// keep default values until assigned.
        /// </summary>
        public Curve(int index, Axis yAxis, LineSeries lineSeries, string name)
        {
            Name = name;
            Browsable = true;

            Index = index;

            _cts = new CancellationTokenSource();

            YAxis = yAxis;

            Series = lineSeries;

            StartMonitorYRange();
        }

        #endregion


        #region Public Properties

        [Browsable(false)]
        public bool Browsable
        {
            get => _browsable;
            set
            {
                _browsable = value;
                OnPropertyChanged();
            }
        }

        [Display(ShortName = nameof(Resources.SavedLinesViewer.CurveName), Order = 1, AutoGenerateField = false)]
        public string Name { get; private set; }

        [Display(ShortName = nameof(Resources.SavedLinesViewer.MinimumY), Order = 1, AutoGenerateField = false)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MinimumY
        {
            get => _minimumY;
            // Both axis limits are rewritten from the current fields, and Reset returns the axis
            // view to that fixed range, which discards any zoom or pan.
            set
            {
                _minimumY = value;
                UpdatePlotProperty(() =>
                {
                    YAxis.Minimum = _minimumY;
                    YAxis.Maximum = MaximumY;
                    YAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        [Display(ShortName = nameof(Resources.SavedLinesViewer.MaximumY), Order = 2, AutoGenerateField = false)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MaximumY
        {
            get => _maximumY;
            set
            {
                _maximumY = value;
                UpdatePlotProperty(() =>
                {
                    YAxis.Minimum = _minimumY;
                    YAxis.Maximum = MaximumY;
                    YAxis.Reset();
                });
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Midpoint of the Y range; together with YOffset it decides the limits in UpdateYRange.
        /// </summary>
        private double _median = 50;
        [Display(ShortName = nameof(Resources.SavedLinesViewer.Monitor_YOffset))]
        [PropertyOrder(12)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double Median
        {
            get => _median;
            set
            {
                //模型
                _median = value;
                UpdateYRange();
                //界面属性
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Half-width of the Y range around Median.
        /// </summary>
        private double _yOffset = 50;
        [Display(ShortName = nameof(Resources.SavedLinesViewer.Monitor_YAmplitude))]
        [PropertyOrder(14)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double YOffset
        {
            get => _yOffset;
            set
            {
                //模型
                _yOffset = Math.Round(value, 1);
                UpdateYRange();
                //界面属性
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: Median 50 and YOffset 20 give MaximumY 70, then MinimumY 30. Each assignment
        /// goes through its setter, so the axis is reset and the plot is invalidated twice.
        /// </summary>
        void UpdateYRange()
        {
            MaximumY = Median + YOffset;
            MinimumY = Median - YOffset;
        }

        private bool _showCurve;

        [Display(ShortName = nameof(Resources.SavedLinesViewer.ShowCurve), Order = 3)]
        public bool ShowCurve
        {
            get => _showCurve;
            set
            {
                _showCurve = value;
                UpdatePlotProperty(() =>
                {
                    // The chained assignment applies the same flag to axis visibility, series
                    // visibility, zooming and panning.
                    YAxis.IsAxisVisible = Series.IsVisible = YAxis.IsZoomEnabled = YAxis.IsPanEnabled = value;
                });
                OnPropertyChanged();
            }
        }

        private Color _color;

        [Display(ShortName = nameof(Resources.SavedLinesViewer.LineColor), Order = 3)]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                // The axis colours are set directly and the series colour inside the action; both
                // use the WPF colour's string form parsed by OxyColor.Parse. One invalidation
                // after both covers them.
                YAxis.TicklineColor = YAxis.AxislineColor = YAxis.TextColor = YAxis.TitleColor = OxyPlot.OxyColor.Parse(value.ToString());
                UpdatePlotProperty(() =>
                {
                    Series.Color = OxyColor.Parse(value.ToString());
                });
                OnPropertyChanged();
            }
        }

        [Browsable(true)]
        public int Index { get; }

        [Browsable(false)]
        public LineSeries Series { get; }

        [Browsable(false)]
        public Axis YAxis { get; }

        #endregion


        #region INotifyPropertyChanged Impl

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private Methods - 数据绑定动作刷新相关


        /// <summary>
        /// Cancelling ends the polling loop, since the pending Task.Delay observes the token.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// The action is optional; the plot is invalidated even when none is given.
        /// </summary>
        private void UpdatePlotProperty(Action action = null)
        {
            //更新数据
            action?.Invoke();
            //刷新画笔
            RefreshPlot();
        }

        private void RefreshPlot()
        {
            // Passing true makes OxyPlot update series data as well as redraw.
            YAxis.PlotModel.InvalidatePlot(true);
        }

        #endregion


        #region 固定时间间隔监控动态Y轴上下限

        /// <summary>
        /// 开始监控Y轴范围
        /// </summary>
        private void StartMonitorYRange()
        {
            // Runs on the thread pool, so PropertyChanged from the loop is raised off the UI
            // thread. The loop has no exit of its own; cancellation of _cts makes the delay throw
            // and ends the task.
            Task.Run(async () =>
            {
                while (true)
                {
                    RefreshYRangeProperties();
                    await Task.Delay(TimeSpan.FromMilliseconds(100), _cts.Token);
                }
            }, _cts.Token);
        }

        /// <summary>
        /// 刷新Y轴范围的界面属性
        /// </summary>
        private void RefreshYRangeProperties()
        {
            //最小y值 保留小数点后2位
            var newMinY = Math.Round(YAxis.ActualMinimum, 2);
            // The 0.001 threshold avoids raising the event when nothing has moved. Example:
            // ActualMinimum 12.3456 rounds to 12.35, and if _minimumY is already 12.35, nothing is
            // raised.
            if (Math.Abs(newMinY - _minimumY) > 0.001)
            {
                _minimumY = newMinY;
                OnPropertyChanged(nameof(MinimumY));
            }

            //最大y值 保留小数点后2位
            var newMaxY = Math.Round(YAxis.ActualMaximum, 2);
            if (Math.Abs(newMaxY - _maximumY) > 0.001)
            {
                _maximumY = newMaxY;
                OnPropertyChanged(nameof(MaximumY));
            }

            //计算振幅值
            var amplitude = Math.Round((_maximumY - _minimumY) / 2, 2);
            //当前y轴范围的中线
            var median = amplitude + _minimumY;
            if (Math.Abs(median - Median) > 0.001)
            {
                _median = median;
                OnPropertyChanged(nameof(Median));

                _yOffset = amplitude;
                OnPropertyChanged(nameof(YOffset));
            }
        }

        #endregion
    }
}
