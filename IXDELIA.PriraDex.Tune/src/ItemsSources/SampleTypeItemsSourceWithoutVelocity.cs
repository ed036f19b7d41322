/*
 * Supplies a property grid with every SampleType value except Velocity, each paired with a
 * localized display name. The localization manager is resolved once per class from the service
 * locator and shared by all instances.
 */
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.PriraDex.Tune.Enumerations;
using IXDELIA.PriraDex.Utility.Interfaces;
using CommonServiceLocator;

namespace IXDELIA.PriraDex.Tune.ItemsSources
{
    public class SampleTypeItemsSourceWithoutVelocity : IItemsSource
    {
        private static readonly ILocalizationManager _localizationManager;

        /// <summary>
        /// Runs once, before the class is first used, so GetValues never resolves the manager
        /// itself.
        /// </summary>
        static SampleTypeItemsSourceWithoutVelocity()
        {
            _localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
        }

        public ItemCollection GetValues()
        {
            var type = typeof(SampleType);
            var items = new ItemCollection();
            var values = type.GetEnumNames();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != "Velocity")
                {
                    // Parsing the name yields the enum value; the label key joins type and member
                    // names, for example "SampleType_Position".
                    items.Add(Enum.Parse(type, values[i]), _localizationManager.GetString(type.Name + "_" + values[i]));
                }
            }
            return items;
        }
    }
}
