using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Home.ConnectConfig
{
    /// <summary>
    /// The slave addresses a search tries, from StartAddress to EndAddress, kept in the user's
    /// settings.
    /// </summary>
    public class ModbusConnectConfig : BindableBase
    {
        public ISettingsService SettingsService { get; set; }

        public byte StartAddress
        {
            get { return SettingsService.StartSlaveAddress; }
            set
            {
                SettingsService.StartSlaveAddress = value;
                RaisePropertyChanged(nameof(StartAddress));
            }
        }

        public byte EndAddress
        {
            get { return SettingsService.EndSlaveAddress; }
            set
            {
                SettingsService.EndSlaveAddress = value;
                RaisePropertyChanged(nameof(EndAddress));
            }
        }
    }
}
