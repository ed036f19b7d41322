/*
 * Installs the USB driver inside a popup. When the view fires OnLoadedCommand, Install waits a
 * second, marks the view model busy and looks up the device path of the USB device with vendor and
 * product id 0. It then starts the elevated installer with the bundled inf file and the "Generic
 * Bulk Device" description. Success closes the popup through FinishInteraction; failure shows a
 * localized message, closes the popup and rethrows, and OnLoaded absorbs that error. The installer
 * and lookup follow the same steps as the static methods in HomeRibbonViewModel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using IXDELIA.PriraDex.Utility.WindowsNative;
using System.Runtime.InteropServices;

namespace IXDELIA.PriraDex.Home.ViewModels
{
    public class InstallDriversViewModel : PopupViewModelBase, IInteractionRequestAware
    {
        private readonly IContainerProvider _containerProvider;
        private readonly ILocalizationManager _localizationManager;

        public ICommand OnLoadedCommand { get; }

        /// <summary>
        /// Notification and FinishInteraction form Prism's IInteractionRequestAware contract. The
        /// popup that shows this view sets them, and calling FinishInteraction closes that popup.
        /// </summary>
        public INotification Notification { get; set; }

        public Action FinishInteraction { get; set; }

        private bool _isBusy;
        /// <summary>
        /// 操作是否繁忙
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        public InstallDriversViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
            Title = _localizationManager.GetString("Home_InstallDrivers");
            OnLoadedCommand = new DelegateCommand(OnLoaded);
        }

        /// <summary>
        /// The catch keeps a failed install from escaping this async void handler; by then Install
        /// has already shown the failure message.
        /// </summary>
        private async void OnLoaded()
        {
            try
            {
                await Install();
            }
            catch (Exception)
            {

            }
        }

        public async Task Install()
        {
            // Task.Run keeps the blocking installer wait off the UI thread, so every call that
            // touches the popup or dialogs is sent back through
            // Application.Current.Dispatcher.Invoke.
            await Task.Run(async () =>
            {
                try
                {
                    // IsBusy stays false during this first second.
                    await Task.Delay(1000);

                    IsBusy = true;
                    String execPath = Environment.CurrentDirectory;
                    // If no device matches, this is null, and the installer receives an empty
                    // quoted argument in its place.
                    String devicePath = FindDevicePath(0, 0);
                    // Resolved against the current working directory, like the installer
                    // executable.
                    String pathToInf = Path.Combine(execPath, @"USB Drivers\windows_drivers\usb_dev_bulk.inf");

                    String driverDescription = "Generic Bulk Device";
                    InstallDrivers(devicePath, pathToInf, driverDescription);

                    IsBusy = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        FinishInteraction();
                    });
                }
                catch (Exception ex)
                {
                    // The popup stays open another second before the failure message is raised.
                    // That message has its own Invoke, ahead of the one that closes the popup.
                    await Task.Delay(1000);

                    IsBusy = false;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString("Home_InstallDrivers"),
                            Content = _localizationManager.GetString("FailedInstalled")
                        });
                    });
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        FinishInteraction();
                    });


                    // The rewrapped message keeps the original text, stack included. The returned
                    // task faults, and OnLoaded's catch absorbs it.
                    throw new Exception(ex.ToString());
                }

            });
        }

        /// <summary>
        /// Requests elevation with the "runas" verb and passes inf path, device path and
        /// description as quoted arguments. It polls every 250 ms until the installer exits, and a
        /// nonzero exit code is thrown as an ApplicationException.
        /// </summary>
        public void InstallDrivers(string devicePath, string pathToInf, string selectedDriverDescription)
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

            ProcessStartInfo driverInstallerStartInfo = new ProcessStartInfo(Path.Combine(Environment.CurrentDirectory, commandStr));
            driverInstallerStartInfo.Verb = "runas";
            driverInstallerStartInfo.Arguments = String.Format("\"{0}\" \"{1}\" \"{2}\"", pathToInf, devicePath, selectedDriverDescription);
            using (Process driverInstaller = Process.Start(driverInstallerStartInfo))
            {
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
        /// Opens the set of present USB devices and walks it by index. It returns the instance id
        /// of the first device whose hardware id starts with the VID/PID prefix built from the two
        /// ids, or null when none match. The set is freed in finally on every path.
        /// </summary>
        public String FindDevicePath(uint vendorId, uint productId)
        {
            try
            {
                String devicePathFormat = string.Format("USB\\VID_{0}&PID_{1}", vendorId.ToString("X4"), productId.ToString("X4"));

                IntPtr deviceInfoSet = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero, (uint)(SetupApi.DIGCF.DIGCF_ALLCLASSES | SetupApi.DIGCF.DIGCF_PRESENT));
                if (deviceInfoSet == IntPtr.Zero) return null;

                try
                {
                    SetupApi.SP_DEVINFO_DATA deviceInfoData = new SetupApi.SP_DEVINFO_DATA();
                    // SetupAPI requires cbSize to hold the structure size before enumeration
                    // starts.
                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);
                    uint memberIndex = 0;
                    StringBuilder devicePath = new StringBuilder(255);
                    StringBuilder deviceDesc = new StringBuilder(255);

                    SetupApi.DEVPROPKEY DEVPKEY_Device_HardwareIds = new SetupApi.DEVPROPKEY();
                    SetupApi.DEFINE_DEVPROPKEY(out DEVPKEY_Device_HardwareIds, (0xa45c254e), (ushort)0xdf1c,
                        (ushort)0x4efd, (byte)0x80, (byte)0x20, (byte)0x67, (byte)0xd1, (byte)0x46, (byte)0xa8, (byte)0x50, (byte)0xe0, 3);

                    while (SetupApi.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData))
                    {
                        memberIndex++;

                        // ptype is passed as out, so this starting value is overwritten.
                        uint ptype = 0x2012;
                        uint RequiredSize = 0;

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
                    SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return null;
        }
    }
}
