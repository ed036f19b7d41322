/*
 * Code-behind for the FFT panel, which shows an OxyPlot chart, saves it as a PNG file or copies it
 * to the clipboard, and passes a motor to its view model. The view model comes from the
 * DataContext. Its OnLoaded runs only after the control is built and SetMotor has supplied a
 * motor. Axis styling is applied on Loaded, and tooltips follow a check box.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.Fft.Properties;
using IXDELIA.PriraDex.Business.Fft.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using Microsoft.Win32;
using LineStyle = OxyPlot.LineStyle;

namespace IXDELIA.PriraDex.Business.Fft.Views
{
    /// <summary>
    /// MainPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MainPanel : UserControl, IMultiAxisPanelView
    {
        private Global.Shared.Models.Motor _motor;
        private bool _isCompenentReady;
        private bool _isMotorReady;
        private IPanel _viewModel;

        public MainPanel()
        {
            InitializeComponent();
            Plot.ActualController.Modify();
            // Applies the check box's initial state to the plot controller; the handler ignores
            // its arguments, so nulls are fine.
            OnShowTooltipCheckChanged(null, null);

            // Needs the DataContext to implement IPanel; otherwise _viewModel is null and OnLoaded
            // cannot be called once a motor arrives.
            _viewModel = DataContext as IPanel;
            _isCompenentReady = true;

            // The motor flag is still false here, so this does nothing yet; SetMotor triggers the
            // call later.
            SetViewModelMotor();
            Loaded += MainPanel_Loaded;
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Styles every axis with extra-bold (OpenType weight 800) 13-point text, solid axis
            // lines and dark grey major grid lines.
            Plot.Axes.ForEach(a =>
            {
                a.FontWeight = a.TitleFontWeight = FontWeight.FromOpenTypeWeight(800);
                a.FontSize = a.TitleFontSize = 13;
                a.AxislineStyle = LineStyle.Solid;
                a.MajorGridlineColor = System.Windows.Media.Color.FromRgb(40, 40, 40);
            });

            Plot.InvalidatePlot();
            InvalidateVisual();
            UpdateLayout();
        }

        /// <summary>
        /// Shared by the constructor and SetMotor: OnLoaded runs only when both flags are true, and
        /// again on each later SetMotor call.
        /// </summary>
        private void SetViewModelMotor()
        {
            if (_isCompenentReady && _isMotorReady)
            {
                _viewModel.OnLoaded(_motor);
            }
        }

        private void SaveSnapshotButton_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The button's Tag should hold the visible curve points, and a missing or empty
                // collection stops the save with a warning. A sender that is not a Button skips
                // this check.
                var visibleCurveCollection =
                    button.Tag as ObservableCollection<OxyPlot.DataPoint>;
                if (visibleCurveCollection == null || visibleCurveCollection.Count == 0)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Properties.Resources.NoImageToBeSaved,
                        Properties.Resources.FFT);
                    return;
                }
            }

            // These names form the default file name; they are null if the DataContext is not a
            // MainPanelViewModel.
            var motorName = (DataContext as MainPanelViewModel)?.Model.MotorName;
            var servoName = (DataContext as MainPanelViewModel)?.Model.ServoName;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Image Files|*.png|All Files|*.*";
            saveFileDialog.FileName =
                Methods.GenerateDefaultDataFileName(Properties.Resources.FFTImage, motorName, servoName);
            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true saves the file.
            if (result.HasValue && result.Value)
            {
                Methods.SaveControlSnapShotToImage(PlotContainer, saveFileDialog.FileName);
            }
        }

        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            if (ShowTooltipCheckBox.IsChecked == true)
            {
                Plot.ActualController.BindMouseEnterEvent();
            }
            else
            {
                Plot.ActualController.UnbindMouseEnterEvent();
            }
        }

        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Tab moves focus forward, or back when Shift alone is held. Marking the
            // event handled stops the grid's own key handling. Ctrl+Shift+Tab is not exactly
            // Shift, so it moves forward.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                    e.Handled = true;
                }
                else
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                    e.Handled = true;
                }
            }
        }

        public void SetMotor(Motor motor)
        {
            // Sets the flag before the gate check so the view model receives this motor.
            _isMotorReady = true;
            _motor = motor;
            SetViewModelMotor();
        }

        private void SaveSnapshotToClipboard_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var visibleCurveCollection =
                    button.Tag as ObservableCollection<OxyPlot.DataPoint>;
                if (visibleCurveCollection == null || visibleCurveCollection.Count == 0)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Properties.Resources.NoImageToBeSaved,
                        Properties.Resources.FFT);
                    return;
                }
            }

            // Uses the same empty-curve guard as the file save, then puts a rendered bitmap of
            // PlotContainer on the clipboard.
            Clipboard.SetImage(Methods.GetRenderTargetBitmap(PlotContainer));
        }
    }
}
