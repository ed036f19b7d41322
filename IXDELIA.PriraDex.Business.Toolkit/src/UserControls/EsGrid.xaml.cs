/*
 * Adds optional light gray cell borders to a Grid: setting ShowBorder to true attaches a Loaded
 * handler that, once the grid loads, places one Border in every row and column cell.
 */
using ESVBase = IXDELIA.PriraDex.Global.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
{
    /// <summary>
    /// EsGrid.xaml 的交互逻辑
    /// </summary>
    public partial class EsGrid : Grid
    {
        public EsGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is false, so no borders are drawn unless ShowBorder is set; the change
        /// callback does all the work.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty =
        DependencyProperty.Register("ShowBorder", typeof(bool), typeof(EsGrid), new PropertyMetadata(OnShowBorderPropertyChanged));

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        private static void OnShowBorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as Grid;
            if (grid == null) return;
            if ((bool)e.OldValue)
                grid.Loaded -= (s, arg) => { };
            if ((bool)e.NewValue)
            {
                grid.Loaded += (s, arg) =>
                {
                    // The counts are read when Loaded fires, so definitions added later get no
                    // borders, and a grid with no row or column definitions gets none at all.
                    int rows = grid.RowDefinitions.Count;
                    int cols = grid.ColumnDefinitions.Count;
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < cols; j++)
                        {
                            var border = new Border() { BorderBrush = new SolidColorBrush(Colors.LightGray) };
                            // Only the first row draws a top edge and only the first column a left
                            // edge, so each shared edge is drawn once; in a 2x2 grid, cell (1,1)
                            // draws just its right and bottom edges.
                            if (i == 0 && j == 0)
                            {
                                border.BorderThickness = new Thickness(1, 1, 1, 1);
                            }
                            else if (i == 0)
                            {
                                border.BorderThickness = new Thickness(0, 1, 1, 1);
                            }
                            else if (j == 0)
                            {
                                border.BorderThickness = new Thickness(1, 0, 1, 1);
                            }
                            else
                            {
                                border.BorderThickness = new Thickness(0, 0, 1, 1);
                            }
                            Grid.SetRow(border, i);
                            Grid.SetColumn(border, j);
                            // Borders are appended after the existing children, so they render
                            // above earlier content in the same cell.
                            grid.Children.Add(border);
                        }
                    }
                };
            }
        }
    }
}
