/*
 * Code-behind for a WPF panel that hosts an OxyPlot chart and a property grid, driven by a
 * MainPanelViewModel read from DataContext right after InitializeComponent. The constructor queues
 * the view model's OnLoaded call, adjusts the plot controller, and subscribes to the model's
 * property-grid change event so the grid refreshes when the model signals. Checkbox handlers
 * switch mouse-enter binding and data-point markers on the chart. A key handler turns Return and
 * Tab into focus moves inside the property grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using OxyPlot;
using OxyPlot.Series;
using UIElement = System.Windows.UIElement;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Views
{
    public partial class MainPanel
    {
        private readonly MainPanelViewModel _viewModel;

        public MainPanel()
        {
            InitializeComponent();

            // The cast yields null if DataContext is not a MainPanelViewModel, so each later use
            // is guarded with ?. or a null check.
            _viewModel = DataContext as MainPanelViewModel;
            // BeginInvoke queues OnLoaded at Input priority, so it runs after the constructor
            // returns rather than during it.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => _viewModel?.OnLoaded(null)));
            Plot.ActualController.Modify();

            if (_viewModel != null)
            {
                _viewModel.Model.PropertyGridPropertiesChanged += Model_PropertyGridPropertiesChanged;
            }

            // Applies the checkbox's initial state at construction; the handler reads only
            // ShowTooltipCheckBox, so the null sender and args go unused.
            OnShowTooltipCheckChanged(null, null);
            Loaded += MainPanel_Loaded;
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
            UpdateLayout();
        }

        /// <summary>
        /// Shift+Return or Shift+Tab moves focus back and returns early; either key without Shift
        /// moves it forward. Setting Handled stops the grid from processing the key itself.
        /// </summary>
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var previousRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(previousRequest);
                    e.Handled = true;
                    return;
                }

                var nextRequest = new TraversalRequest(FocusNavigationDirection.Next);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(nextRequest);
                e.Handled = true;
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

        private void OnShowDataPointCheckChanged(object sender, RoutedEventArgs e)
        {
            // Markers appear only for a checked CheckBox sender; any other sender clears them.
            // Each fill copies that line's current colour.
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries lineSeries)
                    {
                        lineSeries.MarkerType = MarkerType.Circle;
                        lineSeries.MarkerFill = lineSeries.Color;
                    }
                }
            }
            else
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries lineSeries)
                    {
                        lineSeries.MarkerType = MarkerType.None;
                    }
                }
            }
            // Passing true makes OxyPlot refresh series data before redrawing, so marker changes
            // show at once.
            Plot.InvalidatePlot(true);
        }

        private void Model_PropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }
    }
}
