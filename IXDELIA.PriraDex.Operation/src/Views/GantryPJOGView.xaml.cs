/*
 * Code-behind for the gantry JOG view: it disables interaction on both plots and lets the servo
 * toggle ask the view model whether switching is allowed.
 */
using System.Windows.Controls;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Operation.ViewModels;

namespace IXDELIA.PriraDex.Operation.Views
{
    /// <summary>
    /// GantryPJOGView.xaml 的交互逻辑
    /// </summary>
    public partial class GantryPJOGView
    {
        public GantryPJOGView()
        {
            InitializeComponent();
            forwardPlot.ActualController.UnbindAll();
            backwardPlot.ActualController.UnbindAll();
        }
        private bool? ServoRunCtrl_OnToggleSwitchMouseDownProxyEvent()
        {
            // Null when the DataContext lacks INeedServoON.
            return (DataContext as INeedServoON)?.CanToggleServoONStatus();
        }
    }
}
