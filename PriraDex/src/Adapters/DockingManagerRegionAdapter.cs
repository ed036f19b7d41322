/*
 * Connects a Prism region to an AvalonDock DockingManager so that each view added to the region
 * appears as a document tab, and keeps region activation in step with AvalonDock's active content.
 * Adapt wires the event handlers and stores the manager and region in HostControl and Region,
 * which CloseDocument reads because it is subscribed to view-model CloseRequested events that
 * carry no other context. CreateDocument wraps each added view in a LayoutDocument with an icon
 * and a localized title, and the adapter inserts it into a document pane. Documents close either
 * through OnDocumentClosing, where an IDocumentCloseAware view model may veto, or through
 * CloseDocument when the view model asks to close. Every layout lookup uses the
 * LayoutDocumentPaneGroup at index 1 of the layout's root panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Prism.Regions;
using Prism.Regions.Behaviors;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.Controls.XamlIcon;

namespace PriraDex.Adapters
{
    /// <summary>
    /// Define the DockingManager region for AvalonDock.
    /// </summary>
    public class DockingManagerRegionAdapter : RegionAdapterBase<DockingManager>, IHostAwareRegionBehavior, IRegionBehavior
    {
        /// <summary>
        /// Constructor of DockingManagerRegionAdapter.
        /// </summary>
        /// <param name="regionBehaviorFactory"></param>
        public DockingManagerRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {

        }

        /// <summary>
        /// Define on attach the DockingManager as the region target.
        /// </summary>
        public DependencyObject HostControl { get; set; }

        public IRegion Region { get; set; }

        public void Attach()
        {

        }

        /// <summary>
        /// Adapt the DockingManager from the view to the region.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="regionTarget"></param>
        protected override void Adapt(IRegion region, DockingManager regionTarget)
        {
            // The lambdas capture this manager and region, so each handler works on the pair
            // passed to this Adapt call rather than on the stored properties.
            regionTarget.ActiveContentChanged += (o, e) => OnActiveContentChanged(regionTarget, region);
            regionTarget.DocumentClosing += (o, e) => OnDocumentClosing(regionTarget, region, e);

            ((INotifyCollectionChanged)region.Views).CollectionChanged += (o, e) => OnViewsChanged(regionTarget, region, e);
            ((INotifyCollectionChanged)region.ActiveViews).CollectionChanged += (o, e) => OnActiveViewsChanged(regionTarget, region, e);

            region.PropertyChanged += Region_PropertyChanged;

            // CloseDocument receives only the sender and the event args, so it reaches the layout
            // and the region through these properties; a later Adapt call on the same adapter
            // instance replaces them.
            HostControl = regionTarget;
            Region = region;
        }

        private void Region_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Create the Layout Region.
        /// </summary>
        /// <returns></returns>
        protected override IRegion CreateRegion()
        {
            // A SingleActiveRegion keeps at most one active view, so ActiveViews holds zero or one
            // item and the handlers below read only its first element.
            return new SingleActiveRegion();
        }

        /// <summary>
        /// Define the the Active Layout document contet changed handler.
        /// </summary>
        /// <param name="dockingManager"></param>
        /// <param name="region"></param>
        /// <param name="e"></param>
        private void OnActiveViewsChanged(DockingManager dockingManager, IRegion region, NotifyCollectionChangedEventArgs e)
        {
            // Only additions matter here: a view becoming active marks its document as the active
            // one in the layout.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Walks every document pane in the group at root index 1, and every content item
                // in each of those panes.
                foreach (var item in (dockingManager.Layout.RootPanel.Children[1] as LayoutDocumentPaneGroup).Children)
                {
                    foreach (ILayoutElement child in (item).Children)
                    {
                        LayoutContent doc = (LayoutContent)child;
                        // Sets IsActive to true only on the document whose Content is the newly
                        // activated view, and to false on all others. For example, with tabs A, B
                        // and C and view B activated, only B ends up active.
                        doc.IsActive = doc.Content == e.NewItems[0];
                    }
                }
            }
        }

        /// <summary>
        /// Define the Layout Views view models out of scope behavior.
        /// </summary>
        /// <param name="dockingManager"></param>
        /// <param name="region"></param>
        /// <param name="e"></param>
        private void OnViewsChanged(DockingManager dockingManager, IRegion region, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled; documents leave the layout through OnDocumentClosing or
            // CloseDocument instead.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {

                    var view = item as FrameworkElement;

                    if (view == null) return;

                    var group = (dockingManager.Layout.RootPanel.Children[1] as LayoutDocumentPaneGroup);

                    LayoutDocumentPane pane;

                    // When the group has no document pane left, a new empty pane is created to
                    // hold the document.
                    if (group.ChildrenCount == 0)
                    {
                        pane = new LayoutDocumentPane();
                        group.Children.Add(pane);
                    }
                    else
                    {
                        // Otherwise the document goes to the pane whose selected content is
                        // active, which is the pane the user is working in. SingleOrDefault
                        // expects at most one such pane, and the first pane is used when none
                        // qualifies.
                        pane = group.Children.SingleOrDefault(p => (p as LayoutDocumentPane).SelectedContent != null && (p as LayoutDocumentPane).SelectedContent.IsActive) as LayoutDocumentPane;
                        if (pane == null)
                            pane = group.Children[0] as LayoutDocumentPane;
                    }

                    // Inserting at index 0 places the new tab first in that pane.
                    pane.Children.Insert(0, CreateDocument(view));

                    // A view model that can ask to close itself gets CloseDocument as its handler;
                    // both closing paths below remove this subscription again.
                    var vm = view.DataContext as IDocumentCloseRequest;
                    if (vm != null)
                    {
                        vm.CloseRequested += CloseDocument;
                    }

                }
            }
        }
        /// <summary>
        /// Invoke the IDocumentCloseAware's closing method.
        /// </summary>
        /// <param name="dockingManager"></param>
        /// <param name="region"></param>
        /// <param name="e"></param>
        private void OnDocumentClosing(DockingManager dockingManager, IRegion region, DocumentClosingEventArgs e)
        {
            var allow = true;
            // The view's view model may veto the close: OnClosing receives the region and returns
            // false to keep the document open.
            var closeAware = ((e.Document.Content as FrameworkElement).DataContext as IDocumentCloseAware);
            if (closeAware != null)
            {
                allow = closeAware.OnClosing(region);
            }
            if (allow)
            {
                // Once closing is allowed, the view leaves the region, the close-request
                // subscription is dropped and a navigation-aware view model is told it was
                // navigated away from, in that order.
                region.Remove(e.Document.Content);

                var closeRequest = ((e.Document.Content as FrameworkElement).DataContext as IDocumentCloseRequest);
                if (closeRequest != null)
                {
                    closeRequest.CloseRequested -= CloseDocument;
                }

                var view = (e.Document.Content as FrameworkElement).DataContext as INavigationAware;
                if (view != null)
                {
                    // The NavigationContext carries an empty relative Uri, so OnNavigatedFrom
                    // implementations get no target address on this path.
                    view.OnNavigatedFrom(new NavigationContext(region.NavigationService, new Uri("", UriKind.Relative)));
                }
            }
            // Cancelling stops AvalonDock from closing the tab when the view model vetoed;
            // otherwise AvalonDock goes on to close the document.
            e.Cancel = !allow;
        }

        private void CloseDocument(object sender, EventArgs e)
        {
            // Searches every pane of the group at root index 1 for the document whose view's
            // DataContext is the sender, i.e. the view model that raised CloseRequested.
            foreach (var child in (((((HostControl as DockingManager).Layout.RootPanel).Children[1]) as LayoutDocumentPaneGroup).Children))
            {
                foreach (var doc in (child as LayoutDocumentPane).Children)
                {
                    if (object.Equals((doc.Content as FrameworkElement).DataContext, sender))
                    {
                        var closeRequest = sender as IDocumentCloseRequest;
                        if (closeRequest != null)
                        {
                            closeRequest.CloseRequested -= CloseDocument;
                        }

                        // Unlike OnDocumentClosing, this path neither asks
                        // IDocumentCloseAware.OnClosing nor calls OnNavigatedFrom; it removes the
                        // view from the region and the document from its pane directly.
                        Region.Remove(doc.Content);
                        (child as LayoutDocumentPane).Children.Remove(doc);
                        // Leaving the inner loop right after Children.Remove stops the foreach
                        // from continuing over the collection it just changed, which would throw.
                        break;
                    }
                }
            }
        }
        /// <summary>
        ///  Define the ActiveContentChanged event's handler.
        /// </summary>
        /// <param name="dockingManager"></param>
        /// <param name="region"></param>
        private void OnActiveContentChanged(DockingManager dockingManager, IRegion region)
        {
            //Guard against spurious events from AvalonDock
            if (region.ActiveViews.Count() == 0)
                return;

            // In a SingleActiveRegion this is the one currently active view.
            var firstActiveView = region.ActiveViews.ToArray()[0];

            // Acts only when the manager's active content is one of this region's views and
            // differs from the region's active view. Other content, and repeated events for
            // content that is already active, therefore change nothing.
            if (firstActiveView is FrameworkElement && !object.Equals(dockingManager.ActiveContent, firstActiveView) && region.Views.Contains(dockingManager.ActiveContent))
            {
                var view = (firstActiveView as FrameworkElement).DataContext as INavigationAware;
                if (view != null)
                {
                    // The outgoing view model is notified with a null context before activation,
                    // and the incoming one after it, so both OnNavigatedFrom and OnNavigatedTo
                    // must accept null.
                    view.OnNavigatedFrom(null);
                }

                // Activating raises an Add on ActiveViews, which runs OnActiveViewsChanged and
                // updates the documents' IsActive flags.
                region.Activate(dockingManager.ActiveContent);

                view = (dockingManager.ActiveContent as FrameworkElement).DataContext as INavigationAware;
                if (view != null)
                {
                    view.OnNavigatedTo(null);
                }
            }
        }

        /// <summary>
        /// Create a new LayoutDocument.
        /// 
        /// Here is the added code to bind with the view's data context.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private LayoutDocument CreateDocument(FrameworkElement element)
        {
            // The view's DataContext must implement IDocumentViewModel, because its Icon and title
            // properties are read directly.
            var vm = element.DataContext as IDocumentViewModel;

            LayoutDocument doc = new LayoutDocument();
            doc.Content = element;
            doc.IconSource = (ImageSource)XamlIcon.GetDrawingImage(vm.Icon);
            // NeedDisplayMotor is looked up by reflection on the runtime type, so view models that
            // lack it get the plain title; where the property exists, it must be a bool for the
            // cast below.
            var param = vm.GetType().GetProperty("NeedDisplayMotor");
            LocalizedBinding localizedBinding;
            // When NeedDisplayMotor is missing or false, the title is built from TitleKey,
            // CultureName, the " - " separator and ServoName as suffix.
            if (param == null || !(bool)param.GetValue(vm))
            {
                localizedBinding = new LocalizedBinding()
                {
                    Key = new Binding("TitleKey") { Source = vm },
                    CultureName = new Binding("CultureName") { Source = vm },
                    ConverterParameter = " - ",
                    Suffix = new Binding("ServoName") { Source = vm }
                };
            }
            else
            {
                // Same binding as above, plus MotorName as Prefix, used only when NeedDisplayMotor
                // is true.
                localizedBinding = new LocalizedBinding()
                {
                    Key = new Binding("TitleKey") { Source = vm },
                    CultureName = new Binding("CultureName") { Source = vm },
                    ConverterParameter = " - ",
                    Suffix = new Binding("ServoName") { Source = vm },
                    Prefix = new Binding("MotorName") { Source = vm }
                };
            }
            // The tab title is a binding on view-model properties rather than a fixed string.
            BindingOperations.SetBinding(doc, LayoutContent.TitleProperty, localizedBinding);
            return doc;
        }
    }
}
