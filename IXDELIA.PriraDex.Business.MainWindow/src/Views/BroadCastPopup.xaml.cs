/*
 * A popup window that reports the user's OK or Cancel choice as true or false through
 * ProgLoaderAvailablityChangedEvent, then has its view model dispose its port and closes itself.
 */
using IXDELIA.PriraDex.Business.MainWindow.ViewModels;
using IXDELIA.PriraDex.Business.MainWindow.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Business.MainWindow.Views
{
    /// <summary>
    /// Interaction logic for BroadCastPopup.xaml
    /// </summary>
    public partial class BroadCastPopup : Window
    {
        public event EventHandler<bool> ProgLoaderAvailablityChangedEvent;
        private BroadCastPopupViewModel _viewModel;
        public BroadCastPopup()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // This is read after InitializeComponent so that any DataContext the XAML assigns is
            // already in place, and it stays null if the DataContext is not a
            // BroadCastPopupViewModel.
            _viewModel = this.DataContext as BroadCastPopupViewModel;
        }

        private void OnOK_OnClick(object sender, RoutedEventArgs e)
        {
            // Subscribers are told true here, and false on Cancel, before the port is disposed and
            // the window closes.
            ProgLoaderAvailablityChangedEvent?.Invoke(this, true);
            _viewModel.DisposePort();
            Close();
        }

        private void OnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            ProgLoaderAvailablityChangedEvent?.Invoke(this, false);
            _viewModel.DisposePort();
            Close();
        }
    }
}
