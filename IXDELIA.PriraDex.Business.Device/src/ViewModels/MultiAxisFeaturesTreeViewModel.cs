/*
 * Turns double-clicks on items of the multi-axis feature tree into requests to open panels. Each
 * command is a RelayCommand whose handler raises a matching Events.Open…Panel call, with this view
 * model as sender. Most handlers also pass the command parameter cast to Motor, so the panel knows
 * which axis it is for. Three linear handlers and the manual tuning handler pass no motor. The
 * class subscribes to no events and does not implement IViewModel, so it has nothing to detach.
 */
using IXDELIA.PriraDex.Business.Device.Models;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Business.Device.ViewModels
{
    public class MultiAxisFeaturesTreeViewModel
    {
        /// <summary>
        /// Tree data for the view; created once and never replaced, so bindings to it stay valid.
        /// </summary>
        public MultiAxisFeaturesTreeModel MultiAxisFeaturesTreeModel { get; } = new MultiAxisFeaturesTreeModel();

        #region 命令
        /// <summary>
        /// This property name has no TreeViewItem part, unlike the rest, so bindings must use it
        /// exactly as written.
        /// </summary>
        public ICommand ParametersEditorOnMouseDoubleClickCommand { get; }
        public ICommand EncoderSettingTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand ControlModeSelectTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand InputReferenceSettingTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand HomeTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearHomeTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearParametersSettingTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearEncoderFeedbackSettingTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearMagneticDetectionMethodSettingTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearLoadInertiaDetectingTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearCurrentLoopParametersAdjustTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearDebuggingStepTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand LinearPositionAndSpeedLoopParametersAdjustTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand FftTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand ManualParametersTuningTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand MechanicalFeaturesTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand DiTreeViewItemOnMouseDoubleClickCommand { get; }
        public ICommand DoTreeViewItemOnMouseDoubleClickCommand { get; }
        #endregion

        #region 构造函数
        /// <summary>
        /// Each command wraps one private handler below; the value bound as command parameter
        /// reaches that handler unchanged.
        /// </summary>
        public MultiAxisFeaturesTreeViewModel()
        {
            ParametersEditorOnMouseDoubleClickCommand = new RelayCommand(ParametersEditorTreeViewItemOnMouseDoubleClick);
            EncoderSettingTreeViewItemOnMouseDoubleClickCommand =
                new RelayCommand(EncoderSettingTreeViewItemOnMouseDoubleClick);
            ControlModeSelectTreeViewItemOnMouseDoubleClickCommand =
                new RelayCommand(ControlModeSelectTreeViewItemOnMouseDoubleClick);
            InputReferenceSettingTreeViewItemOnMouseDoubleClickCommand =
                new RelayCommand(InputReferenceSettingTreeViewItemOnMouseDoubleClick);
            HomeTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(HomeTreeViewItemOnMouseDoubleClick);
            LinearHomeTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearHomeTreeViewItemOnMouseDoubleClick);
            // Linear items follow; their commands are built the same way as the rotary ones.
            LinearParametersSettingTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearParametersSettingTreeViewItemOnMouseDoubleClick);

            LinearEncoderFeedbackSettingTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearEncoderFeedbackSettingTreeViewItemOnMouseDoubleClick);
            LinearMagneticDetectionMethodSettingTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearMagneticDetectionMethodSettingTreeViewItemOnMouseDoubleClick);
            LinearLoadInertiaDetectingTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearLoadInertiaDetectingTreeViewItemOnMouseDoubleClick);
            LinearCurrentLoopParametersAdjustTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearCurrentLoopParametersAdjustTreeViewItemOnMouseDoubleClick);
            LinearDebuggingStepTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearDebuggingStepTreeViewItemOnMouseDoubleClick);
            LinearPositionAndSpeedLoopParametersAdjustTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(LinearPositionAndSpeedLoopParametersAdjustTreeViewItemOnMouseDoubleClick);
            FftTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(FftTreeViewItemOnMouseDoubleClick);
            ManualParametersTuningTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(ManualParametersTuningTreeViewItemOnMouseDoubleClick);
            MechanicalFeaturesTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(MechanicalFeaturesTreeViewItemOnMouseDoubleClick);
            DiTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(DiTreeViewItemOnMouseDoubleClick);
            DoTreeViewItemOnMouseDoubleClickCommand = new RelayCommand(DoTreeViewItemOnMouseDoubleClick);
        }
        #endregion



        #region 方法
        /// <summary>
        /// parameter as Motor gives null when the parameter is missing or is not a Motor, and null
        /// is then passed on to the panel event.
        /// </summary>
        private void ParametersEditorTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenParametersEditorPanel(this, parameter as Motor);
        }

        private void EncoderSettingTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenEncoderSettingPanel(this, parameter as Motor);
        }

        private void ControlModeSelectTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenControlModePanel(this, parameter as Motor);
        }

        private void InputReferenceSettingTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenInputReferencePanel(this, parameter as Motor);
        }

        private void HomeTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenHomingPanel(this, parameter as Motor);
        }

        /// <summary>
        /// Opens the linear homing panel, not the one raised by HomeTreeViewItemOnMouseDoubleClick;
        /// both send the selected motor.
        /// </summary>
        private void LinearHomeTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearHomingPanel(this, parameter as Motor);
        }
        private void LinearParametersSettingTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearParametersSettingPanel(this, parameter as Motor);
        }

        private void LinearEncoderFeedbackSettingTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearEncoderFeedbackSettingPanel(this, parameter as Motor);
        }

        private void LinearMagneticDetectionMethodSettingTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearMagneticDetectionMethodSettingPanel(this, parameter as Motor);
        }

        private void LinearLoadInertiaDetectingTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearLoadInertiaDetectingPanel(this, parameter as Motor);
        }

        /// <summary>
        /// The command parameter is ignored and no motor is passed, so the panel has to find its
        /// target without one.
        /// </summary>
        private void LinearCurrentLoopParametersAdjustTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearCurrentLoopParametersAdjustPanel(this);
        }

        /// <summary>
        /// Like the current loop handler, this passes only the sender and drops the parameter.
        /// </summary>
        private void LinearDebuggingStepTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearDebuggingStepPanel(this);
        }

        /// <summary>
        /// Also passes no motor; the parameter is dropped.
        /// </summary>
        private void LinearPositionAndSpeedLoopParametersAdjustTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenLinearPositionAndSpeedLoopParametersAdjustPanel(this);
        }

        /// <summary>
        /// Passes the selected motor, like most handlers here.
        /// </summary>
        private void FftTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenFftPanel(this, parameter as Motor);
        }

        /// <summary>
        /// The fourth handler that drops the parameter; every other handler in this class forwards
        /// a Motor.
        /// </summary>
        private void ManualParametersTuningTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenManualParametersTuningPanel(this);
        }

        private void MechanicalFeaturesTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenMechanicalFeaturesPanel(this, parameter as Motor);
        }

        /// <summary>
        /// The digital input and output panels below both receive the motor taken from the clicked
        /// tree item.
        /// </summary>
        private void DiTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenDiPanel(this, parameter as Motor);
        }

        private void DoTreeViewItemOnMouseDoubleClick(object parameter)
        {
            Events.OpenDoPanel(this, parameter as Motor);
        }
        #endregion
    }
}
