/*
 * Shows a Prism confirmation in a MetroWindow, with the IConfirmation kept as DataContext; the OK
 * and Cancel handlers set Confirmed to true or false before closing, so Confirmed holds the answer
 * once the window is closed.
 */
using MahApps.Metro.Controls;
using Prism.Interactivity.InteractionRequest;
using System.Windows;
using ControlzEx;

namespace IXDELIA.Controls.UserControls
{
    public partial class DefaultMetroConfirmationWindow : MetroWindow
    {
        public DefaultMetroConfirmationWindow()
        {
            InitializeComponent();
            // Keyboard focus starts on the negative button, the cancelling choice.
            KeyboardNavigationEx.Focus(negativeBtn);
        }

        public IConfirmation Confirmation
        {
            get { return DataContext as IConfirmation; }
            set { DataContext = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmation.Confirmed = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmation.Confirmed = false;
            Close();
        }
    }
}
