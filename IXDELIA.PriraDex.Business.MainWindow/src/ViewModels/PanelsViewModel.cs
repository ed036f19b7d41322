/*
 * Turns static events from Events into panel and window actions. The constructor subscribes
 * handlers that add docked panels to Model through AddPanel, open windows through
 * Methods.OpenWindow, or close panels. Closing goes through Events.ClosePanel, which this class
 * also handles in ClosePanel: it finds the entry by content type, motor and hash code, disposes
 * its IPanel data context and removes it from Model.Panels. CloseAllWindows needs that removal on
 * each call to finish its loop. Message boxes whose Tag is a fixed string are closed on servo
 * connection, on close-all requests and after CloseAllWindows.
 */
using IXDELIA.PriraDex.Business.AdvancedOperation.Views;
using IXDELIA.PriraDex.Business.Alarm.Views;
using IXDELIA.PriraDex.Business.ControlMode.Views;
using IXDELIA.PriraDex.Business.Device.Views;
using IXDELIA.PriraDex.Business.MainWindow.Models;
using IXDELIA.PriraDex.Business.Software;
using IXDELIA.PriraDex.Business.Di.Views;
using IXDELIA.PriraDex.Business.Do.Views;
using IXDELIA.PriraDex.Business.EncoderSetting.Views;
using IXDELIA.PriraDex.Business.Fft.Views;
using IXDELIA.PriraDex.Business.Homing.Views;
using IXDELIA.PriraDex.Business.Monitor.Views;
using IXDELIA.PriraDex.Business.Toolkit;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using System.Windows;
using IXDELIA.PriraDex.Business.MainWindow.Properties;
using IXDELIA.PriraDex.Business.Jog.Views;
using IXDELIA.PriraDex.Business.Software.Views;
using IXDELIA.PriraDex.Business.MechanicalFeatures.Views;
using IXDELIA.PriraDex.Business.Oscilloscope.Views;
using IXDELIA.PriraDex.Business.ParametersEditor.Views;
using NLog;
using System.Windows.Controls;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Business.InputReference.Views;
using IXDELIA.PriraDex.Business.LinearHoming.Views;
using IXDELIA.PriraDex.Business.LinearParametersSetting.Views;
using IXDELIA.PriraDex.Business.LinearEncoderFeedbackSetting.Views;
using IXDELIA.PriraDex.Business.LinearMagneticDetectionMethodSetting.Views;
using IXDELIA.PriraDex.Business.LinearLoadInertiaDetecting.Views;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Views;
using IXDELIA.PriraDex.Business.LinearDebuggingStep.Views;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Views;
using Events = IXDELIA.PriraDex.Global.Shared.Events;

namespace IXDELIA.PriraDex.Business.MainWindow.ViewModels
{
    public class PanelsViewModel
    {
        /// <summary>
        /// Static, so it is shared by every instance; only ClosePanel writes to it.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the Panels collection that every open, close and query handler in this class reads
        /// or changes.
        /// </summary>
        public PanelsModel Model { get; } = new PanelsModel();


