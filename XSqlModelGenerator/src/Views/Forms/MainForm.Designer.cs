namespace XSqlModelGenerator.Views.Forms
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btn_Generator = new System.Windows.Forms.Button();
            this.btn_Preview = new System.Windows.Forms.Button();
            this.btn_Setting = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tview_Objects = new System.Windows.Forms.TreeView();
            this.tableSettingForm1 = new XSqlModelGenerator.Views.Share.TableSettingForm();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.panel1.Size = new System.Drawing.Size(788, 63);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(201)))), ((int)(((byte)(204)))));
            this.panel2.Controls.Add(this.btn_Generator);
            this.panel2.Controls.Add(this.btn_Preview);
            this.panel2.Controls.Add(this.btn_Setting);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(788, 61);
            this.panel2.TabIndex = 3;
            // 
            // btn_Generator
            // 
            this.btn_Generator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Generator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(81)))), ((int)(((byte)(104)))));
            this.btn_Generator.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Generator.ForeColor = System.Drawing.Color.White;
            this.btn_Generator.Image = global::XSqlModelGenerator.Properties.Resources.Generator;
            this.btn_Generator.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_Generator.Location = new System.Drawing.Point(585, 5);
            this.btn_Generator.Name = "btn_Generator";
            this.btn_Generator.Size = new System.Drawing.Size(91, 50);
            this.btn_Generator.TabIndex = 1;
            this.btn_Generator.Text = "生成(&G)";
            this.btn_Generator.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btn_Generator.UseVisualStyleBackColor = false;
            this.btn_Generator.Click += new System.EventHandler(this.btn_Generator_Click);
            // 
            // btn_Preview
            // 
            this.btn_Preview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Preview.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(101)))), ((int)(((byte)(84)))));
            this.btn_Preview.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Preview.ForeColor = System.Drawing.Color.White;
            this.btn_Preview.Image = global::XSqlModelGenerator.Properties.Resources.Preview;
            this.btn_Preview.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_Preview.Location = new System.Drawing.Point(689, 5);
            this.btn_Preview.Name = "btn_Preview";
            this.btn_Preview.Size = new System.Drawing.Size(91, 50);
            this.btn_Preview.TabIndex = 2;
            this.btn_Preview.Text = "预览(&P)";
            this.btn_Preview.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btn_Preview.UseVisualStyleBackColor = false;
            this.btn_Preview.Click += new System.EventHandler(this.btn_Preview_Click);
            // 
            // btn_Setting
            // 
            this.btn_Setting.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(101)))), ((int)(((byte)(104)))));
            this.btn_Setting.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Setting.ForeColor = System.Drawing.Color.White;
            this.btn_Setting.Image = global::XSqlModelGenerator.Properties.Resources.Setting;
            this.btn_Setting.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_Setting.Location = new System.Drawing.Point(12, 3);
            this.btn_Setting.Name = "btn_Setting";
            this.btn_Setting.Size = new System.Drawing.Size(91, 50);
            this.btn_Setting.TabIndex = 0;
            this.btn_Setting.Text = "配置(&S)";
            this.btn_Setting.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btn_Setting.UseVisualStyleBackColor = false;
            this.btn_Setting.Click += new System.EventHandler(this.btn_Setting_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 63);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(221)))), ((int)(((byte)(224)))));
            this.splitContainer1.Panel1.Controls.Add(this.tview_Objects);
            this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tableSettingForm1);
            this.splitContainer1.Size = new System.Drawing.Size(788, 503);
            this.splitContainer1.SplitterDistance = 203;
            this.splitContainer1.TabIndex = 0;
            // 
            // tview_Objects
            // 
            this.tview_Objects.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(221)))), ((int)(((byte)(224)))));
            this.tview_Objects.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tview_Objects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tview_Objects.Location = new System.Drawing.Point(0, 2);
            this.tview_Objects.Name = "tview_Objects";
            this.tview_Objects.Size = new System.Drawing.Size(203, 501);
            this.tview_Objects.TabIndex = 0;
            // 
            // tableSettingForm1
            // 
            this.tableSettingForm1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(244)))));
            this.tableSettingForm1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableSettingForm1.Location = new System.Drawing.Point(0, 0);
            this.tableSettingForm1.Name = "tableSettingForm1";
            this.tableSettingForm1.Size = new System.Drawing.Size(581, 503);
            this.tableSettingForm1.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(244)))));
            this.ClientSize = new System.Drawing.Size(788, 566);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.Name = "MainForm";
            this.Text = "XSql 模型生成器";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btn_Preview;
        private System.Windows.Forms.Button btn_Setting;
        private System.Windows.Forms.Button btn_Generator;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView tview_Objects;
        private XSqlModelGenerator.Views.Share.TableSettingForm tableSettingForm1;
        private System.Windows.Forms.Panel panel2;
    }
}
