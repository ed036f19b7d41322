/*
 * Shows and edits the encoder settings of the one servo resolved at construction, which is the
 * servo IsNavigationTarget compares against. On navigation it looks up parameters 200 to 214 and
 * reads the encoder resolution and type. It then starts a loop that polls registers 3898 to 3900
 * every 500 ms into FirstCircles, Pulse and Angle, and uploads the parameter values. Apply writes
 * the type, circles and pulse back and downloads the parameters. SecondEncoder and bit 0 of Pn210
 * are kept in step in both directions. Register access goes through MultiAxisProvider with CurAxis
 * when the servo supports multiple axes.
 */
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    public class EncoderSettingsViewModel : DocumentViewModel, INavigationAware
    {
        private readonly IServo _servo;
        /// <summary>
        /// Created on each navigation that starts polling, and cancelled by OnNavigatedFrom or by a
        /// failed ConnectEvent for this servo.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// The whole parameter 211 entry, the one without a SubNo. It holds the raw word that
        /// Pn211S0 is read from and written back into.
        /// </summary>
        private Parameter _pn211;

        private bool _isEVersion;

        public bool IsEVersion
        {
            get => _isEVersion;
            set => SetProperty(ref _isEVersion, value);
        }

        /// <summary>
        /// Until the first read, FirstTypeStr yields the key "Functions_EncoderSettings_Type-1".
        /// </summary>
        private int _firstType = -1;

        public int FirstType
        {
            get => _firstType;
            set
            {
                if (SetProperty(ref _firstType, value))
                    RaisePropertyChanged(nameof(FirstTypeStr));
            }
        }

        /// <summary>
        /// Builds a localization key from the type number, so type 3 gives
        /// "Functions_EncoderSettings_Type3".
        /// </summary>
        public string FirstTypeStr => $"Functions_EncoderSettings_Type{FirstType}";

        private int _firstResolution;

        public int FirstResolution
        {
            get => _firstResolution;
            set => SetProperty(ref _firstResolution, value);
        }

        private int _pulse;

        public int Pulse
        {
            get => _pulse;
            set
            {
                // Pulse is taken as a fraction of one turn of 2^FirstResolution counts. With
                // resolution 17 and pulse 32768 this gives 32768 / 131072 * 360 = 90 degrees.
                // Angle is recomputed only when Pulse changes, so it uses whatever FirstResolution
                // holds at that moment.
                if (SetProperty(ref _pulse, value))
                    Angle = Pulse / Math.Pow(2, FirstResolution) * 360;
            }
        }

        private short _firstCircles;

        public short FirstCircles
        {
            get => _firstCircles;
            set => SetProperty(ref _firstCircles, value);
        }

        private double _angle;

        public double Angle
        {
            get => _angle;
            set => SetProperty(ref _angle, value);
        }

        private bool _secondEncoder;

        public bool SecondEncoder
        {
            get => _secondEncoder;
            set
            {
                // Changing the flag downloads Pn210 at once. Setting it to the value it already
                // has does nothing.
                if (SetProperty(ref _secondEncoder, value))
                    EnableSecondEncoder();
            }
        }
        private Parameter _pn200;

        public Parameter Pn200
        {
            get => _pn200;
            set => SetProperty(ref _pn200, value);
        }

        private Parameter _pn210;

        public Parameter Pn210
        {
            get => _pn210;
            set => SetProperty(ref _pn210, value);
        }

        private Parameter _pn211S0;

        public Parameter Pn211S0
        {
            get => _pn211S0;
            set => SetProperty(ref _pn211S0, value);
        }

        private Parameter _pn212;

        public Parameter Pn212
        {
            get => _pn212;
            set => SetProperty(ref _pn212, value);
        }

        private Parameter _pn213;

        public Parameter Pn213
        {
            get => _pn213;
            set => SetProperty(ref _pn213, value);
        }
        /// <summary>
        /// Maps the two allowed selector values, 0 and 1, to localization keys for display.
        /// </summary>
        private Dictionary<int, string> _supportCPulse;

        public Dictionary<int, string> SupportCPulse
        {
            get => _supportCPulse;
            set => SetProperty(ref _supportCPulse, value);
        }

        private Parameter _pn214;

        public Parameter Pn214
        {
            get => _pn214;
            set => SetProperty(ref _pn214, value);
        }
        private int _secondPulse;

        public int SecondPulse
        {
            get => _secondPulse;
            set => SetProperty(ref _secondPulse, value);
        }
        public ICommand ClearCircleCommand { get; }
        public ICommand ClearAlarmCommand { get; }
        public ICommand ApplyCommand { get; }

        public EncoderSettingsViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The servo is fixed for the instance's lifetime. Later changes of the current servo
            // only affect IsNavigationTarget.
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();

            _supportCPulse = new Dictionary<int, string>()
            {
                {0,"Functions_EncoderSettings_SupportCPulse0" },
                {1,"Functions_EncoderSettings_SupportCPulse1" }
            };
            ClearCircleCommand = new DelegateCommand(ClearCircle);
            ClearAlarmCommand = new DelegateCommand(ClearAlarm);
            ApplyCommand = new DelegateCommand(Apply);

            // Removed again in OnClosing.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }

        private void OnConnect(ConnectEventArgs args)
        {
            // Events for other servos are ignored. A failed connect stops polling, and every event
            // for this servo re-evaluates IsEVersion.
            if (args.ConnectedServo.Equals(_servo))
            {
                if (!args.Successful)
                    _tokenSource?.Cancel();
                HideEVersionPara();
            }
        }

        private async void ClearCircle()
        {
            // On a multi-axis drive the clear goes to the current axis only.
            if (!_servo.SupportMultiAxies)
                await _servo.WriteAsync(4161u, 1);
            else
                await _servo.MultiAxisProvider.WriteAsync(4161u, 1,CurAxis);
        }
        /// <summary>
        /// Uses the same single- or multi-axis routing as ClearCircle, at register 4160.
        /// </summary>
        private async void ClearAlarm()
        {
            if (!_servo.SupportMultiAxies)
                await _servo.WriteAsync(4160u, 1);
            else
                await _servo.MultiAxisProvider.WriteAsync(4160u, 1,CurAxis);
        }

        private async void Apply()
        {
            // Mirrors the reads in OnNavigatedTo, where axis 1 of a multi-axis drive uses fixed
            // register 55 for its type. Every other case, including axis 0, writes the servo's
            // encoder type address directly.
            if (_servo.SupportMultiAxies && CurAxis.AxisNumber == (uint)1)
                await _servo.WriteAsync(55u, FirstType);
            else
                await _servo.WriteAsync(_servo.Address.Device_EncoderType, FirstType);
            await WriteAxisAsync(3898u, FirstCircles);
            // Pulse is split into the same low/high word pair at 3899/3900 that UpdateCircles
            // reads back.
            await WriteAxisAsync(3899u, (int)Methods.GetLow16Bit((long)Pulse));
            await WriteAxisAsync(3900u, (int)Methods.GetHigh16Bit((long)Pulse));

            // The int casts on the nullable Value expect InitialParamtersValue to have filled each
            // parameter. Parameter 211 is written through DownloadPn211S0ValueAsync so that only
            // its field changes.
            await _servo.Download(Pn200.PrimaryNo, (int)Pn200.Value);
            await DownloadPn211S0ValueAsync();
            await _servo.Download(Pn212.PrimaryNo, (int)Pn212.Value);
            await _servo.Download(Pn213.PrimaryNo, (int)Pn213.Value);
            await _servo.Download(Pn214.PrimaryNo, (int)Pn214.Value);
        }

        /// <summary>
        /// Sends to the plain servo or to the current axis, depending on SupportMultiAxies.
        /// </summary>
        private async Task WriteAxisAsync(uint address, int value)
        {
            if (!_servo.SupportMultiAxies)
                await _servo.WriteAsync(address, value);
            else
                await _servo.MultiAxisProvider.WriteAsync(address, value, CurAxis);
        }


        private async void EnableSecondEncoder()
        {
            // Bit 0 alone is replaced. A value of 6 becomes 7 when enabling, and 7 becomes 6 when
            // disabling.
            if (SecondEncoder)
                Pn210.Value = (Pn210.Value >> 1 << 1) + 1;
            else
                Pn210.Value = Pn210.Value >> 1 << 1;
            await _servo.Download(Pn210.PrimaryNo, (int)Pn210.Value);
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Lookup and subscription run once per instance, so repeated navigation adds no
                // further PropertyChanged handlers. First throws if a parameter is absent, and the
                // catch below logs it.
                if (!_loaded)
                {
                    Pn200 = _servo.Parameters.First(p => p.PrimaryNo == 200);
                    Pn210 = _servo.Parameters.First(p => p.PrimaryNo == 210);
                    Pn211S0 = _servo.Parameters.First(p => p.PrimaryNo == 211 && p.SubNo == 0);
                    _pn211 = _servo.Parameters.First(p => p.PrimaryNo == 211 && !p.SubNo.HasValue);
                    Pn212 = _servo.Parameters.First(p => p.PrimaryNo == 212);
                    Pn213 = _servo.Parameters.First(p => p.PrimaryNo == 213);
                    Pn214 = _servo.Parameters.First(p => p.PrimaryNo == 214);
                    Pn210.PropertyChanged += OnParameterPropertyChanged;
                    _loaded = true;
                }

                if (!_servo.SupportMultiAxies)
                {
                    // Resolution is read before polling starts, so the first Pulse update already
                    // converts to Angle with it.
                    FirstResolution = await _servo.ReadAsync(_servo.Address.Device_EncoderResolution);
                    _tokenSource = new CancellationTokenSource();
                    // UpdateCircles is async void, so this await returns at its first await while
                    // polling goes on. FirstType is therefore read while the loop already runs.
                    await Task.Run(UpdateCircles, _tokenSource.Token);

                    FirstType = await _servo.ReadAsync(_servo.Address.Device_EncoderType);
                }
                else
                {
                    // Axis 1 reads its resolution and type from fixed registers 55/56. Any other
                    // axis number starts no polling and keeps the previous resolution and type.
                    if (CurAxis.AxisNumber == (uint)0)
                    {
                        FirstResolution = await _servo.ReadAsync(_servo.Address.Device_EncoderResolution);
                        _tokenSource = new CancellationTokenSource();
                        await Task.Run(UpdateCircles, _tokenSource.Token);

                        FirstType = await _servo.ReadAsync(_servo.Address.Device_EncoderType);
                    }
                    else if (CurAxis.AxisNumber == (uint)1)
                    {
                        FirstResolution = await _servo.ReadAsync(56u);
                        _tokenSource = new CancellationTokenSource();
                        await Task.Run(UpdateCircles, _tokenSource.Token);

                        FirstType = await _servo.ReadAsync(55u);
                    }
                }

                // Uploading Pn210 here can flip bit 0. Through OnParameterPropertyChanged this
                // sets SecondEncoder, whose setter downloads Pn210 again.
                await InitialParamtersValue();
                HideEVersionPara();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to read paramters: " + e.Message);
            }
        }
        /// <summary>
        /// Has its own catch, so a failed upload skips the remaining uploads, yet OnNavigatedTo
        /// still goes on to HideEVersionPara.
        /// </summary>
        private async Task InitialParamtersValue()
        {
            try
            {
                Pn200.Value = await _servo.Upload(Pn200);
                Pn210.Value = await _servo.Upload(Pn210);
                Pn211S0.Value = await GetPn211S0Value();
                Pn212.Value = await _servo.Upload(Pn212);
                Pn213.Value = await _servo.Upload(Pn213);
                Pn214.Value = await _servo.Upload(Pn214);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to initialize paramters: " + e.Message);
            }
        }
        private async void HideEVersionPara()
        {
            var name = _servo.Name;
            var shows = _containerProvider.Resolve<List<IShowUIElementFilter>>().Where(s => s.ElementName == "SecondEncoderConfig").ToList();
            if (shows.Count == 0)
                IsEVersion = true;
            var isMultiMotor = _servo.Motors.Count() == 1;
            // True when any filter hides SecondEncoderConfig or the servo does not have exactly
            // one motor. With no filters, All is true, so only the motor count decides.
            IsEVersion = !shows.All(s => s.ShowElement(_servo)) || !isMultiMotor;
        }
        /// <summary>
        /// Uploads the full 211 word first, so _pn211 is current. It then extracts the field at
        /// Pn211S0's SubNo with the same width of 2 used by the write in DownloadPn211S0ValueAsync.
        /// </summary>
        private async Task<long?> GetPn211S0Value()
        {
            _pn211.Value = await _servo.Upload(_pn211);
            return Methods.GetNumberBit((uint)_pn211.Value.Value, Pn211S0.SubNo.Value, 2);
        }
        private async Task DownloadPn211S0ValueAsync()
        {
            // Needs _pn211.Value from an earlier GetPn211S0Value; the cast throws if it is still
            // null.
            var value = (uint)_pn211.Value;
            // Field position 0 matches the SubNo == 0 entry picked for Pn211S0. The other bits
            // come from the last value uploaded into _pn211.
            Methods.SetNumberBit(ref value, 0, (uint)Pn211S0.Value, 2);
            await _servo.Download(_pn211.PrimaryNo, (int)value);
        }
        private async void UpdateCircles()
        {
            // The token is taken once, so a later navigation that replaces _tokenSource leaves
            // this loop on its own source. The loop ends only when that source is cancelled.
            var token = _tokenSource.Token;
            // One pass reads pulse and circles, then waits 500 ms. Cancellation is only checked
            // here, so the loop can run up to one delay and one read past Cancel.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        var pulseArr = (await _servo.ReadRangeAsync(3899u, 2)).ToArray();
                        // Joins the two 16-bit registers, low word first. Low 0x1000 and high
                        // 0x0002 give 0x21000 = 135168. If bit 15 of the high word is set, the int
                        // comes out negative.
                        Pulse = (pulseArr[1] << 16) + pulseArr[0];
                        // The register value is narrowed to 16 bits, so 65535 becomes -1.
                        FirstCircles = (short)await _servo.ReadAsync(3898u);
                    }
                    else
                    {
                        // CurAxis is read on every pass, so switching axes redirects the polling
                        // without restarting it.
                        var pulseArr = (await _servo.MultiAxisProvider.ReadRangeAsync(3899u, 2, CurAxis)).ToArray();
                        Pulse = (pulseArr[1] << 16) + pulseArr[0];
                        FirstCircles = (short)await _servo.MultiAxisProvider.ReadAsync(3898u, CurAxis);
                    }
                }
                catch { }

                // Read failures are swallowed above, so a lost connection does not end the loop;
                // only the token does.
                await Task.Delay(500);
            }
        }

        private void OnParameterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // True when bit 0 of Pn210 is set: 5 ^ 1 = 4, and 4 & 1 = 0, so a value of 5 means
            // enabled.
            if (e.PropertyName == nameof(_pn210.Value))
                SecondEncoder = ((_pn210.Value ^ 1L) & 1L) == 0;
        }

        public override bool OnClosing(IRegion region)
        {
            // Undoes the ConnectEvent subscription from the constructor. Returning true lets the
            // region close.
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<Utility.Localization.LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
        public override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // When no servo is current, this instance is reused.
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) ?? true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _tokenSource?.Cancel();
            // The source is disposed after cancel. The next OnNavigatedTo creates a new one before
            // polling starts.
            _tokenSource?.Dispose();
            _tokenSource = null;
        }
    }
}
