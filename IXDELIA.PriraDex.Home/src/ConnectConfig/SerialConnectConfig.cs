using System.Collections.Generic;
using System.IO.Ports;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Home.ConnectConfig
{
    /// <summary>
    /// Port and speed of a serial search, kept in the user's settings. The settings hold the port
    /// by its number, so "COM3" is stored as 3.
    /// </summary>
    public class SerialConnectConfig : BindableBase
    {
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// The serial ports of this computer.
        /// </summary>
        public string[] COMs => SerialPort.GetPortNames();

        public List<int> BaudRates { get; } = new List<int> { 9600, 19200, 38400, 57600, 115200 };

        public string SelectedCOM
        {
            get { return "COM" + SettingsService.COM; }
            set
            {
                SettingsService.COM = byte.Parse(value.Substring("COM".Length));
                RaisePropertyChanged(nameof(SelectedCOM));
            }
        }

        public int SelectedBaudRate
        {
            get { return SettingsService.BaudRate; }
            set
            {
                SettingsService.BaudRate = value;
                RaisePropertyChanged(nameof(SelectedBaudRate));
            }
        }
    }
}
