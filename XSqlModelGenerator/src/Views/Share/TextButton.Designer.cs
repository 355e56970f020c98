namespace XSqlModelGenerator.Views.Share
{
    partial class TextButton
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

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.edit_Button = new System.Windows.Forms.Button();
            this.edit_Text = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // edit_Button
            // 
            this.edit_Button.Dock = System.Windows.Forms.DockStyle.Right;
            this.edit_Button.Location = new System.Drawing.Point(217, 0);
            this.edit_Button.Name = "edit_Button";
            this.edit_Button.Size = new System.Drawing.Size(33, 21);
            this.edit_Button.TabIndex = 1;
            this.edit_Button.Text = "...";
            this.edit_Button.UseVisualStyleBackColor = true;
            // 
            // edit_Text
            // 
            this.edit_Text.Dock = System.Windows.Forms.DockStyle.Fill;
            this.edit_Text.Location = new System.Drawing.Point(0, 0);
            this.edit_Text.Name = "edit_Text";
            this.edit_Text.Size = new System.Drawing.Size(217, 21);
            this.edit_Text.TabIndex = 0;
            // 
            // TextButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.edit_Text);
            this.Controls.Add(this.edit_Button);
            this.Name = "TextButton";
            this.Size = new System.Drawing.Size(250, 21);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button edit_Button;
        private System.Windows.Forms.TextBox edit_Text;
    }
}
