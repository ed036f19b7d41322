using System.Collections.ObjectModel;
using System.Linq;

namespace IXDELIA.PriraDex.Global.Shared.Extensions
{
    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Sorts the items in place by their default order (IComparable), moving each item to its
        /// place so bound views follow.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection)
        {
            var sorted = collection.OrderBy(x => x).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                collection.Move(collection.IndexOf(sorted[i]), i);
            }
        }
    }
}