        /// <summary>
        /// The handlers go onto static events and are never removed here, so Events keeps this
        /// instance alive. A second instance would run every handler once more per raised event.
        /// </summary>
        public PanelsViewModel()
        {
            Events.ClosePanelEvent += ClosePanel;

            Events.OpenInertiaDetectionDialogEvent += OpenInertiaDetectionDialog;
            Events.OpenOffsetAdjustmentDialogEvent += OpenOffsetAdjustmentPanelDialog;
            Events.OpenSearchPhaseOriginDialogEvent += OpenSearchPhaseOriginDialog;
            Events.OpenAboutDialogEvent += OpenAboutDialog;
            Events.OpenAdministratorValidationDialogEvent += OpenAdministratorValidationDialog;
            Events.OpenManualPanelEvent += OpenManualPanel;
            Events.OpenAlarmPanelEvent += OpenAlarmPanel;
            Events.OpenOscilloscopePanelEvent += OpenOscilloscopePanel;
       
            Events.OpenParametersEditorPanelEvent += OpenParametersEditorPanel;

            Events.OpenMonitorSettingPanelEvent += OpenMonitorSettingPanel;

            Events.OpenEncoderSettingPanelEvent += OpenEncoderSettingPanel;

            Events.OpenFftPanelEvent += OpenFftPanel;

            Events.OpenManualParametersTuningPanelEvent += OpenManualParametersTuningPanel;

            Events.OpenMechanicalFeaturesPanelEvent += OpenMechanicalFeaturesPanel;
        
            Events.OpenControlModePanelEvent += OpenControlModePanel;
            Events.OpenInputReferencePanelEvent += OpenInputReferencePanel;
       //直线电机
            Events.OpenHomingPanelEvent += OpenHomingPanel;
            Events.OpenLinearHomingPanelEvent += OpenLinearHomingPanel;
            Events.OpenLinearParametersSettingPanelEvent += OpenLinearParametersSettingPanel;
            Events.OpenLinearEncoderFeedbackSettingPanelEvent += OpenLinearEncoderFeedbackSettingPanel;
            Events.OpenLinearMagneticDetectionMethodSettingPanelEvent += OpenLinearMagneticDetectionMethodSettingPanel;
            Events.OpenLinearLoadInertiaDetectingPanelEvent += OpenLinearLoadInertiaDetectingPanel;
            Events.OpenLinearCurrentLoopParametersAdjustPanelEvent += OpenLinearCurrentLoopParametersAdjustPanel;
            Events.OpenLinearDebuggingStepPanelEvent += OpenLinearDebuggingStepPanel;
            Events.OpenLinearPositionAndSpeedLoopParametersAdjustPanelEvent += OpenLinearPositionAndSpeedLoopParametersAdjustPanel;
      
            Events.OpenDiPanelEvent += OpenDiPanel;
            Events.OpenDoPanelEvent += OpenDoPanel;

            Events.RequestToCloseAllWindowsEvent += RequestToCloseAllWindows;
            Events.RequestToCloseAllWindowsWhenReconnectEvent += RequestToCloseAllWindowsWhenReconnect;

            Events.OpenSavedLinesPanelEvent += OpenSavedLinesPanel;

            Events.OpenJogDialogEvent += OpenJogDialog;

            Events.ApplicationExitEvent += ApplicationExit;
            // Lets other code ask whether any panel is open without a reference to this class.
            Events.GetIsAnyPanelsOpenedEvent += Events_GetIsAnyPanelsOpenedEvent;

            // CloseMessageBox is static and gets two events. RequestToCloseAllWindowsEvent now has
            // two handlers, so tagged message boxes are closed on that request even when the user
            // cancels the panel prompt.
            Events.ServoConnectedEvent += CloseMessageBox;
            Events.RequestToCloseAllWindowsEvent += CloseMessageBox;

        }

        /// <summary>
        /// Returns true as soon as Model.Panels has one entry; the event arguments are ignored.
        /// </summary>
        private bool Events_GetIsAnyPanelsOpenedEvent(object arg1, EventArgs arg2)
        {
            return Model.Panels.Any();
        }

        private void OpenManualPanel(object sender, EventArgs e)
        {
            SoftwareModule.OpenHelpManual();
        }

        /// <summary>
        /// The handlers are async void, so the code raising the event does not wait for the window.
        /// An exception after the await is rethrown on the captured synchronization context, not to
        /// the raiser.
        /// </summary>
        private async void OpenAdministratorValidationDialog(object sender, EventArgs e)
        {
            await Methods.OpenWindow<AdministratorValidationDialog>();
        }

        private async void OpenAboutDialog(object sender, Motor motor)
        {
            await Methods.OpenWindow<AboutDialog>();
        }

        /// <summary>
        /// The dialog opens only when CheckManualTurningPanel returns true for MainDialog's type.
        /// </summary>
        private async void OpenJogDialog(object sender, EventArgs e)
        {
            if (Model.CheckManualTurningPanel(typeof(MainDialog)))
            {
                await Methods.OpenWindow<MainDialog>();
            }
        }

        private void ApplicationExit(object sender, EventArgs e)
        {
            CloseAllWindows();
        }

        /// <summary>
        /// The same string goes to AddPanel as savedLinesData and then to OpenSavedLinesData.
        /// Raising the data event after AddPanel returns means the new panel already exists when it
        /// fires.
        /// </summary>
        private void OpenSavedLinesPanel(object sender, string e)
        {
            Model.AddPanel<SavedLinesViewerPanel>(Resources.SavedLinesViewer, savedLinesData: e);
            Events.OpenSavedLinesData(this, e);
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so with no panels open no prompt is shown and nothing is
        /// closed. With panels open, OK closes them all and Cancel leaves them.
        /// </summary>
        private void RequestToCloseAllWindows(object sender, EventArgs e)
        {
            if (Model.Panels.Any() && MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning, Resources.CloseAllPanelsTip, "PriraDex V3"))
            {
                CloseAllWindows();
            }
        }

