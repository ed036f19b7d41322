namespace IXDELIA.PriraDex.Global.Shared.Attributes
{
    using System;

    /// <summary>
    /// The display name of an enum member, read from a resource when the attribute is created.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizableEnumNameAttribute : Attribute
    {
        public LocalizableEnumNameAttribute(Type resourceType, string key)
        {
            Name = Methods.FindStringFromResource(resourceType, key);
        }

        /// <summary>
        /// A name used as given, with no resource lookup.
        /// </summary>
        public LocalizableEnumNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
