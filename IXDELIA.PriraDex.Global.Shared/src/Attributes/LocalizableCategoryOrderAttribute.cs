/*
 * Xceed property-grid category order attribute whose category name is looked up by key from
 * resourceType through Methods.FindStringFromResource at construction, paired with the given
 * order.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Global.Shared.Attributes
{
    public sealed class LocalizableCategoryOrderAttribute : CategoryOrderAttribute
    {
        public LocalizableCategoryOrderAttribute(System.Type resourceType, string key, int order) : base(Methods.FindStringFromResource(resourceType, key), order)
        {
        }
    }
}
