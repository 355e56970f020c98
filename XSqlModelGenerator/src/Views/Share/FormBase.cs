/*
 * Base window for the add-in's forms: 800 by 600 and centred on screen, with the add-in icon when
 * not in design mode.
 */
using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Share
{
    public class FormBase : System.Windows.Forms.Form
    {
        public FormBase()
        {
            this.Width = 800;
            this.Height = 600;
            StartPosition = FormStartPosition.CenterScreen;
            if (!this.DesignMode)
            {
                Icon = XSqlModelGenerator.Global.AppIcon;
            }
        }
    }
}
