/*
 * A WinForms window that lists database tables and views and the .xsql files under the configured
 * XSql folder in one checkable tree, and drives model generation and preview from it. Table and
 * view rows are grouped into folder nodes by their name prefix, and every created node is indexed
 * by its text in LocalObjects; xsql nodes are indexed by full path in LocalXSqls. Double-clicking
 * a table loads its TableSettingWarp (cached in the node's Tag) into the embedded settings panel.
 * Double-clicking an xsql file finds its table by name and opens an editor. The generate button
 * writes either every checked table or, failing that, the table currently loaded in the panel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using StringComparer = System.StringComparer;
using StringComparison = System.StringComparison;
using XSqlModelGenerator.Views.Share;

namespace XSqlModelGenerator.Views.Forms
{
    public partial class MainForm : FormBase
    {
        /// <summary>
        /// Must match the position of the Folder image in the image list built in the constructor
        /// (fourth image, index 3).
        /// </summary>
        private const int DirectoryImageIndex = 3;
        /// <summary>
        /// Root of the xsql file nodes, replaced on each InitXSqls call; its direct children carry
        /// the full file path in Name.
        /// </summary>
        TreeNode XSqlTreeNode;

        #region 展示Schema中的Tables和Views

        /// <summary>
        /// Keyed by node text, case-insensitively, for folders, tables and views alike, so a later
        /// node with the same text replaces the earlier entry.
        /// </summary>
        private Dictionary<string, TreeNode> LocalObjects = new Dictionary<string, TreeNode>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Keyed by full file path, so ItemRemoved can find the node to drop.
        /// </summary>
        private Dictionary<string, TreeNode> LocalXSqls = new Dictionary<string, TreeNode>(StringComparer.CurrentCultureIgnoreCase);

        public MainForm()
        {
            InitializeComponent();

            // Image order matters: the NodeObjectType values cast to ImageIndex elsewhere must
            // line up with Table, View, Sql, Folder as added here.
            tview_Objects.ImageList = new ImageList();
            tview_Objects.ImageList.Images.Add(Properties.Resources.Table);
            tview_Objects.ImageList.Images.Add(Properties.Resources.View);
            tview_Objects.ImageList.Images.Add(Properties.Resources.Sql);
            tview_Objects.ImageList.Images.Add(Properties.Resources.Folder);
            tview_Objects.AfterCheck += tview_Objects_AfterCheck;
            tview_Objects.CheckBoxes = true;

            tview_Objects.NodeMouseDoubleClick += tview_Objects_NodeMouseDoubleClick;
        }
        private TableSettingWarp GetNodeTableWarp(TreeNode node)
        {
            return GetNodeTableWarp(node, false);
        }
        /// <summary>
        /// The wrapper is fetched once and cached in node.Tag, so renew only reaches Find when the
        /// node has no cached wrapper yet; a failed lookup shows a message and returns null without
        /// caching.
        /// </summary>
        private TableSettingWarp GetNodeTableWarp(TreeNode node, bool renew)
        {
            var warp = node.Tag as TableSettingWarp;
            if (warp == null)
            {
                var res = TableSettingWarp.Find(SolutionSetting.SqlGenerator, node.Text, renew);
                if (!Msg.IsSuccess(this, res)) return null;
                warp = res.Value;
                node.Tag = warp;
            }
            return warp;
        }
        bool IsTableOrView(TreeNode node)
        {
            // Root nodes have no parent, so the Table and View roots share an image index with
            // their leaves but never count as objects.
            return node.Parent != null && (node.ImageIndex == (int)NodeObjectType.Table || node.ImageIndex == (int)NodeObjectType.View);
        }
        bool IsDirectoryNode(TreeNode node)
        {
            return node.ImageIndex == DirectoryImageIndex;
        }
        void tview_Objects_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node;
            var isRight = e.Button == MouseButtons.Right;

            // A right double-click also moves the selection and, below, asks for a renewed table
            // lookup.
            if (isRight) tview_Objects.SelectedNode = node;
            if (node.Parent == XSqlTreeNode)
            {
                var fullName = node.Name;
                if (fullName.EndsWith("xsql.setting", StringComparison.CurrentCultureIgnoreCase))
                {
                    // 忽略对 "*.xsql.setting" 文件的双击
                    return;
                }
              
                // Editors are named after the file path, so an open editor for this file is reused
                // instead of opening a second one.
                var form = Application.OpenForms[fullName];
                if (form != null)
                {
                    form.Show();
                    form.Activate();
                }
                else
                {
                    string text = node.Text;
                    // Repeats until a table or view is found or the user cancels; a typed name
                    // goes through the same suffix stripping.
                    while (true)
                    {
                        var nameWithoutSuffix = text;
                        var suffix = SolutionSetting.Current.ModelSuffix;
                        // Example: with suffix "Model", text "UserModel" becomes "User". The
                        // length check keeps a name equal to the suffix from shrinking to an empty
                        // string.
                        if (suffix != null && text.Length > suffix.Length
                            && text.EndsWith(suffix, StringComparison.CurrentCultureIgnoreCase))
                        {
                            nameWithoutSuffix = text.Remove(text.Length - suffix.Length);
                        }

                        // 先尝试去掉固定后缀
                        if ((LocalObjects.TryGetValue(nameWithoutSuffix, out node) && IsTableOrView(node))
                            // 再尝试直接根据文件名查找数据库表（如果前面没有指定后缀）
                            || (LocalObjects.TryGetValue(text, out node) && IsTableOrView(node)))
                        {
                            break;
                        }
                        // Declining, or entering an empty name at the next prompt, leaves without
                        // opening anything.
                        if (!Msg.ShowYesNo(this, "无法找到 " + fullName + " 对应的数据库表，是否手动输入？“")) return;
                        text = Msg.InputBox(this, "请输入表名...");
                        if (string.IsNullOrEmpty(text)) return;
                    }
                    // TryGetValue replaced node with the match. Directory nodes are in LocalObjects
                    // too, but the loop only accepts a table or view.
                    if (IsTableOrView(node))
                    {
                        var warp = GetNodeTableWarp(node, isRight);
                        if (warp == null) return;
                        var form1 = new XSqlEditForm();
                        form1.Name = fullName;
                        // The editor is named with the file path before showing so the OpenForms
                        // lookup above can find it later.
                        form1.InitPath(warp.Table, fullName);
                        form1.Show();
                    }
                }
            }
            else
            {
                // Nodes outside the XSql root that are not tables or views, such as folders and
                // roots, ignore the double-click.
                if (IsTableOrView(node))
                {
                    var warp = GetNodeTableWarp(node, isRight);
                    if (warp == null) return;
                    this.tableSettingForm1.Load(warp);
                }
            }
        }
        void tview_Objects_AfterCheck(object sender, TreeViewEventArgs e)
        {
            TreeNode node = e.Node;
            // Checking a node cascades to all descendants; BeginUpdate and EndUpdate keep the tree
            // from redrawing for each child.
            tview_Objects.SelectedNode = node;
            tview_Objects.BeginUpdate();
            CheckNodes(node.Nodes, node.Checked);
            tview_Objects.EndUpdate();
        }
        void CheckNodes(TreeNodeCollection nodes, bool isChecked)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = isChecked;
                if (node.Nodes.Count > 0) CheckNodes(node.Nodes, isChecked);
            }
        }
        /// <summary>
        /// Only direct children of the collection are searched, and only folder nodes with exactly
        /// matching text count.
        /// </summary>
        private TreeNode FindDirectoryNode(TreeNodeCollection coll, string direName)
        {
            foreach (TreeNode node in coll)
            {
                if (IsDirectoryNode(node) && node.Text == direName) return node;
            }
            return null;
        }
        private TreeNode AppendNodeTo(TreeNode parent, string text, int imageIndex)
        {
            // Folder nodes are reused when one with the same text already exists under the parent;
            // table and view nodes are always added as new children.
            TreeNode childNode = imageIndex == DirectoryImageIndex
                ? FindDirectoryNode(parent.Nodes, text)
                : null;
            if (childNode == null)
            {
                childNode = new TreeNode(text);
                parent.Nodes.Add(childNode);
                childNode.ImageIndex = imageIndex;
                childNode.SelectedImageIndex = imageIndex;
                // Only newly created nodes are indexed, so a reused folder keeps its original
                // entry.
                LocalObjects[text] = childNode;
            }
            return childNode;
        }
        /// <summary>
        /// Reads object names from the first column of the table and adds one root per call, named
        /// after the object type.
        /// </summary>
        private void InitObjects(DataTable table, NodeObjectType type)
        {
            tview_Objects.BeginUpdate();
            var root = new TreeNode(type.ToString());
            tview_Objects.Nodes.Add(root);
            var imgIndex = (int)type;
            root.ImageIndex = imgIndex;
            root.SelectedImageIndex = imgIndex;

            foreach (DataRow row in table.Rows)
            {
                string value = Convert.ToString(row[0]);
                // Example: "Sys_User" goes under folder "Sys", while "T_Order", "V_Sales", "_x"
                // and names without an underscore sit directly under the root. Only the text
                // before the first underscore forms a folder, so "A_B_C" lands in "A".
                int i = value.IndexOf('_');
                TreeNode parentNode = root;
                if (i > 0)
                {
                    string dirName = value.Substring(0, i);
                    // 忽略 V_、T_ 前缀
                    if (!StringComparer.CurrentCultureIgnoreCase.Equals(dirName, "v") && !StringComparer.CurrentCultureIgnoreCase.Equals(dirName, "t"))
                        parentNode = AppendNodeTo(parentNode, dirName, DirectoryImageIndex);

                }
                AppendNodeTo(parentNode, value, imgIndex);
            }
            tview_Objects.EndUpdate();
        }
        private void InitXSqls()
        {
            string path = SolutionSetting.Current.XSqlPath.FullName;
            // Searches all subfolders; the directory must exist or GetFiles throws.
            var files = Directory.GetFiles(path, "*.xsql", SearchOption.AllDirectories);

            tview_Objects.BeginUpdate();
            XSqlTreeNode = new TreeNode("XSql");
            tview_Objects.Nodes.Add(XSqlTreeNode);
            XSqlTreeNode.ImageIndex = (int)NodeObjectType.XSql;
            XSqlTreeNode.SelectedImageIndex = (int)NodeObjectType.XSql;
            foreach (var file in files)
            {
                AddXSqlNode(file);
            }
            tview_Objects.EndUpdate();
        }
        private void AddXSqlNode(string file)
        {
            var filename = Path.GetFileNameWithoutExtension(file);
            var parentNode = new TreeNode(filename);
            parentNode.Name = file;
            XSqlTreeNode.Nodes.Add(parentNode);
            parentNode.ImageIndex = (int)NodeObjectType.XSql;
            parentNode.SelectedImageIndex = (int)NodeObjectType.XSql;

            LocalXSqls[file] = parentNode;
        }
        /// <summary>
        /// Adds a node only for .xsql files inside the configured XSql path; items whose path
        /// cannot be resolved are ignored.
        /// </summary>
        void SolutionItemsEvents_ItemAdded(ProjectItem ProjectItem)
        {
            var file = AddInHelper.GetFullPath(ProjectItem);
            if (file == null) return;
            if (file.StartsWith(SolutionSetting.Current.XSqlPath.FullName, StringComparison.CurrentCultureIgnoreCase)
                && file.EndsWith(".xsql", StringComparison.CurrentCultureIgnoreCase))
            {
                AddXSqlNode(file);
            }
        }
        void SolutionItemsEvents_ItemRemoved(ProjectItem ProjectItem)
        {
            var file = AddInHelper.GetFullPath(ProjectItem);
            if (file == null) return;
            if (file.StartsWith(SolutionSetting.Current.XSqlPath.FullName, StringComparison.CurrentCultureIgnoreCase)
                && file.EndsWith(".xsql", StringComparison.CurrentCultureIgnoreCase))
            {
                TreeNode node;
                // Files that were never listed are ignored.
                if (!LocalXSqls.TryGetValue(file, out node)) return;
                node.Remove();
                LocalXSqls.Remove(file);
            }
        }
        #endregion

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The tree is loaded only once the window is shown, and again after the settings
            // dialog is confirmed.
            InitObjects();
        }
        private void btn_Setting_Click(object sender, EventArgs e)
        {
            using (SolutionSettingForm form = new SolutionSettingForm())
            {
                if (form.ShowDialog() == DialogResult.OK) InitObjects();
            }
        }
        /// <summary>
        /// A checked table or view is collected without descending further; any other node is
        /// searched recursively, so checked folders contribute only through their checked children.
        /// </summary>
        public void GetSelectedObjects(List<TreeNode> tableNames, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (IsTableOrView(node) && node.Checked)
                {
                    tableNames.Add(node);
                }
                else GetSelectedObjects(tableNames, node.Nodes);
            }
        }
        private void btn_Generator_Click(object sender, EventArgs e)
        {
            // With an invalid directory setup the settings dialog opens instead of generating.
            if (!Generator.CheckDirectory())
            {
                Msg.ShowError(this, "目录配置检验无法通过！");
                this.btn_Setting_Click(sender, e);
                return;
            }
            var tableNames = new List<TreeNode>();
            GetSelectedObjects(tableNames, tview_Objects.Nodes);

            Connect.Output.Clear();
            Connect.WriteLine("正在准备生成...");

            if (tableNames.Count == 0)
            {
                // With nothing checked, the table loaded in the settings panel is written alone,
                // with its own new output directory.
                var model = tableSettingForm1.Table;
                if (model == null)
                {
                    Msg.ShowError(this, "请勾选一张或多张数据库表...");
                }
                else
                {
                    try { Generator.Write(model, true, Generator.NewOldDirectory()); }
                    catch (Exception ex) { Msg.ShowError(this, ex); }
                }
            }
            else
            {
                // All checked tables share one output directory created once before the loop.
                string outputDirectory = Generator.NewOldDirectory();

                foreach (var node in tableNames)
                {
                    var warp = GetNodeTableWarp(node);
                    if (warp == null)
                    {
                        // Answering yes stops the whole run; no skips just this table.
                        if (Msg.ShowYesNo(this, "无法获取到表或视图（" + node.Text + "）的信息，是否终止当前操作？\r\n选择【是】，停止当前生成操作")) break;
                        continue;
                    }
                    try { Generator.Write(warp.Table, false, outputDirectory); }
                    catch (Exception ex) { Msg.ShowError(this, ex); break; }
                }
                Connect.Output.Activate();
            }
            Connect.WriteLine("生成结束...");
        }
        private void btn_Preview_Click(object sender, EventArgs e)
        {
            TableSetting model = tableSettingForm1.Table;
            if (model == null)
            {
                Msg.ShowError(this, "请选择双击选择一个数据库表...");
            }
            else
            {
                using (var codeForm = new CodeEditForm())
                {
                    // If code creation fails, the error is shown and the dialog is disposed
                    // without being shown.
                    try { codeForm.InitContent("C#", Generator.Create(model)); }
                    catch (Exception ex) { Msg.ShowError(this, ex); return; }

                    codeForm.ShowDialog();
                }
            }
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // While Tag is null, closing only hides the window and cancels the close, keeping its
            // tree and state for the next show; a real close requires Tag to be set first.
            if (this.Tag == null)
            {
                this.Hide();
                e.Cancel = true;
            }
        }
    }
}
