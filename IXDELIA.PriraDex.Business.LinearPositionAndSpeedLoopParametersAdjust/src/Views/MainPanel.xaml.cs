/*
 * Code-behind for the main panel. It takes its view model from the DataContext set in XAML, queues
 * the view model's OnLoaded on the dispatcher, adjusts the plot controller, and refreshes the
 * property grid whenever the model raises PropertyGridPropertiesChanged. Two checkbox handlers
 * switch hover tooltips and circle markers on the plot's line series. Enter or Tab in the property
 * grid moves focus, and Shift makes it move backwards.
 */
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Views
{
    public partial class MainPanel
    {
        private readonly MainPanelViewModel _viewModel;

        public MainPanel()
        {
            InitializeComponent();
            // InitializeComponent sets the DataContext from XAML. If that is not a
            // MainPanelViewModel, _viewModel stays null and each later use checks for null first.
            _viewModel = DataContext as MainPanelViewModel;
            // BeginInvoke runs OnLoaded at Input priority after the constructor has returned, not
            // during construction.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => _viewModel?.OnLoaded(null)));

            Plot.ActualController.Modify();

            if (_viewModel != null)
            {
                _viewModel.Model.PropertyGridPropertiesChanged += Model_PropertyGridPropertiesChanged;
            }
            // This is called once with null arguments to apply the checkbox's starting state to
            // the plot controller. The handler reads neither argument.
            OnShowTooltipCheckChanged(null, null);

            Loaded += MainPanel_Loaded;
        }

        /// <summary>
        /// 视图第一次加载时，实时刷新视图内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();  // 触发重绘
            UpdateLayout(); // 触发布局更新
        }

        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Tab both move focus. Setting Handled stops the grid from also acting on
            // the key.
            if (e.Key ==  Key.Return || e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                    e.Handled = true;
                }
                else
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Next);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                    e.Handled = true;
                }
            }
        }

        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            if (ShowTooltipCheckBox.IsChecked is true)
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
            if (sender is CheckBox { IsChecked: true })
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is OxyPlot.Series.LineSeries lineSeries)
                    {
                        lineSeries.MarkerType = OxyPlot.MarkerType.Circle;
                        // The marker fill takes the series colour, so the points match their line.
                        lineSeries.MarkerFill = lineSeries.Color;
                    }
                }
            }
            else
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is OxyPlot.Series.LineSeries lineSeries)
                    {
                        // Only the marker type is switched off here. MarkerFill keeps the colour
                        // set when markers were last shown.
                        lineSeries.MarkerType = OxyPlot.MarkerType.None;
                    }
                }
            }
            // Marker changes on the series appear only after the plot is redrawn.
            Plot.InvalidatePlot();
        }

        private void Model_PropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            // Re-reads the grid's properties so that it shows the property set the model now
            // exposes.
            PropertyGrid.UpdateProperties();
        }
    }
}
