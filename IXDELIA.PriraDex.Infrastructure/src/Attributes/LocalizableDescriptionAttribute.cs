using System;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Infrastructure.Attributes
{
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// The description is read from the resource type and key when the attribute is created; an
        /// unknown key is used as the text itself.
        /// </summary>
        public LocalizableDescriptionAttribute(Type resourceType, string key)
            : base(MethodsToolkit.FindStringFromResource(resourceType, key))
        {
        }
    }
}
