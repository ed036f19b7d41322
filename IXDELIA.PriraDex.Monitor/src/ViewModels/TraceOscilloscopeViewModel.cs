/*
 * Runs a trace oscilloscope against a servo and keeps a live plot plus a full per-channel history.
 * Starting writes the sample parameters and period, sends a start write, polls a data-available
 * register, then reads fixed-size frames and decodes three samples per selected channel from each.
 * Each decoded point goes to the channel's plot series and to its list in _sampledPoints. A
 * dispatcher loop redraws every 100 ms, and the flags _canUpdatePlot and _canOperatePoint plus a
 * queue per channel keep the reader and the redraw from touching a series at once. With fault
 * analysis on and a finite duration, history is written to the data service in batches. Stopping
 * cancels the shared token source, sends a stop write, writes the last partial batch and reloads
 * the newest points onto the plot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Data.Sqlite.TraceModels;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Monitor.DataModels.DataServices;
using IXDELIA.PriraDex.Monitor.DataModels.Models;
using IXDELIA.PriraDex.Utility.Localization;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using DataType = IXDELIA.PriraDex.Models.Enums.DataType;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    public class TraceOscilloscopeViewModel : OscilloscopeViewModelBase
    {
        /// <summary>
        /// Total 16-bit words in one sample across all selected channels, computed by
        /// CalculateChannels as 1, 2 or 4 per channel; one frame read from the servo is
        /// channelsCount * 3 words, and each later sample's words sit channelsCount words after the
        /// previous one.
        /// </summary>
        private int channelsCount;
        /// <summary>
        /// Full history per selected channel, indexed in dicIndex order. ExecuteStart creates
        /// channelsCount lists, and only the first dicIndex.Count of them are filled, so lists past
        /// that stay empty; code that takes a minimum skips empty lists for this reason.
        /// </summary>
        private List<List<DataPoint>> _sampledPoints;
        /// <summary>
        /// True only for the "Continuously" trace time; it turns off the automatic stop and the
        /// database writes for fault analysis.
        /// </summary>
        private bool _isUnlimited;
        /// <summary>
        /// Trace length taken from Model.TraceTime in StartAsync (1, 2, 5, 10, 300 or 600, or 60
        /// for "Continuously"); it multiplies the per-unit point count in the auto-stop test.
        /// </summary>
        private int _traceTotalTime;
        /// <summary>
        /// Value written to the servo's sample period register, computed in SetSamplingPeriodAsync
        /// and also used as the divisor in the auto-stop limit.
        /// </summary>
        private int _traceSampleValue;
        protected string _startToolTip;
        /// <summary>
        /// Taken just after the start command is written; each stored row's time is this plus the
        /// point's X value in milliseconds.
        /// </summary>
        private DateTime _traceStartDateTime;
        /// <summary>
        /// Set inside Task.Run in StartAsync and read by the reading loop on another thread, hence
        /// volatile; it gates every database write of sample values.
        /// </summary>
        private volatile bool _saveSampleTypesSucceed;
        /// <summary>
        /// One queue per selected channel, keyed by ChannelCollection position; it holds points
        /// produced while a redraw is running, and they are flushed in order before the next point
        /// is added.
        /// </summary>
        private Dictionary<int, Queue<DataPoint>> _channelPointsCache;
        /// <summary>
        /// Cleared while the reader changes a series and set again afterwards; RefreshPlot skips a
        /// redraw when it is false.
        /// </summary>
        private bool _canUpdatePlot;
        /// <summary>
        /// ChannelCollection positions of the selected channels, in collection order, rebuilt by
        /// CalculateChannels on each start.
        /// </summary>
        private List<int> dicIndex = new List<int>();
        /// <summary>
        /// Raised by OpenHistoricalDataCommand once the stored sample rows number at least 5.
        /// </summary>
        private readonly Prism.Interactivity.InteractionRequest.InteractionRequest<Prism.Interactivity.InteractionRequest.INotification> _traceFaultRequest = new Prism.Interactivity.InteractionRequest.InteractionRequest<Prism.Interactivity.InteractionRequest.INotification>();
        /// <summary>
        /// Cleared by RefreshPlot around InvalidatePlot; while it is false the reader queues new
        /// points instead of editing the series.
        /// </summary>
        private bool _canOperatePoint = true;

        /// <summary>
        /// Localized "Start" or "Stop" text for the start/stop button, chosen from Started by
        /// SetToolTip.
        /// </summary>
        public string StartToolTip
        {
            get => _startToolTip;
            set => SetProperty(ref _startToolTip, value);
        }

        public Prism.Interactivity.InteractionRequest.IInteractionRequest TraceFaultRequest => _traceFaultRequest;

        public ICommand TraceStartStopCommand { get; }

        public ICommand OpenHistoricalDataCommand { get; }

        /// <summary>
        /// Wires both commands, then builds the model named "Trace" for this servo and runs
        /// OnLoaded, so property visibility and tooltip are set before the view uses them.
        /// </summary>
        public TraceOscilloscopeViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            TitleKey = "Monitor_Trace";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.Trace;
            TraceStartStopCommand = new RelayCommand(TraceStartStopCommand_OnExecute);
            // Asks the data service for the number of stored sample rows; with fewer than 5 rows
            // nothing happens, otherwise the request is raised with no context object.
            OpenHistoricalDataCommand = new RelayCommand(async () =>
            {
                var traceChannelsValueDataService = new TraceChannelsValueDataService();
                var count = await traceChannelsValueDataService.GetAllCount();
                if (count < 5)
                {
                    return;
                }

                _traceFaultRequest.Raise(null);
            });
            Model = new OscilloscopeModel(_servo, "Trace");
            OnLoaded();
        }

        /// <summary>
        /// Sets DisplayAttribute.AutoGenerateField on OscilloscopeModel's properties through the
        /// type, not through Model: TraceTime and TracePeriod are shown, while trigger mode,
        /// channel combination, trigger threshold, SamplePeriod and IsFastStart are hidden.
        /// </summary>
        public override void OnLoaded()
        {
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(nameof(OscilloscopeModel.TraceTime),
                nameof(DisplayAttribute.AutoGenerateField), true);
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(nameof(OscilloscopeModel.TriggerMode),
                nameof(DisplayAttribute.AutoGenerateField), false);
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(
                nameof(OscilloscopeModel.ChannelCombination), nameof(DisplayAttribute.AutoGenerateField), false);
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(
                nameof(OscilloscopeModel.TriggerThreshold),
                nameof(DisplayAttribute.AutoGenerateField), false);
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(nameof(OscilloscopeModel.SamplePeriod),
                nameof(DisplayAttribute.AutoGenerateField), false);
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(nameof(OscilloscopeModel.TracePeriod),
                nameof(DisplayAttribute.AutoGenerateField), true);
            typeof(OscilloscopeModel).SetPropertyAttribute<DisplayAttribute>(nameof(OscilloscopeModel.IsFastStart),
                nameof(DisplayAttribute.AutoGenerateField), false);
            _channelsCount = 4;
            SetToolTip();
            OnRender();
        }

        /// <summary>
        /// Called after every change of Started and after a language change, so the button text
        /// follows the current state and language.
        /// </summary>
        private void SetToolTip()
        {
            StartToolTip = Started ? _localizationManager.GetString("Stop") : _localizationManager.GetString("Start");
        }

        /// <summary>
        /// Refreshes the tooltip after the base class handles the language change, because the
        /// stored text was resolved in the previous language.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            SetToolTip();
        }

        /// <summary>
        /// Writes 0 to the start/stop register. A failure is only logged and not rethrown, so
        /// SampleStopAsync still goes on to reload the series and redraw.
        /// </summary>
        public override async Task SendStopAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TraceStartOrStopCommand, 0);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send stop command.");
            }
        }

        /// <summary>
        /// Builds a SavedLines snapshot of the trace settings and every channel that has points,
        /// then asks for a file name. A name ending in "txt" gets a plain text table; any other
        /// name gets the snapshot serialized to XML.
        /// </summary>
        protected override async void SaveData()
        {
            var tracePeriodLabel = Methods.GetProperty(typeof(OscilloscopeModel), "TracePeriod").GetAttribute<DisplayAttribute>()
                .Name;
            var traceTimeLabel = Methods.GetProperty(typeof(OscilloscopeModel), "TraceTime").GetAttribute<DisplayAttribute>().Name;
            var motorNames = GetSelectedMotorNames();
            var saveData = new SavedLines
            {
                ServoName = _servo.Name,
                MotorNames = motorNames,
                Type = SavedLinesType.Trace,
                Title = "Monitor_Trace_TraceData",
                EsProperties = new List<EsProperty>
                {
                    new EsProperty
                    {
                        // TracePeriod is stored as its raw value, while TraceTime is stored as the
                        // enum type name plus the value, e.g. "TraceTimeMode_OneMinute"; the
                        // hidden ratio entry is the first ratio for a serial servo and 1
                        // otherwise.
                        Name = nameof(OscilloscopeModel.TracePeriod),
                        ValueId = nameof(OscilloscopeModel.TracePeriod),
                        Value = Model.TracePeriod
                    },
                    new EsProperty
                    {
                        Name = nameof(OscilloscopeModel.TraceTime),
                        ValueId = typeof(TraceTimeMode).Name + "_" + Model.TraceTime,
                        Value = typeof(TraceTimeMode).Name + "_" + Model.TraceTime
                    },
                    new EsProperty
                    {
                        Name = CurrentIntensityPercentageRatioName,
                        ValueId = CurrentIntensityPercentageRatioName,
                        Value = _servo is SerialServo
                            ? _currentIntensityPercentageRatios.First()
                            : 1d,
                        IsVisible = false
                    }
                }
            };
            // The time axis is always saved; channel axes and series follow only for channels
            // whose series has points.
            saveData.EsLinearAxises.Add(new EsLinearAxis()
            {
                Key = Model.XAxis.Key,
                Angle = Model.XAxis.Angle,
                Title = "Time",
                Unit = "Millisecond",
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle,
            });
            // The per-series ratio for a serial servo is looked up by the parameter's AxisIndex,
            // so _currentIntensityPercentageRatios needs an entry for every axis index in use.
            foreach (var channel in Model.ChannelCollection)
            {
                if (channel.Series.Points.Count > 0)
                {
                    saveData.EsLinearAxises.Add(new EsLinearAxis()
                    {
                        Key = channel.YAxis.Key,
                        Angle = channel.YAxis.Angle,
                        Title = channel.SelectedParameter.Name,
                        Unit = channel.YAxis.Unit,
                        Position = channel.YAxis.Position,
                        PositionTier = channel.YAxis.PositionTier,
                        MajorGridlineStyle = channel.YAxis.MajorGridlineStyle,
                    });
                }

                if (channel.Series.Points.Count > 0)
                {
                    saveData.EsLineSeries.Add(new EsLineSeries
                    {
                        Color = System.Windows.Media.Color.FromArgb(channel.Series.Color.A, channel.Series.Color.R,
                            channel.Series.Color.G, channel.Series.Color.B),
                        LineStyle = channel.Series.LineStyle,
                        Title = channel.SelectedParameter.Name,
                        XAxisKey = channel.Series.XAxisKey,
                        YAxisKey = channel.Series.YAxisKey,
                        AxislIndex = (uint) channel.SelectedParameter.AxisIndex,
                        CurrentIntensityPercentageRatio = _servo is SerialServo
                            ? _currentIntensityPercentageRatios[channel.SelectedParameter.AxisIndex]
                            : 1d,
                        SampleParameterAddress = channel.SpecifyAddress,
                        Points = channel.Series.Points.Select(p => new System.Windows.Point(p.X, p.Y)).ToArray(),
                        TrackerFormatString = channel.Series.TrackerFormatString
                    });
                }
            }

            // The default file name joins the localized title, the selected motor names and the
            // servo name.
            var dialog = new SaveFileDialog
            {
                Filter = "Oscilloscope Data File|*.esvos|Text File(*.txt)|*.txt|All Files|*.*",
                FileName = IXDELIA.PriraDex.Models.Methods.GenerateDefaultDataFileName(
                    _localizationManager.GetString("Monitor_Trace_TraceData"),
                    motorNames, _servo.Name)
            };
            if (dialog.ShowDialog() == true)
            {
                // The test is a case-sensitive suffix check on the chosen name, so only names
                // ending in lowercase "txt" take the text branch.
                if (dialog.FileName.EndsWith("txt"))
                {
                    try
                    {
                        using (var stream = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create))
                        {
                            using (var sw = new System.IO.StreamWriter(stream, System.Text.Encoding.Default))
                            {
                                // The sample time line is the interrupt time times SamplePeriod,
                                // e.g. 125 * 2 gives "Sample time: 250μs".
                                var intervalTime = await Model.GetSampleInterruptTimeAsync();
                                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                sw.WriteLine($"Sample time: {intervalTime * Model.SamplePeriod}μs");
                                // The header has a quoted "No." column, then one column per
                                // channel with points, named "Channel<Index+1>-<localized name>",
                                // e.g. "Channel1-Speed".
                                sw.Write("\"No.\"");
                                foreach (var channel in Model.ChannelCollection)
                                {
                                    if (channel.Series.Points.Count > 0)
                                    {
                                        sw.Write(
                                            $",\"Channel{channel.Index + 1}-{_localizationManager.GetString(channel.DisplayName)}\"");
                                    }
                                }

                                sw.WriteLine();
                                // Length of the longest series; it sets how many rows get a row
                                // number.
                                var maxPointsNum = 0;
                                Model.ChannelCollection.ForEach(c =>
                                {
                                    if (c.Series.Points.Count > maxPointsNum)
                                    {
                                        maxPointsNum = c.Series.Points.Count;
                                    }
                                });
                                // The text table writes at least 1000 rows; rows past the longest
                                // series are left empty, and a channel with fewer points leaves
                                // later columns out.
                                for (var i = 0; i < Math.Max(1000, maxPointsNum); i++)
                                {
                                    // Row numbers are written only for rows inside the longest
                                    // series, so padding rows up to 1000 are blank lines.
                                    if (i < maxPointsNum)
                                    {
                                        sw.Write(i);
                                    }

                                    foreach (var channel in Model.ChannelCollection)
                                    {
                                        if (channel.Series.Points.Count > 0 && i < channel.Series.Points.Count)
                                        {
                                            sw.Write($",{channel.Series.Points[i].Y}");
                                        }
                                    }

                                    sw.WriteLine();
                                }
                            }
                        }

                        // Set only after the file is closed without an error; any exception while
                        // writing raises the "FailedToSaveFile" notification instead.
                        _dataHasBeenSaved = true;
                    }
                    catch
                    {
                        _interactionRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification
                            { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToSaveFile") });
                    }
                }
                else
                {
                    // The XML branch has no error handling of its own and opens the containing
                    // folder after writing.
                    Methods.SerializeObjectToXml(saveData, dialog.FileName);
                    _dataHasBeenSaved = true;
                    Methods.OpenContainingFolder(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Decodes one frame of channelsCount * 3 words into three points per selected channel, on
        /// a worker thread. Each channel reads its words at dataIndex in the first sample block and
        /// at +channelsCount and +2 * channelsCount for the next two. E.g. with a one-word channel
        /// then a two-word channel, channelsCount is 3: the first reads words 0, 3, 6 and the
        /// second reads 1-2, 4-5, 7-8.
        /// </summary>
        private async Task ParseChannelAndGeneratePoint(List<int> rawDataFrame, CancellationTokenSource token)
        {
            try
            {
                await Task.Run(async () =>
                {
                    // Before adding, a full batch is stored once any history list has grown past
                    // 10000 points, but only when fault analysis is on, the type rows were saved
                    // and the trace is finite.
                    if (Model.UseFaultAnalysis && _saveSampleTypesSucceed && !_isUnlimited)
                    {
                        var isSave = false;
                        foreach (var dataPoints in _sampledPoints)
                        {
                            if (dataPoints.Count > 10000)
                            {
                                isSave = true;
                                break;
                            }
                        }

                        if (isSave)
                        {
                            InsertSampleValueToSql(5000);
                        }
                    }

                    // Each list over 10000 loses its first 5001 points, e.g. 10002 points become
                    // 5001. This runs on every frame whether or not a batch was stored, so history
                    // memory stays bounded.
                    foreach (var dataPoints in _sampledPoints)
                    {
                        if (dataPoints.Count > 10000)
                        {
                            dataPoints.RemoveRange(0, 5001);
                            dataPoints.TrimExcess();
                        }
                    }

                    // index counts selected channels for _sampledPoints, while dataIndex is the
                    // word offset inside the first sample block and advances by the channel's word
                    // width.
                    var index = 0;
                    var dataIndex = 0;
                    foreach (var i in dicIndex)
                    {
                        var channel = Model.ChannelCollection[i];
                        double y;
                        double y1;
                        double y2;
                        var dataType = channel.SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum();
                        switch (dataType)
                        {
                            case SpecifyDataType.ShortInt:
                            case SpecifyDataType.UnsignedShortInt:
                                // One word per sample. When the parameter's DataType is Int the
                                // word is read as signed, so 65535 becomes -1; otherwise it stays
                                // 0 to 65535.
                                var rd0 = rawDataFrame[dataIndex];
                                var rd1 = rawDataFrame[dataIndex + channelsCount];
                                var rd2 = rawDataFrame[dataIndex + channelsCount * 2];
                                if (channel.SelectedParameter.DataType == DataType.Int)
                                {
                                    y = (short) rd0;
                                    y1 = (short) rd1;
                                    y2 = (short) rd2;
                                }
                                else
                                {
                                    y = rd0;
                                    y1 = rd1;
                                    y2 = rd2;
                                }

                                dataIndex++;
                                break;
                            case SpecifyDataType.Int:
                            case SpecifyDataType.UnsignedInt:
                            case SpecifyDataType.IEEE754:
                                // Two words per sample, and the word at dataIndex + 1 is passed
                                // first to the combine helpers. The helper is picked by data type:
                                // signed, float or unsigned.
                                var l1 = rawDataFrame[dataIndex];
                                var l2 = rawDataFrame[dataIndex + 1];
                                var l3 = rawDataFrame[dataIndex + channelsCount];
                                var l4 = rawDataFrame[dataIndex + channelsCount + 1];
                                var l5 = rawDataFrame[dataIndex + channelsCount * 2];
                                var l6 = rawDataFrame[dataIndex + channelsCount * 2 + 1];
                                if (dataType == SpecifyDataType.Int)
                                {
                                    y = Methods.CombineTwo16Bits((ushort) l2, (ushort) l1);
                                    y1 = Methods.CombineTwo16Bits((ushort) l4, (ushort) l3);
                                    y2 = Methods.CombineTwo16Bits((ushort) l6, (ushort) l5);
                                }

                                else if (dataType == SpecifyDataType.IEEE754)
                                {
                                    y = Methods.CombineTwo16BitsToFloat32((ushort) l2, (ushort) l1);
                                    y1 = Methods.CombineTwo16BitsToFloat32((ushort) l4, (ushort) l3);
                                    y2 = Methods.CombineTwo16BitsToFloat32((ushort) l6, (ushort) l5);
                                }
                                else
                                {
                                    y = Methods.CombineTwo16BitsToUInt32((ushort) l2, (ushort) l1);
                                    y1 = Methods.CombineTwo16BitsToUInt32((ushort) l4, (ushort) l3);
                                    y2 = Methods.CombineTwo16BitsToUInt32((ushort) l6, (ushort) l5);
                                }

                                dataIndex += 2;
                                break;
                            // Four words per sample, passed to CombineFour16Bits in reverse word
                            // order, last word first.
                            case SpecifyDataType.LongInt:
                            case SpecifyDataType.UnsignedLongInt:
                                var ll1 = rawDataFrame[dataIndex];
                                var ll2 = rawDataFrame[dataIndex + 1];
                                var ll3 = rawDataFrame[dataIndex + 2];
                                var ll4 = rawDataFrame[dataIndex + 3];
                                var ll5 = rawDataFrame[dataIndex + channelsCount];
                                var ll6 = rawDataFrame[dataIndex + channelsCount + 1];
                                var ll7 = rawDataFrame[dataIndex + channelsCount + 2];
                                var ll8 = rawDataFrame[dataIndex + channelsCount + 3];
                                var ll9 = rawDataFrame[dataIndex + channelsCount * 2];
                                var ll10 = rawDataFrame[dataIndex + channelsCount * 2 + 1];
                                var ll11 = rawDataFrame[dataIndex + channelsCount * 2 + 2];
                                var ll12 = rawDataFrame[dataIndex + channelsCount * 2 + 3];
                                y = Methods.CombineFour16Bits((ushort) ll4, (ushort) ll3, (ushort) ll2, (ushort) ll1);
                                y1 = Methods.CombineFour16Bits((ushort) ll8, (ushort) ll7, (ushort) ll6, (ushort) ll5);
                                y2 = Methods.CombineFour16Bits((ushort) ll12, (ushort) ll11, (ushort) ll10,
                                    (ushort) ll9);
                                dataIndex += 4;
                                break;
                            default:
                                // Any other data type throws; the catch below turns it into a
                                // plain Exception with the same message, and ReadDataAsync logs it
                                // and keeps reading.
                                throw new ArgumentOutOfRangeException();
                        }

                        // Trimming is skipped while a redraw runs; the series can then grow past
                        // 1000 until a later frame trims it, and cancellation stops the trim
                        // early.
                        if (_canOperatePoint)
                        {
                            _canUpdatePlot = false;
                            // The visible series is held to about 1000 points; the full history is
                            // kept in _sampledPoints.
                            lock (Model.PlotModel.SyncRoot)
                            {
                                while (channel.Series.Points.Count > 1000 && !token.IsCancellationRequested)
                                {
                                    channel.Series.Points.RemoveAt(0);
                                }
                            }

                            _canUpdatePlot = true;
                        }

                        // Parameters flagged Decimal are scaled by 0.1, e.g. a raw 1234 plots as
                        // 123.4.
                        if (channel.SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty.Decimal))
                        {
                            y *= 0.1;
                            y1 *= 0.1;
                            y2 *= 0.1;
                        }

                        // X is the running sample count times SamplePeriod, e.g. with SamplePeriod
                        // 2 the three points of the first frame land at 0, 2 and 4.
                        var newPoint = new DataPoint(channel.RealPointCount * Model.SamplePeriod, y);
                        AddPointHelper(i, newPoint);
                        channel.RealPointCount++;
                        // _sampledPoints is indexed by the channel's position among selected
                        // channels (index), not by its position in ChannelCollection (i);
                        // dicIndex gives the mapping between them.
                        _sampledPoints[index].Add(newPoint);

                        newPoint = new DataPoint(channel.RealPointCount * Model.SamplePeriod, y1);
                        AddPointHelper(i, newPoint);
                        channel.RealPointCount++;
                        _sampledPoints[index].Add(newPoint);

                        newPoint = new DataPoint(channel.RealPointCount * Model.SamplePeriod, y2);
                        AddPointHelper(i, newPoint);
                        channel.RealPointCount++;
                        _sampledPoints[index].Add(newPoint);

                        index++;

                        // Auto-stop limit is _traceTotalTime * (480000 / _traceSampleValue) with
                        // integer division, e.g. 1 * (480000 / 8) = 60000 points. It is checked
                        // after each channel, and SampleStopAsync cancels the token that ends the
                        // reading loop.
                        if (!_isUnlimited && channel.RealPointCount >= _traceTotalTime * (480000 / _traceSampleValue))
                        {
                            await SampleStopAsync();
                        }
                    }
                });
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Stores loopCount rows built from the first loopCount points of each selected channel's
        /// list. It always reads from the start of the lists, and the trim in
        /// ParseChannelAndGeneratePoint removes the same front region afterwards.
        /// </summary>
        private void InsertSampleValueToSql(int loopCount)
        {
            var sampleValues = new List<TraceChannelsSampleValue>();
            // Row i joins the i-th point of every selected channel, so each list in
            // _sampledPoints must hold at least loopCount points.
            for (var i = 0; i < loopCount; i++)
            {
                var index = 0;
                var sampleValue = new TraceChannelsSampleValue();
                foreach (var dicIndexIndex in dicIndex)
                {
                    var channel = Model.ChannelCollection[dicIndexIndex];
                    // A channel that is hidden or invalid leaves its column unset, but index still
                    // advances so the next channel reads its own list.
                    if (channel.IsValid && channel.Browsable)
                    {
                        // The switch is on the channel's place in ChannelCollection, so each value
                        // goes to the matching Channel1..Channel4 column whatever its place in
                        // _sampledPoints.
                        switch (dicIndexIndex)
                        {
                            case 0:
                                sampleValue.Channel1Data = _sampledPoints[index][i].Y;
                                break;
                            case 1:
                                sampleValue.Channel2Data = _sampledPoints[index][i].Y;
                                break;
                            case 2:
                                sampleValue.Channel3Data = _sampledPoints[index][i].Y;
                                break;
                            case 3:
                                sampleValue.Channel4Data = _sampledPoints[index][i].Y;
                                break;
                        }

                        // Every channel in the row overwrites the row time, so the time from the
                        // last selected channel stays. E.g. X = 40 gives start time + 40 ms, also
                        // kept as Ticks.
                        sampleValue.GenerateDateTime = _traceStartDateTime.AddMilliseconds(_sampledPoints[index][i].X);
                        sampleValue.GenarateTime = sampleValue.GenerateDateTime.Ticks;
                    }

                    index++;
                }

                sampleValues.Add(sampleValue);
            }

            var traceChannelsValueDataService = new TraceChannelsValueDataService();
            // A failed batch insert is only logged; sampling goes on and the rows are not retried.
            var resultTraceChannelsValue = traceChannelsValueDataService.InsertBatchValue(sampleValues);
            if (!resultTraceChannelsValue)
            {
                _logger.Error($"波形跟踪故障分析扩展功能，插入通道数据值错误!");
            }
        }

        /// <summary>
        /// Adds a point to the channel's series under the plot's SyncRoot lock, first flushing any
        /// points queued during a redraw so order is kept. While a redraw runs it only queues,
        /// leaving the series untouched.
        /// </summary>
        private void AddPointHelper(int channelIndex, DataPoint newPoint)
        {
            if (_canOperatePoint)
            {
                _canUpdatePlot = false;
                var channel = Model.ChannelCollection[channelIndex];
                lock (Model.PlotModel.SyncRoot)
                {
                    while (_channelPointsCache[channelIndex].Count > 0)
                    {
                        var element = _channelPointsCache[channelIndex].Dequeue();
                        channel.Series.Points.Add(element);
                    }

                    channel.Series.Points.Add(newPoint);
                }
                _canUpdatePlot = true;
            }
            else
            {
                _channelPointsCache[channelIndex].Enqueue(newPoint);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and yields at each Task.Delay, so the UI
        /// stays responsive. About every 100 ms it redraws when the reader isn't mid-change, and it
        /// centers the plot once the token is cancelled.
        /// </summary>
        private async Task RefreshPlot(CancellationTokenSource token)
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    if (_canUpdatePlot)
                    {
                        // Clearing _canOperatePoint around InvalidatePlot makes AddPointHelper
                        // queue points and skip trimming while OxyPlot reads the series.
                        _canOperatePoint = false;
                        Model.PlotModel.InvalidatePlot(true);
                        _canOperatePoint = true;
                    }

                    await Task.Delay(100);
                }

                Model.Center();
            });
        }

        public override async Task SampleStopAsync()
        {
            // Does nothing when the model reports it isn't busy.
            if (!Model.IsBusy)
            {
                return;
            }

            // Cancelling the shared source ends the availability poll, the reading loop and the
            // redraw loop; it is null before the first start.
            _cts?.Cancel();
            Model.Stop();
            await SendStopAsync();
            // The series reload runs after the stop write; the redraw is then posted to the
            // dispatcher because this may run off the UI thread.
            RefreshChannelSeries();
            Application.Current?.Dispatcher.Invoke(() => { Model.PlotModel.InvalidatePlot(true); });
        }

        /// <summary>
        /// Writes the last partial batch of history when fault analysis is active, then clears
        /// every series and refills each selected channel from its history list.
        /// </summary>
        private void RefreshChannelSeries()
        {
            if (Model.UseFaultAnalysis && _saveSampleTypesSucceed && !_isUnlimited && _sampledPoints.Any(p => p.Count > 0))
            {
                // The last partial batch is written using the shortest non-empty list so that
                // every row has a value for each channel. Nothing is written when all lists are empty.
                InsertSampleValueToSql(_sampledPoints.Where(p => p.Count > 0).Min(p => p.Count));
            }

            Model.ChannelCollection.ForEach(channel => { channel.Series.Points.Clear(); });
            var index = 0;
            foreach (var dicIndexIndex in dicIndex)
            {
                var channel = Model.ChannelCollection[dicIndexIndex];
                // After stopping, only the last 3000 points of each channel are put back on the
                // plot; the rest stay in _sampledPoints.
                var startIndex = _sampledPoints[index].Count > 3000 ? _sampledPoints[index].Count - 3000 : 0;
                for (var i = startIndex; i < _sampledPoints[index].Count; i++)
                {
                    channel.Series.Points.Add(_sampledPoints[index][i]);
                }

                index++;
            }
        }

        /// <summary>
        /// Rebuilds channelsCount and dicIndex from the visible, valid channels and resets each
        /// channel's RealPointCount so X restarts at 0. E.g. channel 0 with method One and channel
        /// 2 with method Two, channel 1 hidden, give channelsCount 3 and dicIndex [0, 2]. Other
        /// calculate methods add nothing.
        /// </summary>
        private void CalculateChannels()
        {
            channelsCount = 0;
            dicIndex.Clear();
            var sequence = 0;
            foreach (var channel in Model.ChannelCollection)
            {
                channel.RealPointCount = 0L;
                if (channel.Browsable && channel.IsValid)
                {
                    switch (channel.SelectedParameter.CalculateMethod)
                    {
                        case RawValueCalculateMethod.One:
                            channelsCount++;
                            // dicIndex records sequence, the position of this channel in
                            // ChannelCollection, and code elsewhere uses it both as a
                            // ChannelCollection index and as a key.
                            dicIndex.Add(sequence);
                            break;
                        case RawValueCalculateMethod.Two:
                        case RawValueCalculateMethod.Two_II:
                            channelsCount += 2;
                            dicIndex.Add(sequence);
                            break;
                        case RawValueCalculateMethod.Four:
                            channelsCount += 4;
                            dicIndex.Add(sequence);
                            break;
                    }
                }

                sequence++;
            }
        }

        /// <summary>
        /// Creates the token source shared by reading, redrawing and stopping, then polls the
        /// data-available register about every 1 ms until it reads 1. A read error is logged and
        /// rethrown, which ends the start attempt in StartAsync's catch.
        /// </summary>
        public override async Task CheckIfDataAvailableAsync()
        {
            _cts = new CancellationTokenSource();
            var token = _cts;
            await Task.Run(async () =>
            {
                var time = Stopwatch.StartNew();
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    try
                    {
                        var isDataAvailable =
                            await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands
                                .Oscilloscope_TraceCheckIfDataAvailableCommand);
                        if (1 == isDataAvailable)
                        {
                            break;
                        }

                        await Task.Delay(TimeSpan.FromMilliseconds(1));
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Cannot check data status.");
                        throw;
                    }
                }

                // ReadDataAsync is started without awaiting so reading and redrawing run together;
                // awaiting RefreshPlot keeps this task alive until the token is cancelled.
                ReadDataAsync(token);
                await RefreshPlot(token);
            });
        }

        /// <summary>
        /// Loops until cancelled, reading channelsCount * 3 words per pass. Frames of any other
        /// length are dropped, and errors inside a pass are logged, followed by a 5 ms pause and
        /// another read.
        /// </summary>
        public override async Task ReadDataAsync(CancellationTokenSource token)
        {
            try
            {
                _channelPointsCache = new Dictionary<int, Queue<DataPoint>>();
                // One empty queue is created for each selected channel before the first point,
                // because AddPointHelper indexes the dictionary by channel position.
                dicIndex.ForEach(i => { _channelPointsCache.Add(i, new Queue<DataPoint>()); });
                var number = channelsCount * 3;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var rawDataFrame = await _servo.ReadRangeAsync(
                            _servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand, (uint) number);
                        var list = rawDataFrame.ToArray();
                        if (list.Length == number)
                        {
                            await ParseChannelAndGeneratePoint(list.ToList(), token);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Trace ReadDataAsync exception message: " + ex.Message);
                        await Task.Delay(TimeSpan.FromMilliseconds(5));
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to read data.");
                throw;
            }
        }

        /// <summary>
        /// Writes 1 to the start/stop register; unlike the stop write, a failure is rethrown so
        /// StartAsync reports it.
        /// </summary>
        public override async Task SendStartCommandAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TraceStartOrStopCommand, 1);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send start command.");
                throw;
            }
        }

        public override async Task SetSamplingPeriodAsync()
        {
            try
            {
                var intervalTime = await Model.GetSampleInterruptTimeAsync();
                // Register value is SamplePeriod * 1000 / interrupt time, truncated, e.g. 1 * 1000
                // / 125 = 8.
                _traceSampleValue = (int) (Model.SamplePeriod * 1000 / intervalTime);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand,
                    _traceSampleValue);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set sample period to {0}.", _traceSampleValue);
                throw;
            }
        }

        /// <summary>
        /// For a serial servo the current ratios are read first so saved data uses fresh values;
        /// the sample parameters are written before the sampling period.
        /// </summary>
        public override async Task SetSampleParametersAsync()
        {
            if (_servo is SerialServo)
            {
                await GetCurrentIntensityPercentageRatioAsync();
            }

            await WriteSampleParametersAsync();
            await SetSamplingPeriodAsync();
        }

        /// <summary>
        /// Sets up and runs one whole trace, returning only after the redraw loop ends.
        /// SamplePeriod is copied from TracePeriod before the parameters are written, so the period
        /// register and point X values follow the trace period.
        /// </summary>
        public override async Task StartAsync()
        {
            try
            {
                await ResetSampleStatus();
                Model.SamplePeriod = Model.TracePeriod;
                await SetSampleParametersAsync();
                _traceTotalTime = 0;
                // A TraceTime matching none of these leaves _traceTotalTime at 0 and keeps the
                // previous _isUnlimited. "Continuously" also turns fault analysis off.
                switch (Model.TraceTime)
                {
                    case "OneMinute":
                        _traceTotalTime = 1;
                        _isUnlimited = false;
                        break;
                    case "TwoMinute":
                        _traceTotalTime = 2;
                        _isUnlimited = false;
                        break;
                    case "FiveMinute":
                        _traceTotalTime = 5;
                        _isUnlimited = false;
                        break;
                    case "TenMinute":
                        _traceTotalTime = 10;
                        _isUnlimited = false;
                        break;
                    case "FiveHour":
                        _traceTotalTime = 300;
                        _isUnlimited = false;
                        break;
                    case "TenHour":
                        _traceTotalTime = 600;
                        _isUnlimited = false;
                        break;
                    case "Continuously":
                        _traceTotalTime = 60;
                        _isUnlimited = true;
                        Model.UseFaultAnalysis = false;
                        break;
                }

                await SendStartCommandAsync();
                // Taken after the start write, so stored row times count from the moment the servo
                // was told to start.
                _traceStartDateTime = DateTime.Now;
                // Database preparation runs on a worker thread and is awaited before polling
                // begins. Old sample values are deleted only when the new channel names and units
                // were saved.
                if (Model.UseFaultAnalysis && !_isUnlimited)
                {
                    await Task.Run(() =>
                    {
                        _saveSampleTypesSucceed = false;
                        SaveSampleTypesToSql();
                        if (_saveSampleTypesSucceed)
                        {
                            ClearSampleValueDataInSql();
                        }
                    });
                }

                // Waits through the whole run, since CheckIfDataAvailableAsync returns only when
                // RefreshPlot ends.
                await CheckIfDataAvailableAsync();
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other failure is logged and shown to the user, then sampling is stopped and
                // the button is set back to Start.
                _logger.Error(e, "Failed to start sampling.");
                _interactionRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification
                    { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadSampleData") });
                await SampleStopAsync();
                Started = false;
                SetToolTip();
            }
        }

        private void ClearSampleValueDataInSql()
        {
            var traceChannelsValueDataService = new TraceChannelsValueDataService();
            // A failed delete is only logged.
            var result = traceChannelsValueDataService.DeleteAllValue();
            if (!result)
            {
                _logger.Error($"波形跟踪故障分析扩展功能，清空保存的通道数据值错误!");
            }
        }

        /// <summary>
        /// Stores the names and units of the visible, valid channels among the first four into one
        /// type row and sets _saveSampleTypesSucceed on success. It reads ChannelCollection[0..3],
        /// so the collection needs at least four entries. With no such channel, or a failed insert,
        /// the flag stays false.
        /// </summary>
        private void SaveSampleTypesToSql()
        {
            var isOneValid = false;
            for (var i = 0; i < 4; i++)
            {
                if (Model.ChannelCollection[i].Browsable && Model.ChannelCollection[i].IsValid)
                {
                    isOneValid = true;
                }
            }

            if (!isOneValid)
            {
                _saveSampleTypesSucceed = false;
                return;
            }

            var traceSampleTypeDataService = new TraceSampleTypeDataService();
            var insertNewTableEntity = new TraceSampleTypeTable();
            for (var i = 0; i < 4; i++)
            {
                if (!Model.ChannelCollection[i].Browsable || !Model.ChannelCollection[i].IsValid)
                {
                    continue;
                }

                switch (i)
                {
                    case 0:
                        insertNewTableEntity.Channel1Name = Model.ChannelCollection[i].SelectedParameter.Name;
                        insertNewTableEntity.Channel1Unit = Model.ChannelCollection[i].SelectedParameter.Unit;
                        break;
                    case 1:
                        insertNewTableEntity.Channel2Name = Model.ChannelCollection[i].SelectedParameter.Name;
                        insertNewTableEntity.Channel2Unit = Model.ChannelCollection[i].SelectedParameter.Unit;
                        break;
                    case 2:
                        insertNewTableEntity.Channel3Name = Model.ChannelCollection[i].SelectedParameter.Name;
                        insertNewTableEntity.Channel3Unit = Model.ChannelCollection[i].SelectedParameter.Unit;
                        break;
                    case 3:
                        insertNewTableEntity.Channel4Name = Model.ChannelCollection[i].SelectedParameter.Name;
                        insertNewTableEntity.Channel4Unit = Model.ChannelCollection[i].SelectedParameter.Unit;
                        break;
                }
            }

            var result = traceSampleTypeDataService.SetNewSampleTypeName(insertNewTableEntity);
            if (!result)
            {
                _logger.Error($"波形跟踪故障分析扩展功能，保存通道名称和单位出错!");
                return;
            }

            _saveSampleTypesSucceed = true;
        }

        /// <summary>
        /// Stops a running trace. Otherwise it refuses when the test-mode register reads 1, and
        /// hands ExecuteStart to the servo's ExecuteSampling, showing "DeviceIsSampling" when that
        /// returns false.
        /// </summary>
        private async void TraceStartStopCommand_OnExecute()
        {
            if (Started)
            {
                await StopSample();
            }
            else
            {
                if (await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands
                        .ManualParametersTuning_EnterOrExitTestModeCommand.Address) == 1)
                {
                    _interactionRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Tuning_OfflinePara_Manual_InTestMode")
                    });
                    return;
                }

                if (!await _servo.ExecuteSampling(ExecuteStart))
                {
                    _interactionRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification
                        { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DeviceIsSampling") });
                }
            }
        }

        /// <summary>
        /// Stops sampling, then marks the view as stopped and updates the button text.
        /// </summary>
        protected override async Task StopSample()
        {
            await SampleStopAsync();
            Started = false;
            SetToolTip();
        }

        /// <summary>
        /// With fault analysis on, the user must confirm before anything starts. CalculateChannels
        /// runs before the history lists are sized from channelsCount, and Started is reset once
        /// StartAsync returns at the end of the run.
        /// </summary>
        private async Task ExecuteStart()
        {
            if (Model.UseFaultAnalysis)
            {
                // 增加确认是否保存通道数据值功能
                var confirmation = new Prism.Interactivity.InteractionRequest.Confirmation
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Monitor_ConfirmUseSaveHistoricalData")
                };
                _interactionRequest.Raise(confirmation);
                if (!confirmation.Confirmed)
                {
                    return;
                }
            }

            Model.ShowDataPoints = false;
            Started = true;
            SetToolTip();
            CalculateChannels();
            _sampledPoints = new List<List<DataPoint>>();
            for (var i = 0; i < channelsCount; i++)
            {
                _sampledPoints.Add(new List<DataPoint>());
            }

            await StartAsync();
            Started = false;
            SetToolTip();
        }

        /// <summary>
        /// Refuses when the model has no points or no channel is visible. Otherwise it saves the
        /// plot view as a PNG through OxyPlot's PlotBase and opens its folder; a view that isn't a
        /// PlotBase writes nothing.
        /// </summary>
        public override void SaveImageCommand_OnExecute(object o)
        {
            var isVisibleChannel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !isVisibleChannel)
            {
                _interactionRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification
                    { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NoImageToBeSaved") });
                return;
            }

            var dialog = new SaveFileDialog
            {
                Filter = "Image Files|*.png|All Files|*.*",
                FileName = IXDELIA.PriraDex.Models.Methods.GenerateDefaultDataFileName(
                    _localizationManager.GetString("Monitor_Trace_TraceImage"),
                    GetSelectedMotorNames(), _servo.Name)
            };
            if (dialog.ShowDialog() == true)
            {
                (Model.PlotModel.PlotView as PlotBase)?.SaveBitmap(dialog.FileName);
                Methods.OpenContainingFolder(dialog.FileName);
            }
        }

        protected override void ChangeProgressTip()
        {
            // 波形跟踪无进度条不需要添加该方法内容
        }

        /// <summary>
        /// After the base setup, the first four channels default to the parameter whose name
        /// contains the given key, and any further channel takes the first item. First throws when
        /// no parameter name matches.
        /// </summary>
        protected override async Task InitializeSampleParametersAsync()
        {
            await base.InitializeSampleParametersAsync();
            for (var i = 0; i < Model.ChannelCollection.Count; i++)
            {
                var channel = Model.ChannelCollection[i];
                switch (i)
                {
                    case 0:
                        channel.Parameters.SelectedItem =
                            channel.Parameters.Items.First(p => p.Name.Contains("ID_36_Name"));
                        break;
                    case 1:
                        channel.Parameters.SelectedItem =
                            channel.Parameters.Items.First(p => p.Name.Contains("ID_4_Name"));
                        break;
                    case 2:
                        channel.Parameters.SelectedItem =
                            channel.Parameters.Items.First(p => p.Name.Contains("ID_23_Name"));
                        break;
                    case 3:
                        channel.Parameters.SelectedItem =
                            channel.Parameters.Items.First(p => p.Name.Contains("ID_18_Name"));
                        break;
                    default:
                        channel.Parameters.SelectedItem = channel.Parameters.Items[0];
                        break;
                }
            }
        }
    }
}
