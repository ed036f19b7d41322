/*
 * Code-behind for a plot panel that reads its view model from DataContext right after
 * InitializeComponent. It schedules the view model's OnLoaded at input priority and refreshes the
 * property grid whenever the model raises PropertyGridPropertiesChanged. Checkbox handlers switch
 * the plot controller's mouse bindings for tooltips and a ruler, and toggle square markers on line
 * series. The property grid's key handler makes Return and Tab move focus.
 */
using IXDELIA.PriraDex.Business.Oscilloscope.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using UIElement = System.Windows.UIElement;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Views
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl
    {
        private readonly MainPanelViewModel _viewModel;
        public MainPanel()
        {
            InitializeComponent();

            // DataContext must already hold a MainPanelViewModel here; otherwise _viewModel stays
            // null, none of the view-model wiring below runs, and the ruler handler needs it
            // non-null.
            _viewModel = DataContext as MainPanelViewModel;
            if (_viewModel != null)
            {
                // Queued on the dispatcher at Input priority, so OnLoaded runs after the
                // constructor has returned rather than inside it.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action) delegate
                {
                    _viewModel.OnLoaded(null);
                });

                Plot.ActualController.Modify();
                _viewModel.Model.PropertyGridPropertiesChanged += ModelPropertyGridPropertiesChanged;
            }

            // With a null sender the check below is false, so the mouse-enter binding is always
            // removed at startup, whatever the checkbox's initial state.
            OnShowTooltipCheckChanged(null, null);

            Loaded += MainPanel_Loaded;
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces a redraw and a layout pass once the control is in the visual tree.
            InvalidateVisual();
            UpdateLayout();
        }

        private void ModelPropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            this.PropertyGrid.UpdateProperties();
        }


        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box or a non-CheckBox sender
            // counts as unchecked.
            if ((sender as CheckBox)?.IsChecked == true)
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
            if ((sender as CheckBox)?.IsChecked == true)
            {
                foreach (var item in Plot.Model.Series)
                {
                    if (item is LineSeries lineSerieItem)
                    {
                        lineSerieItem.MarkerType = MarkerType.Square;
                        // The marker fill takes the series' current Color, so markers match their
                        // line.
                        lineSerieItem.MarkerFill = lineSerieItem.Color;
                    }
                }
            }
            else
            {
                foreach (var item in Plot.Model.Series)
                {
                    if (item is LineSeries lineSerieItem)
                    {
                        // Only the marker type is reset; MarkerFill keeps the last color assigned.
                        lineSerieItem.MarkerType = MarkerType.None;
                    }
                }
            }

            // Changed series properties are not shown until the plot is invalidated.
            this.Plot.InvalidatePlot();
        }

        private void OnEnableRulerCheckChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox)?.IsChecked == true)
            {
                this.RulerChannelComboBox.Visibility = Visibility.Visible;
                // Passes the view model's Model to the ruler binding, which relies on _viewModel
                // being set.
                Plot.ActualController.BindLeftMouseDownEventToRuler(this._viewModel.Model);
            }
            else
            {
                this.RulerChannelComboBox.Visibility = Visibility.Collapsed;
                Plot.ActualController.BindLeftMouseDownEventToDrag();
                // Removes every annotation from the plot model, not just ones added through the
                // ruler.
                Plot.ActualModel.Annotations.Clear();
                Plot.InvalidatePlot();
            }
        }

        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Modifiers must equal exactly Shift; Shift combined with Ctrl or Alt takes the
                // Next branch.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    // Marking the event handled keeps the key from reaching the grid's own
                    // handling.
                    e.Handled = true;
                }
                else
                {
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                }
            }
        }
    }
}
