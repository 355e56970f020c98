using System;
using System.Data;

namespace XSqlModelGenerator.Views.Forms
{
    public partial class MainForm
    {
        /// <summary>
        /// 重建对象树：数据库的表、视图以及 XSql 目录下的 .xsql 文件。
        /// </summary>
        private void InitObjects()
        {
            tview_Objects.Nodes.Clear();
            LocalObjects.Clear();
            LocalXSqls.Clear();

            // 设置无效（没有可用的连接）时不显示任何对象。
            var generator = SolutionSetting.SqlGenerator;
            if (generator == null || SolutionSetting.Current.XSqlPath == null) return;
            Result<DataTable> tables = generator.GetTables();
            if (Msg.IsSuccess(this, tables)) InitObjects(tables.Value, NodeObjectType.Table);
            Result<DataTable> views = generator.GetViews();
            if (Msg.IsSuccess(this, views)) InitObjects(views.Value, NodeObjectType.View);
            InitXSqls();
        }
    }
}
