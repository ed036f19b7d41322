/*
 * Code-behind for an oscilloscope view that maps checkbox toggles onto plot-controller bindings
 * from an OxyPlot extension class. The view model is taken from DataContext right after
 * InitializeComponent, so it must already be set by the XAML. When it is found, the controller is
 * modified and the model's property-change event refreshes the PropertyGrid. Checkboxes toggle
 * hover tooltips, point markers and a ruler mode, and Enter or Tab in the property grid moves
 * focus.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Monitor.ViewModels;
using System;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;
using UIElement = System.Windows.UIElement;

namespace IXDELIA.PriraDex.Monitor.Views
{
    /// <summary>
    /// TraceOscilloscope.xaml 的交互逻辑
    /// </summary>
    public partial class TraceOscilloscope : UserControl
    {
        /// <summary>
        /// Stays null if DataContext is not a TraceOscilloscopeViewModel when the constructor runs.
        /// </summary>
        private readonly TraceOscilloscopeViewModel _viewModel;
        public TraceOscilloscope()
        {
            InitializeComponent();
            // Only a DataContext set during InitializeComponent is seen; one assigned later is not
            // picked up.
            if (this.DataContext is TraceOscilloscopeViewModel viewModel)
            {
                _viewModel = viewModel;
                this.Plot.ActualController.Modify();
                _viewModel.Model.PropertyGridPropertiesChanged += ModelPropertyGridPropertiesChanged;
            }
            // With a null sender the checkbox test fails, so tooltips start unbound.
            OnShowTooltipCheckChanged(null,null);
            Loaded += MainPanel_Loaded;
        }
        /// <summary>
        /// Forces a redraw and layout pass once the control is loaded.
        /// </summary>
        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
            UpdateLayout();
        }
        private void ModelPropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            //强制PropertyGrid更新下所有属性值
            PropertyGrid.UpdateProperties();
        }

        /// <summary>
        /// Anything other than a checked CheckBox, including a null sender, unbinds the tooltip
        /// handler.
        /// </summary>
        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.IsChecked==true)
            {
                Plot.ActualController.BindMouseEnterEvent();
            }
            else
            {
                Plot.ActualController.UnbindMouseEnterEvent();
            }
        }
        private void OnShowDataPointCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.IsChecked == true)
            {
                // Update diagram 
                foreach (var s in Plot.Model.Series)
                {
                    if (s is LineSeries series)
                    {
                        series.MarkerType = MarkerType.Circle;
                        // Markers are filled with the series' own line color.
                        series.MarkerFill = series.Color;
                    }
                }
            }
            else
            {
                foreach (var s in Plot.Model.Series)
                {
                    if (s is LineSeries series)
                    {
                        series.MarkerType = MarkerType.None;
                    }
                }
            }
            Plot.InvalidatePlot(true);
        }
        /// <summary>
        /// Ruler mode binds left-click to the ruler and shows the channel selector; turning it off
        /// restores left-drag.
        /// </summary>
        private void OnEnableRulerCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.IsChecked == true)
            {
                RulerChannelComboBox.Visibility = Visibility.Visible;
                Plot.ActualController.BindLeftMouseDownEventToRuler(_viewModel.Model);
            }
            else
            {
                RulerChannelComboBox.Visibility = Visibility.Collapsed;
                Plot.ActualController.BindLeftMouseDownEventToDrag();
                // Removes every annotation on the model, not only those placed by the ruler.
                Plot.ActualModel.Annotations.Clear();
                Plot.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Enter and Tab both move focus, and Handled keeps the grid from processing the key
        /// itself.
        /// </summary>
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Only Shift alone reverses the direction; Shift combined with another modifier
                // moves focus forward.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var tr = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tr);
                    e.Handled = true;
                }
                else
                {
                    var tr = new TraversalRequest(FocusNavigationDirection.Next);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tr);
                    e.Handled = true;
                }
            }
        }
    }
}
