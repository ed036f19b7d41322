/*
 * Code-behind for a mechanical-features view with two plots and a property grid. The constructor
 * takes the view model from the DataContext that the XAML creates and refreshes the grid whenever
 * the view model reports a property change or asks for a grid update. Mouse-enter handling starts
 * unbound on both plots, and a checkbox binds or unbinds both together. Snapshot buttons export
 * the plot container to a PNG or the clipboard unless the gain and phase point sets are both
 * empty. Enter or Tab moves focus out of the grid, and a preview handler can block presses on the
 * servo-on switch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Prism.Interactivity.InteractionRequest;
using Xceed.Wpf.Toolkit.PropertyGrid;
using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures;

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// MechanicalFeaturesAnalyse.xaml 的交互逻辑
    /// </summary>
    public partial class MechanicalFeaturesAnalyse : UserControl
    {
        private MechanicalFeaturesAnalyseViewModel _viewModel;
        private ILocalizationManager _localizationManager;

        public MechanicalFeaturesAnalyse(ILocalizationManager localizationManager)
        {
            InitializeComponent();
            // The XAML must have set a MechanicalFeaturesAnalyseViewModel as DataContext, because
            // the subscriptions that follow dereference it.
            _viewModel = DataContext as MechanicalFeaturesAnalyseViewModel;
            _viewModel.OnPropertyChanged += _viewModel_OnPropertyChanged;
            _viewModel.UpdateProGridEvent += _viewModel_UpdateProGridEvent;  
            _localizationManager = localizationManager;
            Plot1.ActualController.Modify();
            Plot2.ActualController.Modify();

            // Both plots start with mouse-enter handling unbound, and this changes only when the
            // checkbox is clicked.
            SwitchPlotEnterEventBind(false);

        }

        private void _viewModel_UpdateProGridEvent(object sender, EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }



        private void _viewModel_OnPropertyChanged()
        {
            PropertyGrid.UpdateProperties();
        }
        private void ShowTooltipCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // A sender that is not a CheckBox gives null, which unbinds just as an unchecked box
            // does.
            bool? isChecked = (sender as CheckBox)?.IsChecked;
            SwitchPlotEnterEventBind(isChecked);
        }

        private void SwitchPlotEnterEventBind(bool? isBind)
        {

            //binding enter event to the controller
            if (isBind == true)
            {
                this.Plot1.ActualController.BindMouseEnterEvent();
                this.Plot2.ActualController.BindMouseEnterEvent();
            }
            else
            {
                this.Plot1.ActualController.UnbindMouseEnterEvent();
                this.Plot2.ActualController.UnbindMouseEnterEvent();

            }

        }

        private void SaveSnapshotButton_OnClick(object sender, RoutedEventArgs e)
        {
            //当速度增益或相角均无数据，勿保存
            if (!_viewModel.Model.GainPoints.Any() && !_viewModel.Model.PhasePoints.Any())
            {
                _viewModel.InteractionRequest.Raise(
                        new Notification { Title = _viewModel.Title, Content = _localizationManager.GetString("NoImageToBeSaved") });
                return;
            }
            string motorName = (DataContext as MechanicalFeaturesAnalyseViewModel)?.Model.MotorName;
            string servoName = (DataContext as MechanicalFeaturesAnalyseViewModel)?.Model.ServoName;
            var savefile = new SaveFileDialog
            {
                Filter = "Image Files|*.png|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(Properties.Resources.MechanicalFeaturesImage,motorName,servoName)
            };

            if (savefile.ShowDialog() == true)
            {
                this.PlotContainer.SaveControlSnapShotToImage(savefile.FileName);
            }
        }

        private void SaveSnapshotToClipboard_OnClick(object sender, RoutedEventArgs e)
        {
            //当速度增益或相角均无数据，勿保存
            if (!_viewModel.Model.GainPoints.Any() && !_viewModel.Model.PhasePoints.Any())
            {
                _viewModel.InteractionRequest.Raise(
                        new Notification { Title = _viewModel.Title, Content = _localizationManager.GetString("NoImageToBeSaved") });
                return;
            }
            Clipboard.SetImage(this.PlotContainer.GetRenderTargetBitmap());
        }
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //当在属性框内按下enter 或 tab键, 焦点切换至下一控件中
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Only Shift on its own moves focus back, and any other modifier mix moves
                // forward; handling the key stops the editor from taking it.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                    e.Handled = true;
                    return;
                }

                var tRequest1 = new TraversalRequest(FocusNavigationDirection.Next);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest1);

                e.Handled = true;
            }
        }

        private void ToggleServoOnSwitch_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event stops the press from reaching the switch. It is blocked
            // only when the DataContext implements INeedServoON and reports that toggling is not
            // allowed. A DataContext without that interface gives null, which is not false, so the
            // press goes through.
            e.Handled = (this.DataContext as INeedServoON)?.CanToggleServoONStatus() == false;
        }
    }
}
