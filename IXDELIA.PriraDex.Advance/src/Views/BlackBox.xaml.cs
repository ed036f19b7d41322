/*
 * Code-behind for the BlackBox view. It reads its view model from the DataContext that the XAML
 * sets, then refreshes the property grid whenever the model or the view model raises its change
 * event. Three check boxes act on the OxyPlot model directly: one toggles tooltips, one toggles
 * data-point markers, and one toggles a vertical alarm-position line. Each of these handlers
 * redraws the plot after making its change.
 */
#region using List

using IXDELIA.PriraDex.Advance.DataModels.Models;
using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Path = System.IO.Path;

#endregion

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// Interaction logic for BlackBox.xaml
    /// </summary>
    public partial class BlackBox
    {
        //Simplify viewmodel code
        private readonly BlackBoxViewModel _viewModel;

        /// <summary>
        /// Created once and reused, so the uncheck branch removes the same object that the check
        /// branch added.
        /// </summary>
        private LineAnnotation annoVertical;

        #region Constructors and destructors

        public BlackBox()
        {
            InitializeComponent();
            // The DataContext is only available after InitializeComponent. If it is not a
            // BlackBoxViewModel, _viewModel stays null and all event wiring below is skipped.
            _viewModel = this.DataContext as BlackBoxViewModel;

            // 绑定模型的属性改变
            if (_viewModel != null)
            {
                //绘图事件
                Plot.ActualController.Modify(null);

                //绑定模型的属性改变
                _viewModel.Model.PropertyGridPropertiesChanged += ModelPropertyGridPropertiesChanged;

                // The view model raises this event to ask the view to refresh the property grid.
                _viewModel.UpdateProGridEvent += _viewModel_UpdateProGridEvent;
            }

            // A null sender fails the CheckBox pattern, so this call takes the else branch and
            // unbinds mouse-enter. Tooltips therefore start off until the box is checked.
            OnShowTooltipCheckChanged(null, null);
            annoVertical = new LineAnnotation();

            this.Loaded += MainPanel_Loaded;
        }
        #endregion Constructors and destructors

        private void _viewModel_UpdateProGridEvent(object sender, EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }

        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // 强制更新视图
            this.InvalidateVisual();
            // UpdateLayout runs the layout pass at once, so the view is measured and arranged
            // before Loaded returns.
            this.UpdateLayout();
        }

        #region ----------------------device log data-------------------------

        /// <summary>
        /// The model property grid properties changed. 解决属性网格删除数据无法更新视图问题
        /// </summary>
        /// <param name = "sender">
        /// The sender.
        /// </param>
        /// <param name = "e">
        /// The e.
        /// </param>
        private void ModelPropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }

        #endregion





        private void ToggleServoOnSwitch_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            // Only a CheckBox whose IsChecked is true matches; false or indeterminate (null)
            // counts as unchecked.
            if (sender is CheckBox { IsChecked: true })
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
                // Only LineSeries are changed; other series types keep their markers.
                foreach (var item in Plot.Model.Series)
                {
                    if (item is LineSeries series)
                    {
                        series.MarkerType = MarkerType.Circle;
                        // The fill takes the line's own color, so each series' points match its
                        // line.
                        series.MarkerFill = series.Color;
                    }
                }
            }
            else
            {
                foreach (var item in Plot.Model.Series)
                {
                    if (item is LineSeries series)
                    {
                        series.MarkerType = MarkerType.None;
                    }
                }
            }
            // Passing true makes OxyPlot refresh its data as well as redraw.
            Plot.InvalidatePlot(true);
        }

        async private void OnShowAlarmPositionCheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox { IsChecked: true })
            {
                // The line is added only if at least one LineSeries has a point, so checking the
                // box on an empty plot adds nothing.
                if (Plot.Model.Series.Any((a) => a is LineSeries lineSeries && lineSeries.Points.Any()))
                {
                    annoVertical.Type = LineAnnotationType.Vertical;
                    // The position comes from the static sampling fields. For example, a sample
                    // period of 2 and a pre-trigger count of 8 give X = 0.625 × 2 × 8 = 10.
                    annoVertical.X = 0.625 * BlackBoxOscilloscopeModel._samplePeriod * BlackBoxOscilloscopeModel._preTriggerPP;
                    annoVertical.Color = OxyColor.Parse("#FFFFFF");
                    annoVertical.StrokeThickness = 3;
                    annoVertical.LineStyle = LineStyle.Solid;

                    Plot.Model.Annotations.Add(annoVertical);
                }
            }
            else
            {
                // This removes the shared instance that the checked branch added.
                Plot.Model.Annotations.Remove(annoVertical);
            }
            Plot.InvalidatePlot(true);
        }





    }
}
