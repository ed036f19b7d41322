using System.Windows.Controls;
using System.Windows.Input;
using IXDELIA.PriraDex.Home.ViewModels;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// Password dialog raising the current servo's access level.
    /// </summary>
    public partial class AuthorizeWindow : UserControl
    {
        public AuthorizeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releasing Enter in the password box checks the password, as OK does.
        /// </summary>
        private void PasswordInput_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (DataContext as AuthorizeWindowViewModel)?.KeyUpCommand.Execute(PasswordInput);
            }
        }
    }
}
