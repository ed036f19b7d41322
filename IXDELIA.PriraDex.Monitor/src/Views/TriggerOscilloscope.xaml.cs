/*
 * Code-behind for an oscilloscope view on an OxyPlot control that links the plot controller to
 * this view and keeps a property grid and an on-screen channel info annotation in step with the
 * view model's Model. Check boxes toggle tooltips, data point markers, the channel info text and
 * one of three mutually exclusive mouse operation states: ruler, double cursor or single cursor.
 * The chosen state is held in CurOperatorState, and a change of the selected ruler channel re-runs
 * the active state. Everything that reads _viewModel assumes the XAML set a matching DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Annotations;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates;
using IXDELIA.PriraDex.Monitor.ViewModels;
using OxyPlot;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit.PropertyGrid;
using UIElement = System.Windows.UIElement;

namespace IXDELIA.PriraDex.Monitor.Views
{
    public partial class TriggerOscilloscope
    {
        /// <summary>
        /// Null when the DataContext is not a TriggerOscilloscopeViewModel, in which case none of
        /// the model events are subscribed.
        /// </summary>
        private readonly TriggerOscilloscopeViewModel _viewModel;
        private StateBase _curState;

        #region 设计变量

        /// <summary>
        /// Non-null only while the channel info box is checked; Model_PropertyChanged treats null
        /// as a sign not to show channel text.
        /// </summary>
        public ScreenLinesAnnotation ChannelInfoAnnotation { get; set; }

        public StateBase CurOperatorState
        {
            get => _curState;
            // Exiting the old state first keeps at most one state active; setting null only exits,
            // and reassigning the same instance exits and re-enters it.
            set
            {
                _curState?.Exit();
                _curState = value;
                _curState?.Enter();
            }
        }
        #endregion

        public TriggerOscilloscope()
        {
            InitializeComponent();
            _viewModel = this.DataContext as TriggerOscilloscopeViewModel;
            // Only with a matching view model does the controller receive this view and do the
            // three model events below get handlers.
            if(_viewModel != null) {
                Plot.ActualController.Modify(this);
                _viewModel.Model.PropertyGridPropertiesChanged += ModelPropertyGridPropertiesChanged;
                _viewModel.UpdateProGridEvent += ViewModel_UpdateProGridEvent;
                _viewModel.Model.PropertyChanged += Model_PropertyChanged;
            }

            //第一次启动时，是Tooltip模式，强制调用一次
            this.OnShowTooltipCheckChanged(null, null);
            // Once the control is in the visual tree, Loaded forces a redraw and a layout pass.
            this.Loaded += MainPanel_Loaded;
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The annotation is re-added if it is no longer in the plot's model, then its text
                // is replaced; InvalidatePlot(false) redraws without re-reading series data.
                case nameof(_viewModel.Model.ChannelInfos):
                    {
                        if(ChannelInfoAnnotation != null) {
                            if(!Plot.ActualModel.Annotations.Contains(ChannelInfoAnnotation)) {
                                Plot.ActualModel.Annotations.Add(ChannelInfoAnnotation);
                            }
                            ChannelInfoAnnotation.Text = _viewModel.Model.ChannelInfos;
                            Plot.InvalidatePlot(false);
                        }
                    }
                    break;
                // Any other state, or none, is left untouched by a channel change.
                case nameof(_viewModel.Model.SelectedRulerChannel):
                    //鼠标操作状态下，切换Channel，更新
                    switch (this.CurOperatorState)
                    {
                        case CursorState cursorState:
                            //标尺上面只有ofset，所以不更新
                            cursorState.ShowCursorInfo();
                            break;
                        // Exit then Enter re-runs the ruler's steps in place, without replacing
                        // the instance held in CurOperatorState.
                        case RulerState rulerState:
                            rulerState.Exit();
                            rulerState.Enter();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// This and ModelPropertyGridPropertiesChanged both just refresh the property grid, one on
        /// the view model's signal and one on the model's.
        /// </summary>
        private void ViewModel_UpdateProGridEvent( object sender, System.EventArgs e )
        {
            PropertyGrid.UpdateProperties();
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
            UpdateLayout();
        }

        private void ModelPropertyGridPropertiesChanged(object sender, System.EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }

        #region Events

        /// <summary>
        /// Return and Tab both move focus from the focused element, backward only when Shift alone
        /// is held, so Ctrl+Shift moves forward; marking the event handled stops the default key
        /// handling.
        /// </summary>
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var r = new TraversalRequest(FocusNavigationDirection.Previous);
                    // MoveFocus takes a TraversalRequest as its argument.
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(r);
                    e.Handled = true;
                }
                else
                {
                    var r = new TraversalRequest(FocusNavigationDirection.Next);
                    // MoveFocus takes a TraversalRequest as its argument.
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(r);
                    e.Handled = true;
                }
            }
        }

        #endregion

        #region 鼠标操作处理

        /// <summary>
        /// The constructor calls this once with null arguments; a null sender fails the CheckBox
        /// match, so that call takes the unbind branch.
        /// </summary>
        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                Plot.ActualController.BindMouseEnterEvent();
            }
            else
            {
                Plot.ActualController.UnbindMouseEnterEvent();
            }
        }

        /// <summary>
        /// Checked shows plus markers on every line series; unchecked hides them but leaves
        /// MarkerFill as it was, and non-line series are skipped.
        /// </summary>
        private void OnShowDataPointCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries ser)
                    {
                        ser.MarkerType = MarkerType.Plus;
                        // The fill follows each series' own line color, so markers match their
                        // line.
                        ser.MarkerFill = ser.Color;
                    }
                }

            }
            else
            {
                foreach (var series in Plot.Model.Series)
                {
                    if (series is LineSeries ser)
                    {
                        ser.MarkerType = MarkerType.None;
                    }
                }

            }

            // InvalidatePlot(true) also updates series data before redrawing, unlike the false
            // calls used for annotation changes.
            Plot.InvalidatePlot(true);
        }

        private void OnShowChannelInfoCheckChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // A new annotation is made on each check, offset 10 right and 10 up in screen
                // units, with white text aligned bottom-left, no stroke and the model's current
                // channel text.
                ChannelInfoAnnotation =
                    new ScreenLinesAnnotation
                    {
                        TextColor = OxyColor.Parse(System.Windows.Media.Colors.White.ToString()),
                        Offset = new ScreenVector(10, -10),
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom,
                        StrokeThickness = 0,
                        Text = _viewModel.Model.ChannelInfos
                    };
                Plot.Model.Annotations.Add(ChannelInfoAnnotation);
                Plot.InvalidatePlot(false);
            }
            else
            {
                // Clearing the field after removal stops Model_PropertyChanged from putting the
                // text back while the box is unchecked.
                Plot.Model.Annotations.Remove(ChannelInfoAnnotation);
                ChannelInfoAnnotation = null;
                Plot.InvalidatePlot(false);
            }
        }

        private void OnEnableRulerCheckChanged(object sender, RoutedEventArgs e)
        {
            // The two cursor boxes are cleared first; should their handlers run, their collapse of
            // RulerChannelComboBox and reset of the state are overridden by the two lines that
            // follow.
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                CursorCKB.IsChecked = false;
                SingleCursorCKB.IsChecked = false;
                RulerChannelComboBox.Visibility = Visibility.Visible;
                // The state gets both the plot and the model, and assigning it exits whatever
                // state was active before.
                this.CurOperatorState = new RulerState(Plot, _viewModel.Model);
            }
            else
            {
                RulerChannelComboBox.Visibility = Visibility.Collapsed;

                this.CurOperatorState = null;
            }
        }

        /// <summary>
        /// Same pattern as the ruler handler, here for the double cursor state.
        /// </summary>
        private void OnEnableCursorCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                RulerCKB.IsChecked = false;
                SingleCursorCKB.IsChecked = false;
                RulerChannelComboBox.Visibility = Visibility.Visible;
                this.CurOperatorState = new DoubleCursorState(Plot, _viewModel.Model);
            }
            else
            {
                RulerChannelComboBox.Visibility = Visibility.Collapsed;

                this.CurOperatorState = null;
            }
        }

        /// <summary>
        /// Same pattern again for the single cursor; unchecking any of the three boxes collapses
        /// the channel combo box and leaves no operation state.
        /// </summary>
        private void OnEnableSingleCursorCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                RulerCKB.IsChecked = false;
                CursorCKB.IsChecked = false;
                RulerChannelComboBox.Visibility = Visibility.Visible;
                this.CurOperatorState = new SingleCursorState(Plot, _viewModel.Model);
            }
            else
            {
                RulerChannelComboBox.Visibility = Visibility.Collapsed;

                this.CurOperatorState = null;
            }

        }

        #endregion

        #region 公开方法
        /// <summary>
        /// Does nothing unless the current state is a CursorState, for example while the ruler is
        /// active or no mode is on.
        /// </summary>
        public void ShowCursorInfo()
        {
            (this.CurOperatorState as CursorState)?.ShowCursorInfo();
        }
        #endregion
    }
}
