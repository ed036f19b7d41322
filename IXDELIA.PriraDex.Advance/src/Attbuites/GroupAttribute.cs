/*
 * Attribute carrying a group name, fixed at construction and read-only afterward.
 */
using System;

namespace IXDELIA.PriraDex.Advance.Attbuites
{
    public class GroupAttribute : Attribute
    {
        public string GroupName { get; }
        public GroupAttribute(string name)
        {
            GroupName = name;
        }
    }
}
