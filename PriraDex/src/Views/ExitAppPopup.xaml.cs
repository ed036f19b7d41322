/*
 * Confirmation window that reports the user's choice through ExitAppEvent, true for OK and false
 * for Cancel, and then closes.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace PriraDex.Views
{
    /// <summary>
    /// Interaction logic for ExitAppPopup.xaml
    /// </summary>
    public partial class ExitAppPopup : MetroWindow
    {
        public ExitAppPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing the window any other way raises nothing, so subscribers keep their previous
        /// value.
        /// </summary>
        public event System.EventHandler<bool> ExitAppEvent;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ExitAppEvent?.Invoke(this, true);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ExitAppEvent?.Invoke(this, false);
            Close();
        }
    }
}
