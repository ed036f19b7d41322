/*
 * Backs the main menu. The constructor wraps each menu action in a RelayCommand, and most of them
 * only call a Global.Shared.Events method with this view model as sender. It also subscribes to
 * static events (dock panels hidden, servo connected or disconnected, offline series created, user
 * authority changed) and refreshes MenuModel from Global.Shared.Instances.CurrentDevice when they
 * fire. The other callbacks do one of four things: toggle a dock panel and announce its new state,
 * start an executable under the working directory, shut down after a confirmation, or restart the
 * process to switch language.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.MainWindow.Models;
using IXDELIA.PriraDex.Business.MainWindow.Properties;
using IXDELIA.PriraDex.Business.MainWindow.Views;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using Application = System.Windows.Application;

namespace IXDELIA.PriraDex.Business.MainWindow.ViewModels
{
    public class MenuViewModel
    {
        #region Private Fields

        /// <summary>
        /// Written only by JudgeProgLoaderAvailablity while the BroadCastPopup dialog is open, and
        /// read right after that dialog closes. It keeps its last value between upgrade requests,
        /// since nothing resets it before a new popup is shown.
        /// </summary>
        private bool _isProgLoaderAvailable = false;
        #endregion

        #region Public Properties

        /// <summary>
        /// Getter-only, so the reference never changes; every handler changes properties on this
        /// one instance instead of replacing it.
        /// </summary>
        public MenuModel Model { get; } = new MenuModel();

        #endregion

        #region Commands

        /// <summary>
        /// The handlers attached at the end are on static events, so each MenuViewModel instance
        /// that is created reacts to them.
        /// </summary>
        public MenuViewModel()
        {
            ExitCommand = new RelayCommand(Exit);

            OpenCommunicationSettingDialogCommand = new RelayCommand(() =>
                 Global.Shared.Events.OpenCommunicationSettingDialog(this));

            OpenAdministratorValidatorDialogCommand = new RelayCommand(() =>
                 Global.Shared.Events.OpenAdministratorValidationDialog(this));

            OpenOscilloscopePanelCommand = new RelayCommand(() =>
               Global.Shared.Events.OpenOscilloscopePanel(this));

            OpenMonitorSettingPanelCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenMonitorSettingPanel(this));

            OpenAlarmPanelCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenAlarmPanel(this));

            OpenOffsetAdjustmentPanelCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenOffsetAdjustmentDialog(this));

            OpenInertiaDetectionPanelCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenInertiaDetectionDialog(this));

            OpenSearchPhaseOriginPanelCommand = new RelayCommand(() =>
               Global.Shared.Events.OpenSearchPhaseOriginDialog(this));

            // Unlike the other dialog commands, this call passes null as a second argument.
            OpenAboutDialogCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenAboutDialog(this, null));

            OpenManualPanelCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenManualPanel(this));

            OpenJogCommand = new RelayCommand(() =>
                Global.Shared.Events.OpenJogDialog(this));

            SelectLanguageCommand = new RelayCommand(SelectLanguage);

            CloseAllPanelsCommand = new RelayCommand(CloseAllPanels);

            ClickDeviceDockPanelCommand = new RelayCommand(ToggleDeviceDockPanelVisibility);

            ClickMonitorDockPanelCommand = new RelayCommand(ToggleMonitorDockPanelVisibility);

            UpgradeFirmwareOnlineCommand = new RelayCommand(UpgradeFirmwareOnlineFuncCallback);

            IgnoreHWSerNumCommand = new RelayCommand(IgnoreHWSerNumFuncCallback);
            DisconnectToServoCommand = new RelayCommand(DisconnectToServo);

            Models.Events.HideDeviceDockPanelEvent += Events_HideDeviceDockPanelEvent;
            Models.Events.HideMonitorDockPanelEvent += Events_HideMonitorDockPanelEvent;

            Global.Shared.Events.ServoConnectedEvent += Global_ServoConnectedEvent;
            Global.Shared.Events.ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            Global.Shared.Events.CreateOfflineSeriesEvent += Global_CreateOfflineSeriesEvent;
            Global.Shared.Events.UserAuthorityChangedEvent += Global_UserAuthorityChangedEvent;
        }

        /// <summary>
        /// ServoConfiguration is read without a null check here, so it must be set whenever this
        /// event is raised or a NullReferenceException follows.
        /// </summary>
        private void Global_UserAuthorityChangedEvent(object sender, EventArgs e)
        {
            Model.ServoFeatures = Global.Shared.Instances.CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void Global_CreateOfflineSeriesEvent(object sender, ServoSeries e)
        {
            Model.ServoFeatures = Global.Shared.Instances.CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void Global_ServoDisConnectedEvent(object sender, EventArgs e)
        {
            // Null-conditional access here, so ServoFeatures becomes null if the device no longer
            // has a configuration after disconnecting.
            Model.ServoFeatures = Global.Shared.Instances.CurrentDevice.ServoConfiguration?.ServoFeatures;

            // Only a nonzero ServoStatus re-enables connection settings. With status 0 the flag
            // keeps whatever value it had before the disconnect.
            if (Global.Shared.Instances.CurrentDevice.ServoStatus != 0)
            {
                Model.OpenConnnectionSettingsEnabled = true;
            }
        }

        private void Global_ServoConnectedEvent(object sender, EventArgs e)
        {
            Model.ServoFeatures = Global.Shared.Instances.CurrentDevice.ServoConfiguration.ServoFeatures;

            // Mirror of the disconnect handler: connection settings are disabled only when
            // ServoStatus is exactly 0 after connecting.
            if (Global.Shared.Instances.CurrentDevice.ServoStatus == 0)
            {
                Model.OpenConnnectionSettingsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the flag directly without raising ToggleMonitorDockPanelVisibility, so the menu
        /// state follows a panel that was hidden elsewhere.
        /// </summary>
        private void Events_HideMonitorDockPanelEvent(object sender, EventArgs e)
        {
            Model.IsMonitorDockPanelVisible = false;
        }

        private void Events_HideDeviceDockPanelEvent(object sender, EventArgs e)
        {
            Model.IsDeviceDockPanelVisible = false;
        }

        public ICommand SelectLanguageCommand { get; set; }

        public ICommand ExitCommand { get; set; }

        public ICommand OpenCommunicationSettingDialogCommand { get; set; }

        public ICommand OpenAdministratorValidatorDialogCommand { get; set; }

        public ICommand OpenOscilloscopePanelCommand { get; set; }

        public ICommand OpenMonitorSettingPanelCommand { get; set; }

        public ICommand OpenAlarmPanelCommand { get; set; }

        public ICommand OpenOffsetAdjustmentPanelCommand { get; set; }

        public ICommand OpenInertiaDetectionPanelCommand { get; set; }

        public ICommand OpenSearchPhaseOriginPanelCommand { get; set; }

        public ICommand CloseAllPanelsCommand { get; set; }

        public ICommand OpenAboutDialogCommand { get; set; }

        public ICommand OpenJogCommand { get; set; }

        public ICommand OpenManualPanelCommand { get; set; }

        public ICommand ClickDeviceDockPanelCommand { get; set; }

        public ICommand ClickMonitorDockPanelCommand { get; set; }

        public ICommand UpgradeFirmwareOnlineCommand { get; set; }

        public ICommand IgnoreHWSerNumCommand { get; set; }
        public ICommand DisconnectToServoCommand { get; set; }

        #endregion

        #region Command Callback

        /// <summary>
        /// Runs only if the user confirms. The order is RecoverServoStatus, a 500 ms pause,
        /// ApplicationExit, then Shutdown. Wait() blocks the calling thread for the whole pause.
        /// </summary>
        private void Exit()
        {
            if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(
                WarningLevel.Critical, Resources.AreYouSureToExitPriradexV3, "PriraDex V3"))
            {
                Global.Shared.Events.RecoverServoStatus(this);
                Task.Delay(500).Wait();
                Global.Shared.Events.ApplicationExit(this);
                Application.Current.Shutdown();
            }
        }

        private void UpgradeFirmwareOnlineFuncCallback()
        {
            try
            {
                // The path is built from the process working directory, not the executable's
                // folder, so it depends on how the application was started.
                string ret = System.IO.Directory.GetCurrentDirectory();
                ret = ret + "\\ProgLoader\\PROG Loader.exe";
                // This is an exact string comparison. A missing key gives null, which is not
                // "false", so that case also goes to the popup branch.
                if (ConfigurationManager.AppSettings["IsArrowOrThunder"] == "false")
                {
                    Process.Start(ret);
                }
                else
                {
                    BroadCastPopup broadCastPopup = new BroadCastPopup();
                    // Removing and then adding the handler leaves exactly one subscription on this
                    // fresh popup instance.
                    broadCastPopup.ProgLoaderAvailablityChangedEvent -= JudgeProgLoaderAvailablity;
                    broadCastPopup.ProgLoaderAvailablityChangedEvent += JudgeProgLoaderAvailablity;
                    Window w = Application.Current.MainWindow;
                    broadCastPopup.Owner = w;
                    // ShowDialog blocks until the popup closes, so any availability value it
                    // raises is stored before the check below.
                    broadCastPopup.ShowDialog();
                    if (_isProgLoaderAvailable)
                    {
                        Process.Start(ret);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Critical, Resources.NoExcuteFiles, "PriraDex V3");
            }
        }
        
        /// <summary>
        /// Starts FixCom.exe from the working directory. Any exception, such as a missing file, is
        /// swallowed without a message.
        /// </summary>
        private void IgnoreHWSerNumFuncCallback()
        {
            try
            {
                string path=System.IO.Directory.GetCurrentDirectory();
                path = path + "\\FixCom\\FixCom.exe";
                Process.Start(path);
            }
            catch (Exception)
            {
            }
        }

        private void JudgeProgLoaderAvailablity(object sender, bool e)
        {
            _isProgLoaderAvailable = e;
        }

        /// <summary>
        /// async void, so callers cannot await it, and exceptions after the await are not returned
        /// to the command.
        /// </summary>
        private async void SelectLanguage(object parameter)
        {
            // When IsLinear is exactly "true", language selection does nothing at all.
            if (ConfigurationManager.AppSettings["IsLinear"] == "true")
            {
                return;
            }
            // Proceeds only for the two configured culture names, and only when that language is
            // not already selected. For example, EnUs while IsEnUsSelected is true does nothing. A
            // null parameter throws on ToString().
            if ((parameter.ToString().Equals(Settings.Default.ZhCn) && !Model.IsZhCnSelected) ||
                (parameter.ToString().Equals(Settings.Default.EnUs) && !Model.IsEnUsSelected))
            {
                // CultureName is assigned before the confirmation, so it stays changed even if the
                // user then cancels.
                Model.CultureName = parameter.ToString();
                // The save-data wording is chosen only when this returns true.
                var IsAnyPanelsOpened = Global.Shared.Events.GetIsAnyPanelsOpened(this, EventArgs.Empty);

                if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(
                    WarningLevel.Normal,
                    (IsAnyPanelsOpened == true) ? Resources.ChangeLanguageTipSaveData : Resources.ChangeLanguageTip, "PriraDex V3"))
                {
                    // The mutex is closed before the same executable is relaunched below.
                    Instances.PriraDexMutex.Close();
                    Global.Shared.Events.RecoverServoStatus(this);
                    // Unlike Exit, this pause is awaited and does not block the UI thread.
                    await Task.Delay(TimeSpan.FromMilliseconds(500));

                    Global.Shared.Events.ApplicationExit(this);
                    // Starts a new instance from the entry assembly's location, then shuts down
                    // the current one.
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Flips the flag first, then raises the event with the new value. For example, a visible
        /// panel becomes false, and false is what gets sent.
        /// </summary>
        private void ToggleDeviceDockPanelVisibility()
        {
            Model.IsDeviceDockPanelVisible = !Model.IsDeviceDockPanelVisible;
            Models.Events.ToggleDeviceDockPanelVisibility(this, Model.IsDeviceDockPanelVisible);
        }

        private void ToggleMonitorDockPanelVisibility()
        {
            Model.IsMonitorDockPanelVisible = !Model.IsMonitorDockPanelVisible;
            Models.Events.ToggleMonitorDockPanelVisibility(this, Model.IsMonitorDockPanelVisible);
        }

        private void CloseAllPanels()
        {
            Global.Shared.Events.RequestToCloseAllWindows(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any exception thrown by the disconnect request is swallowed, so the menu shows nothing
        /// when it fails.
        /// </summary>
        private void DisconnectToServo()
        {
            try
            {
                Global.Shared.Events.DisConnectToServo(this);
            }
            catch
            {

            }
        }

        #endregion
    }
}
