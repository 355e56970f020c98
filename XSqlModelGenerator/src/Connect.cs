/*
 * Hosts a Visual Studio add-in that registers one command and creates an output pane for itself.
 * When the command runs, it opens a main form for the open solution. OnConnection stores the host
 * and add-in objects in static fields, so the static classes Global, Msg and AddInHelper can reach
 * them through Connect's static properties. Exec first runs Global.Init, which checks the solution
 * and loads or asks for per-solution settings, and only then creates the form. A form built for a
 * different solution is closed and replaced. Msg puts message boxes behind one helper, and the
 * AddInHelper lookups turn failures into null or empty strings.
 */
using System;
using System.Runtime.InteropServices;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Windows.Forms;
using XSqlModelGenerator.Views.Forms;
using System.Collections.Generic;

namespace XSqlModelGenerator
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// The one main form kept between command runs, reused while the same solution stays open.
        /// </summary>
        MainForm CurrentForm = null;
        /// <summary>
        /// Holds the solution's full path from when CurrentForm was created, not a GUID; Exec
        /// compares it with the current path to decide whether the form must be rebuilt.
        /// </summary>
        string SolutionGuid;

        DTE2 _applicationObject;
        AddIn _addInInstance;
        /// <summary>
        /// Static copies let the static helpers reach the host without a Connect instance; every
        /// OnConnection overwrites them, so the last connected instance wins.
        /// </summary>
        static DTE2 _ApplicationObject;
        static AddIn _AddInInstance;
        /// <summary>
        /// Created only in UI setup mode and null otherwise; WriteLine and Msg.Ouput then drop
        /// their text without error.
        /// </summary>
        public static OutputWindowPane _Output;

        /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
        public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // Any failure while connecting is shown in a message box rather than passed back to
            // the host.
            try
            {
                _applicationObject = (DTE2)application;
                _addInInstance = (AddIn)addInInst;

                _ApplicationObject = _applicationObject;
                _AddInInstance = _addInInstance;

                // Handlers, command registration and the output pane are set up only in UI setup
                // mode; other connect modes only store the host objects.
                if (connectMode == ext_ConnectMode.ext_cm_UISetup)
                {
                    // Sends unhandled exceptions from Windows Forms threads and from the app
                    // domain to an error message box.
                    Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                    // The host exposes this short name as
                    // "XSqlModelGenerator.Connect.XSqlModelGenerator", its ProgID plus the name,
                    // which is the string QueryStatus and Exec match.
                    _applicationObject.AddCommandToMenuBarTools(_addInInstance, "XSqlModelGenerator", "XSql Model Generator(X-MVC)", "基于 XSql 的 X-MVC 模式实体模型生成工具。");

                    // Finds the Output tool window and adds a pane named for the add-in, which
                    // WriteLine and Msg.Ouput write into.
                    Windows dTEWindows = _applicationObject.Windows;
                    Window win = dTEWindows.Item(EnvDTE.Constants.vsWindowKindOutput);
                    OutputWindow owin = (OutputWindow)win.Object;
                    OutputWindowPanes owps = owin.OutputWindowPanes;
                    _Output = owps.Add("XSqlModelGenerator");
                    _Output.OutputString("XSqlModelGenerator 已连接...");
                }
            }
            catch (Exception ext)
            {
                Msg.ShowError(ext.Message);
            }
        }
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Msg.ShowError(Convert.ToString(e.ExceptionObject));
        }
        void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Thread aborts are ignored; any other exception on a UI thread is shown with its full
            // text, including the stack trace.
            if (e.Exception is System.Threading.ThreadAbortException) return;

            Msg.ShowError(Convert.ToString(e.Exception));
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Answers only plain status queries for this add-in's command; queries that want text,
            // or any other command, leave status as it is.
            if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                if (commandName == "XSqlModelGenerator.Connect.XSqlModelGenerator")
                {
                    // Reported as enabled and supported whether or not a solution is open; the
                    // solution check happens later, in Exec through Global.Init.
                    status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                    return;
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // handled stays false for other commands or options, so the host can route them
            // elsewhere.
            handled = false;
            if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if (commandName == "XSqlModelGenerator.Connect.XSqlModelGenerator")
                {
                    try
                    {
                        // The solution's full path identifies which solution the current form was
                        // built for.
                        string sln = ApplicationObject.Solution.FullName;
                        if (CurrentForm != null)
                        {
                            // Another solution was opened since the form was made, so the old form
                            // is closed and disposed and a new one is built against the new
                            // solution's settings.
                            if (sln != SolutionGuid)
                            {
                                using (CurrentForm)
                                {
                                    // Tag is set to 1 before Close, the same marker Global.Init
                                    // puts on the settings form.
                                    CurrentForm.Tag = 1;
                                    CurrentForm.Close();
                                }
                                // Clearing the reference sends control into the creation branch
                                // below.
                                CurrentForm = null;
                            }
                        }
                        if (CurrentForm == null)
                        {
                            // Init returns false for an invalid solution or a cancelled settings
                            // dialog; then no form is created or shown, but the command still
                            // counts as handled.
                            if (Global.Init())
                            {
                                // The path is recorded only when a form is really created, so
                                // after a failed Init the next run tries again.
                                SolutionGuid = sln;
                                CurrentForm = new MainForm();
                            }
                        }

                        // For the same solution the existing form instance is shown again instead
                        // of a new one.
                        if (CurrentForm != null) CurrentForm.Show();
                    }
                    catch (Exception ext)
                    {
                        // The Exception overload shows the message in a box and writes the full
                        // exception text to the output pane.
                        Msg.ShowError(ext);
                    }
                    // Reported as handled even when an exception was caught or Init declined.
                    handled = true;
                    return;
                }
            }
        }
        
        /// <summary>
        /// These accessors return null until OnConnection has run.
        /// </summary>
        public static DTE2 ApplicationObject
        {
            get
            {
                return _ApplicationObject;
            }
        }
        public static AddIn AddInInstance
        {
            get
            {
                return _AddInInstance;
            }
        }
        public static OutputWindowPane Output
        {
            get
            {
                return _Output;
            }
        }
        /// <summary>
        /// Writes the text and then a newline to the add-in pane, and does nothing if the pane was
        /// never created.
        /// </summary>
        public static void WriteLine(string text)
        {
            if (_Output == null) return;

            _Output.OutputString(text);
            _Output.OutputString(Environment.NewLine);
        }
        /// <summary>
        /// Uses string.Format rules; for example, WriteLine("{0} tables", 3) writes "3 tables".
        /// </summary>
        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }
    }

    /// <summary>
    /// Extension methods over DTE objects for registering commands, reading the selection and
    /// project properties, and finding project items; the item and property lookups catch
    /// exceptions and return null or an empty string.
    /// </summary>
    public static class AddInHelper
    {
        // 将菜单添加到项目和解决方案的视图右键快捷菜单
        public static void AddCommandToContextMenu(this DTE2 _applicationObject, AddIn _addInInstance, string name, string text, string tooltip)
        {
            // AddNamedCommand2 takes the context GUID array by reference, so an empty array must
            // be passed in a variable.
            object[] contextGUIDS = new object[] { };
            Commands2 commands = (Commands2)_applicationObject.Commands;// 可以与菜单绑定的命令项集合

            // Context menus are found by their fixed English command bar names.
            CommandBar contextMenu = ((CommandBars)_applicationObject.CommandBars)["Context Menus"];// 固定名称 visual studio窗体快捷菜单集合
            CommandBarPopup projsolItem = (CommandBarPopup)contextMenu.Controls["Project and Solution Context Menus"];
            CommandBarPopup projItem = (CommandBarPopup)projsolItem.Controls["Project"];
            CommandBarPopup solutionItem = (CommandBarPopup)projsolItem.Controls["Solution"];
            CommandBarPopup refrootItem = (CommandBarPopup)projsolItem.Controls["Reference Root"];
            CommandBarPopup itemItem = (CommandBarPopup)projsolItem.Controls["Item"];

            try
            {
                // Passing true makes 59 an index into the built-in Office icons rather than a
                // resource bitmap.
                Command cmdProj = commands.AddNamedCommand2(_addInInstance, "ProjCmd", "ProjCmd", "Executes the command for test", true, 59, ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                Command cmdSolu = commands.AddNamedCommand2(_addInInstance, "SolutionCmd", "SolutionCmd", "Executes the command for test", true, 59, ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                
                // Position 1 puts each button at the top of its menu.
                cmdProj.AddControl(projItem.CommandBar, 1);
                cmdSolu.AddControl(solutionItem.CommandBar, 1);
                cmdProj.AddControl(refrootItem.CommandBar, 1);
                cmdSolu.AddControl(itemItem.CommandBar, 1);
            }
            catch (System.ArgumentException)
            {//命令已存在
            }
        }

        // 将菜单添加到菜单栏，Tools菜单
        public static void AddCommandToMenuBarTools(this DTE2 _applicationObject, AddIn _addInInstance, string name, string text, string tooltip)
        {
            object[] contextGUIDS = new object[] { };
            Commands2 commands = (Commands2)_applicationObject.Commands;// 可以与菜单绑定的命令项集合
            string toolsMenuName = "Tools";// 菜单项名称

            //将菜单项添加到 Visual Studio的菜单栏中
            CommandBar menuBarCommandBar = ((CommandBars)_applicationObject.CommandBars)["MenuBar"];// 固定名称，菜单栏
            // The Tools menu is found by its English name inside the main MenuBar.
            CommandBarControl toolsControl = menuBarCommandBar.Controls[toolsMenuName];
            CommandBarPopup toolsPopup = (CommandBarPopup)toolsControl;
            try
            {
                Command command = null;
                // AddNamedCommand2 throws ArgumentException when the command already exists from
                // an earlier setup; the existing command is then found by its name.
                try
                {
                    // 将command命令源绑定到toolsPopup控件上
                    command = commands.AddNamedCommand2(_addInInstance, name, text, tooltip, false, 1, ref contextGUIDS,
                        (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);        
                }
                catch (System.ArgumentException)
                {
                    // 已经添加，无需重复添加，直接获取即可
                    command = null;
                    // Matches either the short name or the full name the host assigns, so the
                    // lookup works whichever form Name returns.
                    foreach (Command cmd in commands) 
                        if (cmd.Name == name || cmd.Name == "XSqlModelGenerator.Connect.XSqlModelGenerator")
                        {
                            command = cmd;
                            break; 
                        }
                }
                // Without a command or a Tools popup nothing is added; an error is shown instead.
                if (command == null || toolsPopup == null)
                {
                    Msg.ShowError("XSQL 没有找到命令！");
                    return;
                }

                // Puts the button at the top of the Tools menu with the add-in image.
                CommandBarButton item = command.AddControl(toolsPopup.CommandBar, 1) as CommandBarButton;
                SetControlPicture(item, Global.AppImage);
                
                //将菜单项添加到Visual Studio的右键快捷菜单项中
                CommandBar contextMenu = ((CommandBars)_applicationObject.CommandBars)["Context Menus"];// 固定名称 visual studio窗体快捷菜单集合
                CommandBarPopup projsolItem = (CommandBarPopup)contextMenu.Controls["Project and Solution Context Menus"];
                CommandBarPopup projItem = (CommandBarPopup)projsolItem.Controls["Project"];
                CommandBarPopup solutionItem = (CommandBarPopup)projsolItem.Controls["Solution"];
                CommandBarPopup folderItem = (CommandBarPopup)projsolItem.Controls["Folder"];
                CommandBarPopup itemItem = (CommandBarPopup)projsolItem.Controls["Item"];

                // The position is the menu's current control count, which puts the button near the
                // end of each context menu.
                SetControlPicture(command.AddControl(projItem.CommandBar, projItem.CommandBar.Controls.Count) as CommandBarButton, Global.AppImage);
                SetControlPicture(command.AddControl(folderItem.CommandBar, folderItem.Controls.Count) as CommandBarButton, Global.AppImage);
                SetControlPicture(command.AddControl(itemItem.CommandBar, itemItem.CommandBar.Controls.Count) as CommandBarButton, Global.AppImage);
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// CommandBarButton.Picture takes an OLE StdPicture, so the image is converted first.
        /// </summary>
        private static void SetControlPicture(CommandBarButton button, System.Drawing.Image image1)
        {
            // 控件切换助手
            button.Picture = (stdole.StdPicture)ImageConverter.GetIPictureDispFromImage(image1);
        }

        // 获得Visual Studio的所有菜单
        public static List<string> GetAllCommandNames(this _DTE ide)
        {
            CommandBars csBar = (CommandBars)ide.CommandBars;
            List<string> names = new List<string>(csBar.Count);
            // Collects the names of command bars, meaning menus and toolbars, not the names of
            // single commands.
            foreach (CommandBar bar in csBar)
            {
                names.Add(bar.Name);
            }
            return names;
        }

        /// <summary>
        /// Uses the first selected Solution Explorer entry. For a project, directory is the folder
        /// of the project file and ns is the project's DefaultNamespace. For an item, directory and
        /// ns come from the item, and ns falls back to the project's namespace when the item has
        /// none. With no selection, null is returned and both outputs stay null.
        /// </summary>
        public static Project GetSelectingProject(this _DTE ide, out string directory, out string ns)
        {
            directory = null;
            ns = null;
            if (ide != null && ide.SelectedItems != null && ide.SelectedItems.Count > 0)
            {
                var si = GetFirst(ide.SelectedItems);
                if (si.Project != null)
                {
                    directory = System.IO.Path.GetDirectoryName(si.Project.FullName);
                    ns = GetNamespace(si.Project);
                    return si.Project;
                }
                else if (si.ProjectItem != null)
                {
                    // For a folder, FullPath ends with a separator, so "C:\App\Models\" gives
                    // "C:\App\Models"; for a file, "C:\App\Models\User.cs" gives the same folder.
                    directory = System.IO.Path.GetDirectoryName(GetFullPath(si.ProjectItem));
                    ns = GetNamespace(si.ProjectItem);
                    var project = si.ProjectItem.ContainingProject;
                    // Items with no DefaultNamespace property give an empty string from Get, which
                    // triggers the fallback to the project.
                    if (string.IsNullOrEmpty(ns)) ns = GetNamespace(project);

                    return project;
                }
            }
            return null;
        }
        /// <summary>
        /// A missing property, a failed lookup or a null value all give an empty string, so callers
        /// test with IsNullOrEmpty rather than against null.
        /// </summary>
        public static string Get(this EnvDTE.Properties properties, string name)
        {
            try
            {
                return (properties.Item(name).Value ?? string.Empty).ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public static string GetFullPath(this ProjectItem item)
        {
            return Get(item.Properties, "FullPath");
        }
        public static string GetNamespace(this ProjectItem item)
        {
            return Get(item.Properties, "DefaultNamespace");
        }
        public static string GetNamespace(this Project item)
        {
            return Get(item.Properties, "DefaultNamespace");
        }
        /// <summary>
        /// The index counts from 1, as ProjectItems does. Any failure of the lookup, including an
        /// index out of range, returns null.
        /// </summary>
        public static ProjectItem GetItem(this ProjectItem item, int index)
        {
            try
            {
                return item.ProjectItems.Item(index);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Uses the same 1-based index, and returns null on failure in the same way, as the
        /// ProjectItem overload.
        /// </summary>
        public static ProjectItem GetItem(this Project project, int index)
        {
            try
            {
                return project.ProjectItems.Item(index);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Finds a child by name; a name that isn't there makes ProjectItems.Item throw, and that
        /// is returned as null.
        /// </summary>
        public static ProjectItem GetItem(this ProjectItem item, string name)
        {
            try
            {
                return item.ProjectItems.Item(name);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static ProjectItem GetItem(this Project project, string name)
        {
            try
            {
                return project.ProjectItems.Item(name);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// DTE collections count from 1, so Item(1) is the first selected entry; a null, empty or
        /// failing collection gives null.
        /// </summary>
        public static SelectedItem GetFirst(this SelectedItems items)
        {
            try
            {
                if (items != null && items.Count > 0) return items.Item(1);
            }
            catch (Exception)
            {
            }
            return null;
        }

        // 控件切换类
        class ImageConverter : System.Windows.Forms.AxHost
        {
            /// <summary>
            /// AxHost needs a CLSID in its constructor; only the static method below is used, so no
            /// instance is created here.
            /// </summary>
            internal ImageConverter() : base("52D64AAC-29C1-CAC8-BB3A-115F0D3D77CB") { }

            /// <summary>
            /// GetIPictureDispFromPicture is protected static on AxHost, so it can only be reached
            /// from a subclass such as this one.
            /// </summary>
            public static stdole.IPictureDisp GetIPictureDispFromImage(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
            }
        }
    }

    /// <summary>
    /// 全局参数（上下文）
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Shared serializer that encodes text with the system default code page.
        /// </summary>
        public static readonly Garberex.Serialization.FastBinarySerializer Serializer = new Garberex.Serialization.FastBinarySerializer(System.Text.Encoding.Default);

        public static readonly System.Drawing.Icon AppIcon = Properties.Resources.App;
        /// <summary>
        /// Bitmap made from the icon, used as the picture on the command buttons.
        /// </summary>
        public static readonly System.Drawing.Bitmap AppImage = AppIcon.ToBitmap();

        /// <summary>
        /// Column tables keyed without regard to case under current culture rules, so "Users" and
        /// "USERS" share one entry.
        /// </summary>
        public static readonly Dictionary<string, System.Data.DataTable> ColumnsCache = new Dictionary<string, System.Data.DataTable>(StringComparer.CurrentCultureIgnoreCase);

        public static string SolutionFolder { get; private set; }
        public static string SolutionPath { get; private set; }
        public static string SolutionSettingFolder { get; private set; }
        /// <summary>
        /// Builds the settings folder under the add-in's Settings directory, named from the hash of
        /// the solution path, creates it if needed, and returns the settings file path inside it.
        /// It also sets SolutionSettingFolder, and SolutionPath must be set before it runs.
        /// </summary>
        private static string GetSolutionSettingPath()
        {
            SolutionSettingFolder = System.IO.Path.Combine(System.GA.AppDirectory, "Settings\\" + SolutionPath.GetHashCode().ToString());
            if (!System.IO.Directory.Exists(SolutionSettingFolder)) System.IO.Directory.CreateDirectory(SolutionSettingFolder);

            return System.IO.Path.Combine(SolutionSettingFolder, "solution.setting");
        }

        /// <summary>
        /// True when no solution is open or the solution has no projects; it is read from the host
        /// each time it is checked.
        /// </summary>
        public static bool IsFaildSolution { get { return Connect.ApplicationObject.Solution == null || Connect.ApplicationObject.Solution.IsOpen == false || Connect.ApplicationObject.Solution.Projects == null || Connect.ApplicationObject.Solution.Projects.Count == 0; } }
        /// <summary>
        /// The order of steps matters: the app directory and SolutionPath must be set before
        /// GetSolutionSettingPath uses them.
        /// </summary>
        public static bool Init()
        {
            if (IsFaildSolution)
            {
                Msg.ShowError("当前必须是一个有效的解决方案，才可以使用 XSql Model Generator 工具。");
                return false;
            }

            // The app directory is the folder of the add-in's satellite DLL, and the Settings
            // folder is created under it.
            System.GA.SetAppDirectory(System.IO.Path.GetDirectoryName(Connect.AddInInstance.SatelliteDllPath));

            SolutionPath = Connect.ApplicationObject.Solution.FullName;
            SolutionFolder = System.IO.Path.GetDirectoryName(SolutionPath);

            // A failed load is reported, but Init goes on to validation with whatever
            // SolutionSetting.Current then holds.
            Msg.IsSuccess(SolutionSetting.Load(GetSolutionSettingPath()));
            
            var r = SolutionSetting.Current.Validation();
            // The settings dialog opens only when validation fails, and then only OK lets Init
            // succeed. It is disposed once it has closed.
            if (r.IsSucceed)
            {
                return true;
            }
            using (var form = new XSqlModelGenerator.Views.Forms.SolutionSettingForm() { Tag = 1 })
            {
                return form.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// 创建对象
        /// </summary>
        public static Garberex.Data.QueryEngineBase CreateEngine(Garberex.Data.QueryEngineProvider provider, string connectionString)
        {
            // Any provider not listed gives null, so callers must check the result.
            switch (provider)
            {
                case Garberex.Data.QueryEngineProvider.Microsoft_SQL_Server:
                    return new Garberex.Data.MsSqlQuery(connectionString);
                case Garberex.Data.QueryEngineProvider.SQLite:
                    return new Garberex.Data.SQLiteQuery(connectionString);
                case Garberex.Data.QueryEngineProvider.Oracle:
                    return new Garberex.Data.OracleQuery(connectionString);
            }
            return null;
        }

        /// <summary>
        /// Turns a column name into a Pascal-case alias: the first character and each character
        /// after an underscore become upper case, others lower case, and single underscores are
        /// dropped, so "user_NAME" becomes "UserName".
        /// </summary>
        public static string GetAliasName(string name)
        {
            var builder = new System.Text.StringBuilder();
            GetAliasName(builder, name);
            return builder.ToString();
        }
        public static void GetAliasName(System.Text.StringBuilder builder, string columnName)
        {
            // The builder is cleared first, so one buffer can be reused across many columns.
            builder.Remove(0, builder.Length);
            char previous = '\0';

            char c;
            for (int i = 0, j = columnName.Length; i < j; i++)
            {
                c = columnName[i];
                // An underscore that follows an underscore is kept, since ToUpper leaves it as is:
                // "a__b" becomes "A_B", and "_id" becomes "_Id"; an empty name gives an empty
                // alias.
                if (i == 0 || previous == '_')
                {
                    builder.Append(char.ToUpper(c));
                }
                else if (c != '_')
                    builder.Append(char.ToLower(c));

                previous = c;
            }
        }

        /// <summary>
        /// Adds the ten type names offered in the field type drop-down in this fixed order; calling
        /// it twice on one column adds them twice.
        /// </summary>
        public static void FillFieldTypeItems(System.Windows.Forms.DataGridViewComboBoxColumn col_FieldType)
        {
            col_FieldType.Items.Add(System.Types.Boolean.Name);
            col_FieldType.Items.Add(System.Types.Int16.Name);
            col_FieldType.Items.Add(System.Types.Int32.Name);
            col_FieldType.Items.Add(System.Types.Int64.Name);
            col_FieldType.Items.Add(System.Types.Single.Name);
            col_FieldType.Items.Add(System.Types.Double.Name);
            col_FieldType.Items.Add(System.Types.Decimal.Name);
            col_FieldType.Items.Add(System.Types.DateTime.Name);
            col_FieldType.Items.Add(System.Types.String.Name);
            col_FieldType.Items.Add(System.Types.ByteArray.Name);
        }
    }

    // 统一的消息通知类
    public static class Msg
    {
        /// <summary>
        /// Writes nothing until the output pane created during UI setup exists.
        /// </summary>
        public static void Ouput(string content)
        {
            if (Connect.Output == null) return;
            // No newline is added, unlike Connect.WriteLine.
            Connect.Output.OutputString(content);
        }

        public static void ShowError(Exception exception)
        {
            ShowError(null, exception);
        }
        /// <summary>
        /// The message box shows only exception.Message; the full text with the stack trace goes to
        /// the output pane.
        /// </summary>
        public static void ShowError(this Control control, Exception exception)
        {
            ShowError(control, exception.Message);
            Ouput(exception.ToString());
        }

        public static string InputBox(this Control control)
        {
            return InputBox(control, null);
        }
        public static string InputBox(this Control control, string tip)
        {
            return InputBox(control, tip, null);
        }
        /// <summary>
        /// The tip becomes the dialog title and def fills the input; cancelling returns null, so it
        /// can be told apart from an empty entry.
        /// </summary>
        public static string InputBox(this Control control, string tip, string def)
        {
            var form = new XSqlModelGenerator.Views.Share.InputBoxForm();
            if (tip != null) form.Text = tip;
            if (def != null) form.InputText = def;

            if (form.ShowDialog() == DialogResult.OK) return form.InputText;
            return null;
        }

        public static bool IsSuccess(IResult result)
        {
            return IsSuccess(null, result);
        }
        public static bool IsSuccess(this Control owner, IResult result)
        {
            return IsSuccess(owner, result, string.Empty);
        }
        /// <summary>
        /// A null or ignored result returns false with no message; a failure shows the result text
        /// with other added to it; only success returns true.
        /// </summary>
        public static bool IsSuccess(this Control owner, IResult result, string other)
        {
            if (result != null && !result.IsIgnored)
            {
                if (result.IsSucceed) return true;

                ShowError(owner, result.ToString() + other);
            }

            return false;
        }

        public static void ShowError(string content)
        {
            ShowError(null, content);
        }
        public static void ShowError(this Control control, string content)
        {
            Show(new ShowFormFields
            {
                Control = control,
                Contet = content,
                MessageBoxIcon = MessageBoxIcon.Error
            });
        }

        public static void ShowInfo(string content)
        {
            ShowInfo(null, content);
        }
        public static void ShowInfo(this Control control, string content)
        {
            Show(new ShowFormFields
            {
                Control = control,
                Contet = content,
                MessageBoxIcon = MessageBoxIcon.Information
            });
        }

        public static bool ShowYesNo(string content)
        {
            return ShowYesNo(null, content);
        }
        /// <summary>
        /// True only when the user picks Yes.
        /// </summary>
        public static bool ShowYesNo(this Control control, string content)
        {
            return Show(new ShowFormFields
            {
                Control = control,
                Contet = content,
                MessageBoxButtons = MessageBoxButtons.YesNo,
                MessageBoxIcon = MessageBoxIcon.Question
            }) == DialogResult.Yes;
        }

        /// <summary>
        /// Setting DialogResult before Close makes a caller waiting in ShowDialog receive this
        /// result.
        /// </summary>
        public static void Close(this Form form, DialogResult result)
        {
            form.DialogResult = result;
            form.Close();
        }

        /// <summary>
        /// Gathers the message options into one object so they can pass through Control.Invoke as a
        /// single argument.
        /// </summary>
        private class ShowFormFields
        {
            public Control Control;
            public string Contet;
            public MessageBoxButtons MessageBoxButtons = MessageBoxButtons.OK;
            public MessageBoxIcon MessageBoxIcon = MessageBoxIcon.None;
        }
        private static DialogResult Show(ShowFormFields fields)
        {
            // Called from a thread other than the owner's UI thread, it calls itself again on that
            // thread and passes the result back; with no owner, the box opens without an owner on
            // the current thread.
            if (fields.Control != null && fields.Control.InvokeRequired) return (DialogResult)fields.Control.Invoke(new Func<ShowFormFields, DialogResult>(Show), fields);
            // Every message shares one fixed caption.
            return MessageBox.Show(fields.Control, fields.Contet, "温馨提示", fields.MessageBoxButtons, fields.MessageBoxIcon);
        }
    }
}
