/*
 * A static hub of application-wide events that lets modules signal each other, such as connection
 * changes, alarms and requests to open or close panels, without holding references to one another.
 * Each event has a static raise method that fires it if any handler is attached and otherwise does
 * nothing. Most raise methods return nothing. A few are backed by Func-typed events so the caller
 * gets an answer back, where null means nobody is subscribed. Because events and handlers are
 * static, a subscription lasts for the process lifetime unless the subscriber removes it.
 */
using System;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared
{
    /// <summary>
    /// Every raise uses ?.Invoke, which reads the delegate field once, so a handler removed between
    /// the null check and the call cannot cause a NullReferenceException. Handlers run
    /// synchronously on the raising thread, in subscription order. An exception from one handler
    /// propagates to the caller and skips the handlers after it.
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// Carries no payload; sender identifies who reported that initialization finished.
        /// </summary>
        public static event EventHandler AllModulesInitializedEvent;
        public static void AllModulesInitialized(object sender) => AllModulesInitializedEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler ServoConnectedEvent;
        public static void ServoConnected(object sender) => ServoConnectedEvent?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// The series object is handed to handlers as given, with no null check, so handlers must
        /// tolerate a null ServoSeries.
        /// </summary>
        public static event EventHandler<ServoSeries> CreateOfflineSeriesEvent;
        public static void CreateOfflineSeries(object sender, ServoSeries servoSeries) => CreateOfflineSeriesEvent?.Invoke(sender, servoSeries);

        /// <summary>
        /// The bool payload is true when an alarm is present and false when it has cleared.
        /// </summary>
        public static event EventHandler<bool> AlarmStatusChangedEvent;
        public static void AlarmStatusChanged(object sender, bool hasAlarm) => AlarmStatusChangedEvent?.Invoke(sender, hasAlarm);

        public static event EventHandler ServoDisConnectedEvent;
        public static void ServoDisConnected(object sender) => ServoDisConnectedEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler UserAuthorityChangedEvent;
        public static void UserAuthorityChanged(object sender) => UserAuthorityChangedEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler DisConnectToServoEvent;
        public static void DisConnectToServo(object sender) => DisConnectToServoEvent?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// Handlers receive the PanelDescription unchanged to identify which panel should close.
        /// </summary>
        public static event EventHandler<PanelDescription> ClosePanelEvent;
        public static void ClosePanel(object sender, PanelDescription panelDescription) => ClosePanelEvent?.Invoke(sender, panelDescription);

        public static event EventHandler ApplicationExitEvent;
        public static void ApplicationExit(object sender) => ApplicationExitEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler RecoverServoStatusEvent;
        public static void RecoverServoStatus(object sender) => RecoverServoStatusEvent?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// Unlike the other motor-carrying events, handlers of this one never see a null Motor,
        /// because the raise method substitutes one.
        /// </summary>
        public static event EventHandler<Motor> OpenAboutDialogEvent;
        /// <summary>
        /// When motor is omitted or null, a new default Motor is created on each call, so handlers
        /// get a fresh instance rather than a shared one.
        /// </summary>
        public static void OpenAboutDialog(object sender, Motor motor = null) => OpenAboutDialogEvent?.Invoke(sender, motor ?? new Motor());

        public static event EventHandler OpenAdministratorValidationDialogEvent;
        public static void OpenAdministratorValidationDialog(object sender) => OpenAdministratorValidationDialogEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenAlarmPanelEvent;
        public static void OpenAlarmPanel(object sender) => OpenAlarmPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenCommunicationSettingDialogEvent;
        public static void OpenCommunicationSettingDialog(object sender) => OpenCommunicationSettingDialogEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler<Motor> OpenControlModePanelEvent;
        /// <summary>
        /// The motor argument is forwarded as-is. When the caller omits it, handlers receive null,
        /// and the same holds for every optional-Motor raise method below.
        /// </summary>
        public static void OpenControlModePanel(object sender, Motor motor = null) => OpenControlModePanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenDiPanelEvent;
        public static void OpenDiPanel(object sender, Motor motor = null) => OpenDiPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenDoPanelEvent;
        public static void OpenDoPanel(object sender, Motor motor = null) => OpenDoPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenEncoderSettingPanelEvent;
        public static void OpenEncoderSettingPanel(object sender, Motor motor = null) => OpenEncoderSettingPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenFftPanelEvent;
        public static void OpenFftPanel(object sender, Motor motor = null) => OpenFftPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenHomingPanelEvent;
        public static void OpenHomingPanel(object sender, Motor motor = null) => OpenHomingPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenLinearHomingPanelEvent;
        public static void OpenLinearHomingPanel(object sender, Motor motor = null) => OpenLinearHomingPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenLinearParametersSettingPanelEvent;
        public static void OpenLinearParametersSettingPanel(object sender, Motor motor = null) => OpenLinearParametersSettingPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenLinearEncoderFeedbackSettingPanelEvent;
        public static void OpenLinearEncoderFeedbackSettingPanel(object sender, Motor motor = null) => OpenLinearEncoderFeedbackSettingPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenLinearMagneticDetectionMethodSettingPanelEvent;
        public static void OpenLinearMagneticDetectionMethodSettingPanel(object sender, Motor motor = null) => OpenLinearMagneticDetectionMethodSettingPanelEvent?.Invoke(sender, motor);

        public static event EventHandler<Motor> OpenLinearLoadInertiaDetectingPanelEvent;
        public static void OpenLinearLoadInertiaDetectingPanel(object sender, Motor motor = null) => OpenLinearLoadInertiaDetectingPanelEvent?.Invoke(sender, motor);

        /// <summary>
        /// Events of this kind carry EventArgs.Empty, so the opened panel cannot learn a target
        /// motor from the event itself.
        /// </summary>
        public static event EventHandler OpenLinearCurrentLoopParametersAdjustPanelEvent;
        public static void OpenLinearCurrentLoopParametersAdjustPanel(object sender) => OpenLinearCurrentLoopParametersAdjustPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenLinearDebuggingStepPanelEvent;
        public static void OpenLinearDebuggingStepPanel(object sender) => OpenLinearDebuggingStepPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenLinearPositionAndSpeedLoopParametersAdjustPanelEvent;
        public static void OpenLinearPositionAndSpeedLoopParametersAdjustPanel(object sender) => OpenLinearPositionAndSpeedLoopParametersAdjustPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenInertiaDetectionDialogEvent;
        public static void OpenInertiaDetectionDialog(object sender) => OpenInertiaDetectionDialogEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler<Motor> OpenInputReferencePanelEvent;
        public static void OpenInputReferencePanel(object sender, Motor motor = null) => OpenInputReferencePanelEvent?.Invoke(sender, motor);

        public static event EventHandler OpenJogDialogEvent;
        public static void OpenJogDialog(object sender) => OpenJogDialogEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenManualParametersTuningPanelEvent;
        public static void OpenManualParametersTuningPanel(object sender) => OpenManualParametersTuningPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenManualPanelEvent;
        public static void OpenManualPanel(object sender) => OpenManualPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler<Motor> OpenMechanicalFeaturesPanelEvent;
        /// <summary>
        /// Here motor is a required parameter, but it is still not checked, so a caller can pass
        /// null explicitly.
        /// </summary>
        public static void OpenMechanicalFeaturesPanel(object sender, Motor motor) => OpenMechanicalFeaturesPanelEvent?.Invoke(sender, motor);

        public static event EventHandler OpenOffsetAdjustmentDialogEvent;
        public static void OpenOffsetAdjustmentDialog(object sender) => OpenOffsetAdjustmentDialogEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenOscilloscopePanelEvent;
        public static void OpenOscilloscopePanel(object sender) => OpenOscilloscopePanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler<Motor> OpenParametersEditorPanelEvent;
        public static void OpenParametersEditorPanel(object sender, Motor motor = null) => OpenParametersEditorPanelEvent?.Invoke(sender, motor);

        public static event EventHandler OpenSearchPhaseOriginDialogEvent;
        public static void OpenSearchPhaseOriginDialog(object sender) => OpenSearchPhaseOriginDialogEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler OpenMonitorSettingPanelEvent;
        public static void OpenMonitorSettingPanel(object sender) => OpenMonitorSettingPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler RequestToCloseAllWindowsEvent;
        /// <summary>
        /// The caller's EventArgs is passed through untouched, including null, unlike most raise
        /// methods here, which send EventArgs.Empty.
        /// </summary>
        public static void RequestToCloseAllWindows(object sender, EventArgs e) => RequestToCloseAllWindowsEvent?.Invoke(sender, e);

        /// <summary>
        /// With several subscribers, Invoke on a Func returns only the last handler's result and
        /// discards the earlier ones.
        /// </summary>
        public static event Func<object, EventArgs, bool?> RequestToCloseAllWindowsWhenReconnectEvent;
        /// <summary>
        /// Returns null when no handler is attached, so callers can tell "nobody answered" apart
        /// from an explicit false.
        /// </summary>
        public static bool? RequestToCloseAllPanelsWhenReconnect(object sender, EventArgs e) => RequestToCloseAllWindowsWhenReconnectEvent?.Invoke(sender, e);

        public static event EventHandler CloseAllModalWindowEvent;
        /// <summary>
        /// Doubles as a query and a command, selected by whether e is null.
        /// </summary>
        public static bool CloseAllModalWindow(object sender, EventArgs e)
        {
            // With e null nothing is fired; the result only reports whether a handler is attached.
            // For example, with no subscribers CloseAllModalWindow(this, null) returns false, and
            // with one subscriber it returns true without calling it.
            if (e == null)
                return CloseAllModalWindowEvent != null;
            // Handlers always receive EventArgs.Empty rather than the caller's e.
            CloseAllModalWindowEvent?.Invoke(sender, EventArgs.Empty);
            // Returns true even when no handler was attached, so true here confirms only that the
            // request was made, not that anything closed.
            return true;
        }

        /// <summary>
        /// A payload-free signal for listeners to refresh their layout.
        /// </summary>
        public static event EventHandler UpdateLayoutEvent;
        public static void UpdateLayout(object sender) => UpdateLayoutEvent?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// The file path is forwarded unchanged; nothing here checks that it is non-empty or that
        /// the file exists.
        /// </summary>
        public static event EventHandler<string> OpenSavedLinesPanelEvent;
        public static void OpenSavedLinesPanel(object sender, string dataFilePath) => OpenSavedLinesPanelEvent?.Invoke(sender, dataFilePath);

        public static event EventHandler<string> OpenSavedLinesDataEvent;
        public static void OpenSavedLinesData(object sender, string dataFilePath) => OpenSavedLinesDataEvent?.Invoke(sender, dataFilePath);

        /// <summary>
        /// The bool carries the new visibility of the monitor dock panel.
        /// </summary>
        public static event EventHandler<bool> MonitorDockPanelIsVisibleChangedEvent;
        public static void MonitorDockPanelIsVisibleChanged(object sender, bool isVisible) => MonitorDockPanelIsVisibleChangedEvent?.Invoke(sender, isVisible);

        public static event Func<object, EventArgs, bool> GetIsAnyPanelsOpenedEvent;
        /// <summary>
        /// The event returns bool, but the method widens it to bool? so that a missing subscriber
        /// yields null. As with the other Func events, only the last subscriber's answer is
        /// returned.
        /// </summary>
        public static bool? GetIsAnyPanelsOpened(object sender, EventArgs e) => GetIsAnyPanelsOpenedEvent?.Invoke(sender, e);
        public static event EventHandler<bool> JogRunButtonClickStatusChangedEvent;
        /// <summary>
        /// Despite its name this method raises the event rather than handling it. The bool tells
        /// listeners whether alarm monitoring should be active.
        /// </summary>
        public static void JogRunButtonClickStatusChangedEventHandler(object sender, bool shouldMonitorAlarm) => JogRunButtonClickStatusChangedEvent?.Invoke(sender, shouldMonitorAlarm);
    }
}
