using System.Windows;
using IXDELIA.PriraDex.Parameters.ViewModels;

namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    /// ParameterAddOrEdit.xaml 的交互逻辑. Its DataContext is the raised ParameterAddOrEditViewModel,
    /// which the popup window hands on.
    /// </summary>
    public partial class ParameterAddOrEdit
    {
        public ParameterAddOrEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the display from the parameter to edit, or a blank one to add, once shown.
        /// </summary>
        private void ParameterAddOrEdit_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ParameterAddOrEditViewModel)?.LoadCommand.Execute(null);
        }
    }
}
