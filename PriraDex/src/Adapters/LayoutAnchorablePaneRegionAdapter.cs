using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Prism.Regions;
using IXDELIA.PriraDex.Utility.Interfaces;
using Xceed.Wpf.AvalonDock.Layout;
using IXDELIA.PriraDex.Utility.Localization;
using System.Windows.Data;

namespace PriraDex.Adapters
{
    /// <summary>
    /// Layout anchorable region adapter of Prism's framework.
    /// </summary>
    public class LayoutAnchorablePaneRegionAdapter : RegionAdapterBase<LayoutAnchorablePane>
    {
        private ILocalizationManager _localizationManager;
        /// <summary>
        /// Only one anchorable is kept per adapter; a second adapted pane overwrites this
        /// reference.
        /// </summary>
        private LayoutAnchorable _anchorable;

        /// <summary>
        /// Constructor for LayoutAnchorablePaneRegionAdapter class.
        /// </summary>
        /// <param name="regionBehaviorFactory"></param>
        public LayoutAnchorablePaneRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory, ILocalizationManager localizationManager)
            : base(regionBehaviorFactory)
        {
            _localizationManager = localizationManager;
        }

        /// <summary>
        /// Define the adapter of LayoutAnchorablePane from View to Region.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="regionTarget"></param>
        protected override void Adapt(IRegion region, LayoutAnchorablePane regionTarget)
        {
            ((INotifyCollectionChanged)region.Views).CollectionChanged += (o, e) => Views_CollectionChanged(o, e, region);
            ((INotifyCollectionChanged)region.ActiveViews).CollectionChanged += (o, e) => ActiveViews_CollectionChanged(o, e, region, regionTarget);
        }
        /// <summary>
        /// Define the active views collectionchanged event's handler when process LayoutAnchorablePaneRegionAdapter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="region"></param>
        /// <param name="pane"></param>
        private void ActiveViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e, IRegion region, LayoutAnchorablePane pane)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first view is wrapped; later activations on a pane that already has a
                // child are ignored.
                if (pane.Children.Count == 0)
                {
                    var doc = region.ActiveViews.FirstOrDefault() as FrameworkElement;
                    // The active view must be a FrameworkElement whose DataContext implements
                    // IAnchorableViewModel, or this block throws.
                    var viewModel = doc.DataContext;

                    var anchorableViewModel = viewModel as IAnchorableViewModel;

                    _anchorable = new LayoutAnchorable()
                    {
                        Content = region.ActiveViews.FirstOrDefault(),
                        CanFloat = false,
                        CanHide = (viewModel as IAnchorableViewModel).CanHide,
                        CanAutoHide = anchorableViewModel.CanAutoHide,
                        CanClose = false,
                        AutoHideMinWidth = 200d
                    };

                    // Visibility changes start or stop the view model's monitor task.
                    _anchorable.VisibilityChangedEvent += (o, b) => anchorableViewModel.ToggleMonitorTask(b);
                    var anchorable = _anchorable;
                    // Lets the view model toggle the pane between pinned and auto-hidden.
                    anchorableViewModel.OnToggleVisibleEvent += (o, args) => anchorable.ToggleAutoHide();
                    var localizedBinding = new LocalizedBinding()
                    {
                        Key = new Binding("TitleKey") { Source = viewModel },
                        CultureName = new Binding("CultureName") { Source = viewModel },
                        KeyParam = new Binding("TitleKeyParam") { Source = viewModel }

                    };
                    BindingOperations.SetBinding(_anchorable, LayoutContent.TitleProperty, localizedBinding);

                    // Added before any auto-hide toggle, since a pane not yet in the layout cannot
                    // be auto-hidden.
                    pane.Children.Add(_anchorable);

                    // A view model starting hidden begins collapsed to the side.
                    if (!anchorableViewModel.IsVisible)
                        _anchorable.ToggleAutoHide();
                }
            }
        }
        /// <summary>
        /// Define the views collectionchanged event's handle when process LayoutAnchorablePaneRegionAdapter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="region"></param>
        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e, IRegion region)
        {
            // Each added view is activated at once, which starts the anchorable creation above.
            if (e.Action == NotifyCollectionChangedAction.Add)
                region.Activate(e.NewItems[0]);
        }
        /// <summary>
        /// Define the region which can hold only one single active view at the same time.
        /// </summary>
        /// <returns></returns>
        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }
}