        /// <summary>
        /// Returns true when nothing needed closing or the user confirmed, and false on Cancel.
        /// With panels open the || skips the first CloseAllModalWindow call and goes straight to
        /// the prompt. With no panels, that call, passed null arguments, decides: if it returns
        /// false, the method returns true without a prompt.
        /// </summary>
        private bool? RequestToCloseAllWindowsWhenReconnect(object sender, EventArgs e)
        {
            if (Model.Panels.Any() || Events.CloseAllModalWindow(this, null))
            {
                if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning, Resources.ReconnectCloseAllPanelsTip, "PriraDex V3"))
                {
                    CloseAllWindows();
                    // Runs after the docked panels are gone and passes EventArgs.Empty, unlike the
                    // null passed in the check above.
                    Events.CloseAllModalWindow(this, EventArgs.Empty);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 关闭所有窗口
        /// </summary>
        private void CloseAllWindows()
        {
            // The first entry is read again on each pass instead of iterating, because ClosePanel
            // removes entries from this same collection. The loop ends only if each
            // Events.ClosePanel call leads to a removal.
            while (Model.Panels.Count > 0)
            {
                var panel = Model.Panels.FirstOrDefault();
                // The null-conditional accesses cover a null entry; its description then has a
                // null type and motor and hash code 0.
                var hashCode = panel?.HashCode ?? 0;
                Events.ClosePanel(this, new PanelDescription() { ViewType = panel?.Content?.GetType(), Motor = panel?.Motor, HashCode = hashCode });
            }
            // Runs after the loop, so tagged message boxes close only once all panels are gone.
            CloseMessageBox(null, null);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the body synchronously on the UI thread, so callers on any thread
        /// can use it. Any exception is discarded, for example when Application.Current is null.
        /// </summary>
        private static void CloseMessageBox(object sender, EventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    List<Window> WindowList = new List<Window>();
                    foreach (var item in Application.Current.Windows)
                    {
                        if (item is Window win)
                        {
                            // Matches only windows whose Tag equals the fixed string; a null Tag
                            // yields false through the ?? operator.
                            if (win.Tag?.Equals("PriraDexV3Tag") ?? false)
                            {
                                WindowList.Add(win);
                            }

                        }
                    }
                    // Matching windows are gathered first and closed in a second pass, so no
                    // window closes while Application.Current.Windows is being enumerated.
                    foreach (var item in WindowList)
                    {
                        item.Close();
                    }
                }));
            }
            catch { }

        }

        /// <summary>
        /// Closes one panel. A match needs the same content type, a Motor equal under ==, and the
        /// same HashCode. If nothing matches, the method does nothing.
        /// </summary>
        private void ClosePanel(object sender, PanelDescription e)
        {
            try
            {
                var index = -1;
                for (int i = 0; i < Model.Panels.Count; ++i)
                {
                    // The loop does not break, so if several entries match, the last index wins
                    // and only that one is removed.
                    if (Model.Panels[i].Content?.GetType() == e.ViewType && Model.Panels[i].Motor == e.Motor && Model.Panels[i].HashCode == e.HashCode)
                    {
                        index = i;
                    }
                }
                if (index > -1)
                {

                    // The finally removes the entry even when Dispose throws. That exception then
                    // reaches the outer catch, is logged, and the garbage collection below is
                    // skipped.
                    try
                    {
                        // Only content that is a UserControl whose DataContext implements IPanel
                        // is disposed; any other content is removed without disposal.
                        if (Model.Panels[index].Content is UserControl vm)
                        {
                            if (vm.DataContext is IPanel panel)
                            {
                                panel?.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        Model.Panels.RemoveAt(index);
                    }

                    // A full collection is forced after each removal, so CloseAllWindows triggers
                    // one per open panel.
                    GC.Collect();
                    GC.WaitForFullGCComplete();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the view type and not rethrown, so event raisers
                // and CloseAllWindows carry on.
                Logger.Error(ex, $"Close Panel {e.ViewType} failed.");
            }
        }


        /// <summary>
        /// Each Open…Panel handler passes AddPanel the view type, a title from Resources, an icon
        /// loaded by pack URI from the Toolkit assembly, and a motor. The alarm panel is opened
        /// with no motor.
        /// </summary>
        private void OpenAlarmPanel(object sender, object e)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.Alarm.Views.MainPanel>(Resources.Alarm, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Alarm.png")), motor: null);
        }

        /// <summary>
        /// Handlers whose event carries a Motor pass it to AddPanel, so the panel is tied to that
        /// motor and ClosePanel must match the same motor.
        /// </summary>
        private void OpenControlModePanel(object sender, Motor motor)
        {
                Model.AddPanel<IXDELIA.PriraDex.Business.ControlMode.Views.MainPanel>(Resources.ControlModelSelect, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ControlMode.png")), motor: motor);
        }

        private void OpenDiPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.Di.Views.MainPanel>(Resources.Di, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Di.png")), motor: motor);
        }

        private void OpenDoPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.Do.Views.MainPanel>(Resources.Do, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Do.png")), motor: motor);
        }

        private void OpenEncoderSettingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.EncoderSetting.Views.MainPanel>(Resources.EncoderSetting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/EncoderSetting.png")), motor: motor);
        }

        private void OpenFftPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.Fft.Views.MainPanel>(Resources.Fft, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Fft.png")), motor: motor);
        }

        private void OpenHomingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.Homing.Views.MainPanel>(Resources.Home, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Homing.png")), motor: motor);
        }

        /// <summary>
        /// Reuses the rotary homing icon; only the view type and title differ from OpenHomingPanel.
        /// </summary>
        private void OpenLinearHomingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearHoming.Views.MainPanel>(Resources.LHome, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Homing.png")), motor: motor);
        }

        private void OpenLinearParametersSettingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearParametersSetting.Views.MainPanel>(Resources.LinearParametersSetting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ParametersEditor.png")), motor: motor);
        }

        private void OpenLinearEncoderFeedbackSettingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearEncoderFeedbackSetting.Views.MainPanel>(Resources.LinearEncoderFeedbackSetting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ParametersEditor.png")), motor: motor);
        }

        private void OpenLinearMagneticDetectionMethodSettingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearMagneticDetectionMethodSetting.Views.MainPanel>(Resources.LinearMagneticDetectionMethodSetting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ParametersEditor.png")), motor: motor);
        }
        private void OpenLinearLoadInertiaDetectingPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearLoadInertiaDetecting.Views.MainPanel>(Resources.LinearLoadInertiaDetecting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ParametersEditor.png")), motor: motor);
        }

        /// <summary>
        /// The event argument is ignored and motor is null, so this panel is tied to no motor.
        /// </summary>
        private void OpenLinearCurrentLoopParametersAdjustPanel(object sender, object e)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Views.MainPanel>(Resources.LinearCurrentLoopParametersAdjust, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ManualParametersTuning.png")), motor: null);
        }

        private void OpenLinearDebuggingStepPanel(object sender, object e)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearDebuggingStep.Views.MainPanel>(Resources.LinearDebuggingStep, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ParametersEditor.png")), motor: null);
        }

        private void OpenLinearPositionAndSpeedLoopParametersAdjustPanel(object sender, object e)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Views.MainPanel>(Resources.LinearPositionAndSpeedLoopParametersAdjust, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ManualParametersTuning.png")), motor: null);
        }

        private void OpenInputReferencePanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.InputReference.Views.MainPanel>(Resources.InputReferenceSetting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/InputSetting.png")), motor: motor);
        }
        /// <summary>
        /// Like the other object-argument handlers, it opens the panel with a null motor regardless
        /// of what the event carries.
        /// </summary>
        private void OpenManualParametersTuningPanel(object sender, object e)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.ManualParametersTuning.Views.MainPanel>(Resources.ManualParametersTuning, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ManualParametersTuning.png")), motor: null);
        }
        private void OpenMechanicalFeaturesPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.MechanicalFeatures.Views.MainPanel>(Resources.MechanicalFeaturesAnalyzation, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/MechanicalFeatures.png")), motor: motor);
        }

        private void OpenOscilloscopePanel(object sender,object e)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.Oscilloscope.Views.MainPanel>(Resources.Oscilloscope, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/Oscilloscope.png")), motor: null);
        }

        private void OpenParametersEditorPanel(object sender, Motor motor)
        {
            Model.AddPanel<IXDELIA.PriraDex.Business.ParametersEditor.Views.MainPanel>(Resources.ParametersEditor, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/ParametersEditor.png")), motor: motor);
        }

        private void OpenMonitorSettingPanel(object sender, object e)
        {
            Model.AddPanel<SettingPanel>(Resources.MonitorSetting, image: new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Business.Toolkit;component/Resources/Images/MonitorSetting.png")), motor: null);
        }

        /// <summary>
        /// Unlike the inertia and phase-origin dialogs, this one opens without a
        /// CheckManualTurningPanel check.
        /// </summary>
        private async void OpenOffsetAdjustmentPanelDialog(object sender, object e)
        {
            await Methods.OpenWindow<AdjustReferenceOffsetDialog>();
        }

        /// <summary>
        /// The dialog opens only when CheckManualTurningPanel accepts
        /// StaticInertiaDetectionDialog's type.
        /// </summary>
        private async void OpenInertiaDetectionDialog(object sender, object e)
        {
            if (Model.CheckManualTurningPanel(typeof(StaticInertiaDetectionDialog)))
            {
                await Methods.OpenWindow<StaticInertiaDetectionDialog>();
            }
        }

        /// <summary>
        /// Follows the same CheckManualTurningPanel gate as the inertia dialog, keyed by
        /// SearchPhaseOriginDialog's type.
        /// </summary>
        private async void OpenSearchPhaseOriginDialog(object sender, object e)
        {
            if (Model.CheckManualTurningPanel(typeof(SearchPhaseOriginDialog)))
            {
                await Methods.OpenWindow<SearchPhaseOriginDialog>();
            }
        }
    }
}
