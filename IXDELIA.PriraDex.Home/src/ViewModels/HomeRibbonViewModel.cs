/*
 * Drives the Home ribbon tab through commands and interaction requests that are raised to open
 * dialogs for connecting, authorizing, installing drivers and About. It also opens the local user
 * manual. It subscribes to event-aggregator events, so other modules can open the same dialogs or
 * report a crash or application exit. Language choice goes through the localization manager, whose
 * supported languages are merged into Languages at construction. Driver support checks WinUSB for
 * a "Generic Bulk Device" with vendor and product id 0 and, when that device is absent, raises the
 * install-drivers popup. The static InstallDrivers and FindDevicePath use SetupAPI and an elevated
 * installer executable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Home.Interfaces;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Events;
using IXDELIA.PriraDex.Utility.Interfaces;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using IXDELIA.PriraDex.Utility.WindowsNative;
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace IXDELIA.PriraDex.Home.ViewModels
{
    public class HomeRibbonViewModel : RibbonTabItemViewModel, INotifyDropdownButtonOpen
    {
        #region Property

        private readonly ILocalizationManager _localizationManager;
        private IServo _servo;

        private bool _isBusy = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        public IServo Servo
        {
            get { return _servo; }
            set { SetProperty(ref _servo, value); }
        }

        private string _preSettingLanguage;
        private string _selectedLanguage;
        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { SetProperty(ref _selectedLanguage, value); }
        }

        /// <summary>
        /// Holds display names for the two preset codes. InitLanguages adds any other supported
        /// code with the code itself as its display text, e.g. "fr-FR" maps to "fr-FR".
        /// </summary>
        public Dictionary<string, string> Languages { get; } = new Dictionary<string, string>
        {
            {"zh-CN", "中文"},
            {"en-US", "English"}
        };

        /// <summary>
        /// Raised with a Notification for plain messages such as driver status and a missing help
        /// file, and with a Confirmation for the crash prompt.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// messageBox 的弹出接口
        /// </summary>
        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        /// <summary>
        /// OpenConnectWindow raises this with null, so the dialog gets no notification content from
        /// here.
        /// </summary>
        private InteractionRequest<INotification> _popupInteractionRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// 弹窗到主视图中间的弹出接口
        /// </summary>
        public IInteractionRequest PopupInteractionRequest
        {
            get { return _popupInteractionRequest; }
        }

        private InteractionRequest<INotification> _authorizeRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// 权限管理的弹出接口
        /// </summary>
        public IInteractionRequest AuthorizeRequest
        {
            get { return _authorizeRequest; }
        }

        private InteractionRequest<INotification> _installDriversRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// 安装USB驱动的弹出接口
        /// </summary>
        public IInteractionRequest InstallDriversRequest
        {
            get { return _installDriversRequest; }
        }

        private InteractionRequest<INotification> _aboutRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// About弹出接口
        /// </summary>
        public IInteractionRequest AboutRequest
        {
            get { return _aboutRequest; }
        }


        public ICommand ConnectCommand { get; }
        public ICommand AuthorizeCommand { get; }
        public ICommand InstallDriversCommand { get; }

        public ICommand ChangeLangCommand { get; }

        public ICommand AboutCommand { get; }

        public ICommand OpenUserManualCommand { get; }

        #endregion

        /// <summary>
        /// The localization manager must be resolved before InitLanguages and SelectedLanguage use
        /// it. _containerProvider and _eventAggregator come from the base class.
        /// </summary>
        public HomeRibbonViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
            InitLanguages();
            SelectedLanguage = _localizationManager.CurrentLanguage;
          
            ConnectCommand = new DelegateCommand(OpenConnectWindow);
            // ObservesProperty re-queries HasServo whenever that property raises a change, so the
            // Authorize button enables and disables with it.
            AuthorizeCommand = new DelegateCommand(OpenAuthorizeWindow, () => HasServo)
                .ObservesProperty(() => HasServo);

            InstallDriversCommand = new DelegateCommand(OpenInstallDriverWindow);

            ChangeLangCommand = new DelegateCommand<string>(ChangeLanguage);
            AboutCommand = new DelegateCommand(OpenAboutWindow);
            OpenUserManualCommand = new DelegateCommand(OpenUserManual);
            // These subscriptions route events from other modules to the same openers the ribbon
            // commands use; StartupEvent shows the connect dialog without a click.
            _eventAggregator.GetEvent<StartupEvent>().Subscribe(() => { OpenConnectWindow(); });
            _eventAggregator.GetEvent<RequestAuthorizeEvent>().Subscribe(OpenAuthorizeWindow);
            _eventAggregator.GetEvent<RequestAboutEvent>().Subscribe(OpenAboutWindow);
            _eventAggregator.GetEvent<ExceptionEvent>().Subscribe(OnExceptionThrown);
            _eventAggregator.GetEvent<AppExitEvent>().Subscribe(OnAppExit);
        }
        /// <summary>
        /// If the driver is missing, raises the install popup, then after a 50 ms pause checks
        /// again. It reports success only when the device is now found; if the second check still
        /// fails, no message appears. If the driver is already present, it just says so.
        /// </summary>
        private async void OpenInstallDriverWindow()
        {
            if (!CheckIfInstalled())
            {
                _installDriversRequest.Raise(null);
                await Task.Delay(50);
                if (CheckIfInstalled())
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString("Home_InstallDrivers"),
                        Content = _localizationManager.GetString("SuccessfullyInstalled")
                    });
                }               
            }
            else
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString("Home_InstallDrivers"),
                    Content = _localizationManager.GetString("DriverHasInstalled")
                });
            }
        }

        /// <summary>
        /// Returns true only when a present WinUSB device has a FullName containing "Generic Bulk
        /// Device" and both vendor and product id 0. No devices, no match, or any exception during
        /// enumeration gives false.
        /// </summary>
        private bool CheckIfInstalled()
        {
            try
            {
                var usbRegistrys = new ObservableCollection<UsbRegistry>();
                var _list = UsbDevice.AllWinUsbDevices;
                if (_list.Count == 0) return false;
                foreach (var item in _list)
                {
                    if (item != null)
                        usbRegistrys.Add(item);
                }

                foreach (var item in usbRegistrys)
                {
                    if (item.FullName.Contains("Generic Bulk Device") && item.Pid == 0 && item.Vid == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the bundled installer matching the OS bitness and requests elevation with the
        /// "runas" verb. It blocks the calling thread until the installer exits, and a nonzero exit
        /// code becomes an ApplicationException carrying that code.
        /// </summary>
        public static void InstallDrivers(string devicePath, string pathToInf, string selectedDriverDescription)
        {
            // start the driver installation process. This must be run from an elevated process!
            string commandStr = string.Empty;

            if (Environment.Is64BitOperatingSystem)
            {
                commandStr = "USB Drivers\\DriverInstallerService_x64.exe";
            }
            else
            {
                commandStr = "USB Drivers\\DriverInstallerService_x86.exe";
            }

            // The path is resolved against the process's current directory, not the executable's
            // folder, so a different working directory changes which file is started.
            ProcessStartInfo driverInstallerStartInfo = new ProcessStartInfo(Path.Combine(Environment.CurrentDirectory, commandStr));
            driverInstallerStartInfo.Verb = "runas";
            // Arguments are ordered inf path, device path, description, each wrapped in double
            // quotes so paths with spaces survive; a null device path becomes an empty quoted
            // argument.
            driverInstallerStartInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\"", pathToInf, devicePath, selectedDriverDescription);
            using (Process driverInstaller = Process.Start(driverInstallerStartInfo))
            {
                // Polls in 250 ms slices until HasExited is true, after which ExitCode can be
                // read.
                while (!driverInstaller.HasExited)
                {
                    driverInstaller.WaitForExit(250);
                }
                if (driverInstaller.ExitCode != 0)
                {
                    throw new System.ApplicationException(string.Format("Driver installation failed with error code {0}.", driverInstaller.ExitCode));
                }
            }
        }

        /// <summary>
        /// Returns the instance id of the first present USB device whose hardware id starts with
        /// the VID/PID prefix. It returns null when none matches or the device set cannot be
        /// opened. Any exception comes back as a plain Exception whose message is the original's
        /// full text.
        /// </summary>
        public static String FindDevicePath(uint vendorId, uint productId)
        {
            try
            {
                // X4 pads the uppercase hexadecimal value to four digits; (0, 0) gives "USB\VID_0000&PID_0000".
                String devicePathFormat = string.Format("USB\\VID_{0}&PID_{1}", vendorId.ToString("X4"), productId.ToString("X4"));

                // Together the two flags and the "USB" enumerator limit the set to currently
                // attached devices of any class enumerated under USB.
                IntPtr deviceInfoSet = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero, (uint)(SetupApi.DIGCF.DIGCF_ALLCLASSES | SetupApi.DIGCF.DIGCF_PRESENT));
                if (deviceInfoSet == IntPtr.Zero) return null;

                try
                {
                    SetupApi.SP_DEVINFO_DATA deviceInfoData = new SetupApi.SP_DEVINFO_DATA();
                    // SetupAPI requires cbSize to hold the structure size before the first
                    // enumeration call.
                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);
                    uint memberIndex = 0;
                    StringBuilder devicePath = new StringBuilder(255);
                    StringBuilder deviceDesc = new StringBuilder(255);

                    // Builds, from the GUID parts and property id given here, the property key
                    // read below for each device.
                    SetupApi.DEVPROPKEY DEVPKEY_Device_HardwareIds = new SetupApi.DEVPROPKEY();
                    SetupApi.DEFINE_DEVPROPKEY(out DEVPKEY_Device_HardwareIds, (0xa45c254e), (ushort)0xdf1c,
                        (ushort)0x4efd, (byte)0x80, (byte)0x20, (byte)0x67, (byte)0xd1, (byte)0x46, (byte)0xa8, (byte)0x50, (byte)0xe0, 3);

                    // Enumeration ends when SetupDiEnumDeviceInfo returns false past the last
                    // device. The index is bumped before any early return.
                    while (SetupApi.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData))
                    {
                        memberIndex++;
                        // ptype is passed as out, so this starting value is always overwritten by
                        // the call.
                        uint ptype = 0x2012;
                        uint RequiredSize = 0;

                        // This is a prefix match, so a hardware id that continues after the PID
                        // part, such as one with a revision suffix, still matches.
                        if (SetupApi.SetupDiGetDeviceProperty(deviceInfoSet, ref deviceInfoData, ref DEVPKEY_Device_HardwareIds, out ptype,
                                                              deviceDesc, 510, out RequiredSize, 0) && deviceDesc.ToString().StartsWith(devicePathFormat))
                        {
                            if (SetupApi.SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, devicePath, 510, out int reqSize))
                            {
                                return devicePath.ToString();
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every exit from the inner try, including the early return with a
                    // found path.
                    SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return null;
        }

        #region Private Method
        /// <summary>
        /// Picks the "zh" help folder only when the current language is exactly "zh-CN". Every
        /// other language opens the "en" copy under the application base directory, e.g.
        /// help\en\index.html.
        /// </summary>
        private void OpenUserManual()
        {
            var exePath = System.AppDomain.CurrentDomain.BaseDirectory;
            var curlang = _localizationManager.CurrentLanguage;
            var lang = "zh";
            if (curlang != "zh-CN")
            {
                lang = "en";
            }
            var helpurl = Path.Combine(exePath, "help", lang, "index.html");
            if (!File.Exists(helpurl))
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString("Home_UserManual"),
                    Content = _localizationManager.GetString("CannotFindHelpFile")
                });
                return;
            }
            Process.Start(helpurl);
        }

        /// <summary>
        /// The disconnecting composite command runs before DisposeEvent is published.
        /// </summary>
        private void OnAppExit()
        {
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().Execute(null);
            _eventAggregator.GetEvent<DisposeEvent>().Publish();
        }

        /// <summary>
        /// Logs the exception as fatal, then asks the user through a Confirmation. It closes the
        /// container's Mutex and starts a new instance of the application assembly if the user
        /// confirmed. It then ends this process with exit code -1 whatever was chosen.
        /// </summary>
        private void OnExceptionThrown(Exception obj)
        {
            _logger.Fatal($"PriraDex crashed. Message: {obj.Message} StackTrace: {obj.StackTrace}");
            var confirmation = new Confirmation
            {
                Title = _localizationManager.GetString("Exception"),
                Content = _localizationManager.GetString("PriraDexCrashed")
            };
            _interactionRequest.Raise(confirmation);
            _containerProvider.Resolve<Mutex>().Close();
            if (confirmation.Confirmed)
            {
                Process.Start(Application.ResourceAssembly.Location);
            }

            Environment.Exit(-1);
        }

        /// <summary>
        /// Adds every supported language the preset dictionary lacks, keyed and named by its code;
        /// existing entries such as "zh-CN" keep their display name.
        /// </summary>
        private void InitLanguages()
        {
            foreach (var language in _localizationManager.SupportedLanguages)
            {
                if (!Languages.ContainsKey(language))
                {
                    Languages[language] = language;
                }
            }
        }

        private void OpenConnectWindow()
        {
            _popupInteractionRequest.Raise(null);
        }

        private void OpenAuthorizeWindow()
        {
            _authorizeRequest.Raise(null);
        }

        private void OpenAboutWindow()
        {
            _aboutRequest.Raise(null);
        }

        /// <summary>
        /// Only the localization manager changes here; this method does not update
        /// SelectedLanguage.
        /// </summary>
        private void ChangeLanguage(string language)
        {
            _localizationManager.SelectLanguage(language);
        }

        #endregion

        /// <summary>
        /// When the dropdown opens, a non-empty _preSettingLanguage becomes SelectedLanguage and is
        /// then cleared, so it applies once. Null or empty does nothing.
        /// </summary>
        public void WhenDropDownButtonOpen()
        {
            try
            {
                if (string.IsNullOrEmpty(_preSettingLanguage))
                {
                    return;
                }
                SelectedLanguage = _preSettingLanguage;
                _preSettingLanguage = "";
            }
            catch (Exception)
            {

            }
        }
    }
}
