using System;
using IXDELIA.PriraDex.Monitor.Properties;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Monitor.DataModels.DataServices
{
    /// <summary>
    /// Offers the member names of TEnum, for settings kept as a name (trigger mode, channel
    /// combination, trace time), each shown by the part's resource "&lt;enum name&gt;_&lt;member&gt;"
    /// (the name when there is none).
    /// </summary>
    public class EnumNamesItemsSource<TEnum> : IItemsSource where TEnum : struct, Enum
    {
        public ItemCollection GetValues()
        {
            var items = new ItemCollection();
            foreach (var name in Enum.GetNames(typeof(TEnum)))
            {
                var text = Resources.ResourceManager.GetString(typeof(TEnum).Name + "_" + name, Resources.Culture);
                items.Add(name, string.IsNullOrEmpty(text) ? name : text);
            }

            return items;
        }
    }
}
