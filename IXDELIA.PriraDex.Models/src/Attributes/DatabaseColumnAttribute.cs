using System;

namespace IXDELIA.PriraDex.Models.Attributes
{
    /// <summary>
    /// Marks a property that is read from a column of the same name in the parameter database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DatabaseColumnAttribute : Attribute
    {
    }
}
