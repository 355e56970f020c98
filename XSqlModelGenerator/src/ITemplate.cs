namespace XSqlModelGenerator
{
    /// <summary>
    /// 模板项接口。
    /// </summary>
    public interface ITemplate
    {
        /// <summary>
        /// 获取模板项。
        /// </summary>
        /// <param name="templateName">模板名称。</param>
        /// <returns>模板内容。</returns>
        string GetValue(string templateName);
    }
}
