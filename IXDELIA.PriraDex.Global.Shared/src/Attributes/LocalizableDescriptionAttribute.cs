namespace IXDELIA.PriraDex.Global.Shared.Attributes
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A description read from a resource when the attribute is created; the text is kept in
    /// DescriptionValue, which callers may replace.
    /// </summary>
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        public LocalizableDescriptionAttribute(Type resourceType, string key)
            : base(Methods.FindStringFromResource(resourceType, key))
        {
        }
    }
}
