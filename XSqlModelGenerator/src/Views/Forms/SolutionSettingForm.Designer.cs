using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Forms
{
	public class SolutionSettingForm : Share.FormBase
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 构造函数
		/// </summary>
		public SolutionSettingForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 初始化演示目录
		/// </summary>
		private void LoadTemplates()
		{
			string directory = edit_TemplatesDirectory.Text;
			if (!System.IO.Directory.Exists(directory))
			{
				Msg.ShowError(this, "模板目录不存在！");
				return;
			}

			edit_Templates.BeginUpdate();
			edit_Templates.Items.Clear();
			foreach (string templatePath in System.IO.Directory.GetFiles(directory))
			{
				edit_Templates.Items.Add(System.IO.Path.GetFileName(templatePath));
			}
			edit_Templates.EndUpdate();
		}

		/// <summary>
		/// 加载
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (SolutionSetting.Current == null)
				throw new NotSupportedException();


			edit_ConnectionString.EditTextControl.ReadOnly = false;

			edit_ModelPath.Text = Convert.ToString(SolutionSetting.Current.ModelPath);
			edit_XSqlPath.Text = Convert.ToString(SolutionSetting.Current.XSqlPath);
			edit_ModelPath.BrowserClick += new EventHandler(edit_ModelPath_BrowserClick);
			edit_XSqlPath.BrowserClick += new EventHandler(edit_ModelPath_BrowserClick);

			edit_ModelSuffix.DataBindings.Add("Text", SolutionSetting.Current, "ModelSuffix");

			edit_ClassComments.DataBindings.Add("Text", SolutionSetting.Current, "ClassComments");
			edit_ClassComments.Enter += new EventHandler(edit_ClassComments_Enter);
			edit_ClassComments.Leave += new EventHandler(edit_ClassComments_Leave);

			edit_PropertyComments.DataBindings.Add("Text", SolutionSetting.Current, "PropertyComments");
			edit_PropertyComments.Enter += new EventHandler(edit_ClassComments_Enter);
			edit_PropertyComments.Leave += new EventHandler(edit_ClassComments_Leave);

			edit_TemplatesDirectory.DataBindings.Add("Text", SolutionSetting.Current, "TemplatesDirectory");
			edit_TemplatesDirectory.BrowserClick += new EventHandler(edit_TemplatesDirectory_BrowserClick);
			LoadTemplates();
			edit_Templates.DoubleClick += new EventHandler(edit_Templates_DoubleClick);

			foreach (Garberex.Data.QueryEngineProvider provider in Enum.GetValues(typeof(Garberex.Data.QueryEngineProvider)))
			{
				edit_ConnectionProvider.Items.Add(provider);
			}
			edit_ConnectionProvider.DataBindings.Add("SelectedItem", SolutionSetting.Current, "ConnectionProvider");
			edit_ConnectionString.Text = SolutionSetting.Current.ConnectionString;
			edit_ConnectionString.BrowserClick += new EventHandler(edit_ConnectionString_BrowserClick);

			edit_AutoAliasName.DataBindings.Add("Checked", SolutionSetting.Current, "AutoAliasName");
			edit_AlwaysNullable.DataBindings.Add("Checked", SolutionSetting.Current, "AlwaysNullable");
		}

		void edit_ClassComments_Leave(object sender, EventArgs e)
		{
			(sender as Control).Height = 21;
		}

		void edit_ClassComments_Enter(object sender, EventArgs e)
		{
			(sender as Control).Height = 353;
		}


		void edit_ConnectionString_BrowserClick(object sender, EventArgs e)
		{
			using (Share.ConnectionBuilderForm form = new Share.ConnectionBuilderForm())
			{
				form.Init((Garberex.Data.QueryEngineProvider)edit_ConnectionProvider.SelectedItem, edit_ConnectionString.Text);
				if (form.ShowDialog() == DialogResult.OK)
				{
					edit_ConnectionString.Text = form.ConnectionString;
					SolutionSetting.Current.ConnectionString = form.ConnectionString;
				}
			}
		}

		/// <summary>
		/// 双击查看预览
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void edit_Templates_DoubleClick(object sender, EventArgs e)
		{
			if (edit_Templates.SelectedIndex < 0)
				return;

			Views.Share.CodeEditForm form = new Share.CodeEditForm();
			string tempFile = System.IO.Path.Combine(edit_TemplatesDirectory.Text, edit_Templates.Text);
			form.InitPath("C#", tempFile, true);
			form.ShowDialog();
		}

		/// <summary>
		/// 选择演示目录
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void edit_TemplatesDirectory_BrowserClick(object sender, EventArgs e)
		{
			LoadTemplates();
		}

		/// <summary>
		/// 选定值
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void edit_ModelPath_BrowserClick(object sender, EventArgs e)
		{
			Share.TextButton btn = sender as Share.TextButton;
			toolTip1.SetToolTip(btn.EditTextControl, null);
			PathItem item = btn.SelectedItem;
			if (item != null)
			{
				toolTip1.SetToolTip(btn.EditTextControl, "【完整路径】" + item.FullName);

				if (btn == edit_ModelPath && item != SolutionSetting.Current.ModelPath)
				{
					SolutionSetting.Current.ModelPath = item;
				}
				else if (btn == edit_XSqlPath && item != SolutionSetting.Current.XSqlPath)
				{
					SolutionSetting.Current.XSqlPath = item;
				}
			}
		}

		/// <summary>
		/// 确定
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn_OK_Click(object sender, EventArgs e)
		{
			this.ValidateChildren(System.Windows.Forms.ValidationConstraints.Visible);
			SolutionSetting.Current.ConnectionString = edit_ConnectionString.Text;
			btn_OK.Focus();
			Msg.Close(this, System.Windows.Forms.DialogResult.OK);
		}

		/// <summary>
		/// 关闭时
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			//关闭时，验证配置信息。
			Result result = SolutionSetting.Current.Validation();
			if (Msg.IsSuccess(this, result))
			{
				e.Cancel = !Msg.IsSuccess(this, SolutionSetting.Save());
				return;
			}

			if (this.Tag == null)
				e.Cancel = true;
		}

		/// <summary>
		/// 释放所有正在使用的资源。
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
			this.components = new System.ComponentModel.Container();
			this.btn_OK = new System.Windows.Forms.Button();
			this.edit_Templates = new System.Windows.Forms.ListBox();
			this.edit_XSqlPath = new XSqlModelGenerator.Views.Share.TextButton();
			this.lbl_TemplatesDirectory = new System.Windows.Forms.Label();
			this.lbl_XSqlPath = new System.Windows.Forms.Label();
			this.edit_ModelSuffix = new System.Windows.Forms.TextBox();
			this.edit_TemplatesDirectory = new XSqlModelGenerator.Views.Share.TextButton();
			this.lbl_ModelSuffix = new System.Windows.Forms.Label();
			this.edit_ModelPath = new XSqlModelGenerator.Views.Share.TextButton();
			this.lbl_ModelPath = new System.Windows.Forms.Label();
			this.edit_AlwaysNullable = new System.Windows.Forms.CheckBox();
			this.edit_AutoAliasName = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.edit_ConnectionString = new XSqlModelGenerator.Views.Share.TextButton();
			this.label1 = new System.Windows.Forms.Label();
			this.edit_ConnectionProvider = new System.Windows.Forms.ComboBox();
			this.lbl_ClassComments = new System.Windows.Forms.Label();
			this.edit_ClassComments = new System.Windows.Forms.TextBox();
			this.lbl_PropertyComments = new System.Windows.Forms.Label();
			this.edit_PropertyComments = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btn_OK
			// 
			this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_OK.Location = new System.Drawing.Point(397, 412);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(125, 38);
			this.btn_OK.TabIndex = 16;
			this.btn_OK.Text = "确定(&O)";
			this.btn_OK.UseVisualStyleBackColor = true;
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// edit_Templates
			// 
			this.edit_Templates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_Templates.FormattingEnabled = true;
			this.edit_Templates.ItemHeight = 12;
			this.edit_Templates.Location = new System.Drawing.Point(76, 151);
			this.edit_Templates.Name = "edit_Templates";
			this.edit_Templates.Size = new System.Drawing.Size(445, 124);
			this.edit_Templates.TabIndex = 10;
			this.toolTip1.SetToolTip(this.edit_Templates, "双击可以预览模板...");
			// 
			// edit_XSqlPath
			// 
			this.edit_XSqlPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_XSqlPath.BrowserMode = XSqlModelGenerator.Views.Share.TextButtonBrowserMode.ProjectFolder;
			this.edit_XSqlPath.ButtonText = "...";
			this.edit_XSqlPath.ButtonWidth = 31;
			this.edit_XSqlPath.CustomFolder = null;
			this.edit_XSqlPath.Location = new System.Drawing.Point(76, 43);
			this.edit_XSqlPath.Multiline = false;
			this.edit_XSqlPath.Name = "edit_XSqlPath";
			this.edit_XSqlPath.SelectedItem = null;
			this.edit_XSqlPath.Size = new System.Drawing.Size(446, 21);
			this.edit_XSqlPath.TabIndex = 3;
			this.edit_XSqlPath.TextReadOnly = true;
			// 
			// lbl_TemplatesDirectory
			// 
			this.lbl_TemplatesDirectory.AutoSize = true;
			this.lbl_TemplatesDirectory.Location = new System.Drawing.Point(18, 129);
			this.lbl_TemplatesDirectory.Name = "lbl_TemplatesDirectory";
			this.lbl_TemplatesDirectory.Size = new System.Drawing.Size(53, 12);
			this.lbl_TemplatesDirectory.TabIndex = 8;
			this.lbl_TemplatesDirectory.Text = "模板目录";
			// 
			// lbl_XSqlPath
			// 
			this.lbl_XSqlPath.AutoSize = true;
			this.lbl_XSqlPath.Location = new System.Drawing.Point(18, 47);
			this.lbl_XSqlPath.Name = "lbl_XSqlPath";
			this.lbl_XSqlPath.Size = new System.Drawing.Size(53, 12);
			this.lbl_XSqlPath.TabIndex = 2;
			this.lbl_XSqlPath.Text = "XSql目录";
			// 
			// edit_ModelSuffix
			// 
			this.edit_ModelSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_ModelSuffix.Location = new System.Drawing.Point(76, 70);
			this.edit_ModelSuffix.Name = "edit_ModelSuffix";
			this.edit_ModelSuffix.Size = new System.Drawing.Size(446, 21);
			this.edit_ModelSuffix.TabIndex = 5;
			// 
			// edit_TemplatesDirectory
			// 
			this.edit_TemplatesDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_TemplatesDirectory.BrowserMode = XSqlModelGenerator.Views.Share.TextButtonBrowserMode.CustomFolder;
			this.edit_TemplatesDirectory.ButtonText = "...";
			this.edit_TemplatesDirectory.ButtonWidth = 31;
			this.edit_TemplatesDirectory.CustomFolder = null;
			this.edit_TemplatesDirectory.Location = new System.Drawing.Point(76, 124);
			this.edit_TemplatesDirectory.Multiline = false;
			this.edit_TemplatesDirectory.Name = "edit_TemplatesDirectory";
			this.edit_TemplatesDirectory.SelectedItem = null;
			this.edit_TemplatesDirectory.Size = new System.Drawing.Size(446, 21);
			this.edit_TemplatesDirectory.TabIndex = 9;
			this.edit_TemplatesDirectory.TextReadOnly = true;
			// 
			// lbl_ModelSuffix
			// 
			this.lbl_ModelSuffix.AutoSize = true;
			this.lbl_ModelSuffix.Location = new System.Drawing.Point(18, 74);
			this.lbl_ModelSuffix.Name = "lbl_ModelSuffix";
			this.lbl_ModelSuffix.Size = new System.Drawing.Size(53, 12);
			this.lbl_ModelSuffix.TabIndex = 4;
			this.lbl_ModelSuffix.Text = "模型后缀";
			// 
			// edit_ModelPath
			// 
			this.edit_ModelPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_ModelPath.BrowserMode = XSqlModelGenerator.Views.Share.TextButtonBrowserMode.ProjectFolder;
			this.edit_ModelPath.ButtonText = "...";
			this.edit_ModelPath.ButtonWidth = 31;
			this.edit_ModelPath.CustomFolder = null;
			this.edit_ModelPath.Location = new System.Drawing.Point(76, 16);
			this.edit_ModelPath.Multiline = false;
			this.edit_ModelPath.Name = "edit_ModelPath";
			this.edit_ModelPath.SelectedItem = null;
			this.edit_ModelPath.Size = new System.Drawing.Size(446, 21);
			this.edit_ModelPath.TabIndex = 1;
			this.edit_ModelPath.TextReadOnly = true;
			// 
			// lbl_ModelPath
			// 
			this.lbl_ModelPath.AutoSize = true;
			this.lbl_ModelPath.Location = new System.Drawing.Point(18, 20);
			this.lbl_ModelPath.Name = "lbl_ModelPath";
			this.lbl_ModelPath.Size = new System.Drawing.Size(53, 12);
			this.lbl_ModelPath.TabIndex = 0;
			this.lbl_ModelPath.Text = "模型目录";
			// 
			// edit_AlwaysNullable
			// 
			this.edit_AlwaysNullable.AutoSize = true;
			this.edit_AlwaysNullable.Location = new System.Drawing.Point(75, 434);
			this.edit_AlwaysNullable.Name = "edit_AlwaysNullable";
			this.edit_AlwaysNullable.Size = new System.Drawing.Size(252, 16);
			this.edit_AlwaysNullable.TabIndex = 15;
			this.edit_AlwaysNullable.Text = "无论数据库字段是否可空，都采用可空类型";
			this.toolTip1.SetToolTip(this.edit_AlwaysNullable, "默认推荐勾选...");
			this.edit_AlwaysNullable.UseVisualStyleBackColor = true;
			// 
			// edit_AutoAliasName
			// 
			this.edit_AutoAliasName.AutoSize = true;
			this.edit_AutoAliasName.Location = new System.Drawing.Point(75, 412);
			this.edit_AutoAliasName.Name = "edit_AutoAliasName";
			this.edit_AutoAliasName.Size = new System.Drawing.Size(264, 16);
			this.edit_AutoAliasName.TabIndex = 14;
			this.edit_AutoAliasName.Text = "自动别名，如将 DEMO_USER 识别为 DemoUser";
			this.toolTip1.SetToolTip(this.edit_AutoAliasName, "自动别名目前尚未完善，非必要情形下不推荐勾选...");
			this.edit_AutoAliasName.UseVisualStyleBackColor = true;
			// 
			// edit_ConnectionString
			// 
			this.edit_ConnectionString.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_ConnectionString.BrowserMode = XSqlModelGenerator.Views.Share.TextButtonBrowserMode.None;
			this.edit_ConnectionString.ButtonText = "...";
			this.edit_ConnectionString.ButtonWidth = 31;
			this.edit_ConnectionString.CustomFolder = null;
			this.edit_ConnectionString.Location = new System.Drawing.Point(76, 307);
			this.edit_ConnectionString.Multiline = true;
			this.edit_ConnectionString.Name = "edit_ConnectionString";
			this.edit_ConnectionString.SelectedItem = null;
			this.edit_ConnectionString.Size = new System.Drawing.Size(444, 97);
			this.edit_ConnectionString.TabIndex = 13;
			this.edit_ConnectionString.TextReadOnly = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(18, 284);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 12);
			this.label1.TabIndex = 11;
			this.label1.Text = "连接管理";
			// 
			// edit_ConnectionProvider
			// 
			this.edit_ConnectionProvider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_ConnectionProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.edit_ConnectionProvider.FormattingEnabled = true;
			this.edit_ConnectionProvider.Location = new System.Drawing.Point(76, 281);
			this.edit_ConnectionProvider.Name = "edit_ConnectionProvider";
			this.edit_ConnectionProvider.Size = new System.Drawing.Size(444, 20);
			this.edit_ConnectionProvider.TabIndex = 12;
			// 
			// lbl_ClassComments
			// 
			this.lbl_ClassComments.AutoSize = true;
			this.lbl_ClassComments.Location = new System.Drawing.Point(18, 101);
			this.lbl_ClassComments.Name = "lbl_ClassComments";
			this.lbl_ClassComments.Size = new System.Drawing.Size(53, 12);
			this.lbl_ClassComments.TabIndex = 6;
			this.lbl_ClassComments.Text = "类名注释";
			// 
			// edit_ClassComments
			// 
			this.edit_ClassComments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_ClassComments.Location = new System.Drawing.Point(76, 97);
			this.edit_ClassComments.Multiline = true;
			this.edit_ClassComments.Name = "edit_ClassComments";
			this.edit_ClassComments.Size = new System.Drawing.Size(190, 21);
			this.edit_ClassComments.TabIndex = 7;
			// 
			// lbl_PropertyComments
			// 
			this.lbl_PropertyComments.AutoSize = true;
			this.lbl_PropertyComments.Location = new System.Drawing.Point(274, 101);
			this.lbl_PropertyComments.Name = "lbl_PropertyComments";
			this.lbl_PropertyComments.Size = new System.Drawing.Size(53, 12);
			this.lbl_PropertyComments.TabIndex = 6;
			this.lbl_PropertyComments.Text = "属性注释";
			// 
			// edit_PropertyComments
			// 
			this.edit_PropertyComments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edit_PropertyComments.Location = new System.Drawing.Point(332, 97);
			this.edit_PropertyComments.Multiline = true;
			this.edit_PropertyComments.Name = "edit_PropertyComments";
			this.edit_PropertyComments.Size = new System.Drawing.Size(190, 21);
			this.edit_PropertyComments.TabIndex = 7;
			// 
			// SolutionSettingForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(542, 464);
			this.Controls.Add(this.edit_PropertyComments);
			this.Controls.Add(this.edit_ClassComments);
			this.Controls.Add(this.edit_ConnectionProvider);
			this.Controls.Add(this.edit_ConnectionString);
			this.Controls.Add(this.btn_OK);
			this.Controls.Add(this.edit_Templates);
			this.Controls.Add(this.edit_XSqlPath);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbl_TemplatesDirectory);
			this.Controls.Add(this.lbl_XSqlPath);
			this.Controls.Add(this.lbl_PropertyComments);
			this.Controls.Add(this.edit_ModelSuffix);
			this.Controls.Add(this.lbl_ClassComments);
			this.Controls.Add(this.edit_TemplatesDirectory);
			this.Controls.Add(this.lbl_ModelSuffix);
			this.Controls.Add(this.edit_ModelPath);
			this.Controls.Add(this.lbl_ModelPath);
			this.Controls.Add(this.edit_AlwaysNullable);
			this.Controls.Add(this.edit_AutoAliasName);
			this.Name = "SolutionSettingForm";
			this.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.Text = "解决方案配置管理器";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Button btn_OK;
		private System.Windows.Forms.ListBox edit_Templates;
		private Share.TextButton edit_XSqlPath;
		private System.Windows.Forms.Label lbl_TemplatesDirectory;
		private System.Windows.Forms.Label lbl_XSqlPath;
		private System.Windows.Forms.TextBox edit_ModelSuffix;
		private Share.TextButton edit_TemplatesDirectory;
		private System.Windows.Forms.Label lbl_ModelSuffix;
		private Share.TextButton edit_ModelPath;
		private System.Windows.Forms.Label lbl_ModelPath;
		private System.Windows.Forms.CheckBox edit_AlwaysNullable;
		private System.Windows.Forms.CheckBox edit_AutoAliasName;
		private System.Windows.Forms.ToolTip toolTip1;
		private Share.TextButton edit_ConnectionString;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox edit_ConnectionProvider;
		private System.Windows.Forms.Label lbl_ClassComments;
		private System.Windows.Forms.TextBox edit_ClassComments;
		private System.Windows.Forms.Label lbl_PropertyComments;
		private System.Windows.Forms.TextBox edit_PropertyComments;
	}
}
