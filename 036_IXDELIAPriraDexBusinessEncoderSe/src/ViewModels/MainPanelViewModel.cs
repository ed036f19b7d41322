using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.EncoderSetting.Models;
using IXDELIA.PriraDex.Business.EncoderSetting.Properties;
using IXDELIA.PriraDex.Business.EncoderSetting.Views;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;

namespace IXDELIA.PriraDex.Business.EncoderSetting.ViewModels
{
    /// <summary>
    /// Encoder setting panel: reads the motor's encoder type when loaded, writes the chosen one on
    /// confirm, and clears the encoder's alarm or multi-turn data.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MainPanelViewModel()
        {
            ConfirmCommand = new RelayCommand(Confirm);
            CancelCommand = new RelayCommand(Cancel);
            ClearEncoderAlarmCommand = new RelayCommand(ClearEncoderAlarm);
            ClearEncoderMultiTurnDataCommand = new RelayCommand(ClearEncoderMultiTurnData);
        }

        public MainPanelModel Model { get; } = new MainPanelModel();

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand ClearEncoderAlarmCommand { get; }

        public ICommand ClearEncoderMultiTurnDataCommand { get; }

        public int HashCode { get; set; }

        public async void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor;
            try
            {
                await Model.ReadEncoderModelAsync();
            }
            catch (IOException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadEncoderModel, Resources.EncoderSetting);
            }
            catch (NotSupportedException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotSupportedEncoderModel, Resources.EncoderSetting);
            }
        }

        public void OnRender()
        {
        }

        public bool PreviewClose()
        {
            return true;
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void Dispose()
        {
        }

        private async void Confirm()
        {
            try
            {
                await Model.WriteEncoderModelAsync();
            }
            catch (IOException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToWriteEncoderModel, Resources.EncoderSetting);
            }
        }

        private void Cancel()
        {
            Events.ClosePanel(this, new PanelDescription
            {
                ViewType = typeof(MainPanel),
                Motor = Model.Motor,
                HashCode = HashCode
            });
        }

        private async void ClearEncoderAlarm()
        {
            await ClearAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.EncoderSetting_ClearEncoderAlarmCommand,
                Resources.ClearDone, Resources.FailedToClearEncoderAlarm);
        }

        private async void ClearEncoderMultiTurnData()
        {
            await ClearAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.EncoderSetting_ClearEncoderMultiTurnDataCommand,
                Resources.ClearEncoderMultiTurnDataDone, Resources.FailedToClearEncoderMultiTurnData);
        }

        /// <summary>
        /// Writing 1 to the command's register asks the drive to clear.
        /// </summary>
        private async Task ClearAsync(Command command, string done, string failed)
        {
            try
            {
                await Instances.Adapter.WriteAsync(command, 1, Model.Motor.AxisNumber);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Info, done, Resources.EncoderSetting);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to write {0}.", command.Address);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, failed, Resources.EncoderSetting);
            }
        }
    }
}
