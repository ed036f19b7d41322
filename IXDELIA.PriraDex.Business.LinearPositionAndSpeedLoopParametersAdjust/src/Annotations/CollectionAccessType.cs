/*
 * Combinable flags describing how a collection is accessed.
 */
using System;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Annotations
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,

        ModifyExistingContent = 2,
        /// <summary>
        /// Equals 6: the modify bit plus bit 4.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
