namespace XSqlModelGenerator.Views.Share
{
    partial class TableSettingForm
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
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.edit_ClassComments = new System.Windows.Forms.TextBox();
            this.edit_EnabledModelSuffix = new System.Windows.Forms.CheckBox();
            this.edit_ClassName = new System.Windows.Forms.TextBox();
            this.edit_ModelName = new System.Windows.Forms.TextBox();
            this.lbl_ClassName = new System.Windows.Forms.Label();
            this.lbl_ModelName = new System.Windows.Forms.Label();
            this.lbl_ClassComments = new System.Windows.Forms.Label();
            this.edit_TableName = new System.Windows.Forms.TextBox();
            this.lbl_TableName = new System.Windows.Forms.Label();
            this.edit_Namespace = new System.Windows.Forms.TextBox();
            this.lbl_Namespace = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.fieldNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.enabledDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.propertyNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.propertyTypeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.alwaysNullableDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.propertyCommentsDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fieldSettingBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldSettingBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.edit_ClassComments);
            this.panel1.Controls.Add(this.edit_EnabledModelSuffix);
            this.panel1.Controls.Add(this.edit_ClassName);
            this.panel1.Controls.Add(this.edit_ModelName);
            this.panel1.Controls.Add(this.lbl_ClassName);
            this.panel1.Controls.Add(this.lbl_ModelName);
            this.panel1.Controls.Add(this.lbl_ClassComments);
            this.panel1.Controls.Add(this.edit_TableName);
            this.panel1.Controls.Add(this.lbl_TableName);
            this.panel1.Controls.Add(this.edit_Namespace);
            this.panel1.Controls.Add(this.lbl_Namespace);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(584, 95);
            this.panel1.TabIndex = 0;
            // 
            // edit_ClassComments
            // 
            this.edit_ClassComments.Location = new System.Drawing.Point(75, 66);
            this.edit_ClassComments.Multiline = true;
            this.edit_ClassComments.Name = "edit_ClassComments";
            this.edit_ClassComments.Size = new System.Drawing.Size(406, 21);
            this.edit_ClassComments.TabIndex = 9;
            // 
            // edit_EnabledModelSuffix
            // 
            this.edit_EnabledModelSuffix.AutoSize = true;
            this.edit_EnabledModelSuffix.Location = new System.Drawing.Point(488, 69);
            this.edit_EnabledModelSuffix.Name = "edit_EnabledModelSuffix";
            this.edit_EnabledModelSuffix.Size = new System.Drawing.Size(72, 16);
            this.edit_EnabledModelSuffix.TabIndex = 10;
            this.edit_EnabledModelSuffix.Text = "启用后缀";
            this.edit_EnabledModelSuffix.UseVisualStyleBackColor = true;
            // 
            // edit_ClassName
            // 
            this.edit_ClassName.Location = new System.Drawing.Point(350, 10);
            this.edit_ClassName.Name = "edit_ClassName";
            this.edit_ClassName.Size = new System.Drawing.Size(210, 21);
            this.edit_ClassName.TabIndex = 3;
            // 
            // edit_ModelName
            // 
            this.edit_ModelName.Location = new System.Drawing.Point(350, 37);
            this.edit_ModelName.Name = "edit_ModelName";
            this.edit_ModelName.Size = new System.Drawing.Size(210, 21);
            this.edit_ModelName.TabIndex = 7;
            // 
            // lbl_ClassName
            // 
            this.lbl_ClassName.AutoSize = true;
            this.lbl_ClassName.Location = new System.Drawing.Point(291, 15);
            this.lbl_ClassName.Name = "lbl_ClassName";
            this.lbl_ClassName.Size = new System.Drawing.Size(53, 12);
            this.lbl_ClassName.TabIndex = 2;
            this.lbl_ClassName.Text = "类型名称";
            // 
            // lbl_ModelName
            // 
            this.lbl_ModelName.AutoSize = true;
            this.lbl_ModelName.Location = new System.Drawing.Point(291, 42);
            this.lbl_ModelName.Name = "lbl_ModelName";
            this.lbl_ModelName.Size = new System.Drawing.Size(53, 12);
            this.lbl_ModelName.TabIndex = 6;
            this.lbl_ModelName.Text = "模型名称";
            // 
            // lbl_ClassComments
            // 
            this.lbl_ClassComments.AutoSize = true;
            this.lbl_ClassComments.Location = new System.Drawing.Point(16, 69);
            this.lbl_ClassComments.Name = "lbl_ClassComments";
            this.lbl_ClassComments.Size = new System.Drawing.Size(53, 12);
            this.lbl_ClassComments.TabIndex = 8;
            this.lbl_ClassComments.Text = "注释说明";
            // 
            // edit_TableName
            // 
            this.edit_TableName.Location = new System.Drawing.Point(75, 10);
            this.edit_TableName.Name = "edit_TableName";
            this.edit_TableName.Size = new System.Drawing.Size(210, 21);
            this.edit_TableName.TabIndex = 1;
            // 
            // lbl_TableName
            // 
            this.lbl_TableName.AutoSize = true;
            this.lbl_TableName.Location = new System.Drawing.Point(16, 15);
            this.lbl_TableName.Name = "lbl_TableName";
            this.lbl_TableName.Size = new System.Drawing.Size(53, 12);
            this.lbl_TableName.TabIndex = 0;
            this.lbl_TableName.Text = "映射表名";
            // 
            // edit_Namespace
            // 
            this.edit_Namespace.Location = new System.Drawing.Point(75, 37);
            this.edit_Namespace.Name = "edit_Namespace";
            this.edit_Namespace.Size = new System.Drawing.Size(210, 21);
            this.edit_Namespace.TabIndex = 5;
            // 
            // lbl_Namespace
            // 
            this.lbl_Namespace.AutoSize = true;
            this.lbl_Namespace.Location = new System.Drawing.Point(16, 42);
            this.lbl_Namespace.Name = "lbl_Namespace";
            this.lbl_Namespace.Size = new System.Drawing.Size(53, 12);
            this.lbl_Namespace.TabIndex = 4;
            this.lbl_Namespace.Text = "命名空间";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(244)))));
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fieldNameDataGridViewTextBoxColumn,
            this.enabledDataGridViewCheckBoxColumn,
            this.propertyNameDataGridViewTextBoxColumn,
            this.propertyTypeDataGridViewTextBoxColumn,
            this.alwaysNullableDataGridViewCheckBoxColumn,
            this.propertyCommentsDataGridViewTextBoxColumn});
            this.dataGridView1.DataSource = this.fieldSettingBindingSource;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 95);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new System.Drawing.Size(584, 438);
            this.dataGridView1.TabIndex = 1;
            // 
            // fieldNameDataGridViewTextBoxColumn
            // 
            this.fieldNameDataGridViewTextBoxColumn.DataPropertyName = "FieldName";
            this.fieldNameDataGridViewTextBoxColumn.HeaderText = "列名";
            this.fieldNameDataGridViewTextBoxColumn.Name = "fieldNameDataGridViewTextBoxColumn";
            this.fieldNameDataGridViewTextBoxColumn.ReadOnly = true;
            this.fieldNameDataGridViewTextBoxColumn.Width = 52;
            // 
            // enabledDataGridViewCheckBoxColumn
            // 
            this.enabledDataGridViewCheckBoxColumn.DataPropertyName = "Enabled";
            this.enabledDataGridViewCheckBoxColumn.HeaderText = "包含";
            this.enabledDataGridViewCheckBoxColumn.Name = "enabledDataGridViewCheckBoxColumn";
            this.enabledDataGridViewCheckBoxColumn.Width = 33;
            // 
            // propertyNameDataGridViewTextBoxColumn
            // 
            this.propertyNameDataGridViewTextBoxColumn.DataPropertyName = "PropertyName";
            this.propertyNameDataGridViewTextBoxColumn.HeaderText = "属性名称";
            this.propertyNameDataGridViewTextBoxColumn.Name = "propertyNameDataGridViewTextBoxColumn";
            this.propertyNameDataGridViewTextBoxColumn.Width = 76;
            // 
            // propertyTypeDataGridViewTextBoxColumn
            // 
            this.propertyTypeDataGridViewTextBoxColumn.DataPropertyName = "PropertyType";
            this.propertyTypeDataGridViewTextBoxColumn.HeaderText = "属性类型";
            this.propertyTypeDataGridViewTextBoxColumn.Name = "propertyTypeDataGridViewTextBoxColumn";
            this.propertyTypeDataGridViewTextBoxColumn.Width = 57;
            // 
            // alwaysNullableDataGridViewCheckBoxColumn
            // 
            this.alwaysNullableDataGridViewCheckBoxColumn.DataPropertyName = "AlwaysNullable";
            this.alwaysNullableDataGridViewCheckBoxColumn.HeaderText = "可空";
            this.alwaysNullableDataGridViewCheckBoxColumn.Name = "alwaysNullableDataGridViewCheckBoxColumn";
            this.alwaysNullableDataGridViewCheckBoxColumn.Width = 33;
            // 
            // propertyCommentsDataGridViewTextBoxColumn
            // 
            this.propertyCommentsDataGridViewTextBoxColumn.DataPropertyName = "PropertyComments";
            this.propertyCommentsDataGridViewTextBoxColumn.HeaderText = "注释说明";
            this.propertyCommentsDataGridViewTextBoxColumn.Name = "propertyCommentsDataGridViewTextBoxColumn";
            this.propertyCommentsDataGridViewTextBoxColumn.Width = 76;
            // 
            // fieldSettingBindingSource
            // 
            this.fieldSettingBindingSource.DataSource = typeof(FieldSetting);
            // 
            // TableSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(244)))));
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.panel1);
            this.Name = "TableSettingForm";
            this.Size = new System.Drawing.Size(584, 533);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldSettingBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbl_Namespace;
        private System.Windows.Forms.TextBox edit_Namespace;
        private System.Windows.Forms.TextBox edit_ModelName;
        private System.Windows.Forms.Label lbl_ModelName;
        private System.Windows.Forms.Label lbl_ClassComments;
        private System.Windows.Forms.TextBox edit_ClassComments;
        private System.Windows.Forms.CheckBox edit_EnabledModelSuffix;
        private System.Windows.Forms.TextBox edit_ClassName;
        private System.Windows.Forms.Label lbl_ClassName;
        private System.Windows.Forms.TextBox edit_TableName;
        private System.Windows.Forms.Label lbl_TableName;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.BindingSource fieldSettingBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn fieldNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn enabledDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn propertyNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn propertyTypeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn alwaysNullableDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn propertyCommentsDataGridViewTextBoxColumn;
    }
}
