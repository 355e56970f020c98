/*
 * Lets the user pick a project, or a folder inside one, from the open solution. The constructor
 * walks every project's items recursively and tags each node with a PathItem; selecting a node
 * stores that tag, and OK closes the dialog only once something is selected. Callers read
 * SelectedItem after a DialogResult.OK.
 */
using System.Windows.Forms;
using EnvDTE;

namespace XSqlModelGenerator.Views.Share
{
    /// <summary>
    /// 选择解决方案中的项目或项目文件夹。
    /// </summary>
    public class ProjectItemSelector : FormBase
    {
        /// <summary>
        /// 物理文件夹项的种类。
        /// </summary>
        private const string FolderKind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";

        private readonly TreeView tview_Items = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private PathItem _SelectedItem;

        public ProjectItemSelector()
        {
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            var btn_OK = new Button { Text = "确定(&O)", Top = 8, Left = 12 };
            var btn_Cancel = new Button { Text = "取消(&C)", Top = 8, Left = 96, DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so this handler can refuse to close while nothing
            // is selected.
            btn_OK.Click += (s, e) =>
            {
                if (SelectedItem == null) Msg.ShowError(this, "请选择一个项目或文件夹...");
                else Msg.Close(this, DialogResult.OK);
            };
            // A node whose Tag is not a PathItem clears the selection, because the "as" cast gives
            // null.
            tview_Items.AfterSelect += (s, e) => _SelectedItem = e.Node.Tag as PathItem;
            // A double-click goes through the same check as pressing OK.
            tview_Items.NodeMouseDoubleClick += (s, e) => btn_OK.PerformClick();
            panel.Controls.AddRange(new Control[] { btn_OK, btn_Cancel });
            // The Fill tree is added before the bottom panel so that the tree takes only the space
            // the docked panel leaves.
            Controls.Add(tview_Items);
            Controls.Add(panel);
            CancelButton = btn_Cancel;
            Width = 400;
            Height = 500;
            Text = "选择项目文件夹";

            foreach (Project project in Connect.ApplicationObject.Solution.Projects)
            {
                // Each project becomes an expanded root node, with its folders nested beneath it.
                var node = new TreeNode(project.Name) { Tag = PathItem.Create(project) };
                tview_Items.Nodes.Add(node);
                AddFolders(node, project.ProjectItems);
                node.Expand();
            }
        }

        /// <summary>
        /// Items of any other kind, such as files, are skipped together with everything below them.
        /// A null collection ends that branch of the recursion.
        /// </summary>
        private static void AddFolders(TreeNode parent, ProjectItems items)
        {
            if (items == null) return;
            foreach (ProjectItem item in items)
            {
                // Only items whose Kind equals FolderKind exactly are shown.
                if (item.Kind != FolderKind) continue;
                var node = new TreeNode(item.Name) { Tag = PathItem.Create(item) };
                parent.Nodes.Add(node);
                AddFolders(node, item.ProjectItems);
            }
        }

        public PathItem SelectedItem
        {
            get { return _SelectedItem; }
        }
    }
}
