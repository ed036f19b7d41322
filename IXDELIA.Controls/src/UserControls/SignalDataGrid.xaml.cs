/*
 * Shows an assignment grid with one row per name in RowsNames. Grid column 0 holds a status cell,
 * and ColumnsNames[j] is shown as grid column j + 1. The int[,] Map holds the state: for each row,
 * slot 0 is the 1-based data column the row is assigned to (-1 for none), and slot 1 is a status
 * of 1, -1 or 0 that the status cell shows with NormalStr/NormalBrush, ReverseStr/ReverseBrush or
 * blank. Clicks go through Cell_OnMouseDown into UpdateMaps, which replaces Map. The Map change
 * callback then repaints every cell through UpdateVisual, GetCell and GetVisualChild.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    ///     SignalDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class SignalDataGrid
    {
        /// <summary>
        /// UpdateVisual reads Map[i,0] and Map[i,1] for every index of RowsNames, so Map needs at
        /// least that many rows and two slots per row.
        /// </summary>
        public static readonly DependencyProperty MapProperty = DependencyProperty.Register("Map", typeof(int[,]),
            typeof(SignalDataGrid), new PropertyMetadata(null, OnMapChnaged));

        /// <summary>
        /// Replaced, not edited, by OnRowsChanged with one RowItem per row name.
        /// </summary>
        private static readonly DependencyProperty RowItemsProperty =
            DependencyProperty.Register("RowItems", typeof(List<RowItem>),
                typeof(SignalDataGrid), new PropertyMetadata(null));

        private static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("RowsNames", typeof(List<string>),
                typeof(SignalDataGrid), new PropertyMetadata(null, OnRowsChanged));

        private static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("ColumnsNames", typeof(List<string>),
                typeof(SignalDataGrid), new PropertyMetadata(null, OnColumnsChanged));

        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.Register("NormalBrush", typeof(Brush),
                typeof(SignalDataGrid), new PropertyMetadata(new SolidColorBrush(Colors.Blue)));

        public static readonly DependencyProperty ReverseBrushProperty =
            DependencyProperty.Register("ReverseBrush", typeof(Brush),
                typeof(SignalDataGrid), new PropertyMetadata(new SolidColorBrush(Colors.Brown)));

        public static readonly DependencyProperty SelectBrushProperty =
            DependencyProperty.Register("SelectBrush", typeof(Brush),
                typeof(SignalDataGrid), new PropertyMetadata(new SolidColorBrush(Colors.SkyBlue)));

        /// <summary>
        /// Texts shown in the status cell for status 1 and -1; changing any of them repaints the
        /// grid.
        /// </summary>
        public static readonly DependencyProperty ConfigStrProperty = DependencyProperty.Register("ConfigStr",
            typeof(string), typeof(SignalDataGrid), new PropertyMetadata(string.Empty, OnContentChanged));

        public static readonly DependencyProperty NormalStrProperty = DependencyProperty.Register("NormalStr",
            typeof(string), typeof(SignalDataGrid), new PropertyMetadata(string.Empty, OnContentChanged));

        public static readonly DependencyProperty ReverseStrProperty = DependencyProperty.Register("ReverseStr",
            typeof(string), typeof(SignalDataGrid), new PropertyMetadata(string.Empty, OnContentChanged));

        public static readonly DependencyProperty CanUpdateIoConfigStatusProperty =
            DependencyProperty.Register("CanUpdateIoConfigStatus", typeof(ICanUpdateIoConfigStatus),
                typeof(SignalDataGrid), new PropertyMetadata(null, OnCanUpdateChanged));

        /// <summary>
        /// Used for every foreground and for unselected backgrounds, so an unselected data cell
        /// draws white text on white and the row name is visible only in the selected column.
        /// </summary>
        private readonly Brush _whiteBrush = new SolidColorBrush(Colors.White);

        public SignalDataGrid()
        {
            InitializeComponent();
            // Row containers do not exist before loading, so UpdateVisual does nothing until then
            // and the Loaded handler paints once.
            Loaded += SignalDataGrid_Loaded;
        }

        public int[,] Map
        {
            get => (int[,]) GetValue(MapProperty);
            set => SetValue(MapProperty, value);
        }

        private List<RowItem> RowItems
        {
            get => (List<RowItem>) GetValue(RowItemsProperty);
            set => SetValue(RowItemsProperty, value);
        }

        public List<string> RowsNames
        {
            get => (List<string>) GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        public List<string> ColumnsNames
        {
            get => (List<string>) GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public Brush NormalBrush
        {
            get => (Brush) GetValue(NormalBrushProperty);
            set => SetValue(NormalBrushProperty, value);
        }

        public Brush ReverseBrush
        {
            get => (Brush) GetValue(ReverseBrushProperty);
            set => SetValue(ReverseBrushProperty, value);
        }

        public Brush SelectBrush
        {
            get => (Brush) GetValue(SelectBrushProperty);
            set => SetValue(SelectBrushProperty, value);
        }

        public string ConfigStr
        {
            get => (string) GetValue(ConfigStrProperty);
            set => SetValue(ConfigStrProperty, value);
        }

        public string NormalStr
        {
            get => (string) GetValue(NormalStrProperty);
            set => SetValue(NormalStrProperty, value);
        }

        public string ReverseStr
        {
            get => (string) GetValue(ReverseStrProperty);
            set => SetValue(ReverseStrProperty, value);
        }

        public ICanUpdateIoConfigStatus CanUpdateIoConfigStatus
        {
            get => (ICanUpdateIoConfigStatus) GetValue(CanUpdateIoConfigStatusProperty);
            set => SetValue(CanUpdateIoConfigStatusProperty, value);
        }

        private static void OnCanUpdateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void SignalDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateVisual();
        }

        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var signalDataGrid = d as SignalDataGrid;
            // A new list is built and assigned, so the RowItems property itself changes value.
            var rowItems = new List<RowItem>();
            for (var i = 0; i < signalDataGrid.RowsNames.Count; i++)
                rowItems.Add(new RowItem
                {
                    Title = signalDataGrid.RowsNames[i]
                });
            signalDataGrid.RowItems = rowItems;
        }

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var signalDataGrid = d as SignalDataGrid;
            // Each name appends a read-only text column 100 px wide after the columns the grid
            // already holds. Doubling each underscore keeps it from being read as an access-key
            // marker, so the header shows the name as given.
            DataGridLength width = 100;
            for (var i = 0; i < signalDataGrid.ColumnsNames.Count; i++)
                signalDataGrid.dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = signalDataGrid.ColumnsNames[i].Replace("_", "__"),
                    Width = width,
                    IsReadOnly = true
                });
        }

        private static void OnMapChnaged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var signalDataGrid = d as SignalDataGrid;
            signalDataGrid.UpdateVisual();
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var signalDataGrid = d as SignalDataGrid;
            signalDataGrid.UpdateVisual();
        }

        /// <summary>
        /// Builds a map of length rows, all unassigned (-1, 0), then gives row i column i+1 with
        /// status 1 along the diagonal; with 3 rows and 2 columns the result is [1,1], [2,1],
        /// [-1,0]. length must be at least the smaller of the two name counts.
        /// </summary>
        private void InitMaps(int length)
        {
            var map = new int[length, 2];
            for (var i = 0; i < map.GetLength(0); i++)
            {
                map[i, 0] = -1;
                map[i, 1] = 0;
            }

            var minLength = Math.Min(RowsNames.Count, ColumnsNames.Count);
            for (var i = 0; i < minLength; i++)
            {
                map[i, 0] = i + 1;
                map[i, 1] = 1;
            }

            Map = map;
        }

        private void UpdateMaps(int row, int column)
        {
            // Works on a copy and assigns it, because setting a dependency property to the same
            // array instance raises no change callback and the grid would not repaint.
            var map = (int[,]) Map.Clone();
            // Column 0 is the status cell: negating swaps 1 and -1 and leaves an unassigned row's
            // 0 at 0.
            if (column == 0)
            {
                map[row, 1] = -map[row, 1];
            }
            else if (map[row, 0] == column)
            {
                // Clicking the column the row already holds clears the row.
                map[row, 0] = -1;
                map[row, 1] = 0;
            }
            else
            {
                // A column belongs to at most one row: any row holding it is cleared before this
                // row takes it with status 1. For the map [2,1], [-1,0], clicking row 1 column 2
                // gives [-1,0], [2,1].
                for (var i = 0; i < map.GetLength(0); i++)
                    if (map[i, 0] == column)
                    {
                        map[i, 0] = -1;
                        map[i, 1] = 0;
                    }

                map[row, 0] = column;
                map[row, 1] = 1;
            }

            Map = map;
        }

        private void UpdateVisual()
        {
            // All three inputs must be set and the control loaded, since GetCell needs generated
            // row containers.
            if (IsLoaded && RowsNames != null && ColumnsNames != null && Map != null)
            {
                for (var i = 0; i < RowsNames.Count; i++)
                {
                    // Status goes to grid column 0; data column j+1 is highlighted when the row's
                    // Map[i,0] equals j+1.
                    UpdateConfigVisual(i, Map[i, 1]);
                    for (var j = 0; j < ColumnsNames.Count; j++) UpdateCellVisual(i, j + 1, Map[i, 0] == j + 1);
                }
            }
        }

        private void UpdateConfigVisual(int row, int status)
        {
            var cell = GetCell(row, 0);
            cell.Foreground = _whiteBrush;
            // Any status other than 1 or -1 blanks the cell.
            if (status == 1)
            {
                cell.Background = NormalBrush;
                cell.Content = NormalStr;
            }
            else if (status == -1)
            {
                cell.Background = ReverseBrush;
                cell.Content = ReverseStr;
            }
            else
            {
                cell.Background = _whiteBrush;
                cell.Content = string.Empty;
            }
        }

        private void UpdateCellVisual(int row, int column, bool status)
        {
            var cell = GetCell(row, column);
            cell.Foreground = _whiteBrush;
            cell.Content = RowsNames[row];
            if (status)
                cell.Background = SelectBrush;
            else
                cell.Background = _whiteBrush;
        }

        /// <summary>
        /// A virtualized row has no container until it is scrolled into view, so layout is run
        /// before the second lookup.
        /// </summary>
        private DataGridRow GetRow(int index)
        {
            var row = (DataGridRow) dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                dataGrid.UpdateLayout();
                row = (DataGridRow) dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        /// <summary>
        /// Finds the row's DataGridCellsPresenter in its visual tree and asks its generator for the
        /// cell. If column virtualization has not created that cell yet, it scrolls toward it and
        /// asks once more. Returns null when no row container exists.
        /// </summary>
        private DataGridCell GetCell(int row, int column)
        {
            var rowContainer = GetRow(row);
            if (rowContainer != null)
            {
                //下面代码实际是从上面代码的row容器中获取了名为PART_CellsPresenter的控件
                var presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                //然后通过ItemContainerGenerator.ContainerFromIndex(column)得到指定索引处的DataGridCell
                var cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                    cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }

                return cell;
            }

            return null;
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// match in child order, or null; parent itself is never tested.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local")]
        private T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T childElement = null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var element = (Visual) VisualTreeHelper.GetChild(parent, i);
                var childElement1 = element as T;
                if (childElement1 == null) childElement1 = GetVisualChild<T>(element);
                childElement = childElement1;
                if (childElement != null) break;
            }

            return childElement;
        }

        /// <summary>
        /// Walks up from the clicked element to the nearest DataGridCell or column header, so a
        /// header click changes nothing. For a cell, the row index comes from its row container and
        /// the column from DisplayIndex, i.e. the column's current on-screen position. When the
        /// CanUpdateIoConfigStatus hook returns false, the method returns before marking the event
        /// handled; otherwise the event is marked handled even when no cell was hit.
        /// </summary>
        private void Cell_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as DependencyObject;
            while (originalSource != null && (!(originalSource is DataGridCell) &&
                                              !(originalSource is DataGridColumnHeader)))
                originalSource = VisualTreeHelper.GetParent(originalSource);
            if (originalSource is DataGridCell)
            {
                var dataGridCell = originalSource as DataGridCell;
                while (originalSource != null && !(originalSource is DataGridRow))
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                if (originalSource is DataGridRow dataGridRow)
                {
                    var index = dataGrid.ItemContainerGenerator.IndexFromContainer(dataGridRow);
                    var subIndex = dataGridCell.Column.DisplayIndex;
                    if (CanUpdateIoConfigStatus != null &&
                        !CanUpdateIoConfigStatus.CanUpdate(string.Empty, subIndex, index, 1))
                        return;
                    UpdateMaps(index, subIndex);
                }
            }

            e.Handled = true;
        }

        private class RowItem
        {
            public string Title { get; set; }
        }
    }
}
