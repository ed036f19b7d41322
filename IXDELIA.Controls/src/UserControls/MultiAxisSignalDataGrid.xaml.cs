/*
 * Shows a grid with one column per ColumnsNames entry and one row per RowsNames entry, and lets
 * the user choose at most one row per column, a direction for that choice and a run number. The
 * choice is kept in Map, where Map[c,0] is the chosen row of column c (-1 for none) and Map[c,1]
 * is its direction (1, -1, or 0 when cleared), and in AxisNumberProperty, which holds one run
 * index per column. Loading the control, or changing Map, NormalStr or ReverseStr, calls
 * UpdateVisual, which repaints every cell. The mouse and combo box handlers edit a clone of the
 * array and assign it back, so the dependency property sees a new value and raises its change
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// MultiAxisSignalDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class MultiAxisSignalDataGrid : UserControl
    {
        public static readonly DependencyProperty CanUpdateIoConfigStatusProperty =
            DependencyProperty.Register(nameof(CanUpdateIoConfigStatus), typeof(ICanUpdateIoConfigStatus),
                typeof(MultiAxisSignalDataGrid));

        public ICanUpdateIoConfigStatus CanUpdateIoConfigStatus
        {
            get => (ICanUpdateIoConfigStatus)GetValue(CanUpdateIoConfigStatusProperty);
            set => SetValue(CanUpdateIoConfigStatusProperty, value);
        }

        /// <summary>
        /// Registered under the name "AxisNumberProperty". UpdateCellVisual indexes it by column,
        /// so it needs at least ColumnsNames.Count entries. It has no change callback, so assigning
        /// it does not repaint the grid.
        /// </summary>
        public static readonly DependencyProperty AxisNumberPropertyProperty =
            DependencyProperty.Register("AxisNumberProperty", typeof(int[]), typeof(MultiAxisSignalDataGrid));

        public int[] AxisNumberProperty
        {
            get => (int[])GetValue(AxisNumberPropertyProperty);
            set => SetValue(AxisNumberPropertyProperty, value);
        }

        /// <summary>
        /// One item per RowsNames entry, built by OnRowsChanged and exposed through RowItems.
        /// </summary>
        public class RowItem
        {
            public string Title { get; set; }
        }

        /// <summary>
        /// The two run labels; ComboBox_SelectionChanged stores a label's position (0 or 1) in
        /// AxisNumberProperty.
        /// </summary>
        public ObservableCollection<string> Runs { get; } = new ObservableCollection<string> { "#1", "#2" };
        /// <summary>
        /// Used as the foreground of every painted cell and as the background of cells that are not
        /// chosen.
        /// </summary>
        private Brush _whiteBrush = new SolidColorBrush(Colors.White);


        public MultiAxisSignalDataGrid()
        {
            InitializeComponent();
            // UpdateVisual does nothing until IsLoaded is true, so values set before loading are
            // first painted by this handler.
            this.Loaded += SignalDataGrid_Loaded;
        }

        private void SignalDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateVisual();
        }

        public Visibility MyProperty
        {
            get => (Visibility)GetValue(MyPropertyProperty);
            set => SetValue(MyPropertyProperty, value);
        }

        public static readonly DependencyProperty MyPropertyProperty =
            DependencyProperty.Register(nameof(MyProperty), typeof(Visibility),
                typeof(MultiAxisSignalDataGrid), new PropertyMetadata(Visibility.Hidden));


        public Brush SelectBrush
        {
            get => (Brush)GetValue(SelectBrushProperty);
            set => SetValue(SelectBrushProperty, value);
        }

        public static readonly DependencyProperty SelectBrushProperty =
            DependencyProperty.Register(nameof(SelectBrush), typeof(Brush),
                typeof(MultiAxisSignalDataGrid), new PropertyMetadata(new SolidColorBrush(Colors.SkyBlue)));

        /// <summary>
        /// Written only by OnRowsChanged, which rebuilds the list from RowsNames.
        /// </summary>
        private static readonly DependencyProperty RowItemsProperty =
            DependencyProperty.Register(nameof(RowItems), typeof(List<RowItem>),
                typeof(MultiAxisSignalDataGrid), new PropertyMetadata(null));

        public List<RowItem> RowItems
        {
            get => (List<RowItem>)GetValue(RowItemsProperty);
            set => SetValue(RowItemsProperty, value);
        }

        //Map is the key 
        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register(nameof(Map), typeof(int[,]), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata(null, OnMapChnaged));

        /// <summary>
        /// Needs one row per grid column and two entries per row: [c,0] is the chosen row and [c,1]
        /// the direction. For example, {{2,1},{-1,0}} marks row 2 of column 0 in the normal
        /// direction and leaves column 1 empty.
        /// </summary>
        public int[,] Map
        {
            get => (int[,])GetValue(MapProperty);
            set => SetValue(MapProperty, value);
        }

        /// <summary>
        /// Fires only when a different array reference is assigned; editing the current array in
        /// place does not repaint, which is why the handlers clone it.
        /// </summary>
        private static void OnMapChnaged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine("runs");
            ((d as MultiAxisSignalDataGrid)).UpdateVisual();
        }

        /// <summary>
        /// Requires the control to be loaded and RowsNames, ColumnsNames and Map to be set. Every
        /// cell is revisited, so the cost is rows × columns cell lookups, and each lookup may
        /// scroll the grid.
        /// </summary>
        private void UpdateVisual()
        {
            if (this.IsLoaded)
                if (RowsNames != null && ColumnsNames != null && Map != null)
                {
                    for (int i = 0; i < ColumnsNames.Count; ++i) //columns
                        for (int j = 0; j < RowsNames.Count; ++j) //rows
                        {
                            // The argument order is (row, column). A cell counts as chosen when
                            // its column's Map[i,0] equals its row index; the value -1 matches no
                            // row.
                            UpdateCellVisual(j, i, Map[i,0] == j);
                        }
                }
        }

        private static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register(nameof(RowsNames), typeof(List<string>), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata(null, OnRowsChanged));

        public List<string> RowsNames
        {
            get => (List<string>)GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        /// <summary>
        /// A new list is assigned instead of editing the old one, so the RowItems property
        /// registers the change; this handler does not repaint the cells.
        /// </summary>
        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var xamlIcon = (d as MultiAxisSignalDataGrid);
            var rowItems = new List<RowItem>();
            for (int i = 0; i < xamlIcon.RowsNames.Count; ++i)
            {
                rowItems.Add(new RowItem { Title = xamlIcon.RowsNames[i] });
            }

            xamlIcon.RowItems = rowItems;
        }

        private static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(nameof(ColumnsNames), typeof(List<string>), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata(null, OnColumnsChanged));

        public List<string> ColumnsNames
        {
            get => (List<string>)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        /// <summary>
        /// Adds one read-only text column, 100 pixels wide, per name. Each underscore is doubled so
        /// the header shows it literally instead of treating it as an access-key marker: "AXIS_X"
        /// becomes "AXIS__X" and displays as AXIS_X.
        /// </summary>
        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var xamlIcon = (d as MultiAxisSignalDataGrid);
            DataGridLength dataGridLength = 100;
            for (int i = 0; i < xamlIcon.ColumnsNames.Count; ++i)
            {
                xamlIcon.dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = xamlIcon.ColumnsNames[i].Replace("_", "__"),
                    Width = dataGridLength,
                    IsReadOnly = true
                });
            }
        }

        /// <summary>
        /// Text shown on the toggle button of a chosen cell whose direction is 1; ReverseStr plays
        /// the same role for -1, and both share a callback that repaints the grid.
        /// </summary>
        public static readonly DependencyProperty NormalStrProperty =
            DependencyProperty.Register(nameof(NormalStr), typeof(string), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata(String.Empty, OnContentChanged));

        public string NormalStr
        {
            get => (string)GetValue(NormalStrProperty);
            set { SetValue(NormalStrProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MultiAxisSignalDataGrid).UpdateVisual();
        }

        public static readonly DependencyProperty ReverseStrProperty =
            DependencyProperty.Register(nameof(ReverseStr), typeof(string), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata(String.Empty, OnContentChanged));

        public string ReverseStr
        {
            get => (string)GetValue(ReverseStrProperty);
            set => SetValue(ReverseStrProperty, value);
        }

        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.Register(nameof(NormalBrush), typeof(Brush), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata((Brush)new BrushConverter().ConvertFromString("#53A9FF")));

        public Brush NormalBrush
        {
            get => (Brush)GetValue(NormalBrushProperty);
            set => SetValue(NormalBrushProperty, value);
        }

        public static readonly DependencyProperty ReverseBrushProperty =
            DependencyProperty.Register(nameof(ReverseBrush), typeof(Brush), typeof(MultiAxisSignalDataGrid),
                new PropertyMetadata(new SolidColorBrush(Colors.Brown)));

        public Brush ReverseBrush
        {
            get => (Brush)GetValue(ReverseBrushProperty);
            set => SetValue(ReverseBrushProperty, value);
        }

        /// <summary>
        /// Sets the cell's text to its row name. A chosen cell gets SelectBrush and a toggle button
        /// styled by direction: 1 gives NormalBrush/NormalStr, -1 gives ReverseBrush/ReverseStr,
        /// and 0 leaves the button as it was. A cell that is not chosen only gets a white
        /// background; its button and combo box are left unchanged.
        /// </summary>
        private void UpdateCellVisual(int row, int column, bool status)
        {

            DataGridCell cell = GetCell(row, column);
            if (cell == null)
                return;
            ToggleButton templateChild = cell.Template.FindName("btn", cell) as ToggleButton;

            var mapdirection = Map[column, 1];
            var comboBox = cell.Template.FindName("comboBox", cell) as ComboBox;
            cell.Foreground = _whiteBrush;
            cell.Content = RowsNames[row];

            if (status)
            {
                cell.Background = SelectBrush;
                if (mapdirection == 1)
                {
                    templateChild.Background = NormalBrush;
                    templateChild.Content = NormalStr;
                }
                else if (mapdirection == -1)
                {
                    templateChild.Background = ReverseBrush;
                    templateChild.Content = ReverseStr;
                };

                // Only run indices 0 and 1, matching the two Runs entries, are pushed to the combo
                // box; any other value leaves its selection as it is.
                if (AxisNumberProperty[column] == 0)
                {
                    comboBox.SelectedIndex = 0;
                }
                else if (AxisNumberProperty[column] == 1)
                {
                    comboBox.SelectedIndex = 1;
                }
            }
            else
            {
                cell.Background = _whiteBrush;
            }
        }

        //在视觉树上递归向下查找指定类型的visual
        private T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)//获取该连接目标的子物体的个数
            {

                var child = (Visual)VisualTreeHelper.GetChild(parent, i);

                // Depth-first search: a child of type T is returned at once; otherwise that
                // child's whole subtree is searched before its next sibling.
                var visChild = child as T ?? GetVisualChild<T>(child);//获取子物体的孩子，转换为T类型

                if (visChild != null)
                    return visChild;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the row cannot be realized. Otherwise it looks up the cell by column
        /// position and tries once more after scrolling that column into view.
        /// </summary>
        private DataGridCell GetCell(int row, int column)
        {
            var rowContainer = GetRow(row);
            if (rowContainer != null)
            {
                // The cells of a row sit under its DataGridCellsPresenter, whose generator maps
                // column positions to cell containers.
                var presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    // Scrolls the row's item and column into view; the retry below relies on
                    // virtualization having produced the cell.
                    dataGrid.ScrollIntoView(rowContainer.Item, dataGrid.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }

                return cell;
            }

            return null;
        }

        //获取行
        private DataGridRow GetRow(int index)
        {
            // A virtualized row has no container until it is scrolled into view, so the lookup is
            // tried again after scrolling and a layout pass.
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                dataGrid.UpdateLayout();
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        /// <summary>
        /// wpf datagrid单元格鼠标点击时行列两坐标
        /// </summary>
        private void DataGridCell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to the nearest cell or column header; a click on a
            // header changes nothing.
            DependencyObject originalSource = e.OriginalSource as DependencyObject;

            while (originalSource != null && !(originalSource is DataGridCell || originalSource is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource is DataGridCell)
            {
                var touchedCell = originalSource as DataGridCell; // This is the DataGridCell object 
                while (originalSource != null && !(originalSource is DataGridRow))
                {
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                }

                var touchedRow = originalSource as DataGridRow; //This is the DataGridRow object 
                if (touchedRow != null)
                {
                    var rowIndex =
                        dataGrid.ItemContainerGenerator.IndexFromContainer(touchedRow); // Row index of the touched cell
                    int columnIndex = touchedCell.Column.DisplayIndex; // column index of the touched cell
                    UpdateMaps(rowIndex, columnIndex); //update map
                }
            }

            // Marked handled in every case, including header clicks, so the press does not route
            // any further.
            e.Handled = true;
        }

        /// <summary>
        /// Clicking the chosen row of a column clears it; clicking any other row chooses it with
        /// direction 1. For example, if Map[2,0] is 3, a click on row 3 of column 2 gives (-1, 0),
        /// and a click on row 1 gives (1, 1).
        /// </summary>
        private void UpdateMaps(int rowIndex, int columnIndex)
        {
            var temp = (int[,])this.Map.Clone();
            if (temp[columnIndex, 0] == rowIndex)
            {
                temp[columnIndex, 0] = -1;
                temp[columnIndex, 1] = 0;
            }
            else
            {
                temp[columnIndex, 0] = rowIndex;
                temp[columnIndex, 1] = 1;
            }

            Map = temp;
        }
        /// <summary>
        /// Flips the direction of the clicked cell's column by negating it. Assigning the clone
        /// always triggers a repaint, even when no row was found and the values are unchanged.
        /// </summary>
        private void ToggleButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = (sender as ToggleButton).TemplatedParent as DataGridCell;

            DependencyObject originalSource = e.OriginalSource as DependencyObject;

            while (originalSource != null && !(originalSource is DataGridRow))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            DataGridRow touchedRow = originalSource as DataGridRow; //This is the DataGridRow object 
            var temp = (int[,])Map.Clone();
            if (touchedRow != null)
            {
                int columnIndex = cell.Column.DisplayIndex; // column index of the touched cell
                // 1 becomes -1 and -1 becomes 1; a cleared column keeps 0.
                temp[columnIndex, 1] = -temp[columnIndex, 1];
            }

            Map = temp;
        }

        //轴组号
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex in UpdateCellVisual also raises this handler when the
            // selection changes, and it then writes the same value back.
            var cmb = sender as ComboBox;
            int columnIndex = (cmb.TemplatedParent as DataGridCell).Column.DisplayIndex;
            var temp = (int[])AxisNumberProperty.Clone();
            // Stores SelectedIndex only when it is a valid Runs position; a cleared selection (-1)
            // leaves the stored run number unchanged.
            foreach (string item in Runs)
            {
                if (cmb.SelectedIndex == Runs.IndexOf(item))
                {
                    temp[columnIndex] = cmb.SelectedIndex;
                }
            }

            AxisNumberProperty = temp;
        }
    }
}
