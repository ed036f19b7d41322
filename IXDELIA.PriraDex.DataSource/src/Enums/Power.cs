namespace IXDELIA.PriraDex.DataSource.Enums
{
    /// <summary>
    /// Drive power rating. Member order fixes the underlying numbers, so inserting a member shifts
    /// every later value.
    /// </summary>
    public enum Power
    {
        /// <summary>
        /// 未选择
        /// </summary>
        P00,
        /// <summary>
        /// 0.05KW
        /// </summary>
        PA5,
        /// <summary>
        /// 0.1KW
        /// </summary>
        P01,
        /// <summary>
        /// 0.2KW
        /// </summary>
        P02,
        /// <summary>
        /// 0.4KW
        /// </summary>
        P04,
        /// <summary>
        /// 0.75KW
        /// </summary>
        P07,
        /// <summary>
        /// 0.85KW
        /// </summary>
        P08,
        /// <summary>
        /// 1KW
        /// </summary>
        P10,
        /// <summary>
        /// 1.5KW
        /// </summary>
        P15,
        /// <summary>
        /// 2KW
        /// </summary>
        P20,
        /// <summary>
        /// 3KW
        /// </summary>
        P30,
        /// <summary>
        /// 3.5KW
        /// </summary>
        P35,
        /// <summary>
        /// 5KW
        /// </summary>
        P50,
        /// <summary>
        /// 7.5KW
        /// </summary>
        P75,
        /// <summary>
        /// 8.3KW
        /// </summary>
        P83,
        /// <summary>
        /// 15KW
        /// </summary>
        P1E,
        /// <summary>
        /// 其他
        /// </summary>
        Other
    }
}
