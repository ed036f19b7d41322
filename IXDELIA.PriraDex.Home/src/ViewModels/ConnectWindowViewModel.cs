/*
 * A connection dialog in which the user picks a protocol, searches for servos over it, and
 * connects the ones selected. The chosen protocol is stored in the settings service as a short key
 * and shown as a display name; changing it clears earlier results. Serial, USB and TCP searches
 * run on a background task and report progress into Percentage. They can be stopped through a
 * shared CancellationTokenSource, which Cancel replaces. The Offline protocol skips searching:
 * ConnectAsync builds a single offline servo from the offline config selections. ConnectAsync then
 * connects each result that is in the selection, disposes the rest, and closes the dialog.
 */
using IXDELIA.PriraDex.Home.ConnectConfig;
using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.OfflineServos;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Utility.Interfaces;
using LibUsbDotNet.Main;
using NLog;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Home.ViewModels
{
    public class ConnectWindowViewModel : BindableBase, IInteractionRequestAware, IPopupViewModel
    {
        #region Private Fields

        private readonly ILocalizationManager _localizationManager;
        private readonly Logger _logger;
        private readonly ServoProvider _servoProvider;
        private readonly IOfflineServoManager _offlineServoManager;
        private readonly ISettingsService _settingsService;
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private InteractionRequest<INotification> _popupInteractionRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// Every search reads its token from this field. Cancel cancels, disposes and replaces it,
        /// so the next search starts with a token that is not cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private IContainerProvider _containerProvider;
        private bool _isSearching;
        private double _percentage;
        private IServo _selectedServo;
        private IEnumerable<IServo> _servos;

        #endregion Private Fields

        #region Public Properties

        public ModbusConnectConfig ModBusConnectConfig { get; set; }
        public SerialConnectConfig SerialConnectConfig { get; set; }
        public USBConnectConfig USBConnectConfig { get; set; }
        public TcpConnectConfig TcpConnectConfig { get; set; }
        public OfflineConnectConfig OfflineConnectConfig { get; set; }
        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;
        public InteractionRequest<INotification> PopupInteractionRequest => _popupInteractionRequest;
        public ICommand CancelCommand { get; }
        public ICommand ConnectCommand { get; }
        public Action FinishInteraction { get; set; }
        public ImageSource Icon { get; }

        public bool IsSearching
        {
            get => _isSearching;
            set => SetProperty(ref _isSearching, value);
        }

        public INotification Notification { get; set; }

        public double Percentage
        {
            get => _percentage;
            set => SetProperty(ref _percentage, value);
        }

        /// <summary>
        /// Keys are the values stored in settings, and values are the names shown to the user. For
        /// example, a stored "EC" is shown as "EtherCAT". Both directions are looked up with
        /// Single, so keys and values must stay unique, and the stored protocol must be one of
        /// these keys, or the lookup throws.
        /// </summary>
        public Dictionary<string, string> Protocols { get; } = new Dictionary<string, string>
        {
            { "Serial", "Serial" },
            { "USB", "USB" },
            { "TCP", "TCP" },
            { "EC", "EtherCAT" },
            { "Offline", "Offline" }
        };

        public ICommand SearchCommand { get; }

        public string SelectedProtocol
        {
            get => Protocols.Single(p => p.Key == _settingsService.Protocol).Value;
            set
            {
                // The display name is mapped back to its key. Servos and SelectedServo are cleared
                // so that results found with another protocol cannot be connected.
                _settingsService.Protocol = Protocols.Single(p => p.Value == value).Key;
                Servos = null;
                SelectedServo = null;
                RaisePropertyChanged(nameof(SelectedProtocol));
            }
        }

        public IServo SelectedServo
        {
            get => _selectedServo;
            set => SetProperty(ref _selectedServo, value);
        }

        public IEnumerable<IServo> Servos
        {
            get => _servos;
            set => SetProperty(ref _servos, value);
        }

        public string Title { get; }

        #endregion Public Properties

        public ConnectWindowViewModel(ServoProvider servoProvider, ISettingsService settingsService, ILocalizationManager localizationManager, IContainerProvider containerProvider, IOfflineServoManager offlineServoManager)
        {
            _containerProvider = containerProvider;
            _servoProvider = servoProvider;
            _settingsService = settingsService;
            _localizationManager = localizationManager;
            _offlineServoManager = offlineServoManager;
            _logger = _containerProvider.Resolve<Logger>();
            _cancellationTokenSource = new CancellationTokenSource();
            Title = _localizationManager.GetString("Connect");

            // All configs share one settings service. The Modbus config supplies the start and end
            // addresses used by the Serial, USB and TCP searches.
            ModBusConnectConfig = new ModbusConnectConfig { SettingsService = _settingsService };
            SerialConnectConfig = new SerialConnectConfig { SettingsService = _settingsService };
            USBConnectConfig = new USBConnectConfig { SettingsService = _settingsService };
            TcpConnectConfig = new TcpConnectConfig { SettingsService = _settingsService };
            OfflineConnectConfig = new OfflineConnectConfig(offlineServoManager) { SettingsService = _settingsService };

            // CanSearch is re-evaluated when the protocol or IsSearching changes. Search is
            // therefore disabled while a search runs and whenever Offline is chosen.
            SearchCommand = new DelegateCommand(SearchAsync, CanSearch)
                .ObservesProperty(() => SelectedProtocol)
                .ObservesProperty<bool>(() => IsSearching);

            ConnectCommand = new DelegateCommand<IList<object>>(ConnectAsync, CanConnect)
                .ObservesProperty(() => SelectedServo)
                .ObservesProperty(() => SelectedProtocol);

            CancelCommand = new DelegateCommand(Cancel);
        }

        #region Public Methods

        /// <summary>
        /// The passed selection is not consulted. Offline is allowed with nothing selected because
        /// ConnectAsync creates that servo itself.
        /// </summary>
        public bool CanConnect(IList<object> selecedServos)
        {
            return SelectedServo != null || SelectedProtocol == "Offline";
        }

        public bool CanSearch() => !IsSearching && SelectedProtocol != "Offline";

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Cancel does not close the dialog. Clearing IsSearching also tells a running SearchAsync
        /// not to show its no-device notice when it finishes.
        /// </summary>
        private void Cancel()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            IsSearching = false;
        }

        private async void ConnectAsync(IList<object> selecedServos)
        {
            // Connecting is refused if any servo registered in the container has a name equal to
            // the selected series' text.
            if (SelectedProtocol == "Offline")
            {
                foreach (var item in _containerProvider.Resolve<List<IServo>>())
                {
                    if (item.Name == OfflineConnectConfig.SelectedServoSeries.ToString())
                    {
                        _interactionRequest.Raise(new Notification { Title = Title, Content = _localizationManager.GetString("FailedToConnectTheSameServo") });
                        return;
                    }
                }
                Servos = null;
                // SearchOfflineAsync supplies the servo. The first result gets the address for "0"
                // and a name composed by GetOfflineName.
                Servos = await _servoProvider.SearchOfflineAsync(SelectedProtocol);

                SelectedServo = Servos.FirstOrDefault();
                SelectedServo.Address = _containerProvider
                    .Resolve<ModbusAddressManager>().GetAddress("0");
                SelectedServo.Name = GetOfflineName();

                // Finds the selected sub-series config within the selected series. The servo
                // number comes from the matching STO entry if there is one; otherwise it falls
                // back to the sub-series' own number.
                var temp = _offlineServoManager.Configs.FirstOrDefault(s => s.ServoSeries == OfflineConnectConfig.SelectedServoSeries).SubSerieses.FirstOrDefault(s => s.SubSeries == OfflineConnectConfig.SelectedSubSeries);
                var sto = temp.STOs.FirstOrDefault(s => s.STOKey == OfflineConnectConfig.SelectedSTO);
                (SelectedServo as OfflineServo).ServoNumber = sto?.ServoNumber ?? temp.ServoNumber;
                IsSearching = false;
            }

            // Offline mode also continues into this loop. Only servos contained in the passed list
            // are connected; every other servo in the results is disposed.
            foreach (var servo in Servos)
            {
                if (!selecedServos.Contains(servo))
                {
                    servo.Dispose();
                    continue;
                }
                try
                {
                    await _servoProvider.ConnectAsync(servo).ConfigureAwait(true);
                    // After each connection, localization resources keyed by that servo's number
                    // text are loaded.
                    _localizationManager.LoadResourceFromExcel(servo.ServoNumber.ToString());

                    var currentServo = servo;
                    // While the page authority is AdvancedUser, each newly connected servo also
                    // receives the 2008 write that the authorization dialog performs.
                    if (GlobalVariables.CurrentPageAuthority == Authority.AdvancedUser)
                    {
                        await currentServo.WriteAsync(currentServo.Address.Device_UserPwdAddress, 2008);
                    }
                }
                catch (Exception ex)
                {
                    // On the first failure the error is logged and shown, and the method returns
                    // without closing the dialog. Servos later in the list are then neither
                    // connected nor disposed.
                    _logger.Error(ex, "Failed to connect servo.");
                    _interactionRequest.Raise(new Notification { Title = Title, Content = _localizationManager.GetString("FailedToConnectServo") });
                    return;
                }
            }
            FinishInteraction();
        }

        /// <summary>
        /// Builds the offline servo name from series, power value and sub-series. For example, with
        /// power 1 and sub-series A: the default case gives "series-1A", LSMGA gives "LSDGT-11A",
        /// and ASDA_LQA gives "ASDA_LQA-211A". An "FS02" STO appends "-FS02".
        /// </summary>
        private string GetOfflineName()
        {
            var power = OfflineConnectConfig.SelectedPower.Value;
            var name = string.Empty;

            switch (OfflineConnectConfig.SelectedServoSeries)
            {
                case ServoSeries.LSMGA:
                    name = $"{ServoSeries.LSDGT}-{power}{power}{OfflineConnectConfig.SelectedSubSeries}";
                    break;

                case ServoSeries.ASDA_LQA:
                    name = $"{OfflineConnectConfig.SelectedServoSeries}-2{power}{power}{OfflineConnectConfig.SelectedSubSeries}";
                    break;

                default:
                    name = $"{OfflineConnectConfig.SelectedServoSeries}-{power}{OfflineConnectConfig.SelectedSubSeries}";
                    break;
            }
            if (OfflineConnectConfig.SelectedSTO == "FS02")
            {
                name += $"-FS02";
            }
            return name;
        }

        private async void SearchAsync()
        {
            IsSearching = true;
            Servos = null;
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // Starts as an empty list, so a protocol with no matching case yields an empty
                // result rather than null.
                IEnumerable<IServo> tmp = new List<IServo>();
                // The search runs off the UI thread. ConfigureAwait(true) resumes on the captured
                // context, so Servos and SelectedServo are set back on it.
                await Task.Run(async () =>
                {
                    switch (SelectedProtocol)
                    {
                        case "Serial":
                            tmp = await _servoProvider.SearchSerialAsync(
                                SelectedProtocol,
                                SerialConnectConfig.SelectedBaudRate,
                                SerialConnectConfig.SelectedCOM,
                                ModBusConnectConfig.StartAddress,
                                ModBusConnectConfig.EndAddress,
                                UpdateProgress,
                                _cancellationTokenSource.Token);
                            break;

                        case "USB":
                            tmp = await _servoProvider.SearchUSBAsync(
                                SelectedProtocol,
                                USBConnectConfig.Registries,
                                ModBusConnectConfig.StartAddress,
                                ModBusConnectConfig.EndAddress,
                                UpdateProgress,
                                _cancellationTokenSource.Token);
                            break;

                        case "TCP":
                            tmp = (await _servoProvider.SearchTcpAsync(
                                SelectedProtocol,
                                TcpConnectConfig.HostName,
                                TcpConnectConfig.Port,
                                ModBusConnectConfig.StartAddress,
                                ModBusConnectConfig.EndAddress,
                                UpdateProgress,
                                _cancellationTokenSource.Token));
                            break;

                        case "EC":
                            tmp = await _servoProvider.SearchECAsync(SelectedProtocol);
                            break;

                        default:
                            break;
                    }
                }).ConfigureAwait(true);
                Servos = tmp;

                // Writes the search duration in milliseconds to the console.
                Console.WriteLine(stopwatch.ElapsedMilliseconds);
                stopwatch.Stop();
                SelectedServo = Servos?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and execution continues to the no-result
                // check.
                _logger.Error("SearchAsync occurred an error: " + ex.Message);
            }
            // IsSearching is still true only when Cancel did not run during the search. A null or
            // empty result then shows "CannotFindDevice" if every registered servo is offline or
            // none is registered. Otherwise it shows "CannotFindNewDevice"; for example, with one
            // real servo already connected, it shows "CannotFindNewDevice".
            if (IsSearching)
            {
                if (Servos == null || Servos?.ToList().Count == 0)
                {
                    var contentInfoResourceKey = "CannotFindDevice";

                    if (!_containerProvider.Resolve<List<IServo>>().All(s => s is OfflineServo))
                    {
                        contentInfoResourceKey = "CannotFindNewDevice";
                    }

                    _interactionRequest.Raise(new Notification { Title = Title, Content = _localizationManager.GetString(contentInfoResourceKey) });
                }
            }
            IsSearching = false;
        }

        /// <summary>
        /// This is the progress callback passed to each search method; it forwards progress to the
        /// bound Percentage.
        /// </summary>
        private void UpdateProgress(double progress)
        {
            Percentage = progress;
        }

        #endregion Private Methods
    }
}
