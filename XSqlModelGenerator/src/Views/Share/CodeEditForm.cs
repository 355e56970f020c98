/*
 * Shows code in a docked text editor that is read-only by default, either from a string or from a
 * file. InitPath sets the window title and the read-only flag, then hands the file text to
 * InitContent.
 */
using System.IO;
using System.Windows.Forms;
using ICSharpCode.TextEditor;

namespace XSqlModelGenerator.Views.Share
{
    /// <summary>
    /// 代码查看窗口（预览生成的代码、查看模板）。
    /// </summary>
    public class CodeEditForm : FormBase
    {
        private readonly TextEditorControl textEditorControl1 = new TextEditorControl { Dock = DockStyle.Fill, IsReadOnly = true };

        public CodeEditForm()
        {
            Controls.Add(textEditorControl1);
            Text = "代码预览";
        }

        /// <summary>
        /// Lets other code in the assembly reach the editor directly, beyond the two Init methods.
        /// </summary>
        internal TextEditorControl Editor
        {
            get { return textEditorControl1; }
        }

        /// <summary>
        /// 显示代码内容，codeName 为高亮方式（如 "C#"）。
        /// </summary>
        public void InitContent(string codeName, string content)
        {
            // The highlighting is set before the text so the content is coloured with the chosen
            // language.
            textEditorControl1.SetHighlighting(codeName);
            textEditorControl1.Text = content;
        }

        /// <summary>
        /// 显示文件内容。
        /// </summary>
        public void InitPath(string codeName, string path, bool readOnly)
        {
            // File.ReadAllText reads the whole file at once, and any exception it raises reaches
            // the caller. The title changes even if the read then fails.
            Text = Path.GetFileName(path);
            textEditorControl1.IsReadOnly = readOnly;
            InitContent(codeName, File.ReadAllText(path));
        }
    }
}
