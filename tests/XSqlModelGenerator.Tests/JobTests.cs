using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ICSharpCode.TextEditor;
using XSqlModelGenerator.Views.Forms;
using XSqlModelGenerator.Views.Share;
using Xunit;

namespace XSqlModelGenerator.Tests
{
    /// <summary>The four jobs, from the start program's way in (OnConnection, Exec), screens driven in code.</summary>
    public class JobTests
    {
        static MainForm OpenTool(Session session)
        {
            Ui.Reset();
            session.AnswerSettings(session.Database);
            var main = session.Start();
            Assert.NotNull(main);
            return main;
        }

        static TreeNode Node(TreeView tree, params string[] path)
        {
            var nodes = tree.Nodes;
            TreeNode node = null;
            foreach (var text in path)
            {
                node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
                nodes = node.Nodes;
            }
            return node;
        }

        static void DoubleClick(TreeView tree, TreeNode node, MouseButtons button = MouseButtons.Left)
        {
            Ui.Call(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(node, button, 2, 0, 0));
            Ui.Pump();
        }

        static void Close(Form form)
        {
            form.Tag = 1;
            form.Close();
        }

        [Fact]
        public void OpenTool_AsksForSettings_SavesThem_AndReadsThemBackOnTheNextStart()
        {
            var session = new Session();
            Ui.Run(() =>
            {
                var main = OpenTool(session);
                Assert.Contains("COM/ActiveX support is not implemented", Ui.Messages); // mono has no COM pictures for the menu button
                Assert.Equal(Path.Combine(session.Folder, "App", "Models") + Path.DirectorySeparatorChar, SolutionSetting.Current.ModelPath.FullName);
                Assert.True(File.Exists(SolutionSetting.SettingPath));
                string typed = "Data Source=" + session.Database;
                Ui.When<SolutionSettingForm>(form =>
                {
                    session.SettingForms.Add(form);
                    Ui.Find<TextBox>(Ui.Find<Control>(form, "edit_ConnectionString"), "edit_Text").Text = typed; // typed, not built
                    Ui.Find<Button>(form, "btn_OK").PerformClick();
                });
                Ui.Find<Button>(main, "btn_Setting").PerformClick();
                Assert.Equal(typed, SolutionSetting.Current.ConnectionString);
                Assert.Equal(2, session.SettingForms.Count);
                Assert.All(session.SettingForms, form => Assert.True(form.IsDisposed)); // from Init and from the button
                Close(main);

                // Next start of the same solution: the saved settings are valid, no settings form.
                Ui.Reset();
                var again = new Session(session.Folder).Start();
                Assert.NotNull(again);
                Assert.DoesNotContain(Ui.Messages, m => m.StartsWith("unexpected"));
                Assert.Equal("Data Source=" + session.Database, SolutionSetting.Current.ConnectionString); // as typed in the settings form
                Assert.Contains("XSqlModelGenerator 已连接...", session.Dte.Output.ToString());
                Close(again);
            });
        }

        [Fact]
        public void ConnectionThatFails_IsReported()
        {
            var session = new Session();
            Ui.Run(() =>
            {
                Ui.Reset();
                session.AnswerSettings(Path.Combine(session.Folder, "no-such-folder", "x.db"));
                var main = session.Start();
                Assert.Contains(Ui.Messages, m => m.Contains("unable to open database file"));
                if (main != null) Close(main);
            });
        }

