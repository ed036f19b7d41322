/*
 * Runs a friction measurement on the current servo and turns its result into two parameter values.
 * The toggle command writes control words to switch the servo on and off, and the run command
 * starts a sampling run, polls a status flag until it reports done, then fetches interleaved
 * torque and speed samples and plots them as scatter points. The user picks a speed window with
 * LowerValue and UpperValue, Regress passes the raw samples inside it to a native routine, and its
 * two outputs become the gain and damping that are drawn as a line and that Save downloads to
 * parameters 130 and 132. Raw samples are kept in _xArray and _yArray at four times the plotted
 * scale, and PlotRange, Regress and PlotRegression all read these arrays. OnNavigatedTo must bind
 * the parameters before the other commands can use them, and OnClosing asks for confirmation
 * before it discards a fit that was never saved.
 */
using IXDELIA.PriraDex.Advance.DataModels.FrictionAnalysis;
using IXDELIA.PriraDex.Advance.Properties;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    /// <summary>
    /// CloseRequested is raised when the page cannot be used for this servo, after the event
    /// subscriptions have been removed.
    /// </summary>
    public class FrictionAnalysisViewModel : DocumentViewModel, INavigationAware, INeedServoON, IDocumentCloseRequest
    {
        /// <summary>
        /// Resolved once in the constructor, and replaced in OnConnect only by a servo that
        /// compares equal to it.
        /// </summary>
        private IServo _servo;
        /// <summary>
        /// Pn130, Pn132, Pn172 and Pn940 stay null until DisplayParamters binds them by primary
        /// number in OnNavigatedTo.
        /// </summary>
        private Parameter _pn172;
        private Parameter _pn130;
        private Parameter _pn132;
        /// <summary>
        /// IsServoON and IsServoRun are reset by every servo-off path, and by the finally block of
        /// StartRunStop.
        /// </summary>
        private bool _isServoON = false;
        private bool _isServoRun = false;
        /// <summary>
        /// HasData feeds CanRegress, so RegressCommand is enabled only after a live run or a loaded
        /// file has produced points.
        /// </summary>
        private bool _hasData = false;
        /// <summary>
        /// _regressed and _saved are opposite markers: Regress sets _regressed, Save sets _saved,
        /// and OnClosing asks for confirmation when a regression was never saved.
        /// </summary>
        private bool _regressed = false;
        private bool _isAnalysing = false;
        private bool _saved = false;
        private bool _isDetecting = false;
        private double _samplingProgress = 0;

        private IEnumerable<short> _rotateSpeeds;
        private IEnumerable<short> _rotateTorques;

        private PlotModel _plotModel;
        /// <summary>
        /// Raw sample units, four times the plotted value. For example, a raw speed of 400 is
        /// plotted at x = 100. The arrays are rebuilt by both plot methods and are not cleared by
        /// Erase.
        /// </summary>
        private int[] _xArray;
        private int[] _yArray;
        private ScatterSeries _scatterSeries = null;
        /// <summary>
        /// Set on the first enabled connect event. While it is set, the next servo-on request first
        /// writes control word 3 and then clears it, so that pre-write happens once per connection.
        /// </summary>
        private bool _canSOffBeforeSOn = false;
        /// <summary>
        /// Tracks whether the enabled state from the last connect event has already been handled,
        /// so repeated enabled events do not set _canSOffBeforeSOn again.
        /// </summary>
        private bool _isOnConnected;
        private int _totalRange;
        private int _rangeMin;
        private int _rangeMax;
        /// <summary>
        /// Keeps the last live sample list so OnLocalized can redraw it after it rebuilds the plot
        /// model. Files loaded through OpenData do not set it.
        /// </summary>
        private IList<int> _sampleData = null;
        /// <summary>
        /// Created anew by each ExecuteStart. Cancelling it stops the polling loop, and both
        /// StartRunStop(false) and OnClosing cancel it.
        /// </summary>
        private CancellationTokenSource _runCts = null;

        /// <summary>
        /// Native regression routine, called with Cdecl convention. Regress passes a two-element
        /// int array as the last argument and reads gain from element 0 and damping from element 1.
        /// </summary>
        [DllImport(@".\libraries\Friction\Friction.dll",
                   SetLastError = true,
                   CallingConvention = CallingConvention.Cdecl)]
        static extern short FrictionMeasure(int[] speed, int[] torq, int len, int[] Friction);

        private readonly OxyColor _whiteColor = OxyColor.FromRgb(255, 255, 255);
        private readonly OxyColor _yColor = OxyColor.FromRgb(255, 255, 255);
        private readonly OxyColor _rangeColor = OxyColor.FromRgb(236, 118, 0);
        private readonly OxyColor _regressColor = OxyColor.FromRgb(255, 0, 0);

        private LineSeries _rangeSeries;
        private FunctionSeries _regressionSeries;
        private InteractionRequest<INotification> _popupRequest = new InteractionRequest<INotification>();
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private InteractionRequest<Notification> _interactionNormalRequest = new InteractionRequest<Notification>();
        /// <summary>
        /// LowerValue and UpperValue are in plotted speed units. Regress multiplies them by 4 to
        /// compare them with the raw _xArray values.
        /// </summary>
        private int _lowerValue = 1;
        private int _upperValue = 1;

        public event EventHandler CloseRequested;
        public event EventHandler UpdateProGridEvent;
        public event EventHandler CenterPlotEvent;

        /// <summary>
        /// The order matters: FrictionAnalysisModel must exist before OnLocalized runs, because
        /// OnLocalized calls FrictionAnalysisModel.OnLocalized and rebuilds the plot.
        /// </summary>
        public FrictionAnalysisViewModel(IContainerProvider containerProviderProvider)
            : base(containerProviderProvider)
        {
            // Binds this document to whichever servo is current at construction time. Later
            // connect events only refresh it when the same servo reconnects.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            TitleKey = "Advance_FrictionCompensation";
            Icon = Controls.XamlIcon.XamlEnum.FRICTIONANALYZE_TOP;
            InitPlot();
            FrictionAnalysisModel = new FrictionAnalysisModel();
            // Builds the plot once more with localized axis titles. At this point _sampleData is
            // null, so no series is drawn yet.
            OnLocalized(new LocalizedEventArgs(_localizationManager.CurrentLanguage));

            AutoDetectCommand = new DelegateCommand(AutoDetect);
            EraseCommand = new DelegateCommand(Erase_Command_OnExecute);
            CenterCommand = new DelegateCommand(Center_Command_OnExecute);
            SaveDataCommand = new DelegateCommand(SaveData);
            OpenDataCommand = new DelegateCommand(OpenData);
            ToggleServoStatusCommand = new DelegateCommand<bool?>(ToggleServoStatus);
            StartRunCommand = new DelegateCommand<bool?>(StartRunStop);
            SaveCommand = new DelegateCommand(Save);
            // ObservesProperty makes Prism re-query CanRegress whenever HasData raises a change
            // notification.
            RegressCommand = new DelegateCommand(Regress, CanRegress)
                .ObservesProperty(() => HasData);

            StopServoOnCommand = new DelegateCommand<object>(Stop);
            // Registering with the composite disconnect command lets a disconnect call Stop with
            // the servo being disconnected. UnSubscribeEvent removes this registration.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopServoOnCommand);

            // OnConnect keeps the servo-on flags in step with the connection state.
            _eventAggregator.GetEvent<ConnectEvent>()
                            .Subscribe(OnConnect);
        }

        /// <summary>
        /// Loads a .esvfa XML file written by SaveData and replots its points with
        /// PlotSampleOfflineData. The run is not replayed and _sampleData is left unchanged.
        /// </summary>
        private void OpenData()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Data Files|*.esvfa";
            if (openFileDialog.ShowDialog() == true)
            {
                string filefullname = openFileDialog.FileName;
                if (filefullname.EndsWith(".esvfa"))
                {
                    try
                    {
                        XmlDocument xml = new XmlDocument();
                        xml.Load(filefullname);
                        // ServoName uses a null-conditional, so a missing element yields null. A
                        // missing element for any of the three integers throws, and the catch
                        // below logs that failure.
                        FrictionAnalysisModel.ServoName = xml.GetElementsByTagName("ServoName").Item(0)?.InnerText;
                        FrictionAnalysisModel.SelectedCircleCount = int.Parse(xml.GetElementsByTagName("SelectedCircleCount").Item(0).InnerText);
                        FrictionAnalysisModel.FrictionCompensationGain = int.Parse(xml.GetElementsByTagName("FrictionCompensationGain").Item(0).InnerText);
                        FrictionAnalysisModel.FrictionDampingProportion = int.Parse(xml.GetElementsByTagName("FrictionDampingProportion").Item(0).InnerText);

                        // X and Y elements are gathered separately in document order, and point i
                        // is rebuilt from the i-th X and the i-th Y.
                        List<double> xdataList = (from XmlNode node
                                                  in xml.GetElementsByTagName("X")
                                                  select double.Parse(node.InnerText)).ToList();
                        List<double> ydataList = (from XmlNode node
                                                  in xml.GetElementsByTagName("Y")
                                                  select double.Parse(node.InnerText)).ToList();
                        // The values read here are already in plotted units, so
                        // PlotSampleOfflineData multiplies them by 4 to recover the raw arrays.
                        PlotSampleOfflineData(xdataList, ydataList);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to open esvfa data.");
                    }
                }
            }
        }
        /// <summary>
        /// Writes the current scatter points plus the model's name, circle count, gain and damping
        /// into an XML file that OpenData can read back.
        /// </summary>
        private void SaveData()
        {
            // With no series or no points, only a notice is shown and no dialog opens.
            if (_scatterSeries == null || _scatterSeries?.Points.Count == 0)
            {
                _interactionRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NoDataToBeSaved"),
                    });
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Data Files|*.esvfa";
            // The default file name is built from a localized prefix plus the motor and servo
            // names recorded when the run started.
            saveFileDialog.FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("FrictionAnalysisData"),
                                                                          FrictionAnalysisModel.MotorName,
                                                                          FrictionAnalysisModel.ServoName);
            // A file is written only when the dialog is confirmed and the chosen name ends with
            // the extension.
            if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.EndsWith("esvfa"))
            {
                try
                {
                    var settings = new XmlWriterSettings() { Indent = true, IndentChars = " " };
                    var writer = XmlWriter.Create(saveFileDialog.FileName, settings);
                    writer.WriteStartElement("FrictionAnalysisData");
                    writer.WriteElementString("ServoName", FrictionAnalysisModel.ServoName);
                    writer.WriteElementString("SelectedCircleCount", FrictionAnalysisModel.SelectedCircleCount.ToString());
                    writer.WriteElementString("FrictionCompensationGain", FrictionAnalysisModel.FrictionCompensationGain.ToString());
                    writer.WriteElementString("FrictionDampingProportion", FrictionAnalysisModel.FrictionDampingProportion.ToString());
                    writer.WriteStartElement("DataCollection");
                    // Points are saved in plotted units, a quarter of the raw values. Each point
                    // becomes a Point element holding X and Y children.
                    foreach (var point in _scatterSeries.Points)
                    {
                        writer.WriteStartElement("Point");
                        writer.WriteElementString("X", point.X.ToString());
                        writer.WriteElementString("Y", point.Y.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to save esvfa data.");
                }
            }
        }

        public ICommand AutoDetectCommand { get; }
        public ICommand ToggleServoStatusCommand { get; }
        public ICommand StartRunCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RegressCommand { get; }
        private ICommand StopServoOnCommand { get; }
        public ICommand EraseCommand { get; }
        public ICommand CenterCommand { get; }
        public ICommand OpenDataCommand { get; }
        public ICommand SaveDataCommand { get; }

        public FrictionAnalysisModel FrictionAnalysisModel { get; }

        public bool IsServoON
        {
            get { return _isServoON; }
            set { SetProperty(ref _isServoON, value); }
        }

        public bool IsServoRun
        {
            get { return _isServoRun; }
            set { SetProperty(ref _isServoRun, value); }
        }

        public bool IsAnalysing
        {
            get { return _isAnalysing; }
            set { SetProperty(ref _isAnalysing, value); }
        }

        public double SamplingProgress
        {
            get { return _samplingProgress; }
            set { SetProperty(ref _samplingProgress, value); }
        }

        public Parameter Pn130
        {
            get { return _pn130; }
            set { SetProperty(ref _pn130, value); }
        }

        public Parameter Pn132
        {
            get { return _pn132; }
            set { SetProperty(ref _pn132, value); }
        }

        public Parameter Pn172
        {
            get { return _pn172; }
            set { SetProperty(ref _pn172, value); }
        }

        public Parameter Pn940 { get; set; }

        public IInteractionRequest InteractionRequest => _interactionRequest;
        public InteractionRequest<Notification> InteractionNormalRequest => _interactionNormalRequest;

        /// <summary>
        /// Returns a new list on each call. Its index order matters: a Pn172 value of 0 selects 8
        /// and a value of 1 selects 4, and WaitSamplingDataAsync maps the selection back to that
        /// index with IndexOf.
        /// </summary>
        public List<int> CircleCounts
        {
            get
            {
                return new List<int> { 8, 4 };
            }
        }
        public int TotalRange
        {
            get { return _totalRange; }
            set { SetProperty(ref _totalRange, value); }
        }
        /// <summary>
        /// Each real change redraws the dashed range box through PlotRange. SetProperty returns
        /// false for an unchanged value, so no redraw happens then.
        /// </summary>
        public int LowerValue
        {
            get { return _lowerValue; }
            set
            {
                if (SetProperty(ref _lowerValue, value))
                {
                    PlotRange();
                }
            }
        }
        public int UpperValue
        {
            get
            {
                return _upperValue;
            }
            set
            {
                if (SetProperty(ref _upperValue, value))
                {
                    PlotRange();
                }
            }
        }

        public int RangeMin
        {
            get { return _rangeMin; }
            set { SetProperty(ref _rangeMin, value); }
        }

        public int RangeMax
        {
            get { return _rangeMax; }
            set { SetProperty(ref _rangeMax, value); }
        }

        /// <summary>
        /// Set true after a live run that returned samples or after a file load, and set false by
        /// Erase.
        /// </summary>
        public bool HasData
        {
            get { return _hasData; }
            set
            {
                SetProperty(ref _hasData, value);
            }
        }
        public IEnumerable<short> RotateSpeeds
        {
            get { return _rotateSpeeds; }
            set { SetProperty(ref _rotateSpeeds, value); }
        }

        public IEnumerable<short> RotateTorques
        {
            get { return _rotateTorques; }
            set { SetProperty(ref _rotateTorques, value); }
        }

        public PlotModel PlotModel
        {
            get { return _plotModel; }
            set { SetProperty(ref _plotModel, value); }
        }

        public ScatterSeries ScatterSeries
        {
            get { return _scatterSeries; }
            set { SetProperty(ref _scatterSeries, value); }
        }

        /// <summary>
        /// Handles a connect event only when it concerns this document's servo. Other servos are
        /// ignored.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetSonEnabled(args);
                // When the connection is not enabled, both connection flags are cleared and the
                // displayed servo state is forced off, because the device cannot be kept on.
                if (!Enabled)
                {
                    _isOnConnected = false;
                    _canSOffBeforeSOn = false;
                    if (IsServoON)
                    {
                        IsServoON = false;
                    }
                }
                // Runs once for each transition to enabled. The next servo-on request will then
                // write control word 3 before it continues.
                if (Enabled && !_isOnConnected)
                {
                    _isOnConnected = true;
                    _canSOffBeforeSOn = true;
                }
            }
        }

        /// <summary>
        /// Reads Pn130, Pn132 and Pn172 from the servo and copies them into the model. It relies on
        /// DisplayParamters having bound these parameters first. Any failure raises a notice
        /// instead of throwing.
        /// </summary>
        private async void InitializeParameters()
        {
            try
            {
                Pn130.Value = await _servo.Upload(Pn130);
                Pn132.Value = await _servo.Upload(Pn132);
                Pn172.Value = await _servo.Upload(Pn172);
                // The Pn172 value is used as an index into CircleCounts. A value other than 0 or 1
                // throws ArgumentOutOfRangeException, which the general catch handles.
                if (Pn172.Value.HasValue)
                    FrictionAnalysisModel.SelectedCircleCount = CircleCounts[(int)Pn172.Value.Value];

                if (Pn130.Value.HasValue)
                    FrictionAnalysisModel.FrictionCompensationGain = (int)Pn130.Value.Value;

                if (Pn132.Value.HasValue)
                    FrictionAnalysisModel.FrictionDampingProportion = (int)Pn132.Value.Value;
            }
            catch (InvalidOperationException ex)
            {
                _logger.Error(ex, "Faield to get Pn106 from database.");
                _interactionRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("DatabaseError"),
                    });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Read Pn106 value failed.");
                _interactionRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("InitializeParametersFailed"),
                    });
            }
        }

        /// <summary>
        /// Enumerable.Single throws if a parameter is missing or appears more than once.
        /// OnNavigatedTo catches that and logs it.
        /// </summary>
        private void DisplayParamters()
        {
            Pn130 = _servo.Parameters.Single(p => p.PrimaryNo == 130 && p.SubNo == null);
            Pn132 = _servo.Parameters.Single(p => p.PrimaryNo == 132 && p.SubNo == null);
            Pn172 = _servo.Parameters.Single(p => p.PrimaryNo == 172 && p.SubNo == null);
            Pn940 = _servo.Parameters.Single(p => p.PrimaryNo == 940 && p.SubNo == null);
        }

        private void AutoDetect()
        {
            _eventAggregator.GetEvent<RequestLoadInertiaEvent>().Publish();
        }

        /// <summary>
        /// True means servo on and false means servo off. A null argument throws at param.Value,
        /// and the catch below handles it. Single-axis and multi-axis devices take the same steps,
        /// only through different writers.
        /// </summary>
        private async void ToggleServoStatus(bool? param)
        {
            try
            {
                // Servo-on is refused with a notice when the device or axis reports that it cannot
                // turn on, and the bound state is set back to false.
                if (param.Value)
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        if (!_servo.CanServoOn)
                        {
                            _interactionRequest.Raise(
                                new Notification()
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name),
                                });
                            IsServoON = false;
                            return;
                        }
                    }
                    else
                    {
                        if (!_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                        {
                            _interactionRequest.Raise(
                                new Notification()
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name),
                                });
                            IsServoON = false;
                            return;
                        }
                    }

                    // On the first servo-on after a connect, control word 3 is written first,
                    // followed by a 20 ms pause before the on sequence continues.
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(CommandKey.CONTROLWORD, 3);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 3, CurAxis);
                        }
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }
                    CreateConnection();
                    SamplingProgress = 0.0;
                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(CommandKey.CONTROLWORD, 2);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 2, CurAxis);
                    }
                    // IsServoON becomes true only after the write of control word 2 succeeds. A
                    // failed write leaves it false and goes to the catch.
                    IsServoON = true;
                }
                else
                {
                    // Servo off writes control word 3 and also clears IsServoRun.
                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(CommandKey.CONTROLWORD, 3);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 3, CurAxis);
                    }
                    IsServoON = false;
                    IsServoRun = false;
                }
            }
            catch (Exception ex)
            {
                if (IsServoON)
                {
                    _logger.Error(ex, "Failed to servo off.");
                    _interactionRequest.Raise(
                        new Notification()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("FailedToServoOff"),
                        });
                }
                else
                {
                    _logger.Error(ex, "Failed to servo ON.");
                    _interactionRequest.Raise(
                       new Notification()
                       {
                           Title = _localizationManager.GetString(TitleKey),
                           Content = _localizationManager.GetString("FailedToServoOff"),
                       });
                }
            }
        }

        /// <summary>
        /// Run as the disconnect composite command with the disconnecting servo as argument. A
        /// different servo is ignored, and a null argument is treated as this servo.
        /// </summary>
        private async void Stop(object obj = null)
        {
            // The "as" cast yields null for a non-servo argument, and Equals with null makes the
            // method return early.
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }
            if (IsServoON)
            {
                try
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(CommandKey.CONTROLWORD, 3);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 3, CurAxis);
                    }
                    IsServoON = false;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to servo off.");
                }
            }
            // A run in progress is ended through ExitDetect whether or not the servo-off write
            // succeeded.
            if (IsServoRun)
            {
                ExitDetect();
                IsServoRun = false;
            }
        }

        /// <summary>
        /// True starts a run and false aborts it. In both cases the finally block clears all run
        /// and servo flags and publishes FrictionAnalysisEvent(false), so other views see the run
        /// end.
        /// </summary>
        private async void StartRunStop(bool? param)
        {
            try
            {
                if (param.Value)
                {
                    Erase_Command_OnExecute();
                    FrictionAnalysisModel.ServoName = _servo.Name;
                    // With more than one motor the motor's ToString is stored, otherwise its Name.
                    // Either can be null when no motor is selected.
                    FrictionAnalysisModel.MotorName = _servo.Motors.Count() > 1 ? FrictionAnalysisModel.Motor?.ToString() : FrictionAnalysisModel.Motor?.Name;

                    // ExecuteSampling receives ExecuteStart to run. A false result is shown as a
                    // notice that the device is already sampling.
                    if (!await _servo.ExecuteSampling(ExecuteStart))
                    {
                        _interactionRequest.Raise(
                            new Notification()
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DeviceIsSampling"),
                            });
                    }
                }
                else
                {
                    // Cancelling ends the ExecuteStart poll loop at its next check. Control word 3
                    // is then written.
                    _runCts?.Cancel();
                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(CommandKey.CONTROLWORD, 3);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 3, CurAxis);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to run.");
            }
            finally
            {
                IsAnalysing = false;
                IsServoRun = false;
                _eventAggregator.GetEvent<FrictionAnalysisEvent>().Publish(false);
                IsServoON = false;
            }
        }

        /// <summary>
        /// The run sequence: four setup writes, then a poll on the finish flag every 10 ms, then
        /// the sample fetch and the plot. Cancelling leaves the loop without fetching data.
        /// </summary>
        private async Task ExecuteStart()
        {
            // Must be created before polling starts so StartRunStop(false) and OnClosing can
            // cancel the loop.
            _runCts = new CancellationTokenSource();
            IsAnalysing = true;
            _eventAggregator.GetEvent<FrictionAnalysisEvent>().Publish(true);

            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(CommandKey.CONTROLMODE, 1);
                await _servo.WriteAsync(CommandKey.RUNMODE, 6);
                await _servo.WriteAsync(CommandKey.RUNENABLE, 1);
                await _servo.WriteAsync(CommandKey.CONTROLWORD, 4);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLMODE, 1, CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.RUNMODE, 6, CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.RUNENABLE, 1, CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 4, CurAxis);
            }

            // CheckIfDetectFinished rethrows read errors, so a failed read ends the loop and
            // passes the exception to the caller.
            while (!await CheckIfDetectFinished())
            {
                if (_runCts.Token.IsCancellationRequested)
                {
                    return;
                }
                await Task.Delay(10);
            }
            // Samples are stored before the plot so a later language change can redraw them.
            _sampleData = await WaitSamplingDataAsync();
            IsServoRun = false;
            IsServoON = false;
            HasData = _sampleData.Count > 0;
            PlotSampleData(_sampleData);
        }

        /// <summary>
        /// Asks the device for sampled data and sizes the request from the circle selection and the
        /// Pn940 value. SamplingProgress is updated as data arrives.
        /// </summary>
        private async Task<IList<int>> WaitSamplingDataAsync()
        {
            await _servo.WriteAsync(CommandKey.UPLOAD, 2008);
            int circleCount = await _servo.Upload(Pn940);
            int index = CircleCounts.IndexOf(FrictionAnalysisModel.SelectedCircleCount);
            // Example: selection 8 gives index 0, and with a Pn940 value of 1 maxcount = 10000 - 0
            // - 2000 + 0 = 8000. Selection 4 gives index 1, so 10000 - 3000 - 2000 + 600 = 5600.
            int maxcount = 10000 - 3000 * index - 2000 * circleCount + 600 * index * circleCount;
            IProgress<double> progress = new Progress<double>(p =>
            {
                SamplingProgress = p;
            });
            return await _servo.GetSamplingData(maxcount, 16, progress);
        }

        /// <summary>
        /// Runs at construction and on each language change. InitPlot replaces the whole PlotModel,
        /// so the scatter, range and regression series must all be added again afterwards.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);

            InitPlot();
            PlotSampleData(_sampleData);
            PlotRegression();
            FrictionAnalysisModel.OnLocalized();
            UpdateProGridEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates a new PlotModel with a bottom X axis and a left Y axis keyed "XAxis" and
        /// "YAxis". PlotRegression reads the Y range through DefaultYAxis.
        /// </summary>
        private void InitPlot()
        {
            PlotModel = new PlotModel
            {
                PlotAreaBorderColor = OxyColor.Parse("#A0A0A0")
            };
            PlotModel.Axes.Add(new LinearAxis
            {
                Key = "XAxis",
                Position = AxisPosition.Bottom,
                Title = _localizationManager.GetString("Advance_FrictionCompensation_XAxis"),
                MajorGridlineStyle = LineStyle.Solid,
                ExtraGridlineColor = _whiteColor,
                MajorGridlineColor = OxyColor.Parse("#282828"),
                MinorGridlineColor = _whiteColor,
                MinorTicklineColor = _whiteColor,
                TextColor = _whiteColor,
                TicklineColor = _whiteColor,
                TitleColor = _whiteColor,
            });
            PlotModel.Axes.Add(new LinearAxis
            {
                Key = "YAxis",
                Angle = -90,
                Position = AxisPosition.Left,
                Title = _localizationManager.GetString("Advance_FrictionCompensation_YAxis"),
                MajorGridlineStyle = LineStyle.Solid,
                ExtraGridlineColor = _yColor,
                MajorGridlineColor = OxyColor.Parse("#282828"),
                MinorGridlineColor = _yColor,
                MinorTicklineColor = _yColor,
                TextColor = _yColor,
                TicklineColor = _yColor,
                TitleColor = _yColor,
            });
        }

        /// <summary>
        /// The list holds alternating pairs: even indices are torque and odd indices are speed.
        /// Each pair becomes one point at a quarter of its raw value. A null list is skipped, and
        /// an odd trailing element is ignored.
        /// </summary>
        private void PlotSampleData(IList<int> data)
        {
            if (data != null)
            {
                if (PlotModel.Series.Contains(_scatterSeries))
                {
                    PlotModel.Series.Remove(_scatterSeries);
                }

                // Count / 2 is integer division, so seven elements give three pairs.
                _xArray = new int[data.Count / 2];
                _yArray = new int[data.Count / 2];

                ScatterSeries = new ScatterSeries
                {
                    SelectionMode = SelectionMode.Multiple,
                    MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                };
                for (int i = 0; i < data.Count / 2; i++)
                {
                    // The cast to short keeps the low 16 bits as signed. Example: pair [40, -80]
                    // gives raw torque 40 and speed -80, plotted at (-20, 10).
                    var speed = (short)data[2 * i + 1];
                    var torq = (short)data[2 * i];
                    var point = new ScatterPoint(speed / 4.0, torq / 4.0);
                    _xArray[i] = speed;
                    _yArray[i] = torq;
                    ScatterSeries.Points.Add(point);
                }

                PlotModel.Series.Add(_scatterSeries);
                PlotModel.InvalidatePlot(true);

                // Integer division truncates toward zero. A raw minimum of -7 gives a RangeMin of
                // -1.
                RangeMin = _xArray.Min() / 4;
                RangeMax = _xArray.Max() / 4;
                TotalRange = RangeMax - RangeMin;
                PlotRange();
            }
        }
        /// <summary>
        /// Rebuilds the plot from file values that are already in plotted units. An empty X list
        /// returns before the current series is changed.
        /// </summary>
        private void PlotSampleOfflineData(List<double> xdataList, List<double> ydataList)
        {
            if (xdataList.Count == 0)
            {
                return;
            }

            if (PlotModel.Series.Contains(_scatterSeries))
            {
                PlotModel.Series.Remove(_scatterSeries);
            }


            _xArray = new int[xdataList.Count];
            _yArray = new int[xdataList.Count];

            ScatterSeries = new ScatterSeries
            {
                SelectionMode = SelectionMode.Multiple,
                MarkerSize = 1,
                MarkerType = MarkerType.Circle,
            };
            for (int i = 0; i < xdataList.Count; i++)
            {

                var point = new ScatterPoint(xdataList[i], ydataList[i]);

                ScatterSeries.Points.Add(point);
                // The raw arrays are rebuilt at four times the plotted scale and rounded, so
                // PlotRange and Regress treat loaded data like live samples. Example: x = 12.3
                // becomes raw 49.
                _xArray[i] = (int)Math.Round(4 * xdataList[i]);
                _yArray[i] = (int)Math.Round(4 * ydataList[i]);
            }

            PlotModel.Series.Add(_scatterSeries);
            PlotModel.InvalidatePlot(true);

            // The limits come from the rounded plotted values, unlike the live path, which divides
            // raw integers by 4.
            RangeMin = (int)Math.Round(xdataList.Min());
            RangeMax = (int)Math.Round(xdataList.Max());
            TotalRange = RangeMax - RangeMin;
            PlotRange();
            HasData = true;
        }

        /// <summary>
        /// Draws the chosen speed window as a dashed rectangle spanning the raw torque range. The
        /// old rectangle is removed first, so only one is ever shown.
        /// </summary>
        private void PlotRange()
        {
            if (_xArray != null && _yArray != null)
            {
                if (PlotModel.Series.Contains(_rangeSeries))
                {
                    PlotModel.Series.Remove(_rangeSeries);
                }
                // Integer division happens before the conversion to double, so raw -7 becomes -1.
                double controlMin = _yArray.Min() / 4;
                double controlMax = _yArray.Max() / 4;
                _rangeSeries = new LineSeries
                {
                    StrokeThickness = 1,
                    Dashes = new double[] { 2.0, 4.0 },
                };
                // Five points walk the corners and return to the start to close the rectangle:
                // lower-min, lower-max, upper-max, upper-min, lower-min.
                _rangeSeries.Points.Add(new DataPoint(LowerValue, controlMin));
                _rangeSeries.Points.Add(new DataPoint(LowerValue, controlMax));
                _rangeSeries.Points.Add(new DataPoint(UpperValue, controlMax));
                _rangeSeries.Points.Add(new DataPoint(UpperValue, controlMin));
                _rangeSeries.Points.Add(new DataPoint(LowerValue, controlMin));

                PlotModel.Series.Add(_rangeSeries);
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Reads the field rather than HasData. ObservesProperty still re-queries it whenever
        /// HasData changes.
        /// </summary>
        private bool CanRegress()
        {
            return _hasData;
        }

        /// <summary>
        /// Selects the raw samples whose speed lies inside the window and passes them to the native
        /// fit. If both results are within the parameter limits they become the model's gain and
        /// damping, otherwise a notice is raised.
        /// </summary>
        private void Regress()
        {
            List<int> list = new List<int>();
            // Both ends are inclusive and compared in raw units. Example: LowerValue 10 and
            // UpperValue 50 keep raw speeds from 40 to 200.
            for (int i = 0; i < _xArray.Length; i++)
            {
                if (_xArray[i] >= LowerValue * 4 && _xArray[i] <= UpperValue * 4)
                    list.Add(i);
            }
            int[] xdata = new int[list.Count];
            int[] ydata = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                xdata[i] = _xArray[list[i]];
                ydata[i] = _yArray[list[i]];
            }
            // Output buffer for FrictionMeasure: element 0 receives the gain and element 1 the
            // damping.
            int[] frictionCompensationGain = new int[2];
            FrictionMeasure(xdata, ydata, list.Count, frictionCompensationGain);

            // When the parameters are loaded, both fitted values must fall inside their limits
            // before the model is updated. Otherwise the model keeps its previous values.
            if (Pn130 == null || Pn132 == null
                || (frictionCompensationGain[0] >= Pn130.MinValue && frictionCompensationGain[0] <= Pn130.MaxValue
                && frictionCompensationGain[1] >= Pn132.MinValue && frictionCompensationGain[1] <= Pn132.MaxValue))
            {
                // The handler is detached while both values change, so the line is redrawn once,
                // below, and not on each setter. Re-attaching here is also the first point where
                // later edits of the model redraw the line.
                FrictionAnalysisModel.PropertyChanged -= FrictionAnalysisModel_PropertyChanged;
                FrictionAnalysisModel.FrictionCompensationGain = frictionCompensationGain[0];
                FrictionAnalysisModel.FrictionDampingProportion = frictionCompensationGain[1];
                PlotRegression();
                FrictionAnalysisModel.PropertyChanged += FrictionAnalysisModel_PropertyChanged;
            }
            else
            {
                _interactionRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Advance_FrictionCompensation_Error"),
                    });
            }
            // These flags make OnClosing ask before it discards this regression.
            _saved = false;
            _regressed = true;
        }

        /// <summary>
        /// Redraws the fitted line when gain or damping is edited on the model. Other properties
        /// are ignored.
        /// </summary>
        private void FrictionAnalysisModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FrictionCompensationGain" || e.PropertyName == "FrictionDampingProportion")
            {
                PlotRegression();
            }
        }

        /// <summary>
        /// Draws gain + damping * x / 1000 across the sampled speed range. It returns when either
        /// coefficient is zero or no samples exist, and any exception is swallowed so plotting
        /// errors never reach the caller.
        /// </summary>
        private void PlotRegression()
        {
            try
            {
                // A zero gain or damping is treated as no fit, and any earlier line stays in
                // place.
                if (FrictionAnalysisModel.FrictionCompensationGain == 0 || FrictionAnalysisModel.FrictionDampingProportion == 0)
                    return;
                if (PlotModel.Series.Contains(_regressionSeries))
                {
                    PlotModel.Series.Remove(_regressionSeries);
                }

                // The current Y range is captured before the line is added, then fixed below so
                // the new series cannot rescale the axis.
                double min = PlotModel.DefaultYAxis.ActualMinimum;
                double max = PlotModel.DefaultYAxis.ActualMaximum;

                // Example: gain 20 and damping 500 at x = 100 give 20 + 500 * 100 / 1000 = 70.
                Func<double, double> ydot = (x) => { return 1.0 * FrictionAnalysisModel.FrictionCompensationGain + FrictionAnalysisModel.FrictionDampingProportion * x / 1000.0; };

                if (_xArray == null)
                    return;

                // The line spans the same plotted X range as the scatter points, raw extremes
                // divided by 4.0.
                double xminvalue = _xArray.ToList().Min() / 4.0;
                double xmaxvalue = _xArray.ToList().Max() / 4.0;
                // FunctionSeries samples the function every 2 units between the two limits.
                _regressionSeries = new FunctionSeries(ydot, xminvalue, xmaxvalue, 2);
                PlotModel.Series.Add(_regressionSeries);

                PlotModel.DefaultYAxis.Minimum = min;
                PlotModel.DefaultYAxis.Maximum = max;

                PlotModel.InvalidatePlot(true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Removes every series from the plot, including the range box and the fitted line, and
        /// clears HasData, which disables RegressCommand. The raw arrays are kept.
        /// </summary>
        private void Erase_Command_OnExecute()
        {
            PlotModel.Series.Clear();
            ScatterSeries?.Points.Clear();
            TotalRange = 0;
            HasData = false;
            PlotModel.InvalidatePlot(true);
        }
        /// <summary>
        /// Only raises CenterPlotEvent; a handler of that event does the actual centering.
        /// </summary>
        private void Center_Command_OnExecute()
        {
            CenterPlotEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes control word 5, then downloads the model's gain to Pn130 and its damping to
        /// Pn132. It needs Pn130 and Pn132 bound by OnNavigatedTo first.
        /// </summary>
        private async void Save()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(CommandKey.CONTROLWORD, 5);
                    await _servo.Download(Pn130.PrimaryNo, FrictionAnalysisModel.FrictionCompensationGain);
                    await _servo.Download(Pn132.PrimaryNo, FrictionAnalysisModel.FrictionDampingProportion);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 5, CurAxis);
                    await _servo.MultiAxisProvider.Download(Pn130.PrimaryNo, FrictionAnalysisModel.FrictionCompensationGain, CurAxis);
                    await _servo.MultiAxisProvider.Download(Pn132.PrimaryNo, FrictionAnalysisModel.FrictionDampingProportion, CurAxis);
                }
                // Marks the fit as stored so OnClosing no longer asks for confirmation.
                _saved = true;
                _regressed = false;
                _interactionNormalRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("DownloadSuccess"),
                    }
                    );
            }
            catch (Exception ex)
            {
                _interactionRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToWriteParameters"),
                    });
                _logger.Error(ex, "Failed to save.");
            }
        }
        /// <summary>
        /// Reads status register 3841 and reports the servo as on when the four bits starting at
        /// bit 11 equal 3. Example: 0x1800 &gt;&gt; 11 is 3, so the result is true.
        /// </summary>
        private async Task<bool> CheckIfServoON()
        {
            try
            {
                bool isSonON;
                if (!_servo.SupportMultiAxies)
                {
                    int status = await _servo.ReadAsync(3841u);
                    isSonON = ((status >> 11) & 0x0F) == 3;
                }
                else
                {
                    int status = await _servo.MultiAxisProvider.ReadAsync(3841u, CurAxis);
                    isSonON = ((status >> 11) & 0x0F) == 3;
                }
                return isSonON;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to read servo ON status.");
                throw ex;
            }
        }
        /// <summary>
        /// Reads FLAG and returns true when the field GetNumberBit extracts at arguments 0 and 2 is
        /// zero. Errors are logged and rethrown.
        /// </summary>
        private async Task<bool> CheckIfInJMeas()
        {
            try
            {
                int flag;
                if (!_servo.SupportMultiAxies)
                {
                    flag = await _servo.ReadAsync(CommandKey.FLAG);
                }
                else
                {
                    flag = await _servo.MultiAxisProvider.ReadAsync(CommandKey.FLAG, CurAxis);
                }
                return Methods.GetNumberBit((uint)flag, 0, 2) == 0;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to read JMeas.");
                throw ex;
            }
        }

        /// <summary>
        /// Writes control word 1. Errors are logged here and not passed on.
        /// </summary>
        private async void CreateConnection()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(CommandKey.CONTROLWORD, 1);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 1, CurAxis);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to create connection.");
            }
        }

        /// <summary>
        /// Used by the ExecuteStart poll loop. The run is finished when the FLAG field GetNumberBit
        /// extracts at arguments 7 and 2 equals 1.
        /// </summary>
        private async Task<bool> CheckIfDetectFinished()
        {
            try
            {
                int status;
                if (!_servo.SupportMultiAxies)
                {
                    status = await _servo.ReadAsync(CommandKey.FLAG);
                }
                else
                {
                    status = await _servo.MultiAxisProvider.ReadAsync(CommandKey.FLAG, CurAxis);
                }
                return Methods.GetNumberBit((uint)status, 7, 2) == 1;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get finish flag from Advance_InertiaAutoDetect_Status.");
                throw ex;
            }
        }

        /// <summary>
        /// Writes control word 6 and then sets RUNENABLE to 0, clearing the enable written by
        /// ExecuteStart.
        /// </summary>
        private async void ExitDetect()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(CommandKey.CONTROLWORD, 6);
                await _servo.WriteAsync(CommandKey.RUNENABLE, 0);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 6, CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.RUNENABLE, 0, CurAxis);
            }
        }

        /// <summary>
        /// An offline servo is left untouched. A servo being edited from its panel closes the page.
        /// Otherwise the first navigation checks the device state and loads the parameters.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Returning here leaves _loaded unset, so a later navigation after the servo comes
            // online still runs the initialization.
            if (_servo.Status == ServoStatus.Offline)
            {
                return;
            }
            else if (_servo.Status == ServoStatus.PanelOpEditing)
            {
                _interactionRequest.Raise(
                    new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("CannotUseTheFunctionAsPanelOp"),
                    });
                UnSubscribeEvent();
                CloseRequested?.Invoke(this, EventArgs.Empty);
                return;
            }

            // _loaded makes the device checks and the parameter loading happen only on the first
            // successful navigation.
            if (!_loaded)
            {
                _loaded = true;
                try
                {
                    bool isServo_ON = await CheckIfServoON();
                    bool isjmeas = await CheckIfInJMeas();
                    // When both checks are true the page shows a notice and closes without binding
                    // parameters.
                    if (isServo_ON && isjmeas)
                    {
                        _logger.Info("Servo ON and JMeas, cannot continue.");
                        _interactionRequest.Raise(
                            new Notification()
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("Advance_FrictionCompensation_Notice2"),
                            });
                        UnSubscribeEvent();
                        CloseRequested?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    // DisplayParamters must come before InitializeParameters, because the latter
                    // uploads through the Pn130, Pn132 and Pn172 objects it binds.
                    DisplayParamters();
                    CreateConnection();
                    InitializeParameters();
                }
                catch (IOException ex)
                {
                    _logger.Error(ex, "IO operation failed.");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to load Friction Compensation.");
                }
            }
        }

        /// <summary>
        /// Returns false to keep the page open. For an online servo it reads FLAG, may ask for
        /// confirmation, writes control word 3 and ends any run. It then asks about an unsaved
        /// regression, and only when closing proceeds does it cancel the run and drop
        /// subscriptions.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            bool closed = true;
            if (_servo.Status != ServoStatus.Offline)
            {
                try
                {
                    int status = 0;
                    // The read is run on a worker thread and waited on, so this synchronous
                    // override has the flag value before it decides.
                    Task.Run(async () =>
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            status = await _servo.ReadAsync(CommandKey.FLAG);
                        }
                        else
                        {
                            status = await _servo.MultiAxisProvider.ReadAsync(CommandKey.FLAG, CurAxis);
                        }
                    }).Wait();

                    // Asks for confirmation when bits 1 and 3 are clear and bits 4 and 5 are set.
                    // Example: 0x30 matches, while 0x32 does not because bit 1 is set.
                    if (((status >> 1) % 2 == 0) && ((status >> 3) % 2 == 0) && ((status >> 4) % 2 == 1) && ((status >> 5) % 2 == 1))
                    {
                        Confirmation confirmation = new Confirmation()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("Advance_FrictionCompensation_Notice3"),
                        };
                        _interactionRequest.Raise(confirmation);
                        if (!confirmation.Confirmed)
                        {
                            return false;
                        }
                    }

                    // Control word 3 is written synchronously for the same reason, before the run
                    // flags are cleared.
                    Task.Run(async () =>
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(CommandKey.CONTROLWORD, 3);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(CommandKey.CONTROLWORD, 3, CurAxis);
                        }
                    }).Wait();
                    if (IsServoRun)
                    {
                        ExitDetect();
                        IsServoRun = false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to exit friction features analyze.");
                }
            }
            // A regression that was never saved needs user confirmation, and a refusal keeps the
            // page open.
            if (!_saved && _regressed)
            {
                Confirmation confirmation = new Confirmation()
                {
                    Title = _localizationManager.GetString(TitleKey) + " - " + _servo.Name,
                    Content = _localizationManager.GetString("Advance_FrictionCompensation_Notice4"),
                };
                _interactionRequest.Raise(confirmation);
                closed = confirmation.Confirmed;
            }
            // Subscriptions are removed only when the page really closes. A declined close keeps
            // the page fully wired.
            if (closed)
            {
                _runCts?.Cancel();
                UnSubscribeEvent();
            }
            return closed;
        }

        /// <summary>
        /// Removes the connect and localization handlers and the disconnect-command registration,
        /// so this instance receives no further callbacks.
        /// </summary>
        private void UnSubscribeEvent()
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopServoOnCommand);
        }
        /// <summary>
        /// Returns false only when the servo is off and the device or axis reports it cannot turn
        /// on, and it raises the same notice as ToggleServoStatus in that case. When the servo is
        /// already on it always returns true.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            if (!_servo.SupportMultiAxies)
            {
                if (!IsServoON)
                {
                    if (!_servo.CanServoOn)
                    {
                        _interactionRequest.Raise(
                        new Notification()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name),
                        });
                        return false;
                    }
                }
            }
            else
            {
                if (!IsServoON)
                {
                    if (!_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                    {
                        _interactionRequest.Raise(
                        new Notification()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name),
                        });
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
