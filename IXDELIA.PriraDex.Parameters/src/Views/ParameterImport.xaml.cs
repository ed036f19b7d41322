/*
 * Code-behind for the parameter import view. On Loaded it runs the view model's OnLoadedCommand.
 * For the parameter DataGrid it shows only visible parameters, selects the row of whichever
 * TextBox receives focus, and moves focus between the grid's TextBoxes with Up and Down.
 */
using System.Linq;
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
    /// ParameterImport.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterImport
    {
        public ParameterImport()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs the view model's OnLoadedCommand, which asks for the file to import the first time
        /// the page shows.
        /// </summary>
        private void ParameterImport_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.ParameterImportViewModel)?.OnLoadedCommand.Execute(null);
        }
        /// <summary>
        /// Starts at the parent of the given visual and returns the Content of the nearest
        /// ContentPresenter ancestor as a Parameter. Returns null if that Content is another type
        /// or no such ancestor exists.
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
        /// A row is shown only when its item is a Parameter whose IsVisible is true.
        /// </summary>
        private void ParametersSource_OnFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as Parameter)?.IsVisible ?? false;
        }

        /// <summary>
        /// Moves the enclosing grid's selection to the parameter of the focused box, then requests
        /// focus on the box again.
        /// </summary>
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox box)
            {
                box.FindVisualAncestor<DataGrid>().SelectedItem = GetSelectedParameter(box);
                box.Focus();
            }
        }
        /// <summary>
        /// Uses the grid's TextBoxes in visual-tree order. A sender not found gives index -1, so
        /// Down goes to the first box. Moves past either end are ignored, and the key is not marked
        /// handled.
        /// </summary>
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            var boxList = ParametersDataGrid.FindVisualChildren<TextBox>().ToList();
            if (textBox != null && boxList.Count > 0)
            {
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
    }
}
