using System;
using CommonServiceLocator;
using IXDELIA.PriraDex.Utility.Interfaces;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Advance.DataServices
{
    /// <summary>
    /// Offers the member names of TEnum, for settings kept as a name (the black box trigger mode
    /// and way), each shown by the resource key "&lt;enum name&gt;_&lt;member&gt;" in the current
    /// language (the name when the key has no text).
    /// </summary>
    public class EnumNamesItemsSource<TEnum> : IItemsSource where TEnum : struct, Enum
    {
        public ItemCollection GetValues()
        {
            var localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
            var items = new ItemCollection();
            foreach (var name in Enum.GetNames(typeof(TEnum)))
            {
                var text = localizationManager.GetString(typeof(TEnum).Name + "_" + name);
                items.Add(name, string.IsNullOrEmpty(text) ? name : text);
            }

            return items;
        }
    }
}
