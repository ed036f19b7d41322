using System.Collections.Generic;
using IXDELIA.PriraDex.Utility.Interfaces;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Home.ConnectConfig
{
    /// <summary>
    /// The USB devices a USB search looks at.
    /// </summary>
    public class USBConnectConfig : BindableBase
    {
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// The WinUSB devices present now, read again at every search so a device plugged in
        /// since the last one is found.
        /// </summary>
        public List<UsbRegistry> Registries
        {
            get
            {
                var registries = new List<UsbRegistry>();
                foreach (var item in UsbDevice.AllWinUsbDevices)
                {
                    if (item != null)
                        registries.Add(item);
                }
                return registries;
            }
        }
    }
}
