// Stand-in for Fluent.Ribbon (not the real library): Ribbon shows the RibbonTabItems in its Tabs as
// the tabs of a TabControl.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Fluent
{
    public class Ribbon : TabControl
    {
        public Ribbon()
        {
            ItemsSource = Tabs;
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    public class RibbonTabItem : TabItem
    {
    }
}
