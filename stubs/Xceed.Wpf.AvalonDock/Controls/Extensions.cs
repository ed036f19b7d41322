// Stand-in for Xceed AvalonDock (not the real library): the tree search extension methods of
// Xceed.Wpf.AvalonDock.Controls.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public static class Extensions
    {
        /// <summary>The nearest visual ancestor of type T, or null.</summary>
        public static T FindVisualAncestor<T>(this DependencyObject dependencyObject) where T : class
        {
            var parent = VisualTreeHelper.GetParent(dependencyObject);
            while (parent != null && !(parent is T)) parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>Every visual descendant of type T, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T match) yield return match;
                foreach (var descendant in child.FindVisualChildren<T>()) yield return descendant;
            }
        }

        /// <summary>Every logical descendant of type T, depth first.</summary>
        public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) yield break;
            foreach (var child in LogicalTreeHelper.GetChildren(depObj).OfType<DependencyObject>())
            {
                if (child is T match) yield return match;
                foreach (var descendant in child.FindLogicalChildren<T>()) yield return descendant;
            }
        }
    }
}
