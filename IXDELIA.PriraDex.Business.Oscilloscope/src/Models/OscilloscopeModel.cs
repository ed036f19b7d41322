/*
 * Holds the oscilloscope's settings and its OxyPlot plot. Reset builds a shared time axis and, for
 * each channel, a Y axis and a line series. Start clears the points and flags the device as
 * sampling, and Stop clears that flag and backs up each channel's points. A change to a channel's
 * parameter or address runs UpdateChannelsBrowsable, which hides the channels whose sample slots a
 * wider channel before them uses. SampleParametersAddresses then turns the visible channels into
 * the list of registers to sample. Grid rows are shown or hidden by writing into their
 * BrowsableAttribute through reflection.
 */
using IXDELIA.PriraDex.Business.Oscilloscope.Enumerations;
using IXDELIA.PriraDex.Business.Oscilloscope.Properties;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  /// <summary>
  /// The oscilloscope's settings (shown in the property grid with one row per channel) and its
  /// plot: one time axis, and a Y axis and a line per channel. A channel whose sample takes several
  /// words also takes the sample slots of the channels after it, which are then hidden.
  /// </summary>
  public sealed class OscilloscopeModel : INotifyPropertyChanged, IRulerYAxisKeyProvider, IDisposable
  {
    /// <summary>
    /// Key that ties every line series to the one time axis.
    /// </summary>
    private const string XAxisKey = "XAxis";
    private string _busyHeader;
    private bool _fixedYRange;
    private bool _initializedSampleParameters;
    private bool _isBusy;
    private bool _isFastStart;
    private double _progressValue;
    /// <summary>
    /// Starts at 1, and the setter keeps it at 1 or more.
    /// </summary>
    private int _samplePeriod = 1;
    private Channel _selectedRulerChannel;
    private bool _showDataPoints;
    private bool _showToolTip;
    private TriggerMode _triggerMode;
    private double _triggerThreshold;
    private bool _userRuler;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised when the rows of the property grid change (a channel shown or hidden).
    /// </summary>
    public event EventHandler PropertyGridPropertiesChanged;

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.TriggerMode))]
    [PropertyOrder(0)]
    public TriggerMode TriggerMode
    {
      get => _triggerMode;
      set => SetProperty(ref _triggerMode, value);
    }

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.TriggerThreshold))]
    [PropertyOrder(1)]
    public double TriggerThreshold
    {
      get => _triggerThreshold;
      set => SetProperty(ref _triggerThreshold, value);
    }

    /// <summary>
    /// In the drive's base sample periods (ServoNumber.GetSamplePeriod, microseconds).
    /// </summary>
    [LocalizableDisplayName(typeof(Resources), nameof(Resources.SamplePeriod))]
    [PropertyOrder(2)]
    public int SamplePeriod
    {
      get => _samplePeriod;
      set
      {
        // Values below 1 are stored as 1, so 0 or -5 becomes 1. The millisecond value depends on
        // this one, so it is announced every time, even when nothing changed.
        SetProperty(ref _samplePeriod, Math.Max(1, value));
        OnPropertyChanged(nameof(SamplePeriodInMillisecond));
      }
    }

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.FastStart))]
    [PropertyOrder(3)]
    public bool IsFastStart
    {
      get => _isFastStart;
      set => SetProperty(ref _isFastStart, value);
    }

    [LocalizableDisplayName(typeof(Resources), nameof(Resources.FixedYRange))]
    [PropertyOrder(4)]
    public bool FixedYRange
    {
      get => _fixedYRange;
      set => SetProperty(ref _fixedYRange, value);
    }

    /// <summary>
    /// Grid rows for up to eight channels. A row past the channel count returns null, and Reset
    /// hides it.
    /// </summary>
    [Browsable(true)] [PropertyOrder(10)] public Channel Channel1 => ChannelCollection.ElementAtOrDefault(0);
    [Browsable(true)] [PropertyOrder(11)] public Channel Channel2 => ChannelCollection.ElementAtOrDefault(1);
    [Browsable(true)] [PropertyOrder(12)] public Channel Channel3 => ChannelCollection.ElementAtOrDefault(2);
    [Browsable(true)] [PropertyOrder(13)] public Channel Channel4 => ChannelCollection.ElementAtOrDefault(3);
    [Browsable(true)] [PropertyOrder(14)] public Channel Channel5 => ChannelCollection.ElementAtOrDefault(4);
    [Browsable(true)] [PropertyOrder(15)] public Channel Channel6 => ChannelCollection.ElementAtOrDefault(5);
    [Browsable(true)] [PropertyOrder(16)] public Channel Channel7 => ChannelCollection.ElementAtOrDefault(6);
    [Browsable(true)] [PropertyOrder(17)] public Channel Channel8 => ChannelCollection.ElementAtOrDefault(7);

    [Browsable(false)]
    public List<Channel> ChannelCollection { get; } = new List<Channel>();

    [Browsable(false)]
    public PlotModel PlotModel { get; private set; }

    [Browsable(false)]
    public LinearAxis XAxis { get; private set; }

    /// <summary>
    /// The base period times SamplePeriod, turned from microseconds into milliseconds: SamplePeriod
    /// 4 on a 250 µs base gives 1000 / 1000 = 1 ms.
    /// </summary>
    [Browsable(false)]
    public double SamplePeriodInMillisecond => SamplePeriod * Instances.CurrentDevice.ServoNumber.GetSamplePeriod() / 1000;

    [Browsable(false)]
    public bool HasDataPoint => ChannelCollection.Any(c => c.Series.Points.Count > 0);

    /// <summary>
    /// The register each sample slot reads, in slot order: a channel's address and, for a sample
    /// of several words, its children's addresses or the addresses after it; 0 for a channel
    /// sampling nothing. Hidden channels take no slot.
    /// </summary>
    [Browsable(false)]
    public List<int> SampleParametersAddresses
    {
      get
      {
        var addresses = new List<int>();
        // Visible channels are walked in index order, so slot order follows channel order. A
        // channel with a 32-bit specified type at address 100 gives 100 and 101 and takes the slot
        // of the next channel, which is hidden.
        foreach (var channel in ChannelCollection.Where(c => c.Browsable))
        {
          // An invalid channel still keeps its slot, with address 0.
          if (!channel.IsValid)
            addresses.Add(0);
          else if (!channel.EnableSpecifyAddress && channel.SelectedParameter.CalculateMethod.IsCombineMethod())
            addresses.AddRange(channel.SelectedParameter.Children.Select(c => c.Address));
          else
            addresses.AddRange(Enumerable.Range(0, GetWordCount(channel)).Select(w => (int)channel.SpecifyAddress + w));
        }

        return addresses;
      }
    }

    [Browsable(false)]
    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        SetProperty(ref _isBusy, value);
        // Copied to the current device's IsSampling on every set, even when the value is
        // unchanged.
        Instances.CurrentDevice.IsSampling = value;
      }
    }

    [Browsable(false)]
    public string BusyHeader
    {
      get => _busyHeader;
      set => SetProperty(ref _busyHeader, value);
    }

    [Browsable(false)]
    public double ProgressValue
    {
      get => _progressValue;
      set => SetProperty(ref _progressValue, value);
    }

    [Browsable(false)]
    public bool InitializedSampleParameters
    {
      get => _initializedSampleParameters;
      set => SetProperty(ref _initializedSampleParameters, value);
    }

    [Browsable(false)]
    public bool ShowDataPoints
    {
      get => _showDataPoints;
      set => SetProperty(ref _showDataPoints, value);
    }

    [Browsable(false)]
    public bool ShowToolTip
    {
      get => _showToolTip;
      set => SetProperty(ref _showToolTip, value);
    }

    [Browsable(false)]
    public bool UserRuler
    {
      get => _userRuler;
      set => SetProperty(ref _userRuler, value);
    }

    /// <summary>
    /// The channel the ruler measures on.
    /// </summary>
    [Browsable(false)]
    public Channel SelectedRulerChannel
    {
      get => _selectedRulerChannel;
      set => SetProperty(ref _selectedRulerChannel, value);
    }

    [Browsable(false)]
    public string RulerYAxisKey => SelectedRulerChannel?.YAxis.Key;

    /// <summary>
    /// A new plot with the configured number of channels (ServoAddresses.Oscilloscope_ChannelsCount,
    /// at most 8), each on its own Y axis.
    /// </summary>
    public void Reset()
    {
      // The old channels are unhooked before they are disposed, so they no longer call back into
      // this model.
      foreach (var channel in ChannelCollection)
      {
        channel.PropertyChanged -= Channel_PropertyChanged;
        channel.PropertyGridPropertiesChanged -= Channel_PropertyGridPropertiesChanged;
        channel.Dispose();
      }

      ChannelCollection.Clear();
      // A new axis and plot on every reset; the view learns of them through the PlotModel
      // notification near the end.
      XAxis = new LinearAxis
      {
        Key = XAxisKey,
        Position = AxisPosition.Bottom,
        Title = Resources.Time,
        Unit = Resources.Millisecond,
        MajorGridlineStyle = LineStyle.Solid
      };
      PlotModel = new PlotModel();
      PlotModel.Axes.Add(XAxis);
      // The channel count comes from the drive's configuration and is capped at 8, the number of
      // grid rows.
      var count = Math.Min(8, Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_ChannelsCount);
      for (var i = 0; i < count; i++)
      {
        // Y axes take turns on each side and move outward in pairs: channel 0 is left tier 0,
        // channel 1 right tier 0, channel 2 left tier 1 and channel 3 right tier 1.
        var yAxis = new LinearAxis
        {
          Key = $"YAxis{i}",
          Position = i % 2 == 0 ? AxisPosition.Left : AxisPosition.Right,
          PositionTier = i / 2,
          MajorGridlineStyle = LineStyle.Solid
        };
        var series = new LineSeries { XAxisKey = XAxisKey, YAxisKey = yAxis.Key };
        PlotModel.Axes.Add(yAxis);
        PlotModel.Series.Add(series);
        // Colours repeat when there are more channels than Instances.AvailableColors.
        var channel = new Channel(i, yAxis, series) { Color = Instances.AvailableColors[i % Instances.AvailableColors.Count] };
        channel.PropertyChanged += Channel_PropertyChanged;
        channel.PropertyGridPropertiesChanged += Channel_PropertyGridPropertiesChanged;
        ChannelCollection.Add(channel);
      }

      // All eight rows are set: with a count of 3, Channel1 to Channel3 are shown and Channel4 to
      // Channel8 are hidden.
      for (var i = 0; i < 8; i++)
      {
        ShowProperty($"Channel{i + 1}", i < count);
      }

      // The ruler starts on the first channel, or on none when there are no channels.
      SelectedRulerChannel = ChannelCollection.FirstOrDefault();
      OnPropertyChanged(nameof(PlotModel));
      // The grid reloads its rows because their visibility changed.
      PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A new capture: the old points are dropped.
    /// </summary>
    public void Start()
    {
      ChannelCollection.ForEach(c => c.Series.Points.Clear());
      IsBusy = true;
    }

    /// <summary>
    /// The capture ended; its points are kept with the channel's source.
    /// </summary>
    public void Stop()
    {
      IsBusy = false;
      // Points are backed up only after the busy state is cleared.
      ChannelCollection.ForEach(c => c.BackupChannelsPoints());
    }

    public void Erase()
    {
      ChannelCollection.ForEach(c => c.Series.Points.Clear());
      // Erase also removes annotations, then fits the emptied axes again.
      PlotModel.Annotations.Clear();
      Center();
    }

    /// <summary>
    /// Fits the axes to the lines again; a fixed Y range keeps the channels' limits.
    /// </summary>
    public void Center()
    {
      // There is nothing to fit before the first Reset.
      if (PlotModel == null)
        return;
      // NaN limits let OxyPlot scale the axis to its data, and Reset drops any zoom or pan.
      XAxis.Minimum = double.NaN;
      XAxis.Maximum = double.NaN;
      XAxis.Reset();
      foreach (var channel in ChannelCollection)
      {
        // With a fixed range, the channel's own Minimum and Maximum bound its axis; otherwise the
        // axis scales to its data.
        channel.YAxis.Minimum = FixedYRange ? channel.Minimum : double.NaN;
        channel.YAxis.Maximum = FixedYRange ? channel.Maximum : double.NaN;
        channel.YAxis.Reset();
      }

      // Passing true makes the plot update from its data as well as redraw.
      PlotModel.InvalidatePlot(true);
    }

    public void Dispose()
    {
      ChannelCollection.ForEach(c => c.Dispose());
    }

    /// <summary>
    /// Words one sample of the channel takes, as ReadDataAsync decodes them.
    /// </summary>
    private static int GetWordCount(Channel channel)
    {
      // Without a specified address, a combining parameter takes one word for each child and any
      // other parameter takes one word.
      if (!channel.EnableSpecifyAddress)
        return channel.SelectedParameter.CalculateMethod.IsCombineMethod() ? channel.SelectedParameter.Children.Count : 1;
      // With a specified address, 32-bit types take two words, 64-bit types take four, and any
      // other type, or none, takes one.
      switch (channel.SelecteSpecifyDataType?.SpecifyDataType)
      {
        case SpecifyDataType.Signed32BitDecimal:
        case SpecifyDataType.Unsigned32BitDecimal:
        case SpecifyDataType.Float32:
          return 2;
        case SpecifyDataType.Signed64BitDecimal:
        case SpecifyDataType.Unsigned64BitDecimal:
        case SpecifyDataType.Float64:
          return 4;
        default:
          return 1;
      }
    }

    private void UpdateChannelsBrowsable()
    {
      // The first channel index that an earlier visible channel does not already cover.
      var takenUntil = 0;
      foreach (var channel in ChannelCollection)
      {
        // Channel 0, valid with a 64-bit type, covers slots 0 to 3, so takenUntil becomes 4:
        // channels 1 to 3 are hidden and channel 4 is shown. A visible channel that is invalid
        // covers only its own slot.
        channel.Browsable = channel.Index >= takenUntil;
        ShowProperty($"Channel{channel.Index + 1}", channel.Browsable);
        if (channel.Browsable)
          takenUntil = channel.Index + (channel.IsValid ? GetWordCount(channel) : 1);
      }
    }

    private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        // Only these properties can change how many words a channel takes.
        case nameof(Channel.SelectedParameter):
        case nameof(Channel.SelecteSpecifyDataType):
        case nameof(Channel.SpecifyAddress):
        case nameof(Channel.EnableSpecifyAddress):
          UpdateChannelsBrowsable();
          break;
      }
    }

    private void Channel_PropertyGridPropertiesChanged(object sender, EventArgs e)
    {
      PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Shows or hides a grid row by the private field of its BrowsableAttribute, as Channel does.
    /// </summary>
    private void ShowProperty(string propertyName, bool browsable)
    {
      // Reflection sets the attribute's private browsable field so a row can be shown or hidden at
      // run time. A name that is not found, or a field that is missing, is skipped.
      var descriptor = TypeDescriptor.GetProperties(this)[propertyName];
      var attribute = descriptor?.Attributes[typeof(BrowsableAttribute)] as BrowsableAttribute;
      attribute?.GetType().GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(attribute, browsable);
    }

    private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
      // An equal value raises no change event.
      if (Equals(field, value))
        return;
      field = value;
      OnPropertyChanged(propertyName);
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
