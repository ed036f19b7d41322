using System.Windows;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Business.Software.Views
{
    /// <summary>
    /// Raises the user's authority: the developer's password gives Developer, the advanced user's
    /// Advanced. Any other password changes nothing.
    /// </summary>
    public partial class AdministratorValidationDialog : Window
    {
        public AdministratorValidationDialog()
        {
            InitializeComponent();
            PasswordBox.Focus();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Authority authority;
            if (PasswordBox.Password == ConstantValues.DefaultDeveloperPassword)
            {
                authority = Authority.Developer;
            }
            else if (PasswordBox.Password == ConstantValues.DefaultAdcancedUserPassword)
            {
                authority = Authority.Advanced;
            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Properties.Resources.WrongPassword, Title);
                PasswordBox.Clear();
                return;
            }

            Instances.CurrentAuthority = authority;
            Events.UserAuthorityChanged(this);
            DialogResult = true;
        }
    }
}
