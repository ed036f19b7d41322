/*
 * Display name attribute whose text is looked up from resourceType by key through
 * Methods.FindStringFromResource when the attribute is constructed.
 */
namespace IXDELIA.PriraDex.Global.Shared.Attributes
{
    using System.ComponentModel;

    public sealed class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizableDisplayNameAttribute(System.Type resourceType, string key)
            : base(Methods.FindStringFromResource(resourceType, key))
        {
        }
    }
}
