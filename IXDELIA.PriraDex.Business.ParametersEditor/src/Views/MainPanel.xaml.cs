/*
 * A code-behind for a panel showing parameters in a DataGrid. It calls the view model's OnLoaded
 * with a motor only after two events: a dispatcher callback queued at construction, and a SetMotor
 * call, in either order. Context-menu handlers pass the grid's selected rows to the view model to
 * read, write, or write to all axes. A filter hides parameters whose IsVisible is false. Keyboard
 * handlers keep the grid selection in step with a focused TextBox and move focus with Up and Down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.ParametersEditor.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xceed.Wpf.AvalonDock.Controls;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Views
{
    public partial class MainPanel : IMultiAxisPanelView
    {
        private readonly IParametersEditorMainPanelViewModel _parametersEditorMainPanelViewModel;

        public MainPanel()
        {
            InitializeComponent();

            // If DataContext is not this view-model type, _isComponentReady is never set, so
            // OnLoaded is never called.
            _parametersEditorMainPanelViewModel = DataContext as IParametersEditorMainPanelViewModel;

            if(_parametersEditorMainPanelViewModel != null)
            {
                Dispatcher?.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    _isComponentReady = true;
                    SetViewModelMotor();
                }));
            }
        }

        /// <summary>
        /// Both the dispatcher callback and SetMotor call this, so whichever happens second
        /// triggers OnLoaded. A later SetMotor call runs OnLoaded again with the new motor.
        /// </summary>
        private void SetViewModelMotor()
        {
            if (_isComponentReady && _isMotorReady)
            {
                _parametersEditorMainPanelViewModel?.OnLoaded(_motor);
            }
        }

        /// <summary>
        /// Gets the selected Parameter.
        /// </summary>
        /// <param name="visual">The Visual element.</param>
        /// <returns>The selected Parameter or null.</returns>
        private static Parameter GetSelectedParameter(Visual visual)
        {
            // The loop starts from the parent, so the given visual itself is never tested. It
            // stops at the first ContentPresenter even when that presenter's content is not a
            // Parameter.
            while (visual != null)
            {
                visual = VisualTreeHelper.GetParent(visual) as Visual;
                if (visual is ContentPresenter)
                {
                    return (visual as ContentPresenter)?.Content as Parameter;
                }
            }

            return null;
        }

        private void ParametersSource_OnFilter(object sender, FilterEventArgs e)
        {
            // Items that are not Parameters are always rejected.
            e.Accepted = (e.Item as Parameter)?.IsVisible ?? false;
        }

        private async void ReadSelectionMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            await _parametersEditorMainPanelViewModel.ReadSelectedParametersAsync(ParametersDataGrid.SelectedItems.Cast<Parameter>());
        }

        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Check the textbox to update the DataGrid selected item when focus through keyboard or a mouse click selecting all the text inside it.
            if (sender is TextBox tb)
            {
                // Select the DataGrid correspondent item.
                tb.FindVisualAncestor<DataGrid>().SelectedItem = GetSelectedParameter(tb);

                // Focus the textbox in case is loosed due to the change of the active cell.
                tb.Focus();
            }
        }

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox selectedTextBox = sender as TextBox;
            var textBoxes = ParametersDataGrid.FindVisualChildren<TextBox>().ToList();

            if (selectedTextBox != null && textBoxes.Count > 0)
            {
                // FindIndex returns -1 when the sender is not found. Down then gives 0 and focuses
                // the first box, while Up gives -2 and does nothing.
                int index = textBoxes.FindIndex(x => Equals(x, selectedTextBox));
                bool move = false;

                if (e.Key == Key.Down)
                {
                    index += 1;
                    // With 3 boxes and index 2, Down gives 3, which is not below 3, so focus stays
                    // put.
                    move = index < textBoxes.Count;
                }
                else if (e.Key == Key.Up)
                {
                    index -= 1;
                    move = index > -1;
                }

                if (move)
                {
                    Keyboard.ClearFocus();
                    textBoxes[index]?.Focus();
                }
            }
        }

        private async void WriteSelectionMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // This handler and WriteSelectionToAllAxes_OnClick differ only in the boolean they
            // pass; this one passes false.
            await _parametersEditorMainPanelViewModel.WriteSelectedParametersAsync(ParametersDataGrid.SelectedItems.Cast<Parameter>(), false);
        }

        private bool _isComponentReady;
        private bool _isMotorReady;
        private Motor _motor;
        /// <summary>
        /// Stores the motor and marks it ready, then tries the same gate as the constructor's
        /// dispatcher callback.
        /// </summary>
        public void SetMotor(Motor motor)
        {
            _isMotorReady = true;
            _motor = motor;

            SetViewModelMotor();
        }

        private async void WriteSelectionToAllAxes_OnClick(object sender, RoutedEventArgs e)
        {
            await _parametersEditorMainPanelViewModel.WriteSelectedParametersAsync(ParametersDataGrid.SelectedItems.Cast<Parameter>(), true);
        }
    }
}
