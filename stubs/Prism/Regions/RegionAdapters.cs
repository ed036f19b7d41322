// Stand-in for Prism 7 (not the real library): Prism.Regions adapters, adapter mappings and region behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Regions.Behaviors;

namespace Prism.Regions
{
    /// <summary>Makes a region for a host control and keeps the control in step with it.</summary>
    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        public IRegionBehaviorFactory RegionBehaviorFactory { get; }

        /// <summary>Creates the region, lets the subclass adapt the host to it, then attaches the default behaviours (which add the registered views).</summary>
        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
            var region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName) => Initialize((T)regionTarget, regionName);

        protected virtual void AttachBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null) return;
            foreach (var key in RegionBehaviorFactory)
            {
                var behavior = RegionBehaviorFactory.CreateFromKey(key);
                behavior.Region = region;
                if (behavior is IHostAwareRegionBehavior hostAware) hostAware.HostControl = regionTarget as DependencyObject;
                behavior.Attach();
            }
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>Which adapter serves which host type; a type without its own mapping uses its nearest base type's.</summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null) throw new ArgumentNullException(nameof(controlType));
            if (adapter == null) throw new ArgumentNullException(nameof(adapter));
            if (_mappings.ContainsKey(controlType)) throw new InvalidOperationException($"{controlType} already has a region adapter.");
            _mappings.Add(controlType, adapter);
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out var adapter)) return adapter;
            }
            throw new KeyNotFoundException($"No region adapter is registered for {controlType}.");
        }
    }

    /// <summary>Shows the region's active view as the control's content.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            // An occupied host is not checked for; Prism throws InvalidOperationException when the
            // ContentControl already has Content or a Content binding.
            region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any()) region.Activate(e.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>Shows all of the region's views as the control's items.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            // Items already in the control are not moved into the region. Prism adds them to the
            // region and clears Items, and WPF throws when ItemsSource is set while Items is not
            // empty.
            regionTarget.ItemsSource = region.Views;
        }

        /// <summary>
        /// Prism uses an AllActiveRegion for ItemsControl hosts, where every added view counts as
        /// active and Deactivate throws. In this Region, views stay inactive until Activate is
        /// called.
        /// </summary>
        protected override IRegion CreateRegion() => new Region();
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    /// <summary>Makes the behaviours attached to every new region, by key.</summary>
    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);

        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IContainerProvider _container;
        private readonly Dictionary<string, Type> _behaviors = new Dictionary<string, Type>();

        public RegionBehaviorFactory(IContainerProvider container)
        {
            _container = container;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType)) throw new ArgumentException($"{behaviorType} is no IRegionBehavior.", nameof(behaviorType));
            if (!_behaviors.ContainsKey(behaviorKey)) _behaviors.Add(behaviorKey, behaviorType);
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException from the dictionary here; Prism throws
        /// ArgumentException for a key that is not registered.
        /// </summary>
        public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)_container.Resolve(_behaviors[key]);

        public IEnumerator<string> GetEnumerator() => _behaviors.Keys.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Regions.Behaviors
{
    /// <summary>A behaviour that is told the control hosting its region.</summary>
    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    /// <summary>Adds to the region the views registered for its name, those registered before and after.</summary>
    public class AutoPopulateRegionBehavior : IRegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";

        private readonly IRegionViewRegistry _registry;

        public AutoPopulateRegionBehavior(IRegionViewRegistry registry)
        {
            _registry = registry;
        }

        public IRegion Region { get; set; }

        public void Attach()
        {
            foreach (var view in _registry.GetContents(Region.Name)) Region.Add(view);
            _registry.ContentRegistered += (s, e) =>
            {
                if (e.RegionName == Region.Name) Region.Add(e.GetView());
            };
        }
    }
}
