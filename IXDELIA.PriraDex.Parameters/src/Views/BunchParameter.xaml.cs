/*
 * Code-behind for the bunch parameter grid. A filter hides parameters flagged invisible, and focus
 * and arrow-key handlers tie text box editing to row selection. A checkbox expands or collapses
 * every group by starting two background loops that share cancellation sources. One loop hides the
 * grid if expansion runs past 50 ms. The other sets every expander until all groups are found or
 * two seconds pass, then cancels the first loop so the grid shows again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Infrastructure;
using System.Linq;

using IXDELIA.PriraDex.Parameters.ViewModels;

using Xceed.Wpf.AvalonDock.Controls;

namespace IXDELIA.PriraDex.Parameters.Views
{
    public partial class BunchParameter
    {
        public BunchParameter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Target state for every group expander, read from the toggle checkbox on each click.
        /// </summary>
        private bool _expandAll;
        private CancellationTokenSource _expandCts;
        /// <summary>
        /// Cancelled when the expansion loop ends or on the next click; the hiding loop polls this
        /// field and restores the grid once it sees cancellation.
        /// </summary>
        private CancellationTokenSource _dataGridCts;
        /// <summary>
        /// Number of expanders the expansion loop waits for; it starts at 7 and is refreshed from
        /// the grid's group count whenever the grid is grouped.
        /// </summary>
        private int _paramGroupCunt = 7; // 参数分组数

        /// <summary>
        /// 获取指定的参数记录
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        private static Parameter GetSelectedParameter(Visual visual)
        {
            // The walk moves to the parent before testing, so the starting visual is never matched
            // itself. The first ContentPresenter above it decides the result, and null comes back
            // if its content is not a Parameter.
            while (visual != null)
            {
                visual = VisualTreeHelper.GetParent(visual) as Visual;

                if (visual is ContentPresenter presenter) return presenter.Content as Parameter;
            }

            return null;
        }

        /// <summary>
        /// 过滤器特性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParametersSource_OnFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = e.Item is Parameter parameter && parameter.IsVisible;
        }

        /// <summary>
        /// 文本框成为了焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Selecting the row that owns the focused text box keeps the grid's selected item
                // in step with the cell being edited.
                var dataGrid = textBox.FindVisualAncestor<DataGrid>();
                dataGrid.SelectedItem = GetSelectedParameter(textBox);
                textBox.Focus();
            }
        }

        /// <summary>
        /// 上下选择文本框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textbox = sender as TextBox;
            var items = ParametersDataGrid.FindVisualChildren<TextBox>().ToList();

            if (textbox != null && items.Count > 0)
            {
                // If the sender is not among the grid's text boxes, the index is -1, so Down lands
                // on the first box and Up does nothing.
                int index = items.FindIndex(x => Equals(x, textbox));

                if (e.Key == Key.Down)
                {
                    index += 1;
                    // Example with 3 boxes: from index 2, Down gives 3, which fails this bound, so
                    // focus stays on the last box.
                    if (index < items.Count)
                    {
                        Keyboard.ClearFocus();
                        items[index]?.Focus();
                    }
                }
                else if (e.Key == Key.Up)
                {
                    index -= 1;

                    if (index > -1)
                    {
                        Keyboard.ClearFocus();
                        items[index]?.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// 展开全部更改参数组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleGroup_OnClick(object sender, RoutedEventArgs e)
        {
            // Groups is null when the grid's view has no grouping, and the previous count is then
            // kept.
            if(ParametersDataGrid.Items.Groups != null)
            {
                _paramGroupCunt = ParametersDataGrid.Items.Groups.Count; // 动态获取参数组数
            }
            
            // 取消上一次
            _expandCts?.Cancel();
            // 创建新的
            _expandCts = new CancellationTokenSource();

            // 取消上一次
            _dataGridCts?.Cancel();
            // 创建新的
            _dataGridCts = new CancellationTokenSource();
            
            _expandAll = (sender as CheckBox).IsChecked.Value;

            // 隐藏表格
            HiddenDataGrid();
            // Both loops start at once. The grid is never hidden if ExpandGroup finishes within 50
            // ms, because it cancels the hiding loop before that delay passes.
            ExpandGroup();
        }

        /// <summary>
        /// 隐藏表格
        /// </summary>
        private void HiddenDataGrid()
        {
            // The loop polls about once per millisecond. After 50 ms it sets the grid Hidden on
            // every pass until it sees cancellation, then makes the grid Visible and ends. It
            // reads the field on each pass, so it reacts to whichever source the field holds at
            // that moment.
            Task.Run(async () =>
            {
                var timer = System.Diagnostics.Stopwatch.StartNew();

                while (true)
                {
                    if (_dataGridCts?.IsCancellationRequested ?? false)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ParametersDataGrid.Visibility = Visibility.Visible;
                        });
                        break;
                    }

                    //延时隐藏表格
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
        /// 展开分组
        /// </summary>
        private void ExpandGroup()
        {
            Task.Run(async () =>
            {
                try
                {
                    var timer = System.Diagnostics.Stopwatch.StartNew();

                    while (true)
                    {
                        if (_expandCts.IsCancellationRequested || timer.ElapsedMilliseconds > 2000) break;

                        int childCount = 0;
                        await Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            var expander = ParametersDataGrid.FindVisualChildren<Expander>();
                            childCount = expander.Count();

                            foreach (var e in expander)
                            {
                                e.IsExpanded = _expandAll;
                            }

                        });

                        // Example: with 7 groups, passes repeat until 7 expanders are found; if
                        // only 5 ever appear, the 2000 ms limit ends the loop.
                        if (childCount == _paramGroupCunt) break;
                        
                        await Task.Delay(1);
                    }
                }
                finally
                {
                    // This runs on every exit, including a timeout or a newer click, so the hiding
                    // loop is told to show the grid again.
                    _dataGridCts?.Cancel();
                }
            });
        }
    }
}
