namespace IXDELIA.PriraDex.DataSource.Enums
{
    /// <summary>
    /// 用户权限
    /// </summary>
    public enum Authority
    {
        /// <summary>
        /// 操作员
        /// </summary>        
        Common = 0,
        /// <summary>
        /// 技术员
        /// </summary>
        Advanced = 1,
        /// <summary>
        /// 开发员
        /// </summary>
        Developer = 2,
    }
}
