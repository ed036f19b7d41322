/*
 * Builds the grid's columns from a bound list of header strings and its rows from a bound list of
 * row-name strings, and keeps both in step with later changes to those lists. Cells are reached by
 * row and column index through GetRow and GetCell, which create missing containers by scrolling,
 * applying templates and forcing layout. That lets SetBackground and SetContent style cells that
 * were not yet realized. The mouse handlers turn a click into a CellPosition of row index and
 * column DisplayIndex and raise CellClicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// EsDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class EsDataGrid
    {
        public EsDataGrid() {
            InitializeComponent();
        }

        /// <summary>
        /// 单击表格的某个单元格
        /// </summary>
        public event EventHandler<CellPosition> CellClicked;

        /// <summary>
        /// 传递列头表达式
        /// </summary>
        public static readonly DependencyProperty ColumnNamesProperty = DependencyProperty.Register(
                "ColumnNames",
                typeof(ObservableCollection<string>),
                typeof(EsDataGrid),
                new PropertyMetadata(null, ColumnNamesPropertyChangedCallback)
            );

        /// <summary>
        /// 传递行头表达式
        /// </summary>
        public static readonly DependencyProperty RowNamesProperty = DependencyProperty.Register(
                "RowNames",
                typeof(ObservableCollection<string>),
                typeof(EsDataGrid),
                new PropertyMetadata(null, RowNamesPropertyChangedCallback)
            );

        #region 属性

        /// <summary>
        /// 列定义
        /// </summary>
        public ObservableCollection<string> ColumnNames {
            get {
                return (ObservableCollection<string>)GetValue(ColumnNamesProperty);
            }
            // Assigning a different collection runs ColumnNamesPropertyChangedCallback. Assigning
            // the same instance again does not, because WPF skips the callback when the value is
            // unchanged.
            set {
                SetValue(ColumnNamesProperty, value);
            }
        }

        /// <summary>
        /// 行定义
        /// </summary>
        public ObservableCollection<string> RowNames {
            get {
                return (ObservableCollection<string>)GetValue(RowNamesProperty);
            }
            // As with ColumnNames, only a different collection instance runs
            // RowNamesPropertyChangedCallback.
            set {
                SetValue(RowNamesProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Returns the cell container for a row index in Items and a column index, or null when no
        /// row container can be obtained. Containers exist only for realized rows and cells, so
        /// GetRow realizes the row and this method realizes the cell.
        /// </summary>
        private DataGridCell GetCell(int row, int column) {
            DataGridRow rowObject = GetRow(row);
            if (rowObject != null) {
                var presenter = GetVisualChild<DataGridCellsPresenter>(rowObject);
                if (presenter == null) {
                    rowObject.ApplyTemplate();
                    presenter = GetVisualChild<DataGridCellsPresenter>(rowObject);
                }

                // The cell presenter is taken from the row's visual tree, so the row's template is
                // applied first when the row has not been laid out yet.
                DataGridCell obj = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                // A cell can still be missing when its column is off-screen. Scrolling with the
                // column realizes it, and here column is used both as the presenter's container
                // index and as an index into Columns.
                if (obj == null) {
                    ScrollIntoView(rowObject, Columns[column]);
                    obj = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }

                return obj;
            }
            return null;
        }

        /// <summary>
        /// GetCell's result is used without a null check, so the row must be realizable. Each of
        /// the two assignments looks the cell up again, and the text colour is reset to black with
        /// every new background.
        /// </summary>
        public void SetBackground(int rowIndex, int columnIndex, Brush background) {
            GetCell(rowIndex, columnIndex).Background = background;
            GetCell(rowIndex, columnIndex).Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Writes to the cell container's Content directly. The row's item, which is its name
        /// string, stays unchanged.
        /// </summary>
        public void SetContent(int rowIndex, int columnIndex, object content) {
            GetCell(rowIndex, columnIndex).Content = content;
            GetCell(rowIndex, columnIndex).Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Names already in a newly assigned collection are added as columns, and later changes to
        /// the collection are mirrored. The handler is attached to every new
        /// collection and is never detached from the old one.
        /// </summary>
        private static void ColumnNamesPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            // The callback is static, so the grid comes from the DependencyObject. A null NewValue
            // returns early and leaves the existing columns in place.
            var dataGrid = dependencyObject as EsDataGrid;
            var expression = dependencyPropertyChangedEventArgs.NewValue as ObservableCollection<string>;
            if (dataGrid == null || expression == null) {
                return;
            }

            // Each name becomes a text column 110 wide, headed by that name. Existing columns are
            // not cleared first, so assigning a second collection appends to them.
            foreach (string column in expression) {
                dataGrid.Columns.Add(new DataGridTextColumn { Header = column, Width = 110 });
            }

            expression.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args) {
                switch (args.Action) {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var column in args.NewItems) {
                            dataGrid.Columns.Add(new DataGridTextColumn { Header = column as string, Width = 110 });
                        }

                        break;
                    // Columns are matched by header text. With duplicate names, the first matching
                    // column is removed, whatever OldStartingIndex says.
                    case NotifyCollectionChangedAction.Remove:
                        foreach (string name in args.OldItems) {
                            dataGrid.Columns.Remove(dataGrid.Columns.FirstOrDefault(c => c.Header.ToString() == name));
                        }

                        break;
                    // Only NewItems[0] is used, and the column at NewStartingIndex is replaced by
                    // a new one, so settings on the old column do not carry over.
                    case NotifyCollectionChangedAction.Replace:
                        dataGrid.Columns[args.NewStartingIndex] = new DataGridTextColumn { Header = args.NewItems[0] as string, Width = 110 };
                        break;
                    // This relies on Columns being in the same order as the collection.
                    case NotifyCollectionChangedAction.Move:
                        dataGrid.Columns.Move(args.OldStartingIndex, args.NewStartingIndex);
                        break;
                    // Rebuilds from the collection's current contents, and these columns get no
                    // explicit Width.
                    case NotifyCollectionChangedAction.Reset:
                        dataGrid.Columns.Clear();
                        foreach (string column in expression) {
                            dataGrid.Columns.Add(new DataGridTextColumn { Header = column }); ;
                        }
                        break;
                    // Any other action throws from inside the collection's change notification,
                    // back into the code that changed the collection.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        /// <summary>
        /// Searches depth-first and returns the first descendant of type T, testing each child
        /// before descending into it. It returns null when no match exists, for example when the
        /// template has not been applied yet.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++) {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null) {
                    child = GetVisualChild<T>(v);
                }
                if (child != null) {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Row names are placed directly into Items, so each row's item is its name string. As with
        /// columns, names already present are added and later changes are mirrored.
        /// </summary>
        private static void RowNamesPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            var dataGrid = dependencyObject as EsDataGrid;
            var expression = dependencyPropertyChangedEventArgs.NewValue as ObservableCollection<string>;
            if (dataGrid == null || expression == null) {
                return;
            }

            // Each name string is itself the row item. Items can only be changed this way while
            // ItemsSource is not set.
            foreach (object item in expression) {
                dataGrid.Items.Add(item);
            }

            expression.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args) {
                switch (args.Action) {
                    case NotifyCollectionChangedAction.Add:
                        foreach (object item in args.NewItems) {
                            dataGrid.Items.Add(item);
                        }
                        break;
                    // Items.Remove removes the first equal string, so with duplicate row names an
                    // earlier row may go instead of the one at OldStartingIndex.
                    case NotifyCollectionChangedAction.Remove:
                        foreach (object item in args.OldItems) {
                            dataGrid.Items.Remove(item);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        dataGrid.Items[args.NewStartingIndex] = args.NewItems[0];
                        break;
                    // The move is done as remove then insert, which matches
                    // ObservableCollection.Move. For example, moving index 0 to 2 in [a, b, c]
                    // gives [b, c, a].
                    case NotifyCollectionChangedAction.Move:
                        var s = dataGrid.Items[args.OldStartingIndex];
                        dataGrid.Items.RemoveAt(args.OldStartingIndex);
                        dataGrid.Items.Insert(args.NewStartingIndex, s);
                        break;
                    // Clears and re-adds every current name, so rows and names line up again after
                    // a bulk change.
                    case NotifyCollectionChangedAction.Reset:
                        dataGrid.Items.Clear();
                        foreach (object column in expression) {
                            dataGrid.Items.Add(column);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        private void EsDataGrid_OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) {

        }

        /// <summary>
        /// Returns the row container for an item index. When virtualization has not created it, the
        /// item is scrolled into view, and UpdateLayout makes the generator produce it before the
        /// second lookup. The result may still be null.
        /// </summary>
        private DataGridRow GetRow(int index) {
            var row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null) {
                ScrollIntoView(Items[index]);
                UpdateLayout();
                row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        private void EsDataGrid_OnMouseDown(object sender, MouseButtonEventArgs e) {
            if (SelectedCells.Count == 0) {
                return;
            }

            // Reports the current item and the first selected cell, not the element under the
            // pointer. Nothing is raised when CurrentItem is not in Items, since IndexOf then
            // gives -1, or when the column's DisplayIndex is -1.
            var rowIndex = Items.IndexOf(CurrentItem);
            var columnIndex = SelectedCells[0].Column.DisplayIndex;
            if (rowIndex < 0 || columnIndex < 0) {
                return;
            }

            CellClicked?.Invoke(this, new CellPosition(rowIndex, columnIndex));
        }


        /// <summary>
        /// Walks up from the clicked element to the nearest cell or column header. Only a cell
        /// leads to CellClicked, and header clicks end without raising it.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e) {
            DependencyObject depObj = e.OriginalSource as DependencyObject;
            //所选对象不是单元格和表头
            while (depObj != null && !(depObj is DataGridCell) &&
                   !(depObj is System.Windows.Controls.Primitives.DataGridColumnHeader)) {
                depObj = VisualTreeHelper.GetParent(depObj);
            }
            //以下是单元格选择事件
            if (depObj is DataGridCell) {
                DataGridCell cell = depObj as DataGridCell;
                while (depObj != null && !(depObj is DataGridRow)) {
                    depObj = VisualTreeHelper.GetParent(depObj);

                }
                if (depObj is DataGridRow) {
                    DataGridRow row = depObj as DataGridRow;

                    var rowIndex = this.ItemContainerGenerator.IndexFromContainer(row);
                    // DisplayIndex is the column's visual position. After the user reorders
                    // columns it differs from the index into Columns that GetCell expects.
                    var columnIndex = cell.Column.DisplayIndex;

                    this.CellClicked?.Invoke(this, new CellPosition(rowIndex, columnIndex));
                }
            }
            // Every click is marked handled, including header and empty-area clicks. Outer
            // handlers of this routed event therefore stop receiving it unless they are registered
            // for handled events.
            e.Handled = true;
        }
    }
}
