using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Tune.ViewModels;
using OxyPlot;
using OxyPlot.Series;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// Offline manual tuning page: the test and servo parameters in a property grid beside the
    /// sampled curves. Its name is the key MutexContainer knows it by.
    /// </summary>
    public partial class OfflineManualTuning : UserControl
    {
        private readonly OfflineManualTuningViewModel _viewModel;

        public OfflineManualTuning()
        {
            InitializeComponent();
            // AutoWireViewModel sets the DataContext during InitializeComponent.
            if (DataContext is OfflineManualTuningViewModel viewModel)
            {
                _viewModel = viewModel;
                Plot.ActualController.Modify();
                // The model shows or hides grid rows by the wave type and the view model asks
                // again after a language change: the grid reads its rows anew for both.
                _viewModel.Model.PropertyGridPropertiesChanged += OnPropertyGridPropertiesChanged;
                _viewModel.UpdateProGridEvent += OnPropertyGridPropertiesChanged;
            }
            OnShowTooltipCheckChanged(null, null);
        }

        private void OnPropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => PropertyGrid.UpdateProperties());
        }

        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.IsChecked == true)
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
            var show = sender is CheckBox checkbox && checkbox.IsChecked == true;
            foreach (var s in Plot.ActualModel.Series)
            {
                if (s is LineSeries series)
                {
                    series.MarkerType = show ? MarkerType.Circle : MarkerType.None;
                    series.MarkerFill = series.Color;
                }
            }
            Plot.InvalidatePlot(true);
        }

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
                Plot.ActualModel.Annotations.Clear();
                Plot.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Return and Tab move to the next editor, with Shift to the previous one.
        /// </summary>
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                var direction = Keyboard.Modifiers == ModifierKeys.Shift
                    ? FocusNavigationDirection.Previous
                    : FocusNavigationDirection.Next;
                (Keyboard.FocusedElement as System.Windows.UIElement)?.MoveFocus(new TraversalRequest(direction));
                e.Handled = true;
            }
        }
    }
}
