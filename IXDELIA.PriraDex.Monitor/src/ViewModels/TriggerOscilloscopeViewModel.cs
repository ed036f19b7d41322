/*
 * Runs a triggered oscilloscope capture on a servo and shows the result as plot series.
 * StartCommand checks that the servo is not in test mode, then starts the capture through
 * ExecuteStart and StartAsync: reset, write the trigger and sample settings, send start, then poll
 * until data is ready. When data is ready, ReadDataAsync reads the buffered words in chunks on a
 * worker task and decodes them into channel points. Meanwhile RefreshPlot redraws the plot on the
 * UI thread from the shared _progress, _leftTime and _updatingPlot fields. The single _cts
 * cancellation source ties these loops together: SampleStopAsync cancels it, and each loop ends
 * when it sees the cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using Microsoft.Win32;
using NLog;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using OxyPlot;
using OxyPlot.Series;
using IXDELIA.Controls;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Infrastructure.ToolKit;
using IXDELIA.PriraDex.Monitor.DataModels.Models;
using IXDELIA.PriraDex.Monitor.DataModels.Enumerations;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Monitor.Views;
using IXDELIA.PriraDex.Models;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    public class TriggerOscilloscopeViewModel : OscilloscopeViewModelBase
    {
        #region Fields

        /// <summary>
        /// Static logger for failures in starting, reading and the trigger-mode path; other
        /// failures go through the inherited _logger.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Fraction of the address range read so far, from 0 to 1. ReadDataAsync writes it through
        /// UpdateProgress on the worker task, and RefreshPlot reads it on the UI thread.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Estimated seconds left in the read. It stays at its last value until more than one
        /// second of reading has passed.
        /// </summary>
        private int _leftTime;
        /// <summary>
        /// True only while RefreshPlot invalidates the plot. ReadDataAsync then leaves new words
        /// queued instead of adding points.
        /// </summary>
        private bool _updatingPlot;
        /// <summary>
        /// Localized busy text shown while waiting for the servo to finish sampling.
        /// </summary>
        private string _prepSample;
        /// <summary>
        /// Localized format string; RefreshPlot fills its placeholder with _leftTime.
        /// </summary>
        private string _sampleTip;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// The model is built from the inherited _servo and AssemblyId before the commands and
        /// OnLoaded use it. The start command can run only while Model.IsBusy is false.
        /// </summary>
        public TriggerOscilloscopeViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            TitleKey = "Monitor_Oscilloscope";
            Icon = XamlEnum.oscilloscope;
            Model = new OscilloscopeModel(_servo, AssemblyId);
            Model.PropertyChanged += OnIsFastStart_PropertyChanged;
            Model.PropertyChanged += OnChannelCombination_PropertyChanged;

            StartCommand = new DelegateCommand(StartCommand_OnExecute, () => { return !Model.IsBusy; });
            TriggerStopCommand = new DelegateCommand(TriggerStopCommand_OnExecute);

            OnLoaded();
        }
        #endregion // Constructors

        #region Basic Commands

        /// <summary>
        /// 启动多通道采样
        /// </summary>
        public ICommand StartCommand { get; }
        /// <summary>
        /// 中断采样并更新图像
        /// </summary>
        public ICommand TriggerStopCommand { get; }

        #endregion // Basic Commands

        #region Basic Methods

        /// <summary>
        /// Polls the servo until sampled data is available, then reads and plots it. A new _cts is
        /// made on each call, so SampleStopAsync cancels only the latest capture.
        /// </summary>
        public override async Task CheckIfDataAvailableAsync()
        {
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // The loop only ends when the token is cancelled. On a cancel during Task.Delay, a
            // TaskCanceledException reaches StartAsync, which ignores it.
            await Task.Run(async () =>
            {
                var stopWatch = Stopwatch.StartNew();
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // 剩余等待采样的时间
                    var totalSampleTime = TimeSpan.FromMilliseconds(Model.SamplePeriodInMillisecond * _servo.ServoConfig.OldServoCommands.Oscilloscope_PointsCountPerChannel);
                    var leftSampleTime = totalSampleTime - stopWatch.Elapsed;
                    // Clamped at zero once the expected time has passed. From then on the loop
                    // polls back to back with no delay.
                    leftSampleTime = leftSampleTime < TimeSpan.Zero ? TimeSpan.Zero : leftSampleTime;

                    try
                    {
                        Model.BusyHeader = _prepSample;
                        // ReadDataAsync is started without being awaited, so it runs alongside
                        // RefreshPlot. RefreshPlot only returns after cancellation, which the
                        // reader causes through SampleStopAsync when it finishes or fails. The
                        // next pass then sees the cancel and returns.
                        if (Methods.JudgeIfDataIsReady((uint)await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand)))
                        {
                            ReadDataAsync(_cts);
                            await RefreshPlot(_cts);
                        }
                        // Waits only while more than a second of sampling is expected to remain,
                        // which limits polling during long captures.
                        if (leftSampleTime > TimeSpan.FromSeconds(1))
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1), token);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Cannot check data status.");
                        // Any read or wait failure is logged here and passed on to StartAsync. For
                        // a TaskCanceledException, StartAsync does nothing more; any other error
                        // stops sampling and shows a notice there.
                        throw e;
                    }
                }
            }, token);
        }

        /// <summary>
        /// The parameter is the cancellation source itself; its IsCancellationRequested is checked
        /// every 100 ms. The lambda runs on the UI dispatcher, and each await Task.Delay returns to
        /// the UI thread, so plot access stays on that thread between reads.
        /// </summary>
        private async Task RefreshPlot(CancellationTokenSource token)
        {
            // 刷新图表
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        // On cancel, the X axis is reset and progress is forced to 1.0, so the bar
                        // ends full even if the last chunk did not report it.
                        Model.ResetXAxis();
                        break;
                    }

                    // Redraws only when progress moved by more than 1e-6, which skips redraws
                    // while no new chunk has arrived.
                    if (Math.Abs(_progress - Model.ProgressValue) > Math.Pow(10, -6))
                    {
                        Model.ProgressValue = _progress;
                        // Sets the flag around InvalidatePlot so the worker stops adding points
                        // while the series are being redrawn.
                        _updatingPlot = true;
                        Model.PlotModel.InvalidatePlot(true);
                        _updatingPlot = false;
                        if (_leftTime > 0)
                        {
                            Model.BusyHeader = string.Format(_sampleTip, _leftTime);
                        }
                    }

                    await Task.Delay(100);
                }
                Model.ProgressValue = 1.0;
            });
        }

        /// <summary>
        /// Changes the DisplayAttribute.AutoGenerateField metadata on OscilloscopeModel properties
        /// through Methods.SetPropertyAttribute. TraceTime and TracePeriod are hidden; trigger
        /// mode, channel combination, threshold and sample period are shown. Then it sets the
        /// channel count from the servo config before rendering.
        /// </summary>
        public override void OnLoaded()
        {
            var modelType = typeof(OscilloscopeModel);
            Methods.SetPropertyAttribute<DisplayAttribute>(modelType, nameof(OscilloscopeModel.TraceTime), nameof(DisplayAttribute.AutoGenerateField), false);
            Methods.SetPropertyAttribute<DisplayAttribute>(modelType, nameof(OscilloscopeModel.TriggerMode), nameof(DisplayAttribute.AutoGenerateField), true);
            Methods.SetPropertyAttribute<DisplayAttribute>(modelType, nameof(OscilloscopeModel.ChannelCombination), nameof(DisplayAttribute.AutoGenerateField), true);
            Methods.SetPropertyAttribute<DisplayAttribute>(modelType, nameof(OscilloscopeModel.TriggerThreshold), nameof(DisplayAttribute.AutoGenerateField), true);
            Methods.SetPropertyAttribute<DisplayAttribute>(modelType, nameof(OscilloscopeModel.SamplePeriod), nameof(DisplayAttribute.AutoGenerateField), true);
            Methods.SetPropertyAttribute<DisplayAttribute>(modelType, nameof(OscilloscopeModel.TracePeriod), nameof(DisplayAttribute.AutoGenerateField), false);
            _channelsCount = _servo.ServoConfig.OldServoCommands.Oscilloscope_ChannelsCount;
            OnRender();

            Model.SetSamplePeriodDescription();
        }

        /// <summary>
        /// Reads the servo's sample buffer in chunks and decodes the words into points for each
        /// channel series. When the range is done or reading fails, it calls SampleStopAsync, which
        /// ends RefreshPlot and the polling loop.
        /// </summary>
        public override async Task ReadDataAsync(CancellationTokenSource token)
        {
            _progress = 0;
            await Task.Run(async () =>
            {
                try
                {
                    var totalChennelCount = CalculateChannelCount();
                    // Words that are read but not yet decoded wait in this queue across chunks. A
                    // chunk may end partway through one round of channel samples.
                    var queue = new Queue<int>(_servo.ServoConfig.OldServoCommands.Oscilloscope_PointsCountPerChannel * totalChennelCount);

                    var startAddress = (int)_servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand.Address;
                    // The read range covers points per channel times the count from
                    // CalculateChannelCount. For example, 1000 points times 2 gives 2000 words
                    // past the start address.
                    var endAddress = startAddress + _servo.ServoConfig.OldServoCommands.Oscilloscope_PointsCountPerChannel * totalChennelCount;
                    var stopwatch = Stopwatch.StartNew();

                    int i = startAddress, cnt = 0, sum = 0;
                    while (i < endAddress)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // USB servos use a fixed chunk of 13 words; other servos use the
                        // configured size. Either size is cut down for the last chunk: with 5
                        // words left and a size of 13, 5 are read.
                        var cntPerData = _servo is USBServo ? 13 : _servo.ServoConfig.OldServoCommands.Oscilloscope_PointsCountOneTime;
                        cntPerData = endAddress - i >= cntPerData ? cntPerData : endAddress - i;
                        Stopwatch stopWatch = Stopwatch.StartNew();

                        // A USB servo copies the data in two steps: the offset and count are
                        // written first, then the same buffer address is read. Other servos are
                        // read directly at address i.
                        if (_servo is USBServo)
                        {
                            // 定位读取的起始地址
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address, i - startAddress);
                            // 发出读取此地址数据命令.
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address, cntPerData);
                            var watch = Stopwatch.StartNew();
                            // 轮询服务器的实际数据采样点数寄存器。 当轮询到的数值和该地址的数值不同时，表示读取结束
                            while (true)
                            {
                                // If the count register does not match within 4 s, the exception
                                // goes to the outer catch, which logs, stops sampling and shows
                                // the read-failure notice.
                                if (watch.ElapsedMilliseconds > 4000)
                                {
                                    watch.Stop();
                                    throw new Exception("Overtime to wait for servo's data!");
                                }
                                
                                var value = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RealDataCountCommand);
                                // The copy is taken as done when the real-count register equals
                                // the requested count. Until then the register is polled with no
                                // delay between reads.
                                if (value == cntPerData)
                                {
                                    cnt++;
                                    sum += value;
                                    Console.WriteLine($"Time:{cnt} Count:{sum}");
                                    watch.Stop();
                                    watch = null;
                                    break;
                                }
                             }
                        }

                        IEnumerable<int> values;
                        if (_servo is USBServo)
                        {
                            // Every USB chunk is read from the fixed data start address. The
                            // offset written above selects which part of the buffer appears there.
                            values = await _servo.ReadRangeAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand, (uint)cntPerData);
                            foreach (var value in values)
                            {
                                Console.WriteLine($"{value}");
                            }
                        }
                        else
                        {
                            values = await _servo.ReadRangeAsync((uint)i, (uint)cntPerData);
                        }

                        // The cancel is checked again after the slow read, so a stop during the
                        // transfer adds no more points.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        if (values != null)
                        {
                            // 采样到的数据点推入队列
                            values.ToList().ForEach(x => queue.Enqueue(x));
                            // 通道数据堆栈中的数据点数大于全部有效通道的和并且图表不在刷新
                            if (queue.Count >= totalChennelCount && !_updatingPlot)
                            {
                                // Each pass takes one sample for every browsable, valid channel,
                                // in collection order. A 16-bit type takes 1 word, a 32-bit or
                                // float type takes 2, and a 64-bit type takes 4. Any other type
                                // leaves data at 0 and takes no words.
                                while (queue.Count >= totalChennelCount)
                                {
                                    foreach (Channel channel in Model.ChannelCollection)
                                    {
                                        // 获取有效通道的数值
                                        if (channel.Browsable && channel.IsValid)
                                        {
                                            double data = 0;
                                            switch (channel.SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum())
                                            {
                                                case SpecifyDataType.十六位有符号整型数_32768_32767:
                                                    // The short cast reads the word as signed, so 65535
                                                    // becomes -1. The next case keeps it as 0 to 65535.
                                                    data = (short)queue.Dequeue();
                                                    break;
                                                case SpecifyDataType.十六位无符号整型数_0_65535:
                                                    data = queue.Dequeue();
                                                    break;
                                                case SpecifyDataType.三十二位有符号整型数_2147483648_2147483647:
                                                    // Words for wider types are passed to the combine
                                                    // helpers in reverse order of arrival: the last word
                                                    // dequeued is the first argument.
                                                    int lowBits_32_s = queue.Dequeue();
                                                    data = Methods.CombineTwo16Bits((UInt16)queue.Dequeue(), (UInt16)lowBits_32_s);
                                                    break;
                                                case SpecifyDataType.三十二位无符号整型数:
                                                    int lowBits_32_u = queue.Dequeue();
                                                    data = Methods.CombineTwo16BitsToUInt32((UInt16)queue.Dequeue(), (UInt16)lowBits_32_u);
                                                    break;
                                                case SpecifyDataType.六十四位有符号整型数:
                                                    int bits3_64_s = queue.Dequeue();
                                                    int bits2_64_s = queue.Dequeue();
                                                    int bits1_64_s = queue.Dequeue();
                                                    data = Methods.CombineFour16Bits((UInt16)queue.Dequeue(), (UInt16)bits1_64_s, (UInt16)bits2_64_s, (UInt16)bits3_64_s);
                                                    break;
                                                case SpecifyDataType.六十四位无符号整型数:
                                                    int bits3_64_u = queue.Dequeue();
                                                    int bits2_64_u = queue.Dequeue();
                                                    int bits1_64_u = queue.Dequeue();
                                                    data = Methods.CombineFour16BitsToUInt64((UInt16)queue.Dequeue(), (UInt16)bits1_64_u, (UInt16)bits2_64_u, (UInt16)bits3_64_u);
                                                    break;
                                                case SpecifyDataType.单精度浮点型数:
                                                    int bits2_float = queue.Dequeue();
                                                    data = Methods.CombineTwo16BitsToFloat32((UInt16)queue.Dequeue(), (UInt16)bits2_float);
                                                    break;
                                            }

                                            // 倘若是位置参数需要再显示位置参数的同时，将其转换为与采样点数据相同的脉冲数单位
                                            if (channel.SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty.PulseToCentiDegree))
                                            {
                                                data *= 0.1;
                                            }

                                            // The lock on SyncRoot keeps this add from running
                                            // during a redraw of the same points on the UI thread.
                                            // The X value is index times period: the fourth point
                                            // at 0.5 ms is placed at 1.5 ms.
                                            lock (Model.PlotModel.SyncRoot)
                                            {
                                                (channel.Series as DataPointSeries).Points.Add(new DataPoint((channel.Series as DataPointSeries).Points.Count * Model.SamplePeriodInMillisecond, data));
                                            }
                                        }
                                    }
                                }
                            }

                            var firstValidChannel = Model.ChannelCollection[0];
                            for (var index = 0; index < Model.ChannelCollection.Count; index++)
                            {
                                if ((Model.ChannelCollection[index].Series as DataPointSeries).Points.Count > 0)
                                {
                                    firstValidChannel = Model.ChannelCollection[index];
                                    break;
                                }
                            }

                            // 检查当前数据进度
                            UpdateProgress(startAddress, endAddress, stopwatch, i);
                        }

                        // A USB servo moves forward by the words it actually read. Other servos
                        // always move by the full chunk size, which on the last chunk passes
                        // endAddress and ends the loop.
                        if (_servo is USBServo)
                        {
                            i += cntPerData;
                        }
                        else
                        {
                            i += _servo.ServoConfig.OldServoCommands.Oscilloscope_PointsCountOneTime;
                        }
                    }

                    // Called without await. It cancels _cts, which ends RefreshPlot and the
                    // polling loop.
                    SampleStopAsync();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to read data.");
                    SampleStopAsync();
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadSampleData") });
                    });
                }
            });
        }

        /// <summary>
        /// Writes the "No" order to the start/stop register. Failures are only logged, so stopping
        /// goes on even when the servo cannot be reached.
        /// </summary>
        public override async Task SendStopAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand, (int)OscilloscopeOrder.No);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send stop command.");
            }
        }

        /// <summary>
        /// Exports every channel that has points. A name ending in "txt" gets a comma-separated
        /// table; any other name gets an XML SavedLines document. The display names read first are
        /// not used in the output.
        /// </summary>
        protected override async void SaveData()
        {
            var tiggerModeName = Methods.GetAttribute<DisplayAttribute>(Methods.GetProperty(typeof(OscilloscopeModel), nameof(OscilloscopeModel.TriggerMode))).Name;
            var triggerThresholdName = Methods.GetAttribute<DisplayAttribute>(Methods.GetProperty(typeof(OscilloscopeModel), nameof(OscilloscopeModel.TriggerThreshold))).Name;
            var samplePeriodName = Methods.GetAttribute<DisplayAttribute>(Methods.GetProperty(typeof(OscilloscopeModel), nameof(OscilloscopeModel.SamplePeriod))).Name;

            var motorNames = GetSelectedMotorNames();
            SavedLines savedData = new SavedLines()
            {
                ServoName = _servo.Name,
                MotorNames = motorNames,
                Type = SavedLinesType.Oscilloscope,
                Title = "OscilloscopeData",
                EsProperties = new List<EsProperty>()
                {
                    new EsProperty()
                    {
                        Name = nameof(OscilloscopeModel.TriggerMode),
                        ValueId = $"{typeof(TriggerMode).Name}_{Model.TriggerMode}",
                        Value = $"{typeof(TriggerMode).Name}_{Model.TriggerMode}"
                    },
                    new EsProperty()
                    {
                        Name = nameof(OscilloscopeModel.TriggerThreshold),
                        ValueId = nameof(OscilloscopeModel.TriggerThreshold),
                        Value = Model.TriggerThreshold
                    },
                    new EsProperty()
                    {
                        Name = nameof(OscilloscopeModel.SamplePeriod),
                        ValueId = nameof(OscilloscopeModel.SamplePeriod),
                        Unit = Model.ServoSamplePeriod,
                        Value = Model.SamplePeriod
                    },
                    new EsProperty
                    {
                        Name = CurrentIntensityPercentageRatioName,
                        ValueId = CurrentIntensityPercentageRatioName,
                        Value = (_servo is SerialServo) ? _currentIntensityPercentageRatios.First() : 1.0,
                        IsVisible = false
                    }
                }
            };

            savedData.EsLinearAxises.Add(new EsLinearAxis()
            {
                Key = Model.XAxis.Key,
                Angle = Model.XAxis.Angle,
                Title = "Time",
                Unit = "Millisecond",
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle
            });

            foreach (Channel channel in Model.ChannelCollection)
            {
                if ((channel.Series as DataPointSeries).Points.Count > 0)
                {
                    savedData.EsLinearAxises.Add(new EsLinearAxis()
                    {
                        Key = channel.YAxis.Key,
                        Angle = channel.YAxis.Angle,
                        Title = channel.SelectedParameter.Name,
                        Unit = channel.YAxis.Unit,
                        Position = channel.YAxis.Position,
                        PositionTier = channel.YAxis.PositionTier,
                        MajorGridlineStyle = channel.YAxis.MajorGridlineStyle
                    });
                }
                // Channels without points get neither an axis nor a line, so the saved axes match
                // the saved series.
                if ((channel.Series as DataPointSeries).Points.Count > 0)
                {
                    var esLine = new EsLineSeries()
                    {
                        Color = Color.FromArgb(channel.Series.Color.A, channel.Series.Color.R, channel.Series.Color.G, channel.Series.Color.B),
                        LineStyle = channel.Series.LineStyle,
                        Title = channel.SelectedParameter.Name,
                        XAxisKey = channel.Series.XAxisKey,
                        YAxisKey = channel.Series.YAxisKey,
                        AxislIndex = (uint)channel.SelectedParameter.AxisIndex,
                        CurrentIntensityPercentageRatio = ((_servo is SerialServo) ? _currentIntensityPercentageRatios[channel.SelectedParameter.AxisIndex] : 1.0),
                        SampleParameterAddress = channel.SpecifyAddress,
                        Points = (channel.Series as DataPointSeries).Points.Select(p => new Point(p.X, p.Y)).ToArray(),
                        TrackerFormatString = channel.Series.TrackerFormatString
                    };
                    // With this authority the line title is the parameter address in hex. For
                    // example, address 42 gives "2a", padded and upper-cased to "0x002A".
                    if (_servo.CurrentAuthority == Authority.广播地址写)
                    {
                        esLine.Title = "0x" + Convert.ToString(channel.SelectedParameter.Address, 16).PadLeft(4, '0').ToUpper();
                    }
                    savedData.EsLineSeries.Add(esLine);
                }
            }

            SaveFileDialog saveDialog = new SaveFileDialog()
            {
                Filter = "Oscilloscope Data File|*.esvos|Text File(*.txt)|*.txt|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("OscilloscopeData"), motorNames, _servo.Name)
            };
            if (saveDialog.ShowDialog() == true)
            {
                if (saveDialog.FileName.EndsWith("txt"))
                {
                    try
                    {
                        using (var fs = new FileStream(saveDialog.FileName, FileMode.Create))
                        {
                            using (var sw = new StreamWriter(fs, System.Text.Encoding.Default))
                            {
                                // The sample time in the header is the servo's interrupt time in
                                // microseconds times the SamplePeriod multiplier. For example,
                                // 62.5 μs times 4 gives 250μs.
                                double sampleInterruptTimeInMicroSecond = await Model.GetSampleInterruptTimeAsync();
                                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                sw.WriteLine($"Sample time: {sampleInterruptTimeInMicroSecond * Model.SamplePeriod}μs");

                                // The header row has a "No." column plus one quoted column for
                                // each channel with points, numbered from 1.
                                sw.Write("\"No.\"");
                                foreach (Channel channel in Model.ChannelCollection)
                                {
                                    if ((channel.Series as DataPointSeries).Points.Count > 0)
                                    {
                                        sw.Write($",\"Channel{channel.Index + 1}-{_localizationManager.GetString(channel.DisplayName)}\"");
                                    }
                                }
                                sw.WriteLine();

                                var maxPointsNum = 0;
                                Model.ChannelCollection.ForEach(c =>
                                {
                                    if ((c.Series as DataPointSeries).Points.Count > maxPointsNum)
                                    {
                                        maxPointsNum = (c.Series as DataPointSeries).Points.Count;
                                    }
                                });
                                // At least 1000 rows are written. With 300 points, rows 300 to 999
                                // hold only a line break.
                                for (int i = 0; i < Math.Max(1000, maxPointsNum); i++)
                                {
                                    if (i < maxPointsNum)
                                    {
                                        sw.Write(i);
                                    }
                                    foreach (Channel channel in Model.ChannelCollection)
                                    {
                                        if ((channel.Series as DataPointSeries).Points.Count > 0 && i < (channel.Series as DataPointSeries).Points.Count)
                                        {
                                            sw.Write($",{(channel.Series as DataPointSeries).Points[i].Y}");
                                        }
                                    }
                                    sw.WriteLine();
                                }
                            }
                        }
                        // Set only after both writers close without error. Any failure, including
                        // the interrupt-time read, shows the save-failed notice instead.
                        _dataHasBeenSaved = true;
                    }
                    catch
                    {
                        _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToSaveFile") });
                    }
                }
                else
                {
                    // The XML path has no catch here, and only this path opens the folder that
                    // holds the file.
                    savedData.SerializeObjectToXml(saveDialog.FileName);
                    _dataHasBeenSaved = true;
                    saveDialog.FileName.OpenContainingFolder();
                }
            }
        }

        /// <summary>
        /// Writes the "Yes" order to the start/stop register. Unlike the stop command, a failure is
        /// passed on so that StartAsync stops and reports it.
        /// </summary>
        public override async Task SendStartCommandAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand, (int)OscilloscopeOrder.Yes);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send start command.");
                throw e;
            }
        }

        public override async Task SetSamplingPeriodAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand, Model.SamplePeriod);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set sample period to {0}.", Model.SamplePeriod);
                throw e;
            }
        }

        /// <summary>
        /// Writes the settings in a fixed order: trigger mode, the current ratio for serial servos,
        /// sample parameters, the data type of channel 0, threshold, then period. An IOException
        /// from the trigger mode becomes a NotSupportedException, so StartAsync can show the
        /// trigger-mode message instead of the read-failure one.
        /// </summary>
        public override async Task SetSampleParametersAsync()
        {
            try
            {
                await SetTriggerModeAsync();
            }
            catch (Exception e)
            {
                if (e is IOException)
                {
                    throw new NotSupportedException($"Failed to set trigger mode: {Model.TriggerMode}.");
                }
                throw e;
            }
            if (_servo is SerialServo)
            {
                await GetCurrentIntensityPercentageRatioAsync();
            }
            await WriteSampleParametersAsync();
            await SetChannel0SampleObjectDataType();
            await SetTriggerThresdholdAsync();
            await SetSamplingPeriodAsync();
        }

        /// <summary>
        /// The busy texts are loaded before anything is written, so the first busy header is
        /// already localized. A TaskCanceledException means a normal stop and is ignored. Other
        /// errors stop sampling and raise a notice, chosen by exception type.
        /// </summary>
        public override async Task StartAsync()
        {
            _prepSample = _localizationManager.GetString("PleaseWaitSampling");
            _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");
            Model.BusyHeader = _prepSample;
            Model.ShowDataPoints = false;
            try
            {
                await ResetSampleStatus();
                await SetSampleParametersAsync();
                await SendStartCommandAsync();
                await CheckIfDataAvailableAsync();
            }
            catch (TaskCanceledException)
            {
            }
            catch (NotSupportedException e)
            {
                Logger.Error(e);
                SampleStopAsync();
                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToSetTriggerMode") });
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to start sampling.");
                SampleStopAsync();
                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadSampleData") });
            }
        }
        #endregion // Basic Methods

        #region Basic Helpers
        
        /// <summary>
        /// Sets _progress and, after one second, _leftTime. For example, start 0, end 2000, i 500
        /// and 2 s elapsed give progress 0.25 and 1500 × (2000 / 500) ms = 6 s left. copied is
        /// raised to 1 on the first chunk so the rate never divides by zero.
        /// </summary>
        private void UpdateProgress(int startAddress, int endAddress, Stopwatch stopwatch, int i)
        {
            int copied = i - startAddress;
            if (copied <= 0)
            {
                copied = 1;
            }
            int reamin = endAddress - i;
            var pasttime = stopwatch.Elapsed;
            _progress = (double)copied / (endAddress - startAddress);
            if (pasttime > TimeSpan.FromSeconds(1))
            {
                var sec = (int)TimeSpan.FromMilliseconds(reamin * (pasttime.TotalMilliseconds / copied)).TotalSeconds;
                _leftTime = sec;
            }
        }

        /// <summary>
        /// Reads the test-mode register first. A read failure is only logged, and a value of 1
        /// blocks the start with a notice. Cursors are turned off before sampling. ExecuteSampling
        /// returning false shows the device-busy notice, and channel info is updated in both cases.
        /// </summary>
        private async void StartCommand_OnExecute()
        {
            int ret = 0;
            try
            {
                ret = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address);
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception Occur while reading {_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address},{ex.Message}");
                return;
            }

            if (ret == 1)
            {
                _interactionRequest.Raise(new Notification()
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Tuning_OfflinePara_Manual_InTestMode")
                });
                return;
            }
            Model.UseCursor = false;
            Model.UseSingleCursor = false;
            if (!(await _servo.ExecuteSampling(ExecuteStart)))
            {
                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DeviceIsSampling") });
            }
            Model.UpdateChannelInfo();
        }

        /// <summary>
        /// The Started flag makes a second call return while a capture is running. It is cleared
        /// only after StartAsync returns, which happens once the capture is cancelled.
        /// </summary>
        private async Task ExecuteStart()
        {
            if (Started)
            {
                return;
            }
            Started = true;
            // With a fixed Y range, each axis gets the channel's limits and is reset before the
            // capture starts.
            if (Model.FixedYRange)
            {
                Model.ChannelCollection.ForEach(chanel =>
                {
                    chanel.YAxis.Maximum = chanel.Maximum;
                    chanel.YAxis.Minimum = chanel.Minimum;
                    chanel.YAxis.Reset();
                });
            }
            await StartAsync();
            Started = false;
        }

        /// <summary>
        /// Saves the plot as an image only when there are data points and at least one visible
        /// channel. If the plot view is not a PlotBase, no bitmap is written, but the folder is
        /// still opened.
        /// </summary>
        public override void SaveImageCommand_OnExecute(object o)
        {
            bool hasVisiableChennel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !hasVisiableChennel)
            {
                _interactionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NoImageToBeSaved") });
            }
            else
            {
                SaveFileDialog saveDialog = new SaveFileDialog()
                {
                    Filter = "Image Files|*.png|All Files|*.*",
                    FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("OscilloscopeImage"), GetSelectedMotorNames(), _servo.Name)
                };
                if (saveDialog.ShowDialog() == true)
                {
                    (Model.PlotModel.PlotView as OxyPlot.Wpf.PlotBase)?.SaveBitmap(saveDialog.FileName);
                    saveDialog.FileName.OpenContainingFolder();
                }
            }
        }

        /// <summary>
        /// Starts SampleStopAsync without awaiting it.
        /// </summary>
        private async void TriggerStopCommand_OnExecute()
        {
            SampleStopAsync();
        }

        /// <summary>
        /// Does nothing when the model is not busy, so repeated calls from the reader, the error
        /// paths and the stop command send a single stop. The order matters: cancelling first ends
        /// the local loops before the stop command reaches the servo.
        /// </summary>
        public override async Task SampleStopAsync()
        {
            if (!Model.IsBusy)
            {
                return;
            }
            _cts?.Cancel();
            Model.Stop();
            await SendStopAsync();
        }

        /// <summary>
        /// Reloads both localized busy texts used by the polling loop and RefreshPlot.
        /// </summary>
        protected override void ChangeProgressTip()
        {
            _prepSample = _localizationManager.GetString("PleaseWaitSampling");
            _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");
        }
        protected override async Task StopSample()
        {
            await SampleStopAsync();
        }

        /// <summary>
        /// After the base initialization, the channel combination is set to Channel_Com1.
        /// </summary>
        protected override async Task InitializeSampleParametersAsync()
        {
            await base.InitializeSampleParametersAsync();
            Model.ChannelCombination = ChannelCombination.Channel_Com1.ToString();
        }
        #endregion // Basic Helpers
    }
}
