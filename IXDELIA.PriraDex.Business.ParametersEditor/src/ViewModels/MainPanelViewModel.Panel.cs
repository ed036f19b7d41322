/*
 * Manages the panel's life cycle. OnLoaded subscribes to the global connect, disconnect and
 * authority events and, when the drive is online, loads the parameter table for the drive's servo
 * number. That number is kept in _currentServoNumber, which the authority handler reuses to reload
 * the table and which saving writes into the file. A connect calls OnRender, and a disconnect
 * cancels any running read or write through Stop. Compare checks a chosen file against the online
 * drive's series, sub-series and version before opening the comparison window.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.ParametersEditor.Interfaces;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Business.ParametersEditor.Properties;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using MainPanelModel = IXDELIA.PriraDex.Business.ParametersEditor.Models.MainPanelModel;

namespace IXDELIA.PriraDex.Business.ParametersEditor.ViewModels
{
    public partial class MainPanelViewModel
    {
        /// <summary>
        /// Marks that the data was saved to a file. SaveDataFile sets it to true, and nothing shown
        /// here resets it.
        /// </summary>
        private bool _dataHasBeenSaved;
        /// <summary>
        /// Servo number of the table now in the editor: the online drive's on load, or the imported
        /// file's when offline. It is used to reload on an authority change and is written when
        /// saving.
        /// </summary>
        private ServoNumber _currentServoNumber;

        /// <summary>
        /// A new connection reloads the whole editor for the current motor.
        /// </summary>
        private void Global_ServoConnectedEvent(object sender, EventArgs e)
        {
            OnRender();
        }

        private void Global_ServoDisConnectedEvent(object sender, EventArgs e)
        {
            // Only cancels the running read or write; the table and its values stay as they are.
            Stop();
        }

        /// <summary>
        /// The table depends on authority, so it is reloaded and the search cleared.
        /// </summary>
        private async void Global_UserAuthorityChangedEvent(object sender, EventArgs e)
        {
            Model.SearchKeyword = null;
            try
            {
                // Reloads for the number of the last load or import, not the drive's current one,
                // so a table loaded from an offline import is kept.
                await LoadParametersFromDatabaseAsync(_currentServoNumber);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to open parameters table, the servo number is {_currentServoNumber}.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToLoadDatabase, Resources.ParametersEditor);
            }
        }

        public void OnIsActiveChanged(bool isActive)
        {
            
        }

        /// <summary>
        /// Compare parameters from online with which from file.
        /// </summary>
        private void Compare()
        {
            // comparing differences need online servo number
            if (Instances.CurrentDevice.ServoStatus == ServoStatus.Online && Model.Parameters.Any())
            {
                var fileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = @"Parameters Data Files|*.esv3pa|All Files|*.*"
                };

                if (fileDialog.ShowDialog() == true)
                {
                    var fileName = fileDialog.FileName;
                    try
                    {
                        var savedParameters = Methods.DeserializeXmlFileToObject<SavedParameters>(fileName);
                        if (Instances.CurrentDevice.ServoNumber.Series != savedParameters.ServoNumber.Series)
                        {
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DifferentSeriesWarningTip, Resources.ParametersEditor);

                            // Caught below and only logged, since the message has already been
                            // shown.
                            throw new TaskCanceledException($"The current servo series is {Instances.CurrentDevice.ServoNumber.Series}, but trying to import a parameter table with servo series {savedParameters.ServoNumber.Series}, the operation is forbidden.");
                        }

                        var onlineServoNumber = Instances.CurrentDevice.ServoNumber;
                        var offlineServoNumber = savedParameters.ServoNumber;

                        // A different sub-series is refused with a warning and returns without
                        // logging anything.
                        if (onlineServoNumber.SubSeries != offlineServoNumber.SubSeries)
                        {
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DifferentSeriesWarningTip,
                                Resources.ParametersEditor);
                            return;
                        }
                        // A different parameter version only asks for confirmation; cancelling
                        // throws to the handler below, which logs it.
                        if (onlineServoNumber.ParametersVersion != offlineServoNumber.ParametersVersion &&
                            !MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning,
                                Resources.DifferentVersionWarningTip,
                                Resources.ParametersEditor))
                        {
                            throw new TaskCanceledException($"The online servo number is {onlineServoNumber}, but trying to import a parameter table with servo number {offlineServoNumber}, the operation is forbidden.");
                        }

                        // Only top-level parameters are compared, the same as what the file
                        // stores.
                        var window = new Views.CompareParametersWindow(Model.Parameters.Where(p => !p.SubNo.HasValue),
                            savedParameters.ParameterValues)
                        {
                            Owner = Application.Current.MainWindow
                        };
                        // Modal and owned by the main window, so the editor waits until the
                        // comparison is closed.
                        window.ShowDialog();
                    }
                    catch (InvalidOperationException e)
                    {
                        // Only InvalidOperationException gets the invalid-file message here.
                        Logger.Error(e, "Failed to deserialize xml file to object.");
                        MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotAValidParametersDataFile, Resources.ParametersEditor);
                    }
                    catch (TaskCanceledException e)
                    {
                        Logger.Error(e, e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Called again on every render and reconnect, each time removing the earlier handlers
        /// before adding them.
        /// </summary>
        public async void OnLoaded(Motor motor=null)
        {
            // Removing each handler first keeps one subscription per handler however often this
            // runs; removing a handler that is not attached does nothing.
            Events.ServoConnectedEvent -= Global_ServoConnectedEvent;
            Events.ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
            Events.UserAuthorityChangedEvent -= Global_UserAuthorityChangedEvent;
            Events.ServoConnectedEvent += Global_ServoConnectedEvent;
            Events.ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            Events.UserAuthorityChangedEvent += Global_UserAuthorityChangedEvent;

            // Stored before the names are set and the table is loaded; a null motor, the default,
            // is stored as is.
            Model.Motor = motor;
            SetServoAndMotorName();

            // Offline, nothing is loaded; the table comes from a later import instead.
            if (Instances.CurrentDevice.ServoStatus == ServoStatus.Online)
            {
                try
                {
                    // Taken from the drive before loading, so a later authority change or save
                    // uses this number.
                    _currentServoNumber = Instances.CurrentDevice.ServoNumber;
                    await LoadParametersFromDatabaseAsync(_currentServoNumber);
                }
                catch (Exception e)
                {
                    Logger.Error(e, $"Failed to open parameters table, the servo number is {Instances.CurrentDevice?.ServoNumber}.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error,Resources.FailedToLoadDatabase, Resources.ParametersEditor);
                }
            }
        }
    }
}
