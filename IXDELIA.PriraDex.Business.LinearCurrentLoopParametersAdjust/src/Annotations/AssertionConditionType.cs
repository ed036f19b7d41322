namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Annotations
{
    /// <summary>
    /// Specifies condition type
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Specifies that method is called if condition is true
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Specifies that method is called if condition is false
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Specifies that method is called if expression is null
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Specifies that method is called if expression is not null
        /// </summary>
        IS_NOT_NULL = 3,
    }
}
