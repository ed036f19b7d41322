// Stand-in for Prism 7 (not the real library): Prism.Common.MvvmHelpers.
using System;
using System.Windows;

namespace Prism.Common
{
    public static class MvvmHelpers
    {
        /// <summary>Runs the action on the view and on its view model (DataContext), on each that is a <typeparamref name="T"/>.</summary>
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT) action(viewAsT);
            if (view is FrameworkElement element && element.DataContext is T viewModel && !ReferenceEquals(viewModel, view)) action(viewModel);
        }
    }
}
