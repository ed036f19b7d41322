/*
 * Builds toolbar commands whose handlers each raise one global event with this view model as
 * sender, and copies the current device's servo features into Model whenever the connect,
 * disconnect, offline-series or authority events fire. The open requests go to PanelsViewModel,
 * which adds the docked panel or opens the dialog. The global subscriptions are never removed, so
 * each instance stays reachable and keeps updating for as long as those events exist.
 */
using IXDELIA.PriraDex.Business.MainWindow.Models;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.Windows.Input;
using Events = IXDELIA.PriraDex.Global.Shared.Events;


namespace IXDELIA.PriraDex.Business.MainWindow.ViewModels
{
    /// <summary>
    /// Exposes toolbar commands that raise global events, and keeps the toolbar features in step
    /// with the current device.
    /// </summary>
    public class ToolBarViewModel
    {
        public ToolBarViewModel()
        {
            // Model is created before the event subscriptions below, so a feature update never
            // finds it null.
            Model = new ToolBarModel();
            OpenCommunicationSettingDialogCommand = new RelayCommand(OpenCommunicationSettingDialogCommand_OnExecute);
            OpenOscilloscopePanelCommand = new RelayCommand(OpenOscilloscopePanelCommand_OnExecute);
            OpenMonitorSettingPanelCommand = new RelayCommand(OpenMonitorSettingPanelCommand_OnExecute);
            OpenAlarmPanelCommand = new RelayCommand(OpenAlarmPanelCommand_OnExecute);
            OpenManualPanelCommand = new RelayCommand(OpenManualPanelCommand_OnExecute);
            OpenJogDialogCommand = new RelayCommand(OpenJogDialogCommand_OnExecute);
            DisConnectCommand = new RelayCommand(DisConnectCommand_OnExecute);

            // These four handlers all run the same assignment. A change to how features are read
            // has to be made in each of them.
            Events.ServoConnectedEvent += Global_ServoConnectedEvent;
            Events.ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            Events.CreateOfflineSeriesEvent += Global_CreateOfflineSeriesEvent;
            Events.UserAuthorityChangedEvent += Global_UserAuthorityChangedEvent;
        }

        private void OpenJogDialogCommand_OnExecute()
        {
            // PanelsViewModel.OpenJogDialog handles this event and opens the dialog only when the
            // model's manual-tuning check passes. Clicking the command can therefore do nothing.
            Events.OpenJogDialog(this);
        }

        private void OpenManualPanelCommand_OnExecute()
        {
            Events.OpenManualPanel(this);
        }

        private void OpenAlarmPanelCommand_OnExecute()
        {
            // The alarm panel is added with a null motor, so this event carries no motor.
            Events.OpenAlarmPanel(this);
        }

        private void OpenMonitorSettingPanelCommand_OnExecute()
        {
            Events.OpenMonitorSettingPanel(this);
        }

        private void OpenOscilloscopePanelCommand_OnExecute()
        {
            // The oscilloscope panel is also added with a null motor. A second click adds another
            // panel rather than focusing an open one, unless Model.AddPanel prevents this.
            Events.OpenOscilloscopePanel(this);
        }

        private void OpenCommunicationSettingDialogCommand_OnExecute()
        {
            Events.OpenCommunicationSettingDialog(this);
        }

        private void Global_UserAuthorityChangedEvent(object sender, EventArgs e)
        {
            // Features are re-read whenever authority, connection or offline series change,
            // because each of these can change which features apply; Instances.CurrentDevice must
            // already be set when these events fire.
            Model.ServoFeatures = Instances.CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        public ICommand OpenCommunicationSettingDialogCommand { get; }
        public ICommand OpenOscilloscopePanelCommand { get; }
        public ICommand OpenMonitorSettingPanelCommand { get; }
        public ICommand OpenAlarmPanelCommand { get; }
        public ICommand OpenManualPanelCommand { get; }
        public ICommand OpenJogDialogCommand { get; }
        public ICommand DisConnectCommand { get; }

        public ToolBarModel Model { get; }

        private void Global_CreateOfflineSeriesEvent(object sender, ServoSeries e)
        {
            // This handler ignores the series argument and reads the features from
            // Instances.CurrentDevice instead.
            Model.ServoFeatures = Instances.CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void Global_ServoDisConnectedEvent(object sender, System.EventArgs e)
        {
            Model.ServoFeatures = Instances.CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void Global_ServoConnectedEvent(object sender, System.EventArgs e)
        {
            Model.ServoFeatures = Instances.CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void DisConnectCommand_OnExecute()
        {
            // Errors raised while disconnecting are swallowed, so a failed disconnect leaves the
            // toolbar unchanged and gives the user no message.
            try
            {
                Events.DisConnectToServo(this);
            }
            catch { }
        }
    }
}
