/*
 * Drives the linear-homing panel through its model. On load or activation it initializes
 * parameters, reads the homing method, then reads parameters. Confirm writes the homing mode and
 * then the parameters. Load shows error boxes for failures, while activation refresh ignores them.
 */
using IXDELIA.PriraDex.Business.LinearHoming.Models;
using IXDELIA.PriraDex.Business.LinearHoming.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using System;
using System.IO;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Business.LinearHoming.ViewModels
{
    public class MainPanelViewModel : IPanel, IViewModel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MainPanelViewModel()
        {
            // The commands below use this model instance, so it must be assigned before the panel
            // binds to them.
            Model = new MainPanelModel();
            OnConfirmCommand = new RelayCommand(OnConfirmCommand_OnExecute);
            ChangeExpandCommand = new RelayCommand(ChangeExpandCommand_OnExecute);
        }

        public int HashCode { get; set; }

        public MainPanelModel Model { get; }

        public ICommand OnConfirmCommand { get; }

        public ICommand ChangeExpandCommand { get; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Refreshes only when the panel becomes active, so deactivation triggers no device reads.
        /// </summary>
        public void OnIsActiveChanged(bool isActive)
        {
            if (isActive)
            {
                OnRender();
            }
        }


        /// <summary>
        /// Stores the motor before any model call, so the reads that follow use it. A null motor is
        /// stored as given.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor;
            try
            {
                // If initialization fails, the method shows a database error and returns, so
                // neither read below runs.
                await Model.InitializeParametersAsync();
            }
            catch
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError, Resources.LHoming);
                return;
            }
            
            // Only NotSupportedException and IOException are caught here. After either one, the
            // parameter read below still runs.
            try
            {
                await Model.ReadHomingMethodAsync();
            }
            catch (NotSupportedException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotSupportedHomingMethod, Resources.LHoming);
            }
            catch (IOException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadHomingMethod, Resources.LHoming);
            }
            try
            {
                // A failure here shows its own message and does not undo a homing method that was
                // already read.
                await Model.ReadParametersAsync();
            }
            catch
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters, Resources.LHoming);
            }

        }

        public bool PreviewClose()
        {
            return true;
        }

        /// <summary>
        /// Repeats the load sequence silently. Each step runs even if the one before it threw, and
        /// every exception is discarded.
        /// </summary>
        public async void OnRender()
        {
            try
            {
                await Model.InitializeParametersAsync();
            }
            catch
            {
            }
            try
            {
                await Model.ReadHomingMethodAsync();
            }
            catch
            {
            }
            try
            {
                await Model.ReadParametersAsync();
            }
            catch
            {
            }
        }
        private async void OnConfirmCommand_OnExecute()
        {
            try
            {
                // Mode is written before parameters, so if the mode write throws, the parameters
                // are not written. Success is shown only after both writes finish.
                await Model.WriteHomingModeAsync();
                await Model.WriteParametersAsync();
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.DownloadSuccess, Resources.LHoming);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Failed to write linear homing method or parameters");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DownloadFailed, Resources.LHoming);
            }

        }

        private void ChangeExpandCommand_OnExecute()
        {
            // Toggles the expansion state, so two executions return it to its starting value.
            Model.Expanded = !Model.Expanded;
        }
    }
}
