/*
 * Marker attribute with no members, allowed only on properties.
 */
namespace IXDELIA.PriraDex.Global.Shared.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DatabaseColumnAttribute : Attribute
    {
    }
}
