using System;
using System.Data;

namespace XSqlModelGenerator.Views.Forms
{
    public partial class MainForm
    {
        /// <summary>
        /// Kept so the host keeps raising its events; set on the first InitObjects.
        /// </summary>
        private EnvDTE.ProjectItemsEvents ItemsEvents;

        /// <summary>
        /// 重建对象树：数据库的表、视图以及 XSql 目录下的 .xsql 文件。
        /// </summary>
        private void InitObjects()
        {
            // The solution's item events keep the XSql nodes in step with the project.
            if (ItemsEvents == null)
            {
                ItemsEvents = ((EnvDTE80.Events2)Connect.ApplicationObject.Events).ProjectItemsEvents;
                ItemsEvents.ItemAdded += SolutionItemsEvents_ItemAdded;
                ItemsEvents.ItemRemoved += SolutionItemsEvents_ItemRemoved;
            }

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
