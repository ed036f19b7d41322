// Stand-in for Prism 7 (not the real library): Prism.Regions.RegionManager and the view registry.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using CommonServiceLocator;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>Shows a new <paramref name="viewType"/> in the region of that name, now if it exists, else when it is created.</summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Holds the named regions. An element gets a region through the attached RegionName property;
    /// the region is created, by the adapter mapped to the element's type, once a region manager is
    /// found on the element or one of its ancestors (the shell carries the application's one): at
    /// once, on <see cref="UpdateRegions"/> (the start calls it when the shell has its manager) or
    /// when the element is loaded.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionPropertyChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionPropertyChanged));

        private static readonly DependencyProperty CreatedRegionProperty = DependencyProperty.RegisterAttached(
            "CreatedRegion", typeof(IRegion), typeof(RegionManager), new PropertyMetadata(null));

        private static readonly List<WeakReference<DependencyObject>> DelayedRegions = new List<WeakReference<DependencyObject>>();

        private readonly IRegionViewRegistry _viewRegistry;

        public RegionManager(IRegionViewRegistry viewRegistry)
        {
            _viewRegistry = viewRegistry;
        }

        public IRegionCollection Regions { get; } = new RegionCollection();

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        /// <summary>Creates the regions still waiting for a region manager that can now be found.</summary>
        public static void UpdateRegions()
        {
            foreach (var reference in DelayedRegions.ToArray())
            {
                if (!reference.TryGetTarget(out var element) || TryCreateRegion(element, false)) DelayedRegions.Remove(reference);
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            _viewRegistry.RegisterViewWithRegion(regionName, viewType);
            return this;
        }

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null, null);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, source, null, navigationParameters);

        /// <summary>
        /// Navigates the region to the view registered for navigation under <paramref name="source"/>.
        /// The callback gets the outcome; without one, a failure is written to the trace.
        /// </summary>
        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var callback = navigationCallback ?? (r =>
            {
                if (r.Error != null) Trace.TraceError($"Navigation to '{source}' in region '{regionName}' failed: {r.Error}");
            });
            var target = new Uri(source, UriKind.RelativeOrAbsolute);
            if (!Regions.ContainsRegionWithName(regionName))
            {
                callback(new NavigationResult(new NavigationContext(null, target, navigationParameters),
                    new ArgumentException($"No region named '{regionName}'.", nameof(regionName))));
                return;
            }
            Regions[regionName].NavigationService.RequestNavigate(target, callback, navigationParameters);
        }

        private static void OnRegionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || TryCreateRegion(d, false) || GetRegionName(d) == null) return;
            DelayedRegions.Add(new WeakReference<DependencyObject>(d));
            if (d is FrameworkElement element && !element.IsLoaded)
            {
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, args) =>
                {
                    element.Loaded -= onLoaded;
                    TryCreateRegion(element, true);
                };
                element.Loaded += onLoaded;
            }
        }

        /// <summary>
        /// Creates the element's region once it has a name and a region manager (its own, an
        /// ancestor's, or, once the element is loaded, the application's).
        /// </summary>
        private static bool TryCreateRegion(DependencyObject target, bool loaded)
        {
            var regionName = GetRegionName(target);
            if (regionName == null || target.GetValue(CreatedRegionProperty) != null) return regionName != null;
            var manager = FindRegionManager(target);
            if (manager == null && loaded) manager = ServiceLocator.Current.GetInstance<IRegionManager>();
            if (manager == null) return false;
            var adapter = ServiceLocator.Current.GetInstance<RegionAdapterMappings>().GetMapping(target.GetType());
            var region = adapter.Initialize(target, regionName);
            target.SetValue(CreatedRegionProperty, region);
            manager.Regions.Add(region);
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                var manager = GetRegionManager(element);
                if (manager != null) return manager;
                var parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }

    /// <summary>Remembers which views go into which named region.</summary>
    public interface IRegionViewRegistry
    {
        event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        IEnumerable<object> GetContents(string regionName);

        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class ViewRegisteredEventArgs : EventArgs
    {
        public ViewRegisteredEventArgs(string regionName, Func<object> getView)
        {
            RegionName = regionName;
            GetView = getView;
        }

        public string RegionName { get; }

        public Func<object> GetView { get; }
    }

    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly IContainerProvider _container;
        private readonly List<KeyValuePair<string, Func<object>>> _registrations = new List<KeyValuePair<string, Func<object>>>();

        public RegionViewRegistry(IContainerProvider container)
        {
            _container = container;
        }

        public event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        /// <summary>Makes a new instance of each view registered for the region.</summary>
        public IEnumerable<object> GetContents(string regionName)
        {
            var views = new List<object>();
            foreach (var registration in _registrations.ToArray())
            {
                if (registration.Key == regionName) views.Add(registration.Value());
            }
            return views;
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            Func<object> getView = () => _container.Resolve(viewType);
            _registrations.Add(new KeyValuePair<string, Func<object>>(regionName, getView));
            ContentRegistered?.Invoke(this, new ViewRegisteredEventArgs(regionName, getView));
        }
    }
}
