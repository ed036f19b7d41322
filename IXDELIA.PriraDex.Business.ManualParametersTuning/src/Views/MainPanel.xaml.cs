/*
 * Code-behind for a WPF tuning panel that connects its view model, an OxyPlot chart and a property
 * grid. The constructor takes the view model from the DataContext, queues its OnLoaded call, and
 * subscribes to model and device events. Servo changes from the model and from the shared
 * CurrentDevice both lead to one method that decides whether the start button is enabled. Check
 * box handlers switch the plot controller's mouse bindings, the ruler combo box and the series
 * markers. A key handler makes Enter move focus through the property grid the way Tab does.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Business.ManualParametersTuning.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using OxyPlot.Series;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Point = OxyPlot.DataPoint;
using System.Windows.Input;
using System.Windows.Media;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OxyPlot;
using OxyPlot.Annotations;
using Annotation = OxyPlot.Annotations.Annotation;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using TraversalRequest = System.Windows.Input.TraversalRequest;
using UIElement = System.Windows.UIElement;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.Views
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl
    {
        #region Fields
        /// <summary>
        /// Null when the DataContext is not a MainPanelViewModel.
        /// </summary>
        private readonly MainPanelViewModel _viewModel;
        #endregion

        #region Ctors & Dtor
        public MainPanel()
        {
            InitializeComponent();

            // DataContext is read only after InitializeComponent has built the XAML content; the
            // as cast gives null instead of throwing when the context is another type.
            _viewModel = DataContext as MainPanelViewModel;
            // Input priority is below Loaded, Render and DataBind, so OnLoaded runs after the
            // constructor returns and after that queued dispatcher work.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                _viewModel?.OnLoaded(null);
            }));

            // Called before the tooltip handler below binds mouse events on the same controller.
            Plot.ActualController.Modify();
            if (_viewModel != null)
            {
                // These handlers refresh the start button when IsServoOn changes and reload the
                // grid when its property list changes.
                _viewModel.Model.PropertyChanged += Model_PropertyChanged;
                _viewModel.Model.PropertyGridPropertiesChanged += Model_PropertyGridPropertiesChanged;
            }

            // Applies the check box's starting state; the handler reads only the check box, so
            // null sender and args are harmless.
            OnShowTooltipCheckChanged(null, null);

            // CurrentDevice is a static member of Instances, so this subscribes to an object
            // shared beyond this panel.
            CurrentDevice.PropertyChanged += CurrentDevice_PropertyChanged;
            // The change events report only later changes, so the start button's first state is
            // set here.
            RefreshStartButtonIsEnabledProperty();

            this.Loaded += MainPanel_Loaded;
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces a redraw and a synchronous layout pass once the panel has loaded.
            InvalidateVisual();
            UpdateLayout();
        }

        #endregion

        #region Event Handlers

        private void Model_PropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }

        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All other device property changes are ignored.
            if (e.PropertyName == nameof(CurrentDevice.ServoStatus))
            {
                RefreshStartButtonIsEnabledProperty();
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched as a string, so it must equal exactly the name the model raises.
            if (e.PropertyName == "IsServoOn")
            {
                RefreshStartButtonIsEnabledProperty();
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

        private void RefreshStartButtonIsEnabledProperty()
        {
            // Invoke runs the update on this control's dispatcher thread and blocks until it
            // finishes, whichever thread raised the event.
            Dispatcher.Invoke(new Action(() =>
            {
                // Both conditions must hold: with IsServoOn true but ServoStatus not Ready, the
                // button stays disabled.
                StartButton.IsEnabled = _viewModel.Model.IsServoOn && CurrentDevice.ServoStatus == ServoStatus.Ready;
            }));
        }

        private void OnEnableRulerCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox check && check.IsChecked == true)
            {
                RulerChannelComboBox.Visibility = Visibility.Visible;

                // Shows the channel chooser and hands left mouse presses to the ruler, which
                // receives the model.
                Plot.ActualController.BindLeftMouseDownEventToRuler(_viewModel.Model);
            }
            else
            {
                RulerChannelComboBox.Visibility = Visibility.Collapsed;

                // Left mouse presses go back to dragging the plot.
                Plot.ActualController.BindLeftMouseDownEventToDrag();

                // Clears every annotation on the model, not only those placed by the ruler, then
                // redraws.
                Plot.ActualModel.Annotations.Clear();
                Plot.InvalidatePlot();
            }
        }

        private void OnShowDataPointCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox check && check.IsChecked == true)
            {
                foreach (var series in Plot.Model.Series)
                {
                    // Only LineSeries get markers; other series types are left unchanged.
                    if (series is LineSeries line)
                    {
                        line.MarkerType = MarkerType.Circle;
                        // The fill copies the line's colour at the moment the box is checked.
                        line.MarkerFill = line.Color;
                    }
                }
            }
            else
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries line)
                    {
                        // MarkerFill is left as set, so it is reused if markers are turned back
                        // on.
                        line.MarkerType = MarkerType.None;
                    }
                }
            }

            // A single redraw after all series have been updated.
            Plot.InvalidatePlot();
        }

        /// <summary>
        /// 在<see cref="ManualParametersTuning.Views.MainPanel.PropertyGrid"/>使回车可以实现效果与Tab类似
        /// </summary>
        private void PropertyGrid_OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab is handled here as well, so both keys follow the same focus rules.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                // Only Shift on its own moves backward; Ctrl+Shift+Enter, for example, moves
                // forward.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                    // Marking the key handled stops the default Tab or Enter handling from acting
                    // on it as well.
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

        #endregion
    }
}
