/*
 * Lets a Fluent Ribbon host a Prism region: each view added to the region is activated at once,
 * and each activation appends that view to the ribbon's tabs as a RibbonTabItem.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using Prism.Regions;
using Fluent;

namespace PriraDex.Adapters
{
    public class RibbonRegionAdapter : RegionAdapterBase<Ribbon>
    {
        private IRegion _region;
        private IRegionManager _regionManager;
        private Ribbon _ribbon;
        public RibbonRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory, IRegionManager regionManager)
            : base(regionBehaviorFactory)
        {
            _regionManager = regionManager;
        }
        protected override void Adapt(IRegion region, Ribbon regionTarget)
        {
            _region = region;
            _ribbon = regionTarget;

            // Control flows from Views to ActiveViews: an added view is activated in
            // Views_CollectionChanged, which then raises the ActiveViews Add that creates the tab.
            _region.Views.CollectionChanged += Views_CollectionChanged;
            _region.ActiveViews.CollectionChanged += ActiveViews_CollectionChanged;
        }

        private void ActiveViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled, so deactivating or removing a view leaves its tab on the
            // ribbon.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var view = e.NewItems[0] as RibbonTabItem;
                _ribbon.Tabs.Add(view);
            }
        }

        void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                _region.Activate(e.NewItems[0]);
            }
        }

        protected override IRegion CreateRegion()
        {
            // A plain Region allows many active views at once, so every added view stays active
            // and keeps its own tab.
            return new Region();
        }
    }
}
