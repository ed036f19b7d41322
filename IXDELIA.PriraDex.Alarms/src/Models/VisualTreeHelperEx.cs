using System.Windows;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Alarms.Models
{
    /// <summary>
    /// Extends VisualTreeHelper with the ability to look the visual tree up and down.
    /// </summary>
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// Looks down the visual tree for an object of type T starting by the given
        /// visual.
        /// </summary>
        /// <returns>The first T in the visual tree or null.</returns>
        public static T FindDescendant<T>(this DependencyObject obj) where T : DependencyObject
        {
            // obj itself is never tested, only what lies below it.
            int count = VisualTreeHelper.GetChildrenCount(obj);

            // Every direct child is checked before any subtree is searched, so a match one level
            // down beats a deeper match in an earlier child.
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                    return (T)child;
            }

            // Below the first level the search runs depth-first in child order.
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                T childOfChild;
                if ((childOfChild = FindDescendant<T>(child)) != null)
                    return childOfChild;
            }
            return null;
        }


        /// <summary>
        /// Looks up the visual tree for an object of type T starting by the given
        /// visual.
        /// </summary>
        /// <returns>The first T in the visual tree or null.</returns>
        public static T FindAncestor<T>(this DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = obj;

            // obj itself is returned when it is already a T; the walk ends with null at the root.
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);

            return parent as T;
        }
    }
}
