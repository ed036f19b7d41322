/*
 * Connects the control mode panel to its model. On load it stores the motor, looks up the four
 * parameter definitions and then reads their values from the drive. Any failure in those steps is
 * logged, disables confirming and shows an error box. The other panel hooks do nothing, and
 * closing is always allowed.
 */
using System;
using IXDELIA.PriraDex.Business.ControlMode.Models;
using IXDELIA.PriraDex.Business.ControlMode.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;

namespace IXDELIA.PriraDex.Business.ControlMode.ViewModels
{
    /// <summary>
    /// Control mode panel: reads the motor's control mode, bus type and CANopen baud rate when
    /// loaded.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MainPanelModel Model { get; } = new MainPanelModel();

        public int HashCode { get; set; }

        public async void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor;
            try
            {
                // This must run first, because ReadParametersAsync dereferences the parameters it
                // sets.
                await Model.InitializeParametersAsync();
                await Model.ReadParametersAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read the control mode.");
                // Confirming stays disabled after a failed load, since nothing in this class sets
                // it back to true.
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
    }
}
