using System;
using System.Data;
using System.IO;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.ControlMode.Models;
using IXDELIA.PriraDex.Business.ControlMode.Properties;
using IXDELIA.PriraDex.Business.ControlMode.Views;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;

namespace IXDELIA.PriraDex.Business.ControlMode.ViewModels
{
    /// <summary>
    /// Control mode panel: reads the motor's control mode, bus type and CANopen baud rate when
    /// loaded and writes the chosen ones on confirm.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MainPanelViewModel()
        {
            ConfirmCommand = new RelayCommand(Confirm);
            CancelCommand = new RelayCommand(Cancel);
        }

        public MainPanelModel Model { get; } = new MainPanelModel();

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }

        public int HashCode { get; set; }

        public async void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor;
            try
            {
                await Model.InitializeParametersAsync();
                await Model.ReadParametersAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read the control mode.");
                Model.ConfimEnabled = false;
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters, Resources.ControlMode);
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

        /// <summary>
        /// Confirm is disabled while writing, so a second click does not write again.
        /// </summary>
        private async void Confirm()
        {
            if (!Model.ConfimEnabled)
            {
                return;
            }

            Model.ConfimEnabled = false;
            try
            {
                await Model.WriteParametersAsync();
                MessageBoxHelper.ShowMessageBox(WarningLevel.Info, Resources.DownloadDone, Resources.ControlMode);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to write the control mode.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToWriteParameters, Resources.ControlMode);
            }
            finally
            {
                Model.ConfimEnabled = true;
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
    }
}
