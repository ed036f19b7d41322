namespace IXDELIA.PriraDex.DataSource.Enums
{
    /// <summary>
    /// 更新资源类型
    /// </summary>
    public enum ParameterUpdateType
    {
        /// <summary>
        /// 更新参数bin文件
        /// </summary>
        UpdateDataBin,
        /// <summary>
        /// 更新资源文件(JSON文件)
        /// </summary>
        UpdateResource,
        /// <summary>
        ///新增数据
        /// </summary>
        AddData,
        /// <summary>
        /// 删除数据
        /// </summary>
        DeleData
    }
}
