/*
 * A fixed-size, single-line input dialog whose value is read and set through InputText. The OK and
 * Cancel buttons carry dialog results, so clicking either closes a modal ShowDialog with that
 * result; Enter and Escape do the same through AcceptButton and CancelButton.
 */
using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Share
{
    /// <summary>
    /// 输入框。
    /// </summary>
    public class InputBoxForm : FormBase
    {
        private readonly TextBox edit_Input = new TextBox { Left = 12, Top = 12, Width = 360 };

        public InputBoxForm()
        {
            var btn_OK = new Button { Text = "确定(&O)", Left = 216, Top = 44, DialogResult = DialogResult.OK };
            var btn_Cancel = new Button { Text = "取消(&C)", Left = 297, Top = 44, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { edit_Input, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(384, 80);
            Text = "请输入...";
        }

        /// <summary>
        /// The getter returns whatever is in the box, even after Cancel, so callers should check
        /// the dialog result first.
        /// </summary>
        public string InputText
        {
            get { return edit_Input.Text; }
            set { edit_Input.Text = value; }
        }
    }
}
