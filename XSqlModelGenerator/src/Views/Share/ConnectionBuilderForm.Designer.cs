using System;
using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Share
{
	public class ConnectionBuilderForm : FormBase
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 构造函数
		/// </summary>
		public ConnectionBuilderForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="provider"></param>
		public void Init(Garberex.Data.QueryEngineProvider provider, string connectionString)
		{
			switch (provider)
			{
				case Garberex.Data.QueryEngineProvider.Microsoft_SQL_Server:
					propertyGrid1.SelectedObject = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
					break;

				case Garberex.Data.QueryEngineProvider.Microsoft_OleDb_Before_2003:
				case Garberex.Data.QueryEngineProvider.Microsoft_OleDb_After_2007:
					propertyGrid1.SelectedObject = new System.Data.OleDb.OleDbConnectionStringBuilder(connectionString);
					break;

				case Garberex.Data.QueryEngineProvider.SQLite:
					propertyGrid1.SelectedObject = new System.Data.SQLite.SQLiteConnectionStringBuilder(connectionString);
					break;

				case Garberex.Data.QueryEngineProvider.Oracle:
					propertyGrid1.SelectedObject = new DDTek.Oracle.OracleConnectionStringBuilder(connectionString);
					break;

				case Garberex.Data.QueryEngineProvider.MySql:
					propertyGrid1.SelectedObject = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder(connectionString);
					break;

				default: throw new NotSupportedException(provider.ToString());
			}
		}

		/// <summary>
		/// 连接字符串
		/// </summary>
		public string ConnectionString
		{
			get { return Convert.ToString(propertyGrid1.SelectedObject); }
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
			Msg.Close(this, DialogResult.OK);
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			Msg.Close(this, DialogResult.Cancel);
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
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.btn_OK = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(388, 533);
			this.propertyGrid1.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btn_Cancel);
			this.panel1.Controls.Add(this.btn_OK);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 533);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(388, 33);
			this.panel1.TabIndex = 1;
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Cancel.Location = new System.Drawing.Point(310, 4);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 25);
			this.btn_Cancel.TabIndex = 1;
			this.btn_Cancel.Text = "取消(&C)";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// btn_OK
			// 
			this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_OK.Location = new System.Drawing.Point(229, 4);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(75, 25);
			this.btn_OK.TabIndex = 0;
			this.btn_OK.Text = "确定(&O)";
			this.btn_OK.UseVisualStyleBackColor = true;
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// ConnectionBuilderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(388, 566);
			this.Controls.Add(this.propertyGrid1);
			this.Controls.Add(this.panel1);
			this.Name = "ConnectionBuilderForm";
			this.Text = "连接配置";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btn_Cancel;
		private System.Windows.Forms.Button btn_OK;
	}
}
