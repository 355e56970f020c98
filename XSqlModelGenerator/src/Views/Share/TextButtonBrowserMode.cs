using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Share
{
    /// <summary>
    /// 浏览模式。
    /// </summary>
    public enum TextButtonBrowserMode
    {
        /// <summary>
        /// 默认模式（取工程目录下名为 default 的文件夹路径）。
        /// </summary>
        Default = 0x00,

        /// <summary>
        /// 自定义文件夹。
        /// </summary>
        CustomFolder,

        /// <summary>
        /// 工程路径。
        /// </summary>
        ProjectFolder
    }
}
