using System.Windows;
using Fluent;
using IXDELIA.PriraDex.Home.Interfaces;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// Home ribbon tab: connect, authorize, drivers, language, release notes, manual and about.
    /// </summary>
    public partial class HomeRibbon : RibbonTabItem
    {
        public HomeRibbon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opening the language list lets the view model apply a pending language choice.
        /// </summary>
        private void LanguageMenu_OnSubmenuOpened(object sender, RoutedEventArgs e)
        {
            (DataContext as INotifyDropdownButtonOpen)?.WhenDropDownButtonOpen();
        }
    }
}
