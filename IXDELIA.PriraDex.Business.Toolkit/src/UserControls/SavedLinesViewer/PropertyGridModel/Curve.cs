/*
 * Wraps one OxyPlot line series and its Y axis as an object for a property grid, so edits in the
 * grid reach the plot and zooming in the plot reaches the grid. Each setter stores its value,
 * applies it to the axis or series through UpdatePlotProperty, which then invalidates the plot
 * model, and raises PropertyChanged. The constructor starts a background loop that reads the
 * axis's actual range every 100 ms and copies it into the min/max fields; Dispose cancels that
 * loop. Refreshing goes through YAxis.PlotModel, so the axis must already belong to a plot model
 * before any plot-facing setter runs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer.PropertyGridModel
{
  /// <summary>
  /// 曲线属性与绘图曲线绑定类
  /// </summary>
  [TypeConverter(typeof(CurveTypeConverter))]
  [HideTypePropertyValue]
  public sealed class Curve : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public Curve(int index, Axis yAxis, LineSeries lineSeries, string name)
    {
      Name = name;
      Browsable = true;
      Index = index;
      // The token source is created before the polling loop starts at the end of the constructor,
      // because both the loop and Dispose read it.
      _cts = new CancellationTokenSource();
      // YAxis is set before monitoring starts, since the loop reads its actual range straight
      // away.
      YAxis = yAxis; 
      Series = lineSeries;

      //监听YAxis属性变化
      StartMonitorYRange();
    }

    /// <summary>
    /// 是否可视化在PropertyGrid中
    /// </summary>
    [Browsable(false)]
    public bool Browsable
    {
      get => _browsable;
      set
      {
        _browsable = value;
        // Browsable only raises the notification; it changes nothing on the plot.
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// 曲线名称
    /// </summary>
    [Browsable(false)]
    [LocalizableDisplayName(typeof(Properties.Resources), "CurveName")]
    [PropertyOrder(0)]
    public string Name { get; private set; }

    /// <summary>
    /// Y轴最小值
    /// </summary>
    [Browsable(true)]
    [LocalizableDisplayName(typeof(Properties.Resources), "MinValueOfYAxis")]
    [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
    [PropertyOrder(1)]
    [DefaultValue(0)]
    public double MinimumY
    {
      get => _minimumY;
      set
      {
        _minimumY = value;
        // Both bounds are written as a pair, and Reset drops any zoom or pan so the entered limits
        // take effect; for example, min -5 with max 10 gives an axis from -5 to 10.
        UpdatePlotProperty(() =>
        {
          YAxis.Minimum = _minimumY;
          // MaximumY returns the field, which may already hold a value copied from the axis by the
          // polling loop.
          YAxis.Maximum = MaximumY;
          YAxis.Reset();
        });
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Y轴最大值
    /// </summary>
    [Browsable(true)]
    [LocalizableDisplayName(typeof(Properties.Resources), "MaxValueOfYAxis")]
    [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
    [PropertyOrder(2)]
    [DefaultValue(0)]
    public double MaximumY
    {
      get => _maximumY;
      set
      {
        _maximumY = value;
        // Same pair write as MinimumY, so changing one bound also re-applies the other.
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
    /// 是否显示曲线
    /// </summary>
    [LocalizableDisplayName(typeof(Properties.Resources), "ShowCurve")]
    [PropertyOrder(3)]
    public bool ShowCurve
    {
      get => _showCurve;
      set
      {
        _showCurve = value;
        UpdatePlotProperty(() =>
        {
          // Zoom and pan are switched off together with visibility, so a hidden axis is not moved
          // by mouse input.
          YAxis.IsAxisVisible = value;
          YAxis.IsZoomEnabled = value;
          YAxis.IsPanEnabled = value;
          Series.IsVisible = value;
        });
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// 线条颜色
    /// </summary>
    [LocalizableDisplayName(typeof(Properties.Resources), "LineColor")]
    [Editor(typeof(ColorEditor), typeof(ColorEditor))]
    [PropertyOrder(4)]
    public Color Color
    {
      get => _color;
      set
      {
        _color = value;
        // The axis colours are set outside UpdatePlotProperty; only the series colour is followed
        // by a redraw. The WPF colour is converted through its hex text form.
        YAxis.TitleColor = YAxis.TextColor = YAxis.AxislineColor = YAxis.TicklineColor =
          OxyColor.Parse(value.ToString());
        UpdatePlotProperty(() => { Series.Color = OxyColor.Parse(value.ToString()); });
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// 数据在数据集合中的Index
    /// </summary>
    [Browsable(false)]
    public int Index { get; }

    /// <summary>
    /// 绘图曲线引用
    /// </summary>
    [Browsable(false)]
    public LineSeries Series { get; }

    /// <summary>
    /// Y轴引用
    /// </summary>
    [Browsable(false)]
    public Axis YAxis { get; }

    #region implement INotifyPropertyChanged

    /// <summary>
    /// 类属性变化事件
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// 属性变化帮助器（方便重绘PropertyGrid）
    /// </summary>
    /// <param name="propertyName"></param>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // With no subscribers nothing is raised.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region implement IDisposable

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
      // Cancelling ends the polling loop; a cancel during the pending delay ends the task as
      // cancelled.
      _cts?.Cancel();
    }

    #endregion

    #region helper method

    /// <summary>
    /// 在Model触发UpdateData前和RefreshPlotModelValue前 修改PlotModel,防止OxyPlot内Invalidated出现“元素正在修改后再次修改”的问题。
    /// </summary>
    private void UpdatePlotProperty(Action action = null)
    {
      // The action may be null, in which case only the redraw happens.
      action?.Invoke();
      RefreshPlot();
    }

    /// <summary>
    /// 刷新绘图
    /// </summary>
    private void RefreshPlot()
    {
      // Passing true makes the model update its data as well as redraw.
      YAxis.PlotModel.InvalidatePlot(true);
    }

    /// <summary>
    /// 启动监听 
    /// </summary>
    private void StartMonitorYRange()
    {
      // 创建异步任务来刷新Y轴范围
      Task.Run(async () =>
      {
        // The token is checked once per pass, between a refresh and the next 100 ms wait.
        while (!_cts.Token.IsCancellationRequested)
        {
          // 刷新Y轴范围
          RefreshYRangeProperties();

          // 等待100毫秒
          await Task.Delay(TimeSpan.FromMilliseconds(100), _cts.Token);
        }
      }, _cts.Token);
    }

    /// <summary>
    /// 刷新属性面板的Y轴范围
    /// </summary>
    private void RefreshYRangeProperties()
    {
      // The fields are written directly, not through the setters, so the axis is neither reset nor
      // invalidated. Example: an actual minimum of -3.14159 rounds to -3.14; against a stored 0
      // the gap exceeds 0.001, so the field becomes -3.14 and a MinimumY change is raised. This
      // runs on a thread-pool thread, so the event fires off the UI thread.
      var actuallyMin = Math.Round(YAxis.ActualMinimum, 2);
      if (Math.Abs(actuallyMin - _minimumY) > 0.001)
      {
        _minimumY = actuallyMin;
        OnPropertyChanged(nameof(MinimumY));
      }

      // Same rounding and 0.001 tolerance as for the minimum.
      var actuallyMax = Math.Round(YAxis.ActualMaximum, 2);
      if (Math.Abs(actuallyMax - _maximumY) > 0.001)
      {
        _maximumY = actuallyMax;
        OnPropertyChanged(nameof(MaximumY));
      }
    }
    #endregion

    #region field

    /// <summary>
    /// 是否可视化
    /// </summary>
    private bool _browsable;

    /// <summary>
    /// Y轴最小值
    /// </summary>
    private double _minimumY;

    /// <summary>
    /// Y轴最大值
    /// </summary>
    private double _maximumY;

    /// <summary>
    /// 取消监控YAxis属性
    /// </summary>
    private CancellationTokenSource _cts;

    /// <summary>
    /// 是否显示曲线
    /// </summary>
    private bool _showCurve;

    /// <summary>
    /// 曲线的颜色
    /// </summary>
    private Color _color;

    #endregion
  }
}
