using CommonServiceLocator;
using IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures;
using IXDELIA.PriraDex.Utility.Interfaces;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Advance.DataServices
{
    /// <summary>
    /// The loop configurations a mechanical features measurement can use, each shown by its name
    /// in the current language (Current is another name of the first, not listed twice).
    /// </summary>
    public class MechanicalFeaturesModeItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            var localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
            var items = new ItemCollection();
            foreach (var mode in new[] { MechanicalFeaturesMode.VelocityClosedLoop, MechanicalFeaturesMode.HorizontalTorqueVelocity, MechanicalFeaturesMode.VerticalTorqueVelocity })
            {
                var name = mode == MechanicalFeaturesMode.VelocityClosedLoop ? nameof(MechanicalFeaturesMode.VelocityClosedLoop) : mode.ToString();
                var text = localizationManager.GetString(name);
                items.Add(mode, string.IsNullOrEmpty(text) ? name : text);
            }

            return items;
        }
    }
}
