/*
 * Code-behind for the programming JOG view, matching the gantry view: plot input is disabled and
 * the servo toggle defers to INeedServoON on the DataContext.
 */
using System.Windows.Controls;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Operation.ViewModels;

namespace IXDELIA.PriraDex.Operation.Views
{
    /// <summary>
    /// ProgrammingJOGView.xaml 的交互逻辑
    /// </summary>
    public partial class ProgrammingJOGView : UserControl
    {
        public ProgrammingJOGView()
        {
            InitializeComponent();
            // UnbindAll clears every gesture binding of the plot controller.
            forwardPlot.ActualController.UnbindAll();
            backwardPlot.ActualController.UnbindAll();
        }

        private bool? ServoRunCtrl_OnToggleSwitchMouseDownProxyEvent()
        {
            return (DataContext as INeedServoON)?.CanToggleServoONStatus();
        }
    }
}
