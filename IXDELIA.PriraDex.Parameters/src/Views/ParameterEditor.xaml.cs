/*
 * Code-behind for a grouped parameter DataGrid. It shows only rows whose Parameter.IsVisible is
 * true, keeps the grid's selected row on the focused TextBox, and moves focus between TextBoxes
 * with the Up and Down keys. It also expands or collapses every group from a CheckBox. A toggle
 * click replaces two cancellation sources and starts two thread-pool loops: ExpandGroup sets
 * IsExpanded on the grid's Expanders through the dispatcher, and HiddenDataGrid hides the grid if
 * that takes longer than 50 ms. When ExpandGroup ends it cancels _dataGridCts, which makes
 * HiddenDataGrid show the grid again and stop.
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
using Xceed.Wpf.AvalonDock.Controls;

namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    /// ParameterEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterEditor
    {
        /// <summary>
        /// Target state for every group, read by the expand loop on each pass rather than captured
        /// once.
        /// </summary>
        private bool _expandAll;
        private CancellationTokenSource _expandCts;
        private CancellationTokenSource _dataGridCts;
        /// <summary>
        /// Number of Expanders the expand loop waits for before it stops; starts at 7 and keeps its
        /// last value whenever Items.Groups is null.
        /// </summary>
        private int _paramGroupCunt = 7;

        public ParameterEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 获取DataGrid当前选中行
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        static Parameter GetSelectedParameter(Visual visual)
        {
            // Moves to the parent first, so the given visual itself is never tested. The first
            // ContentPresenter ancestor decides the result: its Content if that is a Parameter,
            // otherwise null. Also returns null once the tree root is passed.
            while (visual != null)
            {
                visual = VisualTreeHelper.GetParent(visual) as Visual;

                if (visual is ContentPresenter presenter)
                    return presenter.Content as Parameter;
            }
            return null;
        }

        private void ParametersSource_OnFilter(object sender, FilterEventArgs e)
        {
            // Null items and items that are not Parameter objects are rejected.
            e.Accepted = (e.Item as Parameter)?.IsVisible ?? false;
        }

        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox box)
            {
                // The grid's SelectedItem follows the parameter of the row holding the focused
                // box; focus is then requested on the box again.
                box.FindVisualAncestor<DataGrid>().SelectedItem = GetSelectedParameter(box);
                box.Focus();
            }
        }

        /// <summary>
        /// 上下光标实现焦点切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Rebuilt on every key press in visual-tree order, so only TextBoxes currently in the
            // tree take part.
            var boxList = ParametersDataGrid.FindVisualChildren<TextBox>().ToList();
            if (textBox != null && boxList.Count > 0)
            {
                // If the sender is not in the list, FindIndex gives -1, so Down focuses the first
                // box and Up does nothing. With 5 boxes, Down from index 4 gives 5 and Up from
                // index 0 gives -1; both fail their bound check and focus stays. e.Handled is
                // never set, so the key still reaches the box.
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
        /// 分组折叠和展开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleGroup_OnClick(object sender, RoutedEventArgs e)
        {
            if (ParametersDataGrid.Items.Groups != null)
            {
                // The current group count becomes the stop target for ExpandGroup.
                _paramGroupCunt = ParametersDataGrid.Items.Groups.Count;
            }
            // Earlier runs are cancelled, and fresh sources are stored before either loop starts,
            // because both loops read these fields on every pass.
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
            // Polls about once per millisecond on the thread pool. Dispatcher.Invoke blocks this
            // loop until the UI thread has applied each visibility change.
            _ = Task.Run(async () =>
            {
                var timer = Stopwatch.StartNew();
                while (true)
                {
                    // Cancellation is checked before the timer, so once _dataGridCts is cancelled
                    // the grid is made visible and the loop ends.
                    if (_dataGridCts?.IsCancellationRequested ?? false)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ParametersDataGrid.Visibility = Visibility.Visible;
                        });
                        break;
                    }
                    // Only a slow expand hides the grid. A run ending at 30 ms never hides it; one
                    // ending at 400 ms hides it from about 50 ms until 400 ms, setting Hidden
                    // again on each pass.
                    if (timer.ElapsedMilliseconds > 50)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ParametersDataGrid.Visibility = Visibility.Hidden;
                        });
                    }
                    //延时 线程调度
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
                        //为防止分组折叠后再次切换变更而导致分组异常 故加入分组计数取消操作
                        if (_expandCts.IsCancellationRequested || timer.ElapsedMilliseconds > 2000)
                            break;
                        var childCount = 0;
                        // Awaiting the dispatcher operation guarantees childCount has been written
                        // on the UI thread before it is compared.
                        await Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            // Only Expanders already in the grid's visual tree are found, so
                            // passes repeat until the count matches. With 7 groups, a pass that
                            // finds 3 continues and one that finds 7 stops.
                            var children = ParametersDataGrid.FindVisualChildren<Expander>();
                            childCount = children.Count();
                            foreach (var p in children)
                            {
                                p.IsExpanded = _expandAll;
                            }
                        });
                        //分组索引加载完成并响应展开折叠指令后 取消线程
                        if (childCount == _paramGroupCunt)
                            break;
                        //延时 线程调度
                        await Task.Delay(1);
                    }
                }
                finally
                {
                    // Runs however the loop exits, including through an exception, so the hide
                    // loop is told to show the grid whenever _dataGridCts is set.
                    _dataGridCts?.Cancel();
                }
            });
        }
    }
}
