/*
 * Each load, started by OnLoaded or by OnRender, resets the model, loads its parameters from the
 * database and then, only when the servo status is Normal, reads their values from the drive. A
 * database failure is logged and shown in an error message box, and the load stops there. A failed
 * drive read is handled the same way. PreviewClose lets the panel close every time.
 */
using System;
using System.Data;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Models;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ViewModels
{
    /// <summary>
    /// The panel's view model: loads the model's parameters from the database, then reads them
    /// from a connected drive.
    /// </summary>
    public class MainPanelViewModel : IPanel, IViewModel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public int HashCode { get; set; }
        public LinearPositionAndSpeedLoopParametersAdjustModel Model { get; } = new LinearPositionAndSpeedLoopParametersAdjustModel();

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void OnRender()
        {
            OnLoaded(null);
        }

        /// <summary>
        /// This is async void, so callers such as OnRender do not wait for the load to finish.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            try
            {
                Model.Reset();
                await Model.InitializeParametersAsync();
            }
            catch (DataException e)
            {
                Logger.Error(e, "Failed to initialize parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
                return;
            }

            // When the servo is not Normal, the model keeps its database values and
            // IsParametersReady is not set here.
            if (CurrentDevice.ServoStatus != ServoStatus.Normal)
            {
                return;
            }

            try
            {
                await Model.ReadParametersAsync();
                // This is set only after a successful read, so a failed read leaves the flag
                // unchanged.
                Model.IsParametersReady = true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
            }
        }

        public bool PreviewClose()
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
