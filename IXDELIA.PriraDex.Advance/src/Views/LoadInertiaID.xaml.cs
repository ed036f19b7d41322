#region Using directives

using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Models.Interfaces;

#endregion

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    ///     Interaction logic for LoadInertiaID.xaml
    /// </summary>
    public partial class LoadInertiaID
    {
        public LoadInertiaID()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the drive's state and the parameters when the popup shows.
        /// </summary>
        private void LoadInertiaID_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LoadInertiaIDViewModel)?.OnLoadedCommand.Execute(null);
        }

        /// <summary>
        /// Returns null when the data context lacks the servo-on interface; otherwise that
        /// interface decides whether the switch may toggle.
        /// </summary>
        private bool? ServoRunCtrl_ToggleSwitchMouseDownProxyEvent()
        {
            return ((DataContext as INeedServoON)?.CanToggleServoONStatus());
        }
    }
}
