/*
 * A user control that edits one table's mapping settings. The header text boxes and the suffix
 * checkbox are data-bound to a TableSetting, and the grid is bound to its Fields list. Load first
 * tries to save the previous wrapper's pending edits, then rebinds everything and clears the
 * IsChanged flag. Binding completions and grid cell moves set IsChanged, and closing the hosting
 * form runs a last save attempt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XSqlModelGenerator.Views.Share
{
    public partial class TableSettingForm : UserControl
    {
        public TableSettingForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // While focused, the comments box grows to cover the panel from (75,10) at 485x77;
            // Leave restores the designer layout of (75,66) at 406x21.
            this.edit_ClassComments.Enter += (ss, ee) =>
            {
                edit_ClassComments.Location = new Point(75, 10);
                edit_ClassComments.Width = 485;
                edit_ClassComments.Height = 77;
            };
            this.edit_ClassComments.Leave += (ss, ee) =>
            {
                edit_ClassComments.Location = new Point(75, 66);
                edit_ClassComments.Width = 406;
                edit_ClassComments.Height = 21;
            };

            edit_ClassName.ReadOnly = true;
            this.edit_TableName.ReadOnly = true;
            // FindForm must return the hosting form here, so the control has to sit on a form by
            // the time it loads.
            FindForm().FormClosed += TableSettingForm_FormClosed;
            this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            this.dataGridView1.CurrentCellChanged += dataGridView1_CurrentCellChanged;

            Global.FillFieldTypeItems(this.propertyTypeDataGridViewTextBoxColumn);
        }

        /// <summary>
        /// Any move of the current cell marks the form dirty, even without an edit.
        /// </summary>
        void dataGridView1_CurrentCellChanged(object sender, EventArgs e)
        {
            this.IsChanged = true;
        }

        /// <summary>
        /// Cleared only at the end of Load; set by every binding's BindingComplete and by grid cell
        /// changes.
        /// </summary>
        private bool IsChanged = false;
        void TableSettingForm_BindingComplete(object sender, BindingCompleteEventArgs e)
        {
            IsChanged = true;
        }

        void TableSettingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.TrySaveChanged();
        }
        private void BindingTo(CheckBox control, object dataSource, string dataMember)
        {
            control.DataBindings.Clear();
            control.DataBindings.Add("Checked", dataSource, dataMember, true).BindingComplete += TableSettingForm_BindingComplete;
        }

        /// <summary>
        /// Returns false only when there are changes, a wrapper is loaded and Msg.IsSuccess rejects
        /// the result of Save; otherwise it returns true.
        /// </summary>
        private bool TrySaveChanged()
        {
            if (IsChanged && _tableSettingWarp != null)
            {
                if (!Msg.IsSuccess(this, this._tableSettingWarp.Save())) return false;
            }
            return true;
        }
        private void BindingTo(TextBox control, object dataSource, string dataMember)
        {
            control.DataBindings.Clear();
            control.DataBindings.Add("Text", dataSource, dataMember, true).BindingComplete += TableSettingForm_BindingComplete;
        }

        private TableSettingWarp _tableSettingWarp;
        public TableSetting Table
        {
            get { if (_tableSettingWarp == null)return null; else return _tableSettingWarp.Table; }
        }
        public void Load(TableSettingWarp tableWarp)
        {
            // If saving the previous table fails, the current table stays shown and tableWarp is
            // ignored.
            if (!TrySaveChanged())
                return;
            this.SuspendLayout();
            _tableSettingWarp = tableWarp;
            TableSetting ds = tableWarp.Table;
            BindingTo(edit_TableName, ds, "TableName");
            BindingTo(edit_ClassName, ds, "ClassName");
            BindingTo(edit_Namespace, ds, "Namespace");
            BindingTo(edit_ModelName, ds, "ModelName");
            BindingTo(edit_ClassComments, ds, "ClassComments");
            BindingTo(edit_EnabledModelSuffix, ds, "EnabledModelSuffix");

            // Binds the grid straight to the field list, replacing the designer's BindingSource as
            // its data source.
            dataGridView1.DataSource = ds.Fields;

            // Reset after all bindings are set, so the newly loaded table starts clean.
            IsChanged = false;
            this.ResumeLayout();
        }


    }
}
