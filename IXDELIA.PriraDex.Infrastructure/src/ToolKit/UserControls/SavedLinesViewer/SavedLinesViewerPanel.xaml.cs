/*
 * Code-behind for a WPF panel that shows saved line data on an OxyPlot chart and lets the user
 * switch among three mutually exclusive mouse tools (ruler, double cursor, single cursor), plus a
 * channel-info overlay that works independently of them. The constructor builds the view model,
 * configures the plot controller and subscribes to model events. Those events refresh the channel
 * info and cursor readout, update the property grid, or restart the active ruler. Every tool
 * change goes through CurOperatorState, and the snapshot handlers export the plot only when some
 * line series holds data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates;
using IXDELIA.PriraDex.Infrastructure.Properties;
using IXDELIA.PriraDex.Models;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using UIElement = System.Windows.UIElement;
using Prism.Ioc;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// SavedLines detail
    /// </summary>
    public partial class SavedLinesViewerPanel
    {
        private readonly SavedLinesViewerViewModel _viewModel;
        /// <summary>
        /// Lives for the whole panel lifetime and is entered or exited only by its own checkbox, so
        /// it can be shown together with any of the mouse tools.
        /// </summary>
        private readonly ChannelInfoState _channelInfoState;

        private StateBase _curState=null;
        public StateBase CurOperatorState
        {
            get => _curState;
            set
            {
                // Exit runs on the outgoing state before the field changes, and Enter runs on the
                // incoming one afterwards. Assigning null only exits the current tool, and
                // assigning the same instance again exits and re-enters it.
                _curState?.Exit();
                _curState = value;
                _curState?.Enter();
            }
        }

        public SavedLinesViewerPanel(IContainerProvider containerProvider)
        {
            InitializeComponent();

            DataContext = new SavedLinesViewerViewModel(containerProvider);
            _viewModel = (SavedLinesViewerViewModel)DataContext;

            Plot.ActualController.Modify(null);
            if (_viewModel != null)
            {
                Plot.ActualController.Modify(this);

                // Created once, only when the view model exists, because the model event handlers
                // below depend on it.
                _channelInfoState=new ChannelInfoState(Plot,_viewModel.Model);
                _viewModel.Model.PropertyGridPropertiesChanged+=ModelOnPropertyGridPropertiesChanged;
                _viewModel.Model.CurvePropertiesChangeed += Model_CurvePropertiesChangeed;
                _viewModel.Model.PropertyChanged += Model_PropertyChanged;
            }

            // Applies the checkbox's initial value at construction; the handler ignores its
            // arguments, so nulls are passed.
            ShowTooltipCheckBox_OnClick(null, null);
        }

        private void Model_CurvePropertiesChangeed(object sender, EventArgs e)
        {
            // Channel info is always refreshed, but the cursor readout only when the current tool
            // is a CursorState; a ruler or no tool skips it.
            _channelInfoState.UpdateChannelInfo();
            (CurOperatorState as CursorState)?.ShowCursorInfo();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields the plain string "SelectedRulerYAxis", which is compared with the
            // raised property name.
            if (e.PropertyName == nameof(_viewModel.Model.SelectedRulerYAxis))
            {
                var state = CurOperatorState as RulerState;
                if (state != null)
                {
                    // Restarts the existing ruler in place, without going through the
                    // CurOperatorState setter, so it is entered again after the axis selection
                    // changes; no new RulerState is created.
                    state.Exit();
                    state.Enter();
                }
            }
        }

        /// <summary>
        /// Properties changed, so update UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ModelOnPropertyGridPropertiesChanged(object sender, EventArgs eventArgs) => PropertyGrid.UpdateProperties();

        private void ShowTooltipCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked, so the mouse-enter binding is removed.
            if (ShowTooltipCheckBox.IsChecked ?? false)
                Plot.ActualController.BindMouseEnterEvent();
            else
                Plot.ActualController.UnbindMouseEnterEvent();
        }

        private void SaveSnapshotButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Requires at least one LineSeries with at least one point. A null anywhere in the
            // chain gives false, and nothing happens.
            if (_viewModel.Model?.PlotModel?.Series?.Any(a => a is LineSeries s && s.Points.Any()) ?? false)
            {
                // Kept as the base name for any SavedLines type other than Oscilloscope and
                // ManualParametersTuning.
                var defaultFileName = "Untitled";
                var motorNames = _viewModel.Model.SavedLines.MotorNames;
                var servoName = _viewModel.Model.SavedLines.ServoName;
                if (_viewModel.Model.SavedLines.Type == SavedLinesType.Oscilloscope)
                {
                    defaultFileName = Properties.Resources.OscilloscopeImage;
                }
                else if (_viewModel.Model.SavedLines.Type == SavedLinesType.ManualParametersTuning)
                {
                    defaultFileName = Properties.Resources.ManualParametersTuningImg;
                }

                var saveFileDialog = new SaveFileDialog
                {
                    FileName = Methods.GenerateDefaultDataFileName(defaultFileName,motorNames,servoName),
                    Filter = "Image Files|*.png|All Files|*.*"
                };

                // ShowDialog returns a nullable bool, and cancelling or closing the dialog yields
                // false, so nothing is written.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The bitmap is written first and only then is its folder opened.
                    Plot.SaveBitmap(saveFileDialog.FileName);
                    Methods.OpenContainingFolder(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// IsVisible - Collection Filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParametersSource_OnFilter(object sender, FilterEventArgs e)
        {
            // Items that are not EsProperty are rejected as well as invisible ones.
            e.Accepted = ((e.Item as EsProperty)?.IsVisible ?? false);
        }

        private void EnableRulerCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked.GetValueOrDefault())
            {
                // Order matters: the other two boxes are cleared before the ruler state is
                // assigned, so the ruler ends up current even if clearing them runs handlers that
                // set CurOperatorState to null.
                CursorCKB.IsChecked = false;
                SingleCursorCKB.IsChecked = false;
                RulerChannelComboBox.Visibility = Visibility.Visible;
                CurOperatorState = new RulerState(Plot,_viewModel.Model);
            }
            else
            {
                // Unchecking clears whatever tool is current, not specifically a ruler.
                RulerChannelComboBox.Visibility = Visibility.Collapsed;
                CurOperatorState = null;
            }
        }

        private void ShowDataPoint_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked==true)
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries line)
                    {
                        // The fill copies the line colour at the moment of checking; later colour
                        // changes are not reapplied here.
                        line.MarkerType=MarkerType.Circle;
                        line.MarkerFill=line.Color;
                    }
                }
            }
            else
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries line)
                    {
                        // Only the marker type is reset; MarkerFill keeps its last value.
                        line.MarkerType = MarkerType.None;
                    }
                }
            }
            // Marker changes on the series are not shown until the plot is redrawn.
            Plot.InvalidatePlot();
        }

        /// <summary>
        /// When the button clicked,save snapshot to clipboard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveSnapshotToClipboard_OnClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.Model?.PlotModel?.Series?.Any(a => a is LineSeries s && s.Points.Any()) ?? false)
            {
                // Same data guard as the file snapshot, so an empty chart copies nothing.
                Clipboard.SetImage(Plot.ToBitmap());
            }
        }

        /// <summary>
        /// Design: Some Control I'd like to Tab or Enter traverse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                // Only Shift alone reverses the direction; Shift combined with another modifier
                // moves focus forward.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                    // Marking the key handled keeps the grid from also processing Enter or Tab
                    // after focus has moved.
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

        /// <summary>
        ///  Turn on "cursor" when the cursor CheckBox is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEnableCursorCheckChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked.GetValueOrDefault())
            {
                // Mirrors the ruler handler: the other tool boxes are cleared before the new
                // double cursor state is assigned.
                RulerCKB.IsChecked = false;
                SingleCursorCKB.IsChecked = false;
                CurOperatorState = new DoubleCursorState(Plot,_viewModel.Model);
            }
            else
            {
                CurOperatorState = null;
            }
        }

        /// <summary>
        ///  Turn on "SingleCursor" when the single cursor CheckBox is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEnableSingleCursorCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked.GetValueOrDefault())
            {
                // Clears the ruler and double cursor boxes first, so only the single cursor stays
                // active.
                RulerCKB.IsChecked=false;
                CursorCKB.IsChecked=false;
                CurOperatorState=new SingleCursorState(Plot,_viewModel.Model);
            }
            else
            {
                CurOperatorState = null;
            }
        }

        private void OnShowChannelInfoCheckChanged(object sender, RoutedEventArgs e)
        {
            // The direct cast assumes the sender is a CheckBox, and a null IsChecked exits the
            // overlay.
            if ((sender as CheckBox).IsChecked.GetValueOrDefault())
            {
                _channelInfoState.Enter();
            }
            else
            {
                _channelInfoState.Exit();
            }
        }

        /// <summary>
        /// Export to the outter scallers
        /// </summary>
        public void ShowCursorInfo()
        {
            (CurOperatorState as CursorState)?.ShowCursorInfo();
        }
    }
}
