using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Home.ConnectConfig
{
    /// <summary>
    /// Host and port of a TCP search. The settings have no place for them, so they last as long
    /// as the dialog.
    /// </summary>
    public class TcpConnectConfig : BindableBase
    {
        private string _hostName;
        private int _port = 502;

        public ISettingsService SettingsService { get; set; }

        public string HostName
        {
            get { return _hostName; }
            set { SetProperty(ref _hostName, value); }
        }

        /// <summary>
        /// 502, the Modbus TCP port, until changed.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { SetProperty(ref _port, value); }
        }
    }
}
