/*
 * Tags a property with one ParameterType value, kept in Type for reading back through reflection.
 */
using System;
using IXDELIA.PriraDex.Infrastructure.Attributes;

namespace IXDELIA.PriraDex.Functions.Attributes {

    /// <summary>
    /// AllowMultiple false limits each property to one such attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ParameterTypeAttribute : Attribute	{
        public ParameterType Type { get; set; }

        public ParameterTypeAttribute(ParameterType type) {
            Type = type;
        }
    }
}
