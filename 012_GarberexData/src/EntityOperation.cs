namespace Garberex.Data
{
    /// <summary>
    /// 指定引发数据实体更改的操作。
    /// </summary>
    public enum EntityOperation
    {
        /// <summary>
        /// 表示更新操作。
        /// </summary>
        Update = 0,
        /// <summary>
        /// 表示插入操作。
        /// </summary>
        Insert = 1,
        /// <summary>
        /// 表示删除操作。
        /// </summary>
        Delete = 2,
        /// <summary>
        /// 表示刷新数据实体。
        /// </summary>
        RefreshEntity = 3,
        /// <summary>
        /// 表示刷新数据行。
        /// </summary>
        RefreshRow = 4,
        /// <summary>
        /// 表示清空操作。
        /// </summary>
        Clear = 5
    }
}
