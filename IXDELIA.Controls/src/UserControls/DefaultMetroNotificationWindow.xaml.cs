/*
 * Shows a Prism notification in a MetroWindow with the INotification as DataContext and focus on
 * the OK button; since a notification carries no answer, OK just closes the window.
 */
using MahApps.Metro.Controls;
using Prism.Interactivity.InteractionRequest;
using System.Windows;
using ControlzEx;

namespace IXDELIA.Controls.UserControls
{
    public partial class DefaultMetroNotificationWindow : MetroWindow
    {
        public DefaultMetroNotificationWindow()
        {
            InitializeComponent();
            KeyboardNavigationEx.Focus(positiveBtn);
        }

        public INotification Notification
        {
            get { return DataContext as INotification; }
            set { DataContext = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
