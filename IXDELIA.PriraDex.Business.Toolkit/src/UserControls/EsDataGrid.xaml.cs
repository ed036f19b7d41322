/*
 * A DataGrid whose columns and rows follow two string collections, ColumnNames and RowNames. Each
 * change callback subscribes to the newly assigned collection's CollectionChanged and mirrors add,
 * remove, replace, move and reset into Columns or Items; entries already present at assignment are
 * not copied. GetRow and GetCell reach containers by index and scroll them into view when they
 * have not been generated, which lets SetBackground and SetContent work on virtualized rows. A
 * left mouse-down handler walks up the visual tree from the click target and raises CellClicked
 * with the row index and display column index.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
{
    /// <summary>
    /// EsDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class EsDataGrid
    {
        public EsDataGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised from UIElement_OnMouseDown only for a left click that lands inside a cell of a
        /// generated row.
        /// </summary>
        public event EventHandler<CellPosition> CellClicked;

        #region ColumnNames

        public static readonly DependencyProperty ColumnNamesProperty =
            DependencyProperty.Register("ColumnNames",
                typeof(ObservableCollection<string>),
                typeof(EsDataGrid),
                new PropertyMetadata(default(ObservableCollection<string>), ColumnNamesPropertyChangedCallback));

        public ObservableCollection<string> ColumnNames
        {
            get => (ObservableCollection<string>)GetValue(ColumnNamesProperty);
            set => SetValue(ColumnNamesProperty, value);
        }

        #endregion

        #region RowNames

        public static readonly DependencyProperty RowNamesProperty =
            DependencyProperty.Register("RowNames",
                typeof(ObservableCollection<string>),
                typeof(EsDataGrid),
                new PropertyMetadata(default(ObservableCollection<string>), RowNamesPropertyChangedCallback));

        public ObservableCollection<string> RowNames
        {
            get => (ObservableCollection<string>)GetValue(RowNamesProperty);
            set => SetValue(RowNamesProperty, value);
        }
        #endregion

        /// <summary>
        /// Returns null when no row container can be produced. The column index is the cell's
        /// position in the row's cells presenter. If the cell is not realized, the row and column
        /// are scrolled into view and the lookup is tried once more, and the result can still be
        /// null.
        /// </summary>
        private DataGridCell GetCell(int row, int column)
        {
            var rowContainer = GetRow(row);
            if (rowContainer != null)
            {
                var presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    ScrollIntoView(rowContainer, Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }

            return null;
        }

        public void SetBackground(int rowIndex, int columnIndex, Brush background)
        {
            // Each line repeats the full lookup. The foreground is forced to black so text stays
            // readable on the new background.
            GetCell(rowIndex, columnIndex).Background = background;
            GetCell(rowIndex, columnIndex).Foreground = new SolidColorBrush(Colors.Black);
        }

        public void SetContent(int rowIndex, int columnIndex, object content)
        {
            // This assigns the cell's Content directly, replacing whatever the column generated
            // for that cell.
            GetCell(rowIndex, columnIndex).Content = content;
            GetCell(rowIndex, columnIndex).Foreground = new SolidColorBrush(Colors.Black);
        }

        private static void ColumnNamesPropertyChangedCallback(DependencyObject dependencyObject,
    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var dataGrid = dependencyObject as EsDataGrid;
            var newParameterViews = dependencyPropertyChangedEventArgs.NewValue as ObservableCollection<string>;
            if (dataGrid == null || newParameterViews == null) return;

            // The lambda captures this collection. Later Reset events therefore rebuild the
            // columns from it, even after ColumnNames points at another collection.
            newParameterViews.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (string str in args.NewItems)
                        {
                            // New columns are 110 wide and are appended at the end of Columns,
                            // whatever NewStartingIndex is. For example, inserting "B" at index 0
                            // of ["A"] gives columns A, B.
                            dataGrid.Columns.Add(new DataGridTextColumn() { Header = str, Width = 110 });
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (string name in args.OldItems)
                        {
                            // Columns are matched by header text, and with duplicate names the
                            // first column bearing that header is the one removed.
                            dataGrid.Columns.Remove(dataGrid.Columns.FirstOrDefault(c => c.Header.ToString() == name));
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // Only the first replaced item is used, placed at NewStartingIndex.
                        dataGrid.Columns[args.NewStartingIndex] = new DataGridTextColumn() { Header = args.NewItems[0], Width = 110 };
                        break;
                    case NotifyCollectionChangedAction.Move:
                        dataGrid.Columns.Move(args.OldStartingIndex, args.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        dataGrid.Columns.Clear();
                        // Reset rebuilds every column from the collection's current contents,
                        // without the 110 width used by Add.
                        foreach (string str in newParameterViews)
                        {
                            dataGrid.Columns.Add(new DataGridTextColumn() { Header = str});
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        /// <summary>
        /// A depth-first search that tests each child before descending into it and returns the
        /// first T found at any depth, or null.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T ?? GetVisualChild<T>(v);
                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        private static void RowNamesPropertyChangedCallback(DependencyObject dependencyObject,
    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var dataGrid = dependencyObject as EsDataGrid;
            var observableCollection = dependencyPropertyChangedEventArgs.NewValue as ObservableCollection<string>;
            if (dataGrid == null || observableCollection == null) return;

            observableCollection.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var viewModel in args.NewItems)
                        {
                            // Row names go straight into Items, so the grid cannot also have
                            // ItemsSource set; WPF throws InvalidOperationException on Items.Add
                            // in that case.
                            dataGrid.Items.Add(viewModel);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var viewModel in args.OldItems)
                        {
                            dataGrid.Items.Remove(viewModel);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        dataGrid.Items[args.NewStartingIndex] = args.NewItems[0];
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // Items has no Move, so a move is done as RemoveAt followed by Insert at
                        // the target index.
                        var obj = dataGrid.Items[args.OldStartingIndex];
                        dataGrid.Items.RemoveAt(args.OldStartingIndex);
                        dataGrid.Items.Insert(args.NewStartingIndex, obj);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        dataGrid.Items.Clear();
                        foreach (var viewModel in observableCollection)
                        {
                            dataGrid.Items.Add(viewModel);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        private void EsDataGrid_OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

        }

        private DataGridRow GetRow(int index)
        {
            // The row's container may be missing under virtualization. Scrolling the item into
            // view forces it to be generated before the second lookup, which can still return
            // null, and Items[index] throws for an index out of range.
            var row = ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (row == null)
            {
                ScrollIntoView(Items[index]);
                row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        private void EsDataGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {


        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button is handled, and other buttons pass through untouched.
            if (e.ChangedButton != MouseButton.Left) return;

            var original = e.OriginalSource as DependencyObject;

            // The walk stops at either a cell or a column header, so a click on a header ends the
            // search without raising CellClicked.
            while (original != null && !(original is DataGridCell) && !(original is DataGridColumnHeader))
                original = VisualTreeHelper.GetParent(original);

            if (original is DataGridCell)
            {
                var dataGridCell = original as DataGridCell;
                while (original != null && !(original is DataGridRow))
                    original = VisualTreeHelper.GetParent(original);

                if (original is DataGridRow dataGridRow)
                {
                    var rowIndex = ItemContainerGenerator.IndexFromContainer(dataGridRow);
                    // DisplayIndex is the column's on-screen position, which differs from its
                    // index in Columns once the user reorders columns; GetCell uses the collection
                    // index.
                    var columnIndex = dataGridCell.Column.DisplayIndex;
                    CellClicked?.Invoke(this, new CellPosition(rowIndex, columnIndex));
                }
            }

           // Every left press is marked handled, including clicks on headers or empty space, so
           // handlers further along the route that do not listen for handled events never see it.
           e.Handled = true;
        }
    }
}
