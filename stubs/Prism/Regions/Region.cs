// Stand-in for Prism 7 (not the real library): Prism.Regions, regions and their view collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Prism.Regions
{
    /// <summary>A read-only, observable view of a region's views.</summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    /// <summary>A named place in the UI that holds views, some of them active (shown).</summary>
    public interface IRegion : INotifyPropertyChanged
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionNavigationService NavigationService { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);
    }

    internal class ViewsCollection : IViewsCollection
    {
        private readonly ObservableCollection<object> _items;

        public ViewsCollection(ObservableCollection<object> items)
        {
            _items = items;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { _items.CollectionChanged += value; }
            remove { _items.CollectionChanged -= value; }
        }

        public bool Contains(object value) => _items.Contains(value);

        public IEnumerator<object> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A region in which any number of views can be active at once.</summary>
    public class Region : IRegion
    {
        private readonly ObservableCollection<object> _views = new ObservableCollection<object>();
        private readonly ObservableCollection<object> _activeViews = new ObservableCollection<object>();
        private string _name;
        private IRegionNavigationService _navigationService;

        public Region()
        {
            // Views stay in the order they were added; Prism sorts a region's Views with a sort
            // comparison, by default from ViewSortHintAttribute.
            Views = new ViewsCollection(_views);
            ActiveViews = new ViewsCollection(_activeViews);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Set once, when the region is created for its host.</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name != null && _name != value) throw new InvalidOperationException($"The region is already named '{_name}'.");
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public IViewsCollection Views { get; }

        public IViewsCollection ActiveViews { get; }

        public IRegionNavigationService NavigationService => _navigationService ?? (_navigationService = new RegionNavigationService(this));

        public void Add(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view)) throw new InvalidOperationException($"The view is already in region '{Name}'.");
            _views.Add(view);
        }

        public void Remove(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
            _activeViews.Remove(view);
            _views.Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
            if (!_activeViews.Contains(view)) _activeViews.Add(view);
        }

        public virtual void Deactivate(object view)
        {
            // Deactivating a view that is not in the region quietly does nothing here, unlike
            // Prism's Region.Deactivate, which throws ArgumentException for such a view.
            _activeViews.Remove(view);
        }
    }

    /// <summary>A region with at most one active view: activating one deactivates the one before.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (var active in new List<object>(ActiveViews))
            {
                if (!Equals(active, view)) Deactivate(active);
            }
            base.Activate(view);
        }
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool Remove(string regionName);

        bool ContainsRegionWithName(string regionName);
    }

    internal class RegionCollection : IRegionCollection
    {
        private readonly List<IRegion> _regions = new List<IRegion>();

        public IRegion this[string regionName] => _regions.Find(r => r.Name == regionName)
            ?? throw new KeyNotFoundException($"No region named '{regionName}'.");

        public void Add(IRegion region)
        {
            if (region.Name == null) throw new InvalidOperationException("A region needs a name.");
            if (ContainsRegionWithName(region.Name)) throw new ArgumentException($"A region named '{region.Name}' already exists.");
            _regions.Add(region);
        }

        public bool Remove(string regionName) => _regions.RemoveAll(r => r.Name == regionName) > 0;

        public bool ContainsRegionWithName(string regionName) => _regions.Exists(r => r.Name == regionName);

        public IEnumerator<IRegion> GetEnumerator() => _regions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