        [Fact]
        public void Browse_TreeGroupsByPrefix_LoadsTableSettings_SavesChanges_RightDoubleClickReloads()
        {
            var session = new Session();
            Ui.Run(() =>
            {
                var main = OpenTool(session);
                var tree = Ui.Find<TreeView>(main, "tview_Objects");
                Assert.Equal(new[] { "Table", "View", "XSql" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "sys_role", "sys_user" }, Node(tree, "Table", "sys").Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.NotNull(Node(tree, "Table", "T_Order")); // T_ and V_ make no folder
                Assert.NotNull(Node(tree, "View", "v_user_order"));

                DoubleClick(tree, Node(tree, "Table", "sys", "sys_user"));
                var settings = Ui.Find<TableSettingForm>(main, "tableSettingForm1");
                Assert.Equal(new[] { "id", "user_name", "email", "created" }, settings.Table.Fields.Select(f => f.FieldName));
                Assert.Equal("sys_userModel", Ui.Find<TextBox>(settings, "edit_ClassName").Text);

                var modelName = Ui.Find<TextBox>(settings, "edit_ModelName");
                modelName.Text = "User";
                settings.ValidateChildren(); // as on leaving the box: the binding writes the value
                Assert.Equal("User", settings.Table.ModelName);
                DoubleClick(tree, Node(tree, "Table", "product")); // loading the next table saves the changed one
                Close(main);

                // A new session reads the saved settings; a right double-click reads the database again.
                Ui.Reset();
                main = new Session(session.Folder).Start();
                tree = Ui.Find<TreeView>(main, "tview_Objects");
                settings = Ui.Find<TableSettingForm>(main, "tableSettingForm1");
                DoubleClick(tree, Node(tree, "Table", "sys", "sys_user"));
                Assert.Equal("User", settings.Table.ModelName);
                DoubleClick(tree, Node(tree, "Table", "sys", "sys_role"), MouseButtons.Right);
                Assert.Equal("sys_role", settings.Table.ModelName);
                Close(main);
            });
        }

        [Fact]
        public void Preview_ShowsTheClass_Generate_WritesFiles_AddsThemToTheProject_SetsOldFilesAside()
        {
            var session = new Session();
            Ui.Run(() =>
            {
                var main = OpenTool(session);
                var tree = Ui.Find<TreeView>(main, "tview_Objects");
                DoubleClick(tree, Node(tree, "Table", "product"));

                string preview = null;
                Ui.When<CodeEditForm>(form =>
                {
                    preview = form.Controls.OfType<TextEditorControl>().Single().Text;
                    form.Close();
                });
                Ui.Find<Button>(main, "btn_Preview").PerformClick();
                Assert.Contains("namespace SampleApp.Models", preview);
                Assert.Contains("public class productModel", preview);
                Assert.Contains("public Int64? id { get; set; }", preview);
                Assert.Contains("public Byte[] picture { get; set; }", preview);

                Node(tree, "Table", "sys").Checked = true; // ticks sys_role and sys_user
                Ui.Find<Button>(main, "btn_Generator").PerformClick();
                Ui.Find<Button>(main, "btn_Generator").PerformClick();
                Assert.NotNull(Node(tree, "XSql", "sys_userModel")); // the item added to the project shows up once
                Close(main);
            });

            string models = Path.Combine(session.Folder, "App", "Models"), xsql = Path.Combine(session.Folder, "App", "XSql");
            Assert.Contains("public class sys_userModel", File.ReadAllText(Path.Combine(models, "sys_userModel.cs")));
            Assert.Contains("INSERT INTO sys_role (id, role_name) VALUES (#{id}, #{role_name})", File.ReadAllText(Path.Combine(xsql, "sys_roleModel.xsql")));
            string project = File.ReadAllText(session.Project);
            Assert.Contains("<Compile Include=\"Models\\sys_userModel.cs\" />", project);
            Assert.Contains("<None Include=\"XSql\\sys_roleModel.xsql\">", project);
            Assert.Contains("<CopyToOutputDirectory>Always</CopyToOutputDirectory>", project);
            Assert.Contains("旧文件已移至", session.Dte.Output.ToString());
            Assert.True(File.Exists(Path.Combine(Global.SolutionSettingFolder, "Old", Directory.GetDirectories(Path.Combine(Global.SolutionSettingFolder, "Old"))[0], "sys_userModel.cs")));
        }

        [Fact]
        public void EditXSql_CompletesTagsAndAttributes_Folds_Formats_Saves_Validates()
        {
            var session = new Session();
            string file = Path.Combine(session.Folder, "App", "XSql", "sys_userModel.xsql");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<document>\n<xsql name=\"All\">\nSELECT * FROM sys_user\n</xsql>\n</document>\n");
            Ui.Run(() =>
            {
                var main = OpenTool(session);
                var tree = Ui.Find<TreeView>(main, "tview_Objects");
                DoubleClick(tree, Node(tree, "XSql", "sys_userModel"));
                var editForm = Application.OpenForms.OfType<XSqlEditForm>().Single();
                var editor = editForm.Controls.OfType<TextEditorControl>().Single();
                var area = editor.ActiveTextAreaControl.TextArea;

                Assert.Equal("<document>\n\t<xsql name=\"All\">\n\t\tSELECT * FROM sys_user\n\t</xsql>\n</document>\n", editor.Text); // formatted on load
                Assert.Equal(2, editor.Document.FoldingManager.FoldMarker.Count);
                Assert.False(editor.Document.FoldingManager.FoldMarker[0].IsFolded);
                Assert.True(editor.Document.FoldingManager.FoldMarker[1].IsFolded);

                // "<" lists the tags, "xs" picks xsql, space inserts it and lists its attributes, "=" inserts name="".
                area.Caret.Position = new TextLocation(0, 4);
                foreach (char c in "<xs n=") Ui.Call(area, "OnKeyPress", new KeyPressEventArgs(c));
                // "#" lists the table's fields; "u" picks user_name; "}" inserts {user_name}.
                foreach (char c in "#u}") Ui.Call(area, "OnKeyPress", new KeyPressEventArgs(c));
                Assert.Contains("<xsql name=\"#{user_name}\"", editor.Text);
                Assert.EndsWith(" *", editForm.Text);

                ToolStripMenuItem Menu(string name) => (ToolStripMenuItem)editForm.MainMenuStrip.Items[name];
                editor.Text = "<document>\n<xsql name=\"Count\">\nSELECT COUNT(*) FROM sys_user\n</xsql>\n</document>";
                Menu("formattingToolStripMenuItem").PerformClick();
                Menu("saveToolStripMenuItem").PerformClick();
                Menu("validationToolStripMenuItem").PerformClick();
                editor.Text = "<document>\n<xsql name=\"Bad\">\n</document>";
                Menu("validationToolStripMenuItem").PerformClick();
                Ui.YesNo = DialogResult.No; // do not save the broken text on closing
                editForm.Close();
                Close(main);
            });
            Assert.Equal("<document>\n\t<xsql name=\"Count\">\n\t\tSELECT COUNT(*) FROM sys_user\n\t</xsql>\n</document>", File.ReadAllText(file));
            Assert.Contains("XSql 语法通过的有 1 个。", Ui.Messages);
            Assert.Contains(Ui.Messages, m => m.Contains("Line 3"));
        }
    }
}
