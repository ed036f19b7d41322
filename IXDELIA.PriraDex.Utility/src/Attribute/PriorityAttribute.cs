using System;

namespace IXDELIA.PriraDex.Utility.Attribute
{
    /// <summary>
    /// Load order of a module: after its dependencies, lower values load first; a module without
    /// it counts as 0. The catalog reads the constructor argument, so it stays the first one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PriorityAttribute : System.Attribute
    {
        public PriorityAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}
