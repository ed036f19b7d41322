/*
 * Binds one oscilloscope trace, an OxyPlot LineSeries with its own Y axis, to settings that can be
 * edited in a property grid. Each setter stores its value, pushes the matching change onto the
 * axis or series and then invalidates the plot, while change notifications keep the grid in step.
 * The trace is keyed either by a chosen sample parameter or by a raw address. SelectedParameter,
 * SpecifyAddress and the Parameters collection update one another, and equality checks stop the
 * round trip. A background loop started by the constructor copies the axis's actual range back
 * into Minimum and Maximum every 100 ms until Dispose cancels it, so zooming and panning show up
 * in the grid.
 */
using IXDELIA.PriraDex.Business.Oscilloscope.Annotations;
using IXDELIA.PriraDex.Business.Oscilloscope.Enumerations;
using IXDELIA.PriraDex.Business.Oscilloscope.Properties;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Color = System.Windows.Media.Color;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  [TypeConverter(typeof(ChannelTypeConverter))]
  [HideTypePropertyValue]
  public sealed class Channel : INotifyPropertyChanged, IDisposable
  {
    #region Constructors

    /// <summary>
    /// Precondition: yAxis must already belong to a PlotModel, because ShowChannel, set below,
    /// calls YAxis.PlotModel.ResetAllAxes, and every plot update invalidates that model.
    /// </summary>
    public Channel([NotNull] int index, [NotNull] Axis yAxis, [NotNull] LineSeries series)
    {
      Index = index;
      YAxis = yAxis;
      // Captured before ShowGridLine can set the thickness to zero, so showing grid lines again
      // restores the axis's original thickness.
      _gridLineThickness = YAxis.MajorGridlineThickness;
      Series = series;

      // _browsable starts false, so this assignment runs the setter and raises
      // PropertyGridPropertiesChanged, which has no subscribers yet.
      Browsable = true;
      // This also turns on grid lines and makes the axis and series visible; it runs before the
      // Parameters handler is hooked, so no selection logic runs yet.
      ShowChannel = true;
      Parameters = new OscilloscopeParameters();
      Parameters.PropertyChanged += Parameters_PropertyChanged;
      SpecifyDataTypes = new SpecifyDataTypes();
      SpecifyDataTypes.PropertyChanged += SpecifyDataTypes_PropertyChanged;

      // The channel starts in parameter mode, so the address and data-type editors are hidden,
      // on this channel's own descriptors.
      TypeDescriptor.AddProvider(new ChannelDescriptionProvider(this), this);
      UpdateSpecifyAddressMode(false);
      // Started last, after the axis and fields are set, because the loop reads
      // YAxis.ActualMinimum and ActualMaximum at once.
      StartMonitorYRange();
    }

    private void SpecifyDataTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Mirrors the data-type list's selection into SelecteSpecifyDataType; other property changes
      // of the list are ignored.
      if (e.PropertyName == "SelectedItem")
      {
        SelecteSpecifyDataType = SpecifyDataTypes.SelectedItem;
      }
    }

    #endregion Constructors

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    public event EventHandler PropertyGridPropertiesChanged;

    #endregion Public Events

    #region Public Properties

    [Browsable(false)]
    public bool Browsable
    {
      get => _browsable;
      set
      {
        if (_browsable != value)
        {
          _browsable = value;
          OnPropertyChanged();

          // Hiding a channel from the grid also hides it on the plot; making it browsable again
          // does not turn ShowChannel back on.
          if (!value)
          {
            ShowChannel = false;
          }

          // Raised only on an actual change, so listeners rebuild the grid's property list only
          // when needed.
          PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.LineColor))]
    [Editor(typeof(ColorEditor), typeof(ColorEditor))]
    [PropertyOrder(1)]
    public Color Color
    {
      get => _color;
      set
      {
        _color = value;
        // WPF Color.ToString gives a #AARRGGBB string, which OxyColor.Parse accepts; the axis
        // line, ticks, labels and title all take the line color.
        var color = OxyColor.Parse(_color.ToString());
        YAxis.TicklineColor = YAxis.AxislineColor = YAxis.TextColor = YAxis.TitleColor = color;
        UpdatePlotProperty(() => Series.Color = OxyColor.Parse(value.ToString()));
        OnPropertyChanged();
      }
    }

    [Browsable(false)]
    public string DisplayName
    {
      get
      {
        // Example: Index 0 and SpecifyAddress 26 give "ch1 0x001A". In parameter mode the
        // parameter's name is used, or an empty string when none is selected.
        if (ShowChannel && EnableSpecifyAddress)
        {
          return string.Format("ch{0} 0x{1}", Index + 1, Convert.ToString(SpecifyAddress, 16).PadLeft(4, '0').ToUpper());
        }

        return string.Format("{0}", SelectedParameter?.Name);
      }
    }

    [Browsable(false)]
    [PropertyOrder(6)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.EnableSpecifyAddress))]
    public bool EnableSpecifyAddress
    {
      get => _enableSpecifyAddress;
      set
      {
        if (_enableSpecifyAddress != value)
        {
          _enableSpecifyAddress = value;
          UpdateSpecifyAddressMode(value);
          UpdatePlotAxisInfomation();
          OnPropertyChanged();
        }
      }
    }

    [Browsable(false)]
    public int Index { get; }

    [Browsable(false)]
    public bool IsValid
    {
      get
      {
        // Address 0 counts as unset in both modes. With no parameter selected the comparison is
        // null == 0, which is false, so the channel counts as valid.
        if (EnableSpecifyAddress && SpecifyAddress == 0)
        {
          return false;
        }

        if (!EnableSpecifyAddress && (SelectedParameter?.Address == 0))
        {
          return false;
        }

        return true;
      }
    }

    [Browsable(true)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.MaximumOfYAxis))]
    [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
    [PropertyOrder(3)]
    [DefaultValue(0)]
    public double Maximum
    {
      get => _maximum;
      set
      {
        _maximum = value;
        CheckYAxisValueRange(ref _maximum);

        // Keeps at least 1 unit between the limits by moving Minimum down. Example: with Minimum
        // 0, a new Maximum of 0.5 gives Minimum -0.5; that nested setter then sees a gap of
        // exactly 1 and keeps it.
        if (_maximum <= Minimum || _maximum - Minimum < 1)
        {
          Minimum = _maximum - 1;
        }

        // Rounding happens after the nested Minimum update, so that setter saw the unrounded
        // maximum.
        _maximum = Math.Round(_maximum, 2);
        // Both limits are written before Reset, so the axis drops any zoom and shows the new
        // range.
        UpdatePlotProperty(() =>
        {
          YAxis.Maximum = _maximum;
          YAxis.Minimum = Minimum;
          YAxis.Reset();
        });

        OnPropertyChanged();
      }
    }

    [Browsable(false)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.MaximumOfYAxis))]
    [PropertyOrder(3)]
    [ReadOnly(true)]
    public double MaximumValue
    {
      // Read-only mirror of Maximum for the grid; its setter ignores the value and only raises a
      // notification.
      get => Maximum;
      set
      {
        OnPropertyChanged();
      }
    }

    [Browsable(true)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.MinimumOfYAxis))]
    [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
    [PropertyOrder(2)]
    [DefaultValue(0)]
    public double Minimum
    {
      get => _minimum;
      set
      {
        _minimum = value;
        CheckYAxisValueRange(ref _minimum);

        // Here Minimum is moved rather than Maximum. Example: with Maximum 100, a new Minimum of
        // 99.5 leaves a gap of 0.5, so Minimum becomes 99.
        if (_minimum >= Maximum || Maximum - _minimum < 1)
        {
          _minimum = Maximum - 1;
        }

        _minimum = Math.Round(_minimum, 2);
        UpdatePlotProperty(() =>
        {
          YAxis.Minimum = _minimum;
          YAxis.Maximum = Maximum;
          YAxis.Reset();
        });

        OnPropertyChanged();
      }
    }

    [Browsable(false)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.MinimumOfYAxis))]
    [PropertyOrder(2)]
    [ReadOnly(true)]
    public double MinimumValue
    {
      get => Minimum;
      set
      {
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Clamps the value to plus or minus ulong.MaxValue so the axis never gets a larger magnitude;
    /// NaN passes unchanged because its comparison is false.
    /// </summary>
    private void CheckYAxisValueRange(ref double axisValue)
    {
      ulong axisValueLimit = ulong.MaxValue;
      int axisValueSign = axisValue < 0 ? -1 : 1;

      if (Math.Abs(axisValue) > axisValueLimit)
      {
        axisValue = axisValueSign < 0 ? -1d * axisValueLimit : axisValueLimit;
      }
    }

    [Browsable(true)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.SampleParameter))]
    [Editor(typeof(OscilloscopeParametersEditor), typeof(OscilloscopeParametersEditor))]
    [PropertyOrder(0)]
    public OscilloscopeParameters Parameters { get; }

    [Browsable(false)]
    public OscilloscopeParameter SelectedParameter
    {
      get => _selectedParameter;
      set
      {
        if (!ReferenceEquals(_selectedParameter, value))
        {
          _selectedParameter = value;
          // The channel is hidden only when the selection is the first item of the list and
          // carries the Resources.None name; any other selection shows it.
          ShowChannel = Parameters.Items?.IndexOf(_selectedParameter) != 0 || _selectedParameter?.Name != Resources.None;
          // Restores backed-up points only if they were recorded for this parameter; otherwise the
          // series is left empty.
          UpdateSeriesPoints();
          UpdatePlotAxisInfomation();
          // Copies the parameter's address into SpecifyAddress, except for the entry named
          // Resources.OtherSampleParameter. That setter may set Parameters.SelectedItem, which
          // re-enters this setter, but the reference check above ends the round trip.
          if (_selectedParameter != null && _selectedParameter.Name != Resources.OtherSampleParameter)
          {
            SpecifyAddress = (uint)_selectedParameter.Address;
          }

          OnPropertyChanged();
        }
      }
    }

    [Browsable(false)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.SpecifyDataType))]
    [Editor(typeof(OsilloscopeDataTypesEditor), typeof(OsilloscopeDataTypesEditor))]
    [PropertyOrder(9)]
    public SpecifyDataTypes SpecifyDataTypes { get; }

    [Browsable(false)]
    public SpecifyDataTypeHelper SelecteSpecifyDataType
    {
      get => _selecteSpecifyDataType;
      set
      {
        _selecteSpecifyDataType = value;
        OnPropertyChanged();
      }
    }

    [Browsable(false)]
    public LineSeries Series { get; }

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.ShowChannel))]
    [PropertyOrder(4)]
    public bool ShowChannel
    {
      get => _showChannel;
      set
      {
        _showChannel = value;

        UpdatePlotProperty(() =>
        {
          YAxis.IsAxisVisible = value;
          YAxis.IsZoomEnabled = value;
          YAxis.IsPanEnabled = value;
          Series.IsVisible = value;
        }
        );

        // Grid lines follow channel visibility; through ShowGridLine this also re-applies the Y
        // range.
        ShowGridLine = value;
        // Showing a channel resets every axis of the plot, not just this one.
        if (_showChannel)
        {
          YAxis.PlotModel.ResetAllAxes();
        }

        OnPropertyChanged();
      }
    }

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.ShowGridLine))]
    [PropertyOrder(5)]
    public bool ShowGridLine
    {
      get => _showGridLine;
      set
      {
        // Re-runs the Minimum and Maximum setters with their current values. This reapplies
        // clamping and the 1-unit gap and pushes the range to the axis, including any range the
        // monitor loop copied in.
        UpdateYAxisRange();

        _showGridLine = value;
        // A thickness of 0 hides the lines; the thickness captured in the constructor brings them
        // back.
        YAxis.MajorGridlineThickness = _showGridLine ? _gridLineThickness : 0;
        UpdatePlotProperty(() => YAxis.MajorGridlineStyle = value ? LineStyle.Solid : LineStyle.None);

        OnPropertyChanged();
      }
    }

    [Browsable(false)]
    [PropertyOrder(7)]
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.SpecifyAddress))]
    [Editor(typeof(SpecifyAddressEditor), typeof(SpecifyAddressEditor))]
    public uint SpecifyAddress
    {
      get => _specifyAddress;
      set
      {
        if (_specifyAddress != value)
        {
          _specifyAddress = value;
          // Looks up the first parameter with this address and falls back to the entry named
          // Resources.OtherSampleParameter if none matches. When several parameters share an
          // address, the first one in the list wins.
          var parameter = Parameters.Items.FirstOrDefault(p => p.Address == _specifyAddress) ?? Parameters.Items.FirstOrDefault(p => p.Name == Resources.OtherSampleParameter);
          // Setting SelectedItem notifies Parameters_PropertyChanged, which updates
          // SelectedParameter; skipping an unchanged selection avoids that round trip.
          if (parameter != null && !parameter.Equals(Parameters.SelectedItem))
          {
            Parameters.SelectedItem = parameter;
          }
          UpdateSeriesPoints();
          UpdatePlotAxisInfomation();

          OnPropertyChanged();
        }
      }
    }

    [Browsable(false)]
    public Axis YAxis { get; }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Maps the selected parameter's data type to the matching helper in SpecifyDataTypes. It
    /// requires a non-null SelectedParameter and returns null if the list has no helper for that
    /// type.
    /// </summary>
    public SpecifyDataTypeHelper GetSpecifyDataType()
    {
      var dataType = ConvertParameterDataTypeToSpecifyDataType(SelectedParameter.DataType);
      return SpecifyDataTypes.Items.FirstOrDefault(t => t.SpecifyDataType == dataType);
    }

    /// <summary>
    /// Records in Series.Tag which key the points belong to, the address in address mode and the
    /// parameter otherwise, then snapshots the points. UpdateSeriesPoints later restores them only
    /// for the same key.
    /// </summary>
    public void BackupChannelsPoints()
    {
      if (EnableSpecifyAddress)
      {
        Series.Tag = SpecifyAddress;
      }
      else
      {
        Series.Tag = SelectedParameter;
      }

      _backupPoints.Clear();
      _backupPoints.AddRange(Series.Points);
    }

    /// <summary>
    /// Only stops the Y-range monitor loop; the cancelled Task.Delay throws, which ends that task.
    /// </summary>
    public void Dispose()
    {
      _cts?.Cancel();
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Unlisted data types fall back to Signed16BitDecimal.
    /// </summary>
    private SpecifyDataType ConvertParameterDataTypeToSpecifyDataType(DataType dataType)
    {
      switch (dataType)
      {
        case DataType.Integer64:
          return SpecifyDataType.Signed64BitDecimal;

        case DataType.Unsigned64:
          return SpecifyDataType.Unsigned64BitDecimal;

        case DataType.Integer32:
          return SpecifyDataType.Signed32BitDecimal;

        case DataType.Unsigned32:
          return SpecifyDataType.Unsigned32BitDecimal;

        case DataType.Integer16:
          return SpecifyDataType.Signed16BitDecimal;

        case DataType.Unsigned16:
          return SpecifyDataType.Unsigned16BitDecimal;

        default:
          return SpecifyDataType.Signed16BitDecimal;
      }
    }

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SelectedItem")
      {
        SelectedParameter = Parameters.SelectedItem;
      }
    }

    private void RefreshPlot()
    {
      YAxis.PlotModel.InvalidatePlot(true);
    }

    /// <summary>
    /// Pulls the axis's actual range, after zoom or pan, into the backing fields without going
    /// through the setters, so no clamping or axis update happens. Example: an ActualMaximum of
    /// 123.456 rounds to 123.46 and replaces a _maximum of 100, raising Maximum and MaximumValue
    /// changes. Differences up to 0.001 are ignored.
    /// </summary>
    private void RefreshYRangeProperties()
    {
      var actualMinimum = Math.Round(YAxis.ActualMinimum, 2);
      if (Math.Abs(actualMinimum - _minimum) > 0.001)
      {
        _minimum = actualMinimum;
        OnPropertyChanged(nameof(Minimum));
        OnPropertyChanged(nameof(MinimumValue));
      }

      var actualMaximum = Math.Round(YAxis.ActualMaximum, 2);
      if (Math.Abs(actualMaximum - _maximum) > 0.001)
      {
        _maximum = actualMaximum;
        OnPropertyChanged(nameof(Maximum));
        OnPropertyChanged(nameof(MaximumValue));
      }
    }

    private void ShowProperty(string propertyName, bool browsable)
    {
      // Searches this instance's descriptors, which come through the provider added in the
      // constructor.
      foreach (PropertyDescriptor desc in TypeDescriptor.GetProperties(this))
      {
        if (desc.Name == propertyName)
        {
          // Without a BrowsableAttribute there is nothing to toggle, so the search stops.
          if (!(desc.Attributes[typeof(BrowsableAttribute)] is BrowsableAttribute attr))
          {
            break;
          }

          // The property grid reads the attribute, so changing its private field here shows or
          // hides the property; the attribute is this channel's own (ChannelDescriptionProvider).
          // If the field is not found, nothing changes.
          var field = attr.GetType().GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);
          if (field == null)
          {
            return;
          }
          field.SetValue(attr, browsable);
          break;
        }
      }
    }

    private void StartMonitorYRange()
    {
      // Runs on the thread pool and polls every 100 ms. Cancelling _cts makes Task.Delay throw,
      // which is the only way the loop ends.
      Task.Run(async () =>
      {
        while (true)
        {
          RefreshYRangeProperties();
          await Task.Delay(TimeSpan.FromMilliseconds(100), _cts.Token).ConfigureAwait(false);
        }
      }, _cts.Token);
    }

    private void UpdatePlotAxisInfomation()
    {
      UpdatePlotProperty(() =>
      {
        YAxis.Title = DisplayName;
        // Raw addresses carry no unit, so the axis unit is cleared in address mode.
        YAxis.Unit = EnableSpecifyAddress ? null : SelectedParameter?.Unit;
        Series.Title = DisplayName;
        // OxyPlot tracker placeholders: {1} is the X-axis title, {2} the X value, {3} the Y-axis
        // title and {4} the Y value; each value shows two decimals followed by its axis unit.
        Series.TrackerFormatString = "{1}: {2:0.00} " + Series.XAxis?.Unit + "\n{3}: {4:0.00} " + Series.YAxis?.Unit;
      });
    }

    /// <summary>
    /// Plot changes go through here, so each action is followed by InvalidatePlot(true), which
    /// redraws with updated data.
    /// </summary>
    private void UpdatePlotProperty(Action action = null)
    {
      action?.Invoke();

      RefreshPlot();
    }

    private void UpdateYAxisRange()
    {
      // These self-assignments run the setters again, which reapplies the range rules and pushes
      // the range to the axis.
      Maximum = Maximum;
      Minimum = Minimum;
    }

    private void UpdateSpecifyAddressMode(bool specifyAddressMode)
    {
      // Both editors are shown only in address mode.
      ShowProperty("SpecifyAddress", specifyAddressMode);
      ShowProperty("SpecifyDataTypes", specifyAddressMode);
    }

    private void UpdateSeriesPoints()
    {
      // Cleared first, so a key mismatch leaves an empty trace rather than data recorded for
      // another key.
      Series.Points.Clear();
      if (EnableSpecifyAddress && Series?.Tag?.Equals(SpecifyAddress) == true)
      {
        Series.Points.AddRange(_backupPoints);
      }
      else if (!EnableSpecifyAddress && Series?.Tag?.Equals(SelectedParameter) == true)
      {
        Series.Points.AddRange(_backupPoints);
      }
    }

    #endregion Private Methods

    #region Private Fields

    /// <summary>
    /// Shared by the monitor loop and Dispose.
    /// </summary>
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly double _gridLineThickness;
    private bool _browsable;
    private Color _color;
    private bool _enableSpecifyAddress;
    /// <summary>
    /// The initial Y range is 0 to 100.
    /// </summary>
    private double _maximum = 100;
    private double _minimum;
    private OscilloscopeParameter _selectedParameter;
    private SpecifyDataTypeHelper _selecteSpecifyDataType;
    private bool _showChannel;
    private bool _showGridLine;
    private uint _specifyAddress;
    private readonly List<DataPoint> _backupPoints = new List<DataPoint>();

    #endregion Private Fields
  }
}
