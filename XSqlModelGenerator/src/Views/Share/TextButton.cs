/*
 * A text box with a browse button docked to its right. Double-clicking the text or clicking the
 * button runs the browse action chosen by BrowserMode and then raises BrowserClick. CustomFolder
 * opens a folder dialog and writes the chosen path into the text. ProjectFolder opens a
 * ProjectItemSelector and stores its choice in SelectedItem, which also sets the text. None does
 * no browsing but still raises the event. Most properties forward directly to the inner text box
 * or button.
 */
using System;
using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Share
{
    /// <summary>
    /// 文件夹选择框
    /// </summary>
    public partial class TextButton : UserControl
    {
        public TextButton()
        {
            InitializeComponent();
            // Double-clicking the text box browses exactly like the button.
            edit_Text.DoubleClick += OnBrowserClick;
            edit_Button.Click += OnBrowserClick;
        }

        internal TextBox EditTextControl { get { return this.edit_Text; } }

        internal Button EditButtonControl { get { return this.edit_Button; } }

        /// <summary>
        /// Defaults to None (0), in which case a click only raises BrowserClick.
        /// </summary>
        private TextButtonBrowserMode _BrowserMode;
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        public Boolean Multiline
        {
            get { return this.edit_Text.Multiline; }
            set { this.edit_Text.Multiline = value; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        public Boolean TextReadOnly
        {
            get { return this.edit_Text.ReadOnly; }
            set { this.edit_Text.ReadOnly = value; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        public TextButtonBrowserMode BrowserMode
        {
            get { return this._BrowserMode; }
            set { this._BrowserMode = value; }
        }

        /// <summary>
        /// Start folder for the folder dialog, used only when the text box is empty.
        /// </summary>
        private String _CustomFolder;
        [System.ComponentModel.Browsable(false)]
        public String CustomFolder
        {
            get { return this._CustomFolder; }
            set { this._CustomFolder = value; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        [System.ComponentModel.Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public override String Text
        {
            get { return this.edit_Text.Text; }
            set { this.edit_Text.Text = value; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        [System.ComponentModel.Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public String ButtonText
        {
            get { return this.edit_Button.Text; }
            set { this.edit_Button.Text = value; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        public Int32 ButtonWidth
        {
            get { return this.edit_Button.Width; }
            set { this.edit_Button.Width = value; }
        }


        /// <summary>
        /// The explicit event accessors keep the handlers in this delegate so that OnBrowserClick
        /// can invoke them.
        /// </summary>
        private EventHandler _OnBrowserClick;
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("TextButton")]
        public event EventHandler BrowserClick
        {
            add { this._OnBrowserClick += value; }
            remove { this._OnBrowserClick -= value; }
        }


        private PathItem _SelectedItem;
        [System.ComponentModel.Browsable(false)]
        public PathItem SelectedItem
        {
            get { return this._SelectedItem; }
            // Writes value.ToString() into the text, or an empty string for null. Typing in the
            // box later does not change _SelectedItem, so the two can drift apart.
            set
            {
                if (value == null)
                    this.Text = string.Empty;
                else
                    this.Text = value.ToString();
                this._SelectedItem = value;
            }
        }
        protected virtual void BrowserCustomFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Start folder priority is the current text, then _CustomFolder, then the dialog's
                // own default. If the dialog is cancelled, the text is left unchanged.
                if (!string.IsNullOrEmpty(this.edit_Text.Text))
                    dialog.SelectedPath = this.edit_Text.Text;
                else if (!string.IsNullOrEmpty(this._CustomFolder))
                    dialog.SelectedPath = this._CustomFolder;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                    this.edit_Text.Text = dialog.SelectedPath;
            }
        }
        protected virtual void BrowserProjectFolder()
        {
            var frm = new ProjectItemSelector();
            // On OK the selector's item goes through the SelectedItem setter, so the text shows it
            // as well. On cancel nothing changes.
            if (frm.ShowDialog() == DialogResult.OK)
            {
                this.SelectedItem = frm.SelectedItem;
            }
        }

        protected virtual void OnBrowserClick(object sender, EventArgs e)
        {
            // Browsing runs first, so BrowserClick handlers already see the updated text or
            // SelectedItem. The sender passed to them is this control, not the inner button.
            switch (this._BrowserMode)
            {
                case TextButtonBrowserMode.CustomFolder: this.BrowserCustomFolder(); break;
                case TextButtonBrowserMode.ProjectFolder: this.BrowserProjectFolder(); break;
            }
            if (this._OnBrowserClick != null)
                this._OnBrowserClick(this, e);
        }



    }

    /// <summary>
    /// Chooses the action a browse click performs. None is the zero value and therefore the
    /// default.
    /// </summary>
    public enum TextButtonBrowserMode
    {
        None = 0,
        CustomFolder = 1,
        ProjectFolder = 2
    }
}
