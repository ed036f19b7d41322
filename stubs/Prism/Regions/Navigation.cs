// Stand-in for Prism 7 (not the real library): Prism.Regions navigation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;

namespace Prism.Regions
{
    /// <summary>Implemented by a view or its view model to take part in navigation.</summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>True when this existing view should be shown again for the request, instead of a new one.</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>Values handed to the navigation target; a missing key reads as null.</summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (entry.Key == key) return entry.Value;
                }
                return null;
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public T GetValue<T>(string key)
        {
            var value = this[key];
            if (value == null) return default(T);
            if (value is T typed) return typed;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri)
            : this(navigationService, uri, null)
        {
        }

        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            // Only the parameters passed in are kept, and the query part of the Uri is never
            // parsed into Parameters; Prism's NavigationContext adds the Uri's query values to
            // them as well.
            Parameters = navigationParameters ?? new NavigationParameters();
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public NavigationContext Context { get; }

        public bool? Result { get; }

        public Exception Error { get; }
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; }

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Shows the target in its region: an existing view of that name that accepts the request
    /// (IsNavigationTarget), else a new one made by the container from the name it was registered
    /// for navigation under. Active views are told OnNavigatedFrom, the target OnNavigatedTo.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        public RegionNavigationService(IRegion region)
        {
            Region = region;
        }

        public IRegion Region { get; }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var context = new NavigationContext(this, target, navigationParameters);
            try
            {
                var viewName = target.OriginalString.Split('?')[0];
                var view = Region.Views.FirstOrDefault(v => (v.GetType().Name == viewName || v.GetType().FullName == viewName)
                    && AcceptsNavigation(v, context));
                if (view == null)
                {
                    view = ServiceLocator.Current.GetInstance<object>(viewName);
                    Region.Add(view);
                }
                foreach (var active in Region.ActiveViews.ToArray())
                {
                    // No view is asked to confirm or cancel the navigation, and nothing is
                    // recorded in a journal; in Prism, an active view implementing
                    // IConfirmNavigationRequest can veto the request, and the region's journal
                    // records each navigation.
                    if (!Equals(active, view)) Common.MvvmHelpers.ViewAndViewModelAction<INavigationAware>(active, n => n.OnNavigatedFrom(context));
                }
                Region.Activate(view);
                Common.MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, n => n.OnNavigatedTo(context));
            }
            catch (Exception ex)
            {
                navigationCallback?.Invoke(new NavigationResult(context, ex));
                return;
            }
            navigationCallback?.Invoke(new NavigationResult(context, true));
        }

        private static bool AcceptsNavigation(object view, NavigationContext context)
        {
            if (view is INavigationAware viewAware) return viewAware.IsNavigationTarget(context);
            if ((view as FrameworkElement)?.DataContext is INavigationAware viewModelAware) return viewModelAware.IsNavigationTarget(context);
            return true;
        }
    }
}
