/*
 * Code-behind for the PDO mapping parameter grid. It filters rows by Parameter.IsVisible, ties row
 * selection to the focused TextBox, and steps focus through the grid's TextBoxes with Up and Down.
 * It also expands or collapses all groups from a CheckBox: a click replaces both cancellation
 * sources and starts two thread-pool loops. ExpandGroup applies the state to the grid's Expanders
 * until their count matches, while HiddenDataGrid hides the grid once 50 ms pass. ExpandGroup's
 * final cancel of _dataGridCts shows the grid again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Utility;
using Xceed.Wpf.AvalonDock.Controls;

namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    /// ParameterPDOMapping.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterPDOMapping
    {
        /// <summary>
        /// Expand or collapse target, read by each pass of the expand loop.
        /// </summary>
        private bool _expandAll;
        private CancellationTokenSource _expandCts;
        private CancellationTokenSource _dataGridCts;
        /// <summary>
        /// Expander count that ends the expand loop; 7 until a click finds non-null Items.Groups.
        /// </summary>
        private int _paramGroupCunt = 7;

        public ParameterPDOMapping()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The walk starts with the parent, so the argument is never checked. The nearest
        /// ContentPresenter ancestor decides the result, which is null if its Content is not a
        /// Parameter or no such ancestor is found.
        /// </summary>
        static Parameter GetSelectedParameter(Visual visual)
        {
            while (visual != null)
            {
                visual = VisualTreeHelper.GetParent(visual) as Visual;

                if (visual is ContentPresenter presenter)
                    return presenter.Content as Parameter;
            }
            return null;
        }

        /// <summary>
        /// DataGrid中需要过滤的条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Null entries and non-Parameter items fail the filter.
            e.Accepted = (e.Item as Parameter)?.IsVisible ?? false;
        }
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox box)
            {
                // Focusing a box selects its row's parameter in the enclosing grid; focus is then
                // requested on the box again.
                box.FindVisualAncestor<DataGrid>().SelectedItem = GetSelectedParameter(box);
                box.Focus();
            }
        }
        /// <summary>
        /// 光标控制文本框上下切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Collected afresh on each key press, in visual-tree order.
            var boxList = ParametersDataGrid.FindVisualChildren<TextBox>().ToList();
            if (textBox != null && boxList.Count > 0)
            {
                // An unknown sender yields -1, so Down focuses index 0 and Up reaches -2 and is
                // ignored. For 3 boxes, Down from index 2 gives 3, which is out of range, so
                // nothing moves. The key press is not marked handled.
                int index = boxList.FindIndex(x => object.Equals(x, textBox));
                if (e.Key == Key.Down)
                {
                    index++;
                    if (index < boxList.Count)
                    {
                        Keyboard.ClearFocus();
                        boxList[index]?.Focus();
                    }
                }
                else if (e.Key == Key.Up)
                {
                    index--;
                    if (index > -1)
                    {
                        Keyboard.ClearFocus();
                        boxList[index]?.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// 分组折叠 展开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleGroup_OnClick(object sender, RoutedEventArgs e)
        {
            if (ParametersDataGrid.Items.Groups != null)
            {
                // The visible group count becomes the stop target for the expand loop.
                _paramGroupCunt = ParametersDataGrid.Items.Groups.Count;
            }
            // New sources must be stored before either loop starts, since both loops read the
            // fields on every pass.
            _expandCts?.Cancel();
            _expandCts = new CancellationTokenSource();
            _dataGridCts?.Cancel();
            _dataGridCts = new CancellationTokenSource();
            _expandAll = (sender as CheckBox).IsChecked.Value;
            HiddenDataGrid();
            ExpandGroup();
        }
        /// <summary>
        /// 隐藏DataGrid
        /// </summary>
        private void HiddenDataGrid()
        {
            // Runs on the thread pool, about every millisecond. Each visibility change waits on
            // Dispatcher.Invoke until the UI thread applies it.
            _ = Task.Run(async () =>
            {
                var timer = Stopwatch.StartNew();
                while (true)
                {
                    // Checked before the timer, so a cancelled _dataGridCts always ends the loop
                    // with the grid visible.
                    if (_dataGridCts?.IsCancellationRequested ?? false)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ParametersDataGrid.Visibility = Visibility.Visible;
                        });
                        break;
                    }
                    // An expand finishing within 50 ms never hides the grid. One finishing at 300
                    // ms leaves it hidden from about 50 ms to 300 ms.
                    if (timer.ElapsedMilliseconds > 50)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ParametersDataGrid.Visibility = Visibility.Hidden;
                        });
                    }
                    await Task.Delay(1);
                }
            });
        }

        /// <summary>
        /// 分组折叠索引器异步实现
        /// </summary>
        private void ExpandGroup()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    var timer = Stopwatch.StartNew();
                    while (true)
                    {
                        // Ends on cancellation or after 2000 ms, whichever comes first, even if
                        // the count never matches.
                        if (_expandCts.IsCancellationRequested || timer.ElapsedMilliseconds > 2000)
                            break;
                        var childCount = 0;
                        // The await makes sure the UI-thread lambda has set childCount before the
                        // comparison below.
                        await Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            // Only Expanders already in the grid's visual tree are set and
                            // counted, so with 7 groups a pass finding 4 is followed by another
                            // pass.
                            var children = ParametersDataGrid.FindVisualChildren<Expander>();
                            childCount = children.Count();
                            foreach (var p in children)
                            {
                                p.IsExpanded = _expandAll;
                            }
                        });
                        if (childCount == _paramGroupCunt)
                            break;
                        await Task.Delay(1);
                    }
                }
                finally
                {
                    // Always runs, even on an exception, so the hide loop is told to make the grid
                    // visible.
                    _dataGridCts?.Cancel();
                }
            });
        }
    }
}
