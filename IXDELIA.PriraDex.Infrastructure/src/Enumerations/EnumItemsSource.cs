using System;
using CommonServiceLocator;
using IXDELIA.PriraDex.Utility.Interfaces;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Infrastructure.Enumerations
{
    /// <summary>
    /// Offers every member of TEnum in a property grid, shown by the resource key
    /// "&lt;enum name&gt;_&lt;member&gt;" in the current language (the member name when the key has
    /// no text).
    /// </summary>
    public class EnumItemsSource<TEnum> : IItemsSource where TEnum : struct, Enum
    {
        public ItemCollection GetValues()
        {
            var localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
            var type = typeof(TEnum);
            var items = new ItemCollection();
            foreach (var name in Enum.GetNames(type))
            {
                var text = localizationManager.GetString(type.Name + "_" + name);
                items.Add(Enum.Parse(type, name), string.IsNullOrEmpty(text) ? name : text);
            }

            return items;
        }
    }
}
