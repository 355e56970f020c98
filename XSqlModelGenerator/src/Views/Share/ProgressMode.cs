namespace XSqlModelGenerator.Views.Share
{
    /// <summary>
    /// 进度条处理模式。
    /// </summary>
    public enum ProgressMode
    {
        /// <summary>
        /// 对话框终极模式（传统方式）。
        /// </summary>
        Normal,

        /// <summary>
        /// 模拟 Win8 的进度条演示模式。
        /// </summary>
        Win8
    }
}
