namespace XSqlModelGenerator.Views.Share
{
    partial class XSqlEditForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XSqlEditForm));
            this.textEditorControl1 = new ICSharpCode.TextEditor.TextEditorControl();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.formattingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleFoldingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.validationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textEditorControl1
            // 
            this.textEditorControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textEditorControl1.IsReadOnly = false;
            this.textEditorControl1.Location = new System.Drawing.Point(0, 28);
            this.textEditorControl1.Name = "textEditorControl1";
            this.textEditorControl1.ShowVRuler = false;
            this.textEditorControl1.Size = new System.Drawing.Size(588, 338);
            this.textEditorControl1.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.formattingToolStripMenuItem,
            this.toggleFoldingToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.validationToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(588, 28);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // formattingToolStripMenuItem
            // 
            this.formattingToolStripMenuItem.AutoToolTip = true;
            this.formattingToolStripMenuItem.Image = global::XSqlModelGenerator.Properties.Resources.Formatting;
            this.formattingToolStripMenuItem.Name = "formattingToolStripMenuItem";
            this.formattingToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.formattingToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
            this.formattingToolStripMenuItem.Size = new System.Drawing.Size(90, 24);
            this.formattingToolStripMenuItem.Text = "格式化(&F)";
            this.formattingToolStripMenuItem.ToolTipText = "格式化 XSql 文档...";
            this.formattingToolStripMenuItem.Click += new System.EventHandler(this.formattingToolStripMenuItem_Click);
            // 
            // toggleFoldingToolStripMenuItem
            // 
            this.toggleFoldingToolStripMenuItem.AutoToolTip = true;
            this.toggleFoldingToolStripMenuItem.Image = global::XSqlModelGenerator.Properties.Resources.ToggleFolding;
            this.toggleFoldingToolStripMenuItem.Name = "toggleFoldingToolStripMenuItem";
            this.toggleFoldingToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
            this.toggleFoldingToolStripMenuItem.Size = new System.Drawing.Size(108, 24);
            this.toggleFoldingToolStripMenuItem.Text = "折叠/展开(&T)";
            this.toggleFoldingToolStripMenuItem.ToolTipText = "切换折叠/展开...";
            this.toggleFoldingToolStripMenuItem.Click += new System.EventHandler(this.toggleFoldingToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.AutoToolTip = true;
            this.saveToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripMenuItem.Image")));
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(79, 24);
            this.saveToolStripMenuItem.Text = "保存(&S)";
            this.saveToolStripMenuItem.ToolTipText = "保存文档...";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // validationToolStripMenuItem
            // 
            this.validationToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.validationToolStripMenuItem.AutoToolTip = true;
            this.validationToolStripMenuItem.Image = global::XSqlModelGenerator.Properties.Resources.Validation;
            this.validationToolStripMenuItem.Name = "validationToolStripMenuItem";
            this.validationToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.validationToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
            this.validationToolStripMenuItem.Size = new System.Drawing.Size(80, 24);
            this.validationToolStripMenuItem.Text = "验证(&V)";
            this.validationToolStripMenuItem.ToolTipText = "检验文档的正确性...";
            this.validationToolStripMenuItem.Click += new System.EventHandler(this.validationToolStripMenuItem_Click);
            // 
            // XSqlEditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(588, 366);
            this.Controls.Add(this.textEditorControl1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "XSqlEditForm";
            this.Text = "XSql 编辑器";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ICSharpCode.TextEditor.TextEditorControl textEditorControl1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        internal XmlCompletionKeyHandler XmlKeyHandler;
        private System.Windows.Forms.ToolStripMenuItem formattingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleFoldingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem validationToolStripMenuItem;
    }
}
