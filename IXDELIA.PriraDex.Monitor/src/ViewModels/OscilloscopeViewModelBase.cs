/*
 * Shared view-model logic for an oscilloscope document that samples signals from the currently
 * selected servo drive. It builds each channel's parameter and data-type choices, writes trigger
 * mode, trigger threshold and sample-address registers, and handles start, stop, open, save,
 * clear, image export and close. Derived classes supply the device protocol through abstract
 * methods, which FastStartAsync and ResetSampleStatus call in a fixed order: stop, restart the
 * model, send start, then poll for data. Commands share _servo, Model and the
 * CancellationTokenSource _cts. The constructor subscribes to authority and connection events and
 * registers StopCommand for disconnects; OnClosing removes these only when the close goes ahead.
 */
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.Extensions;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Monitor.DataModels.Enumerations;
using IXDELIA.PriraDex.Monitor.DataModels.Models;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Microsoft.Win32;
using OxyPlot.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IXDELIA.PriraDex.Data.Sqlite;
using IXDELIA.PriraDex.Monitor.DataModels;
using CommonServiceLocator;
using Prism.Ioc;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    /// <summary>
    /// Base for oscilloscope documents tied to one servo, the one current when the view model is
    /// built. It implements INavigationAware so navigation can reuse an open document for that same
    /// servo, and IUpdatePropertiesGrid so a property grid can refresh after a language change.
    /// </summary>
    public abstract class OscilloscopeViewModelBase : DocumentViewModel, INavigationAware, IUpdatePropertiesGrid
    {
        #region Fileds
        protected const string AssemblyId = "Oscilloscope";

        protected const string CurrentIntensityPercentageRatioName = "CurrentIntensityPercentageRatio";

        /// <summary>
        /// Cleared by ResetSampleStatus at each new run. PreviewClose reads it to decide whether to
        /// offer saving before the document closes.
        /// </summary>
        protected bool _dataHasBeenSaved;

        protected IServo _servo;

        /// <summary>
        /// Number of channels handed to Model.Reset before the parameter lists are rebuilt.
        /// </summary>
        protected int _channelsCount;

        private List<Motor> _motors = new List<Motor>();

        /// <summary>
        /// Token source for the running sample. It is cancelled before each new run and on stop,
        /// dispose and authority change, and replaced after the cancel so the new run is not
        /// cancelled by the old token.
        /// </summary>
        protected CancellationTokenSource _cts;

        /// <summary>
        /// Multipliers that turn a raw reading into percent of rated current, indexed by a
        /// parameter's AxisIndex. GetCurrentIntensityPercentageRatioAsync fills the list, and
        /// SetTriggerThresdholdAsync divides by it.
        /// </summary>
        protected List<double> _currentIntensityPercentageRatios;

        protected InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// Last authority seen, so OnAuthorityChanged rebuilds only when the page authority really
        /// changes.
        /// </summary>
        private Authority _previousAuthority;

        /// <summary>
        /// Default "#{0}" format string. OnNavigatedTo clears it when the servo has a single motor.
        /// </summary>
        private string _format = "#{0}";
        #endregion

        public OscilloscopeViewModelBase(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            // Binds the document to the servo current at construction time. Later comparisons in
            // OnConnect, Stop and IsNavigationTarget are made against this instance.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _previousAuthority = _servo.CurrentAuthority;
            _servoName = _servo.Name;

            FastStartCommand = new RelayCommand(FastStartCommand_OnExecute);
            OpenDataCommand = new RelayCommand(OpenDataCommand_OnExecute);
            SaveDataCommand = new RelayCommand(SaveDataCommand_OnExecute);
            SaveImageCommand = new RelayCommand(SaveImageCommand_OnExecute);
            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
            StopCommand = new RelayCommand(Stop_Command_OnExecute);

            // Registering StopCommand with the disconnect composite command lets a disconnect stop
            // a running sample. OnClosing unregisters it.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopCommand);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(OnAuthorityChanged);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            NeedDisplayMotor = false;
        }

        /// <summary>
        /// Runs from the stop button and from the disconnect composite command. A non-null argument
        /// must equal this document's servo, so a disconnect of some other servo is ignored. It
        /// cancels the token first so the read loop ends, then sends the stop command and clears
        /// Started.
        /// </summary>
        private async void Stop_Command_OnExecute(object obj)
        {
            var servoargs = obj as IServo;
            if (obj != null && !_servo.Equals(servoargs))
            {
                return;
            }
            if (Started)
            {
                _cts?.Cancel();
                await SendStopAsync();
                Started = false;
            }
        }

        #region OnConnect()
        /// <summary>
        /// Subclasses override this to stop sampling after a failed reconnect. The base body does
        /// no stopping work.
        /// </summary>
        protected virtual Task StopSample()
        {
            return new Task(() => { });
        }

        /// <summary>
        /// Only reacts to events for this document's servo, and takes the servo instance carried by
        /// the event. On a failed connection while a sample is running, and unless the servo status
        /// is Wrong, it waits 500 ms before stopping. Failures are logged, not rethrown, because
        /// this is an async void event handler.
        /// </summary>
        private async void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
                if (!args.Successful && Started && _servo.Status != ServoStatus.Wrong)
                {
                    try
                    {
                        await Task.Delay(500);
                        await StopSample();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to stop Oscilloscope or Trace sampling in PanelOp.");
                    }
                }
            }
        }
        #endregion

        #region Properties
        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;

        public OscilloscopeModel Model { get; protected set; }

        public string Format
        {
            get => _format;
            set => SetProperty(ref _format, value);
        }
        #endregion

        #region OnAuthorityChanged()
        /// <summary>
        /// The int argument is ignored. The comparison uses GlobalVariables.CurrentPageAuthority,
        /// so repeated events with no real change do not reset the plot.
        /// </summary>
        private void OnAuthorityChanged(int authority)
        {
            if (_previousAuthority != GlobalVariables.CurrentPageAuthority)
            {
                _previousAuthority = GlobalVariables.CurrentPageAuthority;
                OnUserAuthorityChanged();
            }
        }
        #endregion

        #region FastStartCommand
        /// <summary>
        /// Gets or sets command to Start device data collection.
        /// </summary>
        public ICommand FastStartCommand { get; }

        protected bool _started;
        /// <summary>
        /// The backing field is also set directly in FastStartCommand_OnExecute. Those writes raise
        /// no change notification, but Stop_Command_OnExecute still sees them through this getter.
        /// </summary>
        public bool Started { get => _started; set => SetProperty(ref _started, value); }

        /// <summary>
        /// _started is a reentrancy guard: a second click while a run is in progress returns at
        /// once. If the device reports it is already sampling, the user is told and nothing is
        /// sent. _started is cleared after FastStartAsync returns, so Started stays true for the
        /// whole run and the stop command can act on it.
        /// </summary>
        private async void FastStartCommand_OnExecute()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            if (_servo.IsSampling)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("DeviceIsSampling")
                });
            }
            else
            {
                await FastStartAsync();
            }
            _started = false;
        }

        /// <summary>
        /// Reset first so no old sample or token can interfere. Then send start and poll for data.
        /// A TaskCanceledException means the user stopped the run through _cts and is swallowed.
        /// Any other error is logged, shown to the user, and followed by a stop request.
        /// </summary>
        private async Task FastStartAsync()
        {
            await ResetSampleStatus();
            try
            {
                // 1. Send Sample Start
                await SendStartCommandAsync();

                // 2. Check if data available in the loop
                await CheckIfDataAvailableAsync();
            }
            catch (TaskCanceledException)
            {
                // User stop
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to start sampling.");
                // Sample fail, pop up dialog box.
                _interactionRequest.Raise(new Confirmation
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToReadSampleData")
                });
                SampleStopAsync();
            }
        }

        /// <summary>
        /// Order matters: cancel the old token and send stop before Model.Start clears the plot for
        /// new data. The new token is created last so that cancelling the previous one cannot end
        /// the new run.
        /// </summary>
        protected async Task ResetSampleStatus()
        {
            Model.ProgressValue = 0d;
            _cts?.Cancel();
            await SendStopAsync();
            Model.Start();
            _dataHasBeenSaved = false;
            _cts = new CancellationTokenSource();
        }
        #endregion

        #region OnIsFastStart_PropertyChanged()
        /// <summary>
        /// Handler for Model property changes. Turning IsFastStart on while the servo is Free
        /// pushes the sample settings to the device. Any failure turns IsFastStart back off; that
        /// nested change does nothing further because the check needs IsFastStart to be true. A
        /// NotSupportedException gets its own trigger-mode message.
        /// </summary>
        protected async void OnIsFastStart_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Model.IsFastStart):
                    if (_servo.Status == ServoStatus.Free && Model.IsFastStart)
                    {
                        try
                        {
                            await SetSampleParametersAsync();
                        }
                        catch (NotSupportedException ex)
                        {
                            _logger.Error(ex);
                            Model.IsFastStart = false;
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToSetTriggerMode")
                            });
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Failed to set sample parameters.");
                            Model.IsFastStart = false;
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToSetSampleParameters")
                            });
                        }
                    }
                    break;
                // Editing trigger mode, threshold or period makes settings written earlier stale,
                // so fast start is switched off, but not while a sample is being read.
                case nameof(Model.TriggerMode):
                case nameof(Model.TriggerThreshold):
                case nameof(Model.SamplePeriod):
                    if (Model.IsFastStart && !Model.IsBusy)
                    {
                        Model.IsFastStart = false;
                    }
                    break;
            }
        }
        #endregion



        #region OnChannelCombination_PropertyChanged()
        /// <summary>
        /// Applies a preset channel layout. The combination string is parsed into the
        /// ChannelCombination enum, and an unknown name makes Enum.Parse throw. Every channel first
        /// returns to item 0, which InitializeSampleParametersAsync fills with the "None" entry.
        /// Each preset then picks, per listed channel, the first parameter whose Name contains the
        /// given text, or item 0 if none matches. Com1 and Com3 index channel 4, so they need at
        /// least five channels. A value outside the three cases leaves every channel on "None".
        /// </summary>
        protected void OnChannelCombination_PropertyChanged(
            object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.ChannelCombination))
            {
                var str = Model.ChannelCombination;
                var channelCombination =
                    (ChannelCombination)Enum.Parse(typeof(ChannelCombination), str);
                foreach (var channel in Model.ChannelCollection)
                {
                    channel.SelectedParameter = channel.Parameters.Items[0];
                }
                Action<Channel, string> ChannelSelectChanged =
                    (channel, name) =>
                    {
                        channel.SelectedParameter = channel.Parameters.Items.FirstOrDefault(p => p.Name.Contains(name)) ??
                            channel.Parameters.Items[0];
                    };
                switch (channelCombination)
                {
                    case ChannelCombination.Channel_Com1:
                        ChannelSelectChanged(Model.ChannelCollection[0], "ID_36_Name");
                        ChannelSelectChanged(Model.ChannelCollection[2], "ID_18_Name");
                        ChannelSelectChanged(Model.ChannelCollection[3], "ID_46_Name");
                        ChannelSelectChanged(Model.ChannelCollection[4], "ID_8_Name");
                        return;
                    case ChannelCombination.Channel_Com2:
                        ChannelSelectChanged(Model.ChannelCollection[0], "ID_36_Name");
                        ChannelSelectChanged(Model.ChannelCollection[2], "ID_23_Name");
                        return;
                    case ChannelCombination.Channel_Com3:
                        ChannelSelectChanged(Model.ChannelCollection[0], "ID_5_Name");
                        ChannelSelectChanged(Model.ChannelCollection[4], "ID_11_Name");
                        return;
                }

            }
        }
        #endregion

        #region SetTriggerMode()
        /// <summary>
        /// Writes the numeric value of the TriggerMode enum parsed from the model's string. Errors
        /// are logged with the mode and rethrown so callers can show a message.
        /// </summary>
        protected async Task SetTriggerModeAsync()
        {
            try
            {
                _logger.Info($"触发方式:{Model.TriggerMode}____{(int)Enum.Parse(typeof(TriggerMode), Model.TriggerMode)}");
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand,
                    (int)(TriggerMode)Enum.Parse(typeof(TriggerMode), Model.TriggerMode));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set trigger mode to {0}.", Model.TriggerMode);
                throw ex;
            }
        }
        #endregion

        #region SetChanelSampleObjectDataType()
        /// <summary>
        /// Sends only channel 0's selected data type as its enum integer. The trigger threshold
        /// encoding below follows the same channel-0 type.
        /// </summary>
        protected async Task SetChannel0SampleObjectDataType()
        {
            try
            {
                var type = Model.ChannelCollection[0].SelecteSpecifyDataType;
                int value = (int)type.SpecifyDataType;
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscillscope_SampleObjectDataTypeAddress, value);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set channel 0 sample object data type.");
                throw ex;
            }
        }
        #endregion

        #region SetTriggerThresdholdLOW()
        /// <summary>
        /// Scales the threshold, then splits it into 16-bit register writes that match channel 0's
        /// data type. For a SerialServo whose channel-0 parameter is relative to current intensity,
        /// the value is divided by that axis's ratio. For example, a rated current of 2000 gives a
        /// ratio of 0.05, so a threshold of 50 becomes 1000. The result is cast to an integer type,
        /// which drops any fraction toward zero.
        /// </summary>
        protected async Task SetTriggerThresdholdAsync()
        {
            double threshold = Model.TriggerThreshold;
            if (_servo is SerialServo && Model.ChannelCollection[0].SelectedParameter.Property.HasFlag(
                OscilloscopeParameterProperty.RelativedToCurrentIntensity))
            {
                threshold /= _currentIntensityPercentageRatios[Model.ChannelCollection[0].SelectedParameter.AxisIndex];
            }
            // Drives reporting eight oscilloscope channels take a typed threshold; other drives
            // take the else branch below.
            if (_servo.ServoConfig.OldServoCommands.Oscilloscope_ChannelsCount == 8)
            {
                var type = Model.ChannelCollection[0].SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum();
                //数据类型设置为“INTEGER”（16bit符号有）、“UINTEGER”（16bit符号无）
                try
                {
                    // The width of the data type sets how many registers are written. 16-bit types
                    // write one register, 32-bit types two, and 64-bit types four. Any other type
                    // throws NotSupportedException, which is logged and rethrown.
                    switch (type)
                    {
                        case SpecifyDataType.INTEGER16Bit:
                        // The cast to short keeps only the low 16 bits, so an integer value
                        // outside -32768..32767 wraps around.
                        case SpecifyDataType.UNIGER16Bit:
                            //将阈值保存到“tri_level 下位16bit” 中
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address,
                                (short)threshold);
                            break;
                        case SpecifyDataType.INTEGER32Bit:
                        // Example: 70000 is 65536 + 4464, so the low word is 4464 and goes to
                        // LowOrder, and the high word is 1 and goes to LowOrder2. Negative values
                        // keep their two's-complement bits through the long cast.
                        case SpecifyDataType.UNIGER32Bit:
                            //数据类型设置为“LONG”（32bit符号有）、“ULONG”（32bit符号无）
                            //将阈值保存到“tri_level 下位16bit” 中
                            ushort high = Methods.GetHigh16Bit((long)threshold);
                            var low = Methods.GetLow16Bit((long)threshold);
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand,
                                low);
                            //将阈值保存到“tri_level 上位16bit” 中
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrder2Command,
                                high);
                            break;
                        // The float is split by its IEEE-754 bit pattern, not by its numeric
                        // value. Low word first, then high word.
                        case SpecifyDataType.FLOAT32Bit://浮点
                            //数据类型设置为“FLOAT”（32bit浮点数型）
                            ushort fHigh = Methods.GetFloatHigh16Bit((float)threshold);
                            var fLow = Methods.GetFloatLow16Bit((float)threshold);
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand,
                                fLow);
                            //将阈值保存到“tri_level 上位16bit” 中
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrder2Command,
                                fHigh);
                            break;
                        case SpecifyDataType.INTEGER64Bit:
                        // The (ulong)(long) cast keeps the two's-complement bits of negative
                        // thresholds. The four words are written least significant first, each
                        // into its own register.
                        case SpecifyDataType.UNIGER64Bit:
                           
                            ushort high64HL = Methods.GetHigh32Bit2((ulong)(long)threshold);
                            ushort high64LH = Methods.GetHigh32Bit1((ulong)(long)threshold);
                            var low64 = Methods.GetLow32Bit2((ulong)(long)threshold);
                            var low64LL = Methods.GetLow32Bit1((ulong)(long)threshold);
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand,
                                low64LL);
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrder2Command,
                                low64);
                            await _servo.WriteAsync(
                                 _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdHighOrderCommand,
                                 high64LH);
                            await _servo.WriteAsync(
                                 _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdHighOrder2Command,
                                 high64HL);
                            break;
                        default:
                            throw new NotSupportedException($"Not support {type} now.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to set trigger threshold to {0}.", Model.TriggerThreshold);
                    throw ex;
                }
            }
            else
            {
                //将阈值保存到“tri_level 上位16bit” 中
                ushort high = Methods.GetHigh16Bit((long)threshold);
                //将阈值保存到“tri_level 下位16bit” 中
                ushort low = Methods.GetLow16Bit((long)threshold);
                try
                {
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand, (int)low);
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdHighOrderCommand, (int)high);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to set trigger threshold to {0}.", Model.TriggerThreshold);
                    throw ex;
                }
            }
        }
        #endregion

        #region SetSampleParameters()
        /// <summary>
        /// Writes up to eight sample addresses, one per register, in index order. An empty list
        /// writes nothing, entries past the eighth are ignored, and the first failing write stops
        /// the rest. The error is logged and rethrown.
        /// </summary>
        protected async Task WriteSampleParametersAsync()
        {
            var addresses = Model.SampleParametersAddresses;
            try
            {
                if (addresses.Count > 0)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command
                        , addresses[0]);
                if (addresses.Count > 1)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command
                        , addresses[1]);
                if (addresses.Count > 2)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command
                        , addresses[2]);
                if (addresses.Count > 3)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command
                        , addresses[3]);
                if (addresses.Count > 4)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter4Command
                        , addresses[4]);
                if (addresses.Count > 5)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter5Command
                        , addresses[5]);
                if (addresses.Count > 6)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter6Command
                        , addresses[6]);
                if (addresses.Count > 7)
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter7Command
                        , addresses[7]);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set sample parameters.");
                throw ex;
            }
        }
        #endregion

        #region CalculateChannelCount()
        /// <summary>
        /// Counts the 16-bit words one sample needs across all channels that are both browsable and
        /// valid. For example, an INTEGER16Bit channel, a FLOAT32Bit channel and an UNIGER64Bit
        /// channel give 1 + 2 + 4 = 7. Channels whose type is not recognised add nothing.
        /// </summary>
        protected int CalculateChannelCount()
        {
            var count = 0;
            foreach (var channel in Model.ChannelCollection)
            {
                if (channel.Browsable && channel.IsValid)
                {
                    switch (channel.SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum())
                    {
                        case SpecifyDataType.INTEGER16Bit:
                        case SpecifyDataType.UNIGER16Bit:
                            count++;
                            break;
                        case SpecifyDataType.INTEGER32Bit:
                        case SpecifyDataType.UNIGER32Bit:
                        case SpecifyDataType.FLOAT32Bit:
                            count += 2;
                            break;
                        case SpecifyDataType.INTEGER64Bit:
                        case SpecifyDataType.UNIGER64Bit:
                            count += 4;
                            break;
                        default:
                            continue;
                    }
                }
            }
            return count;
        }
        #endregion

        #region OpenDataCommand
        /// <summary>
        /// Gets or sets command to open data.
        /// </summary>
        public ICommand OpenDataCommand { get; }

        private void OpenDataCommand_OnExecute(object e)
        {
            OpenData();
        }

        /// <summary>
        /// Only .esvos files that pass the saved-lines check are opened. Valid ones go to the
        /// SavedLinesViewerPanel view, with the file path passed as a navigation parameter.
        /// </summary>
        private void OpenData()
        {
            var ofd = new OpenFileDialog { Filter = "Oscilloscope Data Files|*.esvos|All Files|*.*" };
            if (ofd.ShowDialog() == true)
            {
                // Check this file is saved lines data file.
                if (!ofd.FileName.JudgeIfAvaliableSavedLinesData())
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                    });
                    return;
                }
                var naviParam = new NavigationParameter
                {
                    TargetType = typeof(SavedLinesViewerPanel),
                    Parameters = new NavigationParameters
                    {
                        { "SavedCurveFilePath", ofd.FileName}
                    }
                };
                Navigate(naviParam);
            }
        }
        #endregion

        #region Navigate()
        /// <summary>
        /// Navigates by the target type's class name within the region named in the parameter.
        /// OpenData sets no RegionName, so the region comes from whatever NavigationParameter
        /// defaults to.
        /// </summary>
        private void Navigate(NavigationParameter naviParam)
        {
            string region = naviParam.RegionName;
            Type targetType = naviParam.TargetType;
            NavigationParameters paras = naviParam.Parameters;
            string target = targetType.Name;
            _containerProvider.Resolve<IRegionManager>().RequestNavigate(region, target, paras);
        }
        #endregion

        #region SaveDataCommand
        /// <summary>
        /// Gets or sets command to save the data as a file.
        /// </summary>
        public ICommand SaveDataCommand { get; }

        /// <summary>
        /// Guards the derived SaveData so an empty plot is never written and the user is told why.
        /// </summary>
        private void SaveDataCommand_OnExecute(object e)
        {
            if (!Model.HasDataPoint)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NoDataToBeSaved")
                });
                return;
            }
            SaveData();
        }
        protected abstract void SaveData();
        #endregion
        #region GetSelectedMotorNames()
        /// <summary>
        /// Builds a list of motor names for the channels that have a visible Y axis and at least
        /// one point. The axis number is taken from a "#n" prefix in DisplayName and counted once.
        /// Example: channels "#1 ..." and "#2 ..." select motors with AxisNumber 0 and 1, giving "
        /// A B", always with a leading space. If no channel qualifies, axis 1 is used.
        /// </summary>
        protected string GetSelectedMotorNames()
        {
            List<uint> selectedAxisNumber = new List<uint>();
            foreach (var channel in Model.ChannelCollection)
            {
                if (channel.YAxis.IsAxisVisible && uint.TryParse(
                    Regex.Match(channel.DisplayName, "^#([1-9][0-9]*)").Groups[1].Value, out uint number) &&
                    !selectedAxisNumber.Contains(number) && channel.Series.Points.Count > 0)
                {
                    selectedAxisNumber.Add(number);
                }
            }
            if (selectedAxisNumber.Count == 0)
                selectedAxisNumber.Add(1);
            return _servo.Motors.ToList().FindAll(m => selectedAxisNumber
                .Contains(m.AxisNumber + 1)).Aggregate("", (total, next) => total + " " + next.Name);
        }
        #endregion

        #region CenterCommand
        /// <summary>
        /// Gets or sets command to adjust the transform of lines.
        /// </summary>
        public ICommand CenterCommand { get; }

        /// <summary>
        /// After centering, the command parameter gets a public parameterless ShowCursorInfo call
        /// through reflection if it has one; otherwise nothing happens.
        /// </summary>
        private void CenterCommand_OnExecute(object e)
        {
            // Revert the translation of lines in the plot.
            Model.Center();
            e?.GetType().GetMethod("ShowCursorInfo")?.Invoke(e, null);
        }
        #endregion

        #region EraseCommand
        /// <summary>
        /// Gets or sets the command to erase plot.
        /// </summary>
        public ICommand EraseCommand { get; }

        private void EraseCommand_OnExecute(object e)
        {
            if (Model.HasDataPoint)
            {
                Model.Erase();
            }
        }
        #endregion

        #region InitializeSampleParametersAsync()
        /// <summary>
        /// Rebuilds every channel's parameter list and data-type list. InitializedSampleParameters
        /// stays false until the rebuild finishes. Item 0 of each parameter list is always "None",
        /// which the channel-combination presets rely on.
        /// </summary>
        protected virtual async Task InitializeSampleParametersAsync()
        {
            Model.InitializedSampleParameters = false;
            var type = _servo.ServoNumber;
            foreach (var ci in Model.ChannelCollection)
            {
                ci.Parameters.Items.Clear();
                ci.Parameters.Items.Add(new OscilloscopeParameter
                {
                    Name = "None",
                    Address = 0,
                    DataType = DataType.UINT,
                    Authority = Authority.ViewOnly
                });
            }
            // The item list is fetched fresh for each motor, so each axis gets its own objects.
            // Each copy gets its AxisIndex, and its address is shifted by the axis times
            // AddressOffset; with an offset of 256, axis 2 adds 512.
            for (var axisIndex = 0; axisIndex < _servo.Motors.Count(); axisIndex++)
            {
                // 获取电机采样参数
                var items = await DataService.GetItemsAsync<OscilloscopeParameter>(type.ToString());
                // View-only users do not see parameters that need pro authority.
                if (_servo.CurrentAuthority == Authority.ViewOnly)
                {
                    items.RemoveAll(x => x.Authority == Authority.ProAuthority);
                }
                foreach (var item in items)
                {
                    item.AxisIndex = axisIndex;
                    item.Address += (int)(axisIndex * _servo.ServoConfig.MotorConfiguration.AddressOffset);
                }
                // After sorting and linking parents to children, entries with a SubNo are removed,
                // so only top-level parameters stay in the list. Their Children collections are
                // kept.
                items.Sort();
                items.LinkParentAndChildren();
                items.RemoveAll(p => p.SubNo != null);
                foreach (var item in items)
                {
                    for (var i = 0; i < Model.ChannelCollection.Count; i++)
                    {
                        var channel = Model.ChannelCollection[i];
                        // A parameter with no children goes on every channel. One with n children
                        // goes only on channels whose position is a multiple of n; with two
                        // children that is channels 0, 2, 4 and so on.
                        if (item.Children.Count == 0 || i % item.Children.Count == 0)
                        {
                            channel.Parameters.Items.Add(item);
                        }
                    }
                }
                for (var i = 0; i < Model.ChannelCollection.Count; i++)
                {
                    var channel = Model.ChannelCollection[i];
                    // The data types offered depend on the channel's Index modulo 4. Position 0
                    // gets all seven types, 64-bit included. Positions 1 and 2 get five types,
                    // without the 64-bit ones. Position 3 gets only the two 16-bit types.
                    channel.SpecifyDataTypes.Items.Clear();

                    //<!--第1,5,9...1+k*4,个使用-->
                    if (channel.Index % 4 == 0)
                    {
                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.INTEGER16Bit
                        });

                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.UNIGER16Bit
                        });

                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.INTEGER32Bit
                        });
                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.UNIGER32Bit
                        });
                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.INTEGER64Bit
                        });
                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.UNIGER64Bit
                        });
                        channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                        {
                            SpecifyDataType = SpecifyDataType.FLOAT32Bit
                        });
                    }
                    else
                    {
                        if (channel.Index % 4 == 1 || channel.Index % 4 == 2) //<!--第2,3,6,7,10,11...k*4+2,3个使用-->
                        {
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.INTEGER16Bit
                            });

                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.UNIGER16Bit
                            });

                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.INTEGER32Bit
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.UNIGER32Bit
                            });

                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.FLOAT32Bit
                            });
                        }
                        else if (channel.Index % 4 == 3) //<!--第4，8，12....k*4+3,一个使用-->
                        {
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.INTEGER16Bit
                            });

                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.UNIGER16Bit
                            });
                        }
                    }
                }
            }
            // Trace-pro users get an extra zero-address entry on every channel and may type
            // channel addresses by hand.
            if (_servo.CurrentAuthority == Authority.TraceProAuthority)
            {
                // 增加一个“其他参数”用于测试寄存器地址
                for (var i = 0; i < Model.ChannelCollection.Count; i++)
                {
                    Model.ChannelCollection[i].Parameters.Items.Add(new OscilloscopeParameter
                    {
                        Name = "OtherSampleParameter",
                        Address = 0,
                        Authority = Authority.TraceProAuthority,
                        DataType = DataType.UINT
                    });
                }
                // 允许通道地址手动设置
                Model.ChannelCollection.ForEach(c => c.EnableSpecifyAddress = true);
            }
            // Unit names are fixed up after the lists are filled, so the lists show the right
            // units once InitializedSampleParameters turns true.
            await DDMotorChanged();
            Model.InitializedSampleParameters = true;
        }
        #endregion

        #region GetCurrentIntensityPercentageRatioAsync()
        /// <summary>
        /// Builds _currentIntensityPercentageRatios. On eight-channel drives there is one entry per
        /// motor, read from the rated-current register shifted by the motor index times
        /// AddressOffset, giving 100 / rated. Other drives get a single entry of k * 100 / rated,
        /// with k from the power level. Example: k 0.1768 with rated 1000 gives 0.01768. Because
        /// the division is done in double, a rated value of 0 gives infinity rather than an
        /// exception.
        /// </summary>
        protected async Task GetCurrentIntensityPercentageRatioAsync()
        {
            _currentIntensityPercentageRatios = new List<double>();
            if (_servo.ServoConfig.OldServoCommands.Oscilloscope_ChannelsCount == 8)
            {
                for (uint i = 0; i < _servo.Motors.Count(); i++)
                {
                    var cmd = new OldServoCommand
                    {
                        Address = _servo.ServoConfig.OldServoCommands.Oscilloscope_RatedCurrentIntensityCommand.Address
                                          + i * _servo.ServoConfig.MotorConfiguration.AddressOffset
                    };
                    int ratedCurrentIntensity = await _servo.ReadAsync(cmd);
                    _currentIntensityPercentageRatios.Add(100.0 / ratedCurrentIntensity);
                }
            }
            else
            {
                int ratedCurrentIntensity =await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RatedCurrentIntensityCommand);
                double k = await ConvertMotorPowerToKRatioAsync();
                _currentIntensityPercentageRatios.Add(k * 100.0 / ratedCurrentIntensity);
            }
        }
        #endregion

        #region ConvertMotorPowerToKRatioAsync()
        /// <summary>
        /// New linear series servos use 0.3536 without a read. Other servos read the power-level
        /// register, take a field at the configured bit position, and map its values 0–15 onto
        /// three factors. Any other value, or a missing bit number, throws.
        /// </summary>
        private async Task<double> ConvertMotorPowerToKRatioAsync()
        {
            if (_servo.ServoNumber.Series == ServoSeries.Servo_New_Linear)
            {
                return 0.3536;
            }
            var note0 = _servo.ServoConfig.OldServoCommands.Oscilloscope_MotorPowerLevelCommand.Address;
            var note1 = _servo.ServoConfig.OldServoCommands.Oscilloscope_MotorPowerLevelCommand.BitNumber 
                ?? throw new InvalidOperationException($"Oscilloscope motor power level address bit number is null.");
            var identify = Methods.GetNumberBit((uint)await _servo.ReadAsync(new OldServoCommand
            {
                Address = note0
            }), (int)note1, 16);
            switch (identify)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 14:
                case 15:
                    return 0.1768;
                case 6:
                case 7:
                case 8:
                    return 0.3536;
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                    return 0.7072;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region OnRender()
        /// <summary>
        /// Resets the model to _channelsCount channels and then rebuilds the parameter lists, which
        /// depend on the fresh channel collection.
        /// </summary>
        public async void OnRender()
        {
            Model.Reset(_channelsCount);
            await InitializeSampleParametersAsync();
        }
        #endregion

        public abstract void OnLoaded();

        #region OnDispose()
        /// <summary>
        /// Returns false only to cancel a close. If unsaved data is still being read, the user must
        /// confirm. Declining keeps the window open; confirming stops sampling, offers a save and
        /// disposes. Unsaved data that is no longer being read only triggers the save prompt. A
        /// close that goes ahead while still busy stops and disposes, and every channel's Y-range
        /// monitor is toggled last.
        /// </summary>
        protected bool PreviewClose()
        {
            if (Model.HasDataPoint && !_dataHasBeenSaved)
            {
                if (Model.IsBusy)
                {
                    var hint = new Confirmation
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("CloseWindowWhenReadingData")
                    };
                    _interactionRequest.Raise(hint);
                    if (hint.Confirmed)
                    {
                        SampleStopAsync();
                        AskForSaveData();
                        Dispose();
                    }
                    return hint.Confirmed;
                }
                else
                {
                    AskForSaveData();
                }
            }
            if (Model.IsBusy)
            {
                SampleStopAsync();
                Dispose();
            }
            Model.ChannelCollection.ForEach(c => c.StartOrStopMonitorYRange());
            return true;
        }
        protected abstract void ChangeProgressTip();
        /// <summary>
        /// The plot is erased whatever the answer, after saving if the user agreed.
        /// </summary>
        private void AskForSaveData()
        {
            var msg = new Confirmation
            {
                Title = _localizationManager.GetString(TitleKey),
                Content = _localizationManager.GetString("AskForSavingDataBeforeClose")
            };
            _interactionRequest.Raise(msg);
            if (msg.Confirmed)
            {
                SaveData();
                Model.Erase();
            }
            else
            {
                Model.Erase();
            }
        }
        /// <summary>
        /// Clears the busy flag and cancels the running token so reading ends, turns off every
        /// display aid, then disposes the model.
        /// </summary>
        public void Dispose()
        {
            if (Model.IsBusy)
            {
                Model.IsBusy = false;
            }
            _cts?.Cancel();
            Model.ShowToolTip = false;
            Model.ShowDataPoints = false;
            Model.UserRuler = false;
            Model.UseCursor = false;
            Model.UseSingleCursor = false;
            Model.ShowChannelInfo = false;
            Model.Dispose();
        }
        #endregion

        /// <summary>
        /// Gets or sets command to save the plot as an image.
        /// </summary>
        public ICommand SaveImageCommand { get; }

        public abstract void SaveImageCommand_OnExecute(object o);

        /// <summary>
        /// After a language change, refreshes the derived progress text and the model's own
        /// strings, then raises UpdateProGridEvent so a bound property grid re-reads its labels.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            ChangeProgressTip();
            Model.OnLocalized();
            UpdateProGridEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True if at least one channel series is visible; every channel is checked.
        /// </summary>
        protected bool CheckIfHasVisiableChannel()
        {
            bool hasVisiableChannel = false;
            Model.ChannelCollection.ForEach(c => hasVisiableChannel |= c.Series.IsVisible);
            return hasVisiableChannel;
        }

        public event EventHandler UpdateProGridEvent;

        /// <summary>
        /// Gets or sets command to copy the plot image to the clipboard.
        /// </summary>
        public ICommand SaveImageToClipboardCommand { get; }

        /// <summary>
        /// Needs data and a visible channel. The image is copied only when the plot view is an
        /// OxyPlot PlotBase and renders to a bitmap.
        /// </summary>
        private void SaveImageToClipboardCommand_OnExecute()
        {
            bool hasVisiableChannel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !hasVisiableChannel)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NoImageToBeSaved")
                });
                return;
            }

            if (Model.PlotModel.PlotView is PlotBase plot && plot.ToBitmap() is BitmapSource image)
                Clipboard.SetImage(image);
        }

        /// <summary>
        /// The parameter lists depend on authority. So any running sample is cancelled and stopped,
        /// the plot is erased and reset, and the lists are rebuilt for the new authority.
        /// </summary>
        private async void OnUserAuthorityChanged()
        {
            _cts?.Cancel();
            SampleStopAsync();
            Model.Erase();
            Model.Reset(_channelsCount);
            await InitializeSampleParametersAsync();
        }

        /// <summary>
        /// Gets or sets command to stop sampling.
        /// </summary>
        public ICommand StopCommand { get; }

        #region SampleStopAsync()
        /// <summary>
        /// Device protocol supplied by derived classes. FastStartAsync calls SendStartCommandAsync
        /// and then CheckIfDataAvailableAsync. SendStopAsync is called by ResetSampleStatus and by
        /// the stop command. SampleStopAsync is called on failure, close and authority change.
        /// </summary>
        public abstract Task StartAsync();

        public abstract Task SetSampleParametersAsync();

        public abstract Task SetSamplingPeriodAsync();

        public abstract Task SendStartCommandAsync();

        public abstract Task CheckIfDataAvailableAsync();

        public abstract Task ReadDataAsync(CancellationTokenSource token);

        public abstract Task SampleStopAsync();

        public abstract Task SendStopAsync();
        #endregion

        #region OnIsActiveChanged()
        public void OnIsActiveChanged(bool isActive)
        {
        }
        #endregion

        #region OnNavigateTo()
        /// <summary>
        /// With a single motor the "#n" axis prefix is dropped. Units are then fixed up for
        /// DD-motor models.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_servo.Motors.Count() == 1)
            {
                Format = "";
            }
            DDMotorChanged();
        }
        #endregion

        #region DDMotorChanged()
        /// <summary>
        /// Only servo numbers "10_3_1" and "10_3_0" are affected. It reads two registers starting
        /// at 2106; if the first is 1, speed units become "r/min" and position units "1Pluse",
        /// otherwise "mm/s" and "0.1um". Parameters on other models keep their units.
        /// </summary>
        private async Task DDMotorChanged()
        {
            //以下机种需要对单位做特殊处理
            if (_servo.ServoNumber.ToString() =="10_3_1" || _servo.ServoNumber.ToString() == "10_3_0")
            {
                //rd10_3_XX DD马达判定ID为2106
                int[] InitialSpeed =(await _servo.ReadRangeAsync(2106, 2)).ToArray();
                //DD马达
                if (InitialSpeed.First()==1)
                {
                    foreach (var item in Model.ChannelCollection)
                    {
                        //合并规格速度与初速度中速度相关的单位  都改为"r/min"
                        item.Parameters.Items.Where(s => s.Unit == "r/min" || s.Unit == "mm/s").ToList().ForEach(s => s.Unit = "r/min");


                        //合并脉冲与位置中位置相关的单位  都改为"1Pluse"
                        item.Parameters.Items.Where(s => s.Unit == "1Pluse" || s.Unit == "0.1um").ToList().ForEach(s => s.Unit ="1Pluse");
                    }
                }
                else//非DD马达和1、2、3马达
                {
                    foreach (var item in Model.ChannelCollection)
                    {
                        //合并规格速度与初速度中速度相关的单位  都改为"mm/s"
                        item.Parameters.Items.Where(s => s.Unit == "r/min" || s.Unit == "mm/s").ToList().ForEach(s => s.Unit = "mm/s");

                        //合并脉冲与位置中位置相关的单位  都改为"0.1um"
                        item.Parameters.Items.Where(s => s.Unit == "1Pluse" || s.Unit == "0.1um").ToList().ForEach(s => s.Unit = "0.1um");
                    }
                }
            }
            
        }
        #endregion

        #region IsNavigationTarget()
        /// <summary>
        /// A document is reused only for the servo it was built for. If no current servo exists,
        /// the null result falls back to true.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) ?? true;
        }
        #endregion

        #region OnClosing()
        /// <summary>
        /// Subscriptions are removed only when PreviewClose allows the close, so a cancelled close
        /// leaves the document fully working.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            var canClose = PreviewClose();
            if (canClose)
            {
                _eventAggregator.GetEvent<AuthenticatedEvent>().Unsubscribe(OnAuthorityChanged);
                _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
                _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
                ServiceLocator.Current.GetInstance<OnDisconnectingCompositeCommand>().UnregisterCommand(StopCommand);
            }
            return canClose;
        }
        #endregion
    }
}
