using System;
using System.Collections.Generic;
using System.Linq;

namespace IXDELIA.PriraDex.Utility.Mutex
{
    /// <summary>
    /// Keeps the tuning pages mutually exclusive within the program: while one is open, no other
    /// may open. Pages are known by view name and held under their title key, which they release
    /// with Close. Other views are not tracked.
    /// </summary>
    public static class MutexContainer
    {
        /// <summary>
        /// View name to title key of each tuning page; the views are named after their view
        /// models (AutoParaViewModel, OnlineManualParaViewModel ...).
        /// </summary>
        private static readonly Dictionary<string, string> TitleKeys = new Dictionary<string, string>
        {
            { "AutoPara", "Tuning_OnlinePara_Auto_Title" },
            { "OnlineManualPara", "Tuning_OnlinePara_Manual_Title" },
            { "OfflineAutoPara", "Tuning_OfflinePara_Auto_Title" },
            { "OfflineManualTuning", "Tuning_OfflinePara_Manual_Title" },
            { "Tuningless", "Tuning_Tuningless" }
        };

        private static readonly List<string> OpenKeys = new List<string>();

        /// <summary>
        /// Item1 is whether the view may open; when it may not, Item2 holds the title keys of the
        /// open pages it conflicts with. A page does not conflict with itself.
        /// </summary>
        public static Tuple<bool, List<string>> CanRaise(Type viewType)
        {
            if (!TitleKeys.TryGetValue(viewType.Name, out var titleKey))
            {
                return Tuple.Create(true, new List<string>());
            }
            var conflicts = OpenKeys.Where(k => k != titleKey).ToList();
            return Tuple.Create(conflicts.Count == 0, conflicts);
        }

        /// <summary>
        /// Holds the page opened for the view.
        /// </summary>
        public static void Raise(Type viewType)
        {
            if (TitleKeys.TryGetValue(viewType.Name, out var titleKey) && !OpenKeys.Contains(titleKey))
            {
                OpenKeys.Add(titleKey);
            }
        }

        /// <summary>
        /// Releases the page; a key not held is ignored.
        /// </summary>
        public static void Close(string titleKey)
        {
            OpenKeys.Remove(titleKey);
        }
    }
}
