// STAND-IN for Visual Studio's DTE objects that 022 XSqlModelGenerator calls (see StandIn.cs):
// the solution, its projects and project items, backed by a real .sln and .csproj folder on disk
// (adding an item or setting its CopyToOutputDirectory edits the .csproj and raises ItemAdded), the output pane
// (written to the console), ItemOperations.OpenFile, the main window and the add-in object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace VisualStudioStandIn
{
    public class Dte
    {
        public Dte(string solutionPath, string addInPath)
        {
            Events = StandIn.Of<EnvDTE80.Events2>(new EventsModel());
            Solution = StandIn.Of<EnvDTE.Solution>(new SolutionModel(solutionPath, (EventsModel)StandIn.Target(Events)));
            Windows = StandIn.Of<EnvDTE.Windows>(new WindowsModel(Output));
            Commands = StandIn.Of<EnvDTE80.Commands2>(new CommandsModel());
            CommandBars = StandIn.Of<Microsoft.VisualStudio.CommandBars.CommandBars>(CommandBarModel.VisualStudioBars());
            ItemOperations = StandIn.Of<EnvDTE.ItemOperations>(new ItemOperationsModel(OpenedFiles));
            MainWindow = StandIn.Of<EnvDTE.Window>(new WindowModel(null));
            AddIn = StandIn.Of<EnvDTE.AddIn>(new AddInModel(addInPath));
            Application = StandIn.Of<EnvDTE80.DTE2>(this);
        }

        /// <summary>The host object passed to OnConnection.</summary>
        public EnvDTE80.DTE2 Application { get; }
        public EnvDTE.AddIn AddIn { get; }
        /// <summary>All text written to the output panes.</summary>
        public StringBuilder Output { get; } = new StringBuilder();
        public List<string> OpenedFiles { get; } = new List<string>();

        public EnvDTE.Solution Solution { get; }
        public EnvDTE.Events Events { get; }
        public EnvDTE.Windows Windows { get; }
        public EnvDTE.Commands Commands { get; }
        public object CommandBars { get; }
        public EnvDTE.ItemOperations ItemOperations { get; }
        public EnvDTE.Window MainWindow { get; }
    }

    public class AddInModel
    {
        public AddInModel(string path) { SatelliteDllPath = path; }
        public string SatelliteDllPath { get; }
    }

    public class ItemOperationsModel
    {
        private readonly List<string> _Opened;
        public ItemOperationsModel(List<string> opened) { _Opened = opened; }

        public EnvDTE.Window OpenFile(string fileName, string viewKind)
        {
            _Opened.Add(fileName);
            // Unlike Visual Studio, which opens the file in an editor, this stub ignores viewKind,
            // only records the name and prints it, and returns a window whose Object is null.
            Console.WriteLine("[Visual Studio] open " + fileName);
            return StandIn.Of<EnvDTE.Window>(new WindowModel(null));
        }
    }

    public class WindowsModel
    {
        private readonly EnvDTE.Window _OutputWindow;
        public WindowsModel(StringBuilder output)
        {
            _OutputWindow = StandIn.Of<EnvDTE.Window>(new WindowModel(StandIn.Of<EnvDTE.OutputWindow>(new OutputWindowModel(output))));
        }

        public EnvDTE.Window Item(object index)
        {
            if (Equals(index, EnvDTE.Constants.vsWindowKindOutput)) return _OutputWindow;
            throw new ArgumentException("No such window: " + index);
        }
    }

    public class WindowModel
    {
        public WindowModel(object content) { Object = content; }
        public object Object { get; }
        /// <summary>
        /// Empty here, so nothing gets focus, unlike Visual Studio, which moves focus to the
        /// window.
        /// </summary>
        public void SetFocus() { }
    }

    public class OutputWindowModel
    {
        private readonly StringBuilder _Output;
        public OutputWindowModel(StringBuilder output) { _Output = output; }
        public EnvDTE.OutputWindowPanes OutputWindowPanes { get { return StandIn.Of<EnvDTE.OutputWindowPanes>(this); } }
        public EnvDTE.OutputWindowPane Add(string name) { return StandIn.Of<EnvDTE.OutputWindowPane>(new OutputPaneModel(name, _Output)); }
    }

    /// <summary>Writes the pane's text to the console.</summary>
    public class OutputPaneModel
    {
        private readonly StringBuilder _Output;
        public OutputPaneModel(string name, StringBuilder output) { Name = name; _Output = output; }
        public string Name { get; }
        public void OutputString(string text) { _Output.Append(text); Console.Write(text); }
        /// <summary>
        /// Unlike Visual Studio, which empties the pane, this stub only prints a marker line, and
        /// the text already appended to the shared output stays.
        /// </summary>
        public void Clear() { Console.WriteLine("[Output " + Name + " cleared]"); }
        /// <summary>
        /// Empty here, unlike Visual Studio, which brings the pane to the front of the Output
        /// window.
        /// </summary>
        public void Activate() { }
    }

    public class EventsModel
    {
        private readonly ItemEventsModel _Items = new ItemEventsModel();
        public EnvDTE.ProjectItemsEvents ProjectItemsEvents { get { return StandIn.Of<EnvDTE.ProjectItemsEvents>(_Items); } }
        internal void Added(EnvDTE.ProjectItem item) { _Items.Raise(item); }
    }

    /// <summary>Raises ItemAdded when an item is added to a project.</summary>
    public class ItemEventsModel
    {
        public event EnvDTE._dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
        public event EnvDTE._dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;
        /// <summary>
        /// Only ItemAdded is ever raised, and only by AddFromFile and AddFromDirectory when the
        /// .csproj had no element for the path yet; ItemRemoved never fires here, unlike Visual
        /// Studio, which raises it when an item is removed.
        /// </summary>
        internal void Raise(EnvDTE.ProjectItem item) { ItemAdded?.Invoke(item); }
    }

    public class SolutionModel
    {
        private readonly List<EnvDTE.Project> _Projects = new List<EnvDTE.Project>();

        /// <summary>Reads the projects listed in the .sln (Project(...) = "Name", "relative\path.csproj", ...).</summary>
        public SolutionModel(string path, EventsModel events)
        {
            FullName = path;
            // Only lines naming a .csproj become projects, so solution folders and other project
            // types are left out, unlike Visual Studio, which lists them in Projects.
            foreach (Match m in Regex.Matches(File.ReadAllText(path), "^Project\\(\"[^\"]*\"\\) = \"([^\"]*)\", \"([^\"]*\\.csproj)\"", RegexOptions.Multiline))
            {
                var relative = m.Groups[2].Value;
                _Projects.Add(StandIn.Of<EnvDTE.Project>(new ProjectModel(events, m.Groups[1].Value, relative, Path.Combine(Path.GetDirectoryName(path), relative.Replace('\\', Path.DirectorySeparatorChar)))));
            }
        }

        public string FullName { get; }
        /// <summary>
        /// Always true here, unlike Visual Studio, where it is false while no solution is open.
        /// </summary>
        public bool IsOpen { get { return true; } }
        public EnvDTE.Projects Projects { get { return StandIn.Of<EnvDTE.Projects>(this); } }
        public int Count { get { return _Projects.Count; } }
        public IEnumerator GetEnumerator() { return _Projects.GetEnumerator(); }
        public EnvDTE.Project Item(object index) { return _Projects[Convert.ToInt32(index) - 1]; }
    }

    public class ProjectModel
    {
        public const string FolderKind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";
        public const string FileKind = "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}";
        private readonly ItemsModel _Items;

        public ProjectModel(EventsModel events, string name, string uniqueName, string fullName)
        {
            Events = events;
            Name = name;
            UniqueName = uniqueName;
            FullName = fullName;
            Self = StandIn.Of<EnvDTE.Project>(this);
            _Items = new ItemsModel(this, "");
            var root = XDocument.Load(fullName).Root;
            var rootNamespace = root.Descendants(root.Name.Namespace + "RootNamespace").FirstOrDefault();
            Namespace = rootNamespace == null ? name : rootNamespace.Value;
            foreach (var item in root.Descendants().Where(e => e.Parent.Name.LocalName == "ItemGroup" && e.Attribute("Include") != null))
            {
                if (item.Name.LocalName == "Folder") _Items.Folder(item.Attribute("Include").Value.TrimEnd('\\'));
                else if (item.Name.LocalName != "Reference" && item.Name.LocalName != "ProjectReference") _Items.File(item.Attribute("Include").Value);
            }
        }

        public EnvDTE.Project Self { get; }
        internal ItemsModel RootItems { get { return _Items; } }
        internal EventsModel Events { get; }
        public string Name { get; }
        public string UniqueName { get; }
        public string FullName { get; }
        public string Namespace { get; }
        public string Directory { get { return Path.GetDirectoryName(FullName); } }
        public EnvDTE.ProjectItems ProjectItems { get { return StandIn.Of<EnvDTE.ProjectItems>(_Items); } }
        public EnvDTE.Properties Properties
        {
            get
            {
                // Only DefaultNamespace and FullPath exist here, and any other name throws from
                // Item, unlike Visual Studio, whose project Properties has many more entries.
                return PropertiesModel.Of(new Dictionary<string, Func<object>>
                {
                    { "DefaultNamespace", () => Namespace },
                    { "FullPath", () => Directory + Path.DirectorySeparatorChar },
                }, null);
            }
        }

        /// <summary>Adds an item element (Compile, None, Folder) to the .csproj, or sets one of its metadata.</summary>
        internal bool Edit(string kind, string include, string metadata, string value)
        {
            var doc = XDocument.Load(FullName);
            var ns = doc.Root.Name.Namespace;
            var element = doc.Root.Descendants().FirstOrDefault(e => e.Parent.Name.LocalName == "ItemGroup" && (string)e.Attribute("Include") == include);
            bool added = element == null;
            if (added)
            {
                var group = doc.Root.Elements(ns + "ItemGroup").FirstOrDefault(g => g.Elements(ns + kind).Any());
                if (group == null) doc.Root.Add(group = new XElement(ns + "ItemGroup"));
                group.Add(element = new XElement(ns + kind, new XAttribute("Include", include)));
            }
            if (metadata != null) element.SetElementValue(ns + metadata, value);
            doc.Save(FullName);
            return added;
        }
    }

    /// <summary>The items of a project or of a folder (Folder is "" for the project itself).</summary>
    public class ItemsModel
    {
        private readonly ProjectModel _Project;
        private readonly string _Folder;
        private readonly List<ItemModel> _Items = new List<ItemModel>();

        public ItemsModel(ProjectModel project, string folder)
        {
            _Project = project;
            _Folder = folder;
        }

        public int Count { get { return _Items.Count; } }
        public IEnumerator GetEnumerator() { return _Items.Select(i => i.Self).ToList().GetEnumerator(); }

        /// <summary>By 1-based index or by name, as in Visual Studio.</summary>
        public EnvDTE.ProjectItem Item(object index)
        {
            var item = index is string ? _Items.FirstOrDefault(i => string.Equals(i.Name, (string)index, StringComparison.OrdinalIgnoreCase)) : _Items[Convert.ToInt32(index) - 1];
            if (item == null) throw new ArgumentException("No such item: " + index);
            return item.Self;
        }

        /// <summary>The folder item for a relative path (a\b), created in the tree when missing.</summary>
        internal ItemModel Folder(string relative)
        {
            var items = this;
            ItemModel folder = null;
            foreach (var part in relative.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = items._Items.FirstOrDefault(i => i.Kind == ProjectModel.FolderKind && i.Name == part);
                if (folder == null) items._Items.Add(folder = new ItemModel(_Project, part, ProjectModel.FolderKind, Path.Combine(items._Folder, part)));
                items = folder.Children;
            }
            return folder;
        }

        internal ItemModel File(string relative)
        {
            string directory = Path.GetDirectoryName(relative.Replace('\\', '/'));
            var items = string.IsNullOrEmpty(directory) ? this : Folder(directory).Children;
            string name = Path.GetFileName(relative.Replace('\\', '/'));
            var item = items._Items.FirstOrDefault(i => i.Name == name);
            if (item == null) items._Items.Add(item = new ItemModel(_Project, name, ProjectModel.FileKind, Path.Combine(items._Folder, name)));
            return item;
        }

        private string Relative(string path)
        {
            path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            string root = _Project.Directory + Path.DirectorySeparatorChar;
            if (!path.StartsWith(root)) throw new ArgumentException("Not under the project folder: " + path);
            return path.Substring(root.Length).Replace('/', '\\');
        }

        /// <summary>Adds the file to the project: Compile for .cs, None for others.</summary>
        public EnvDTE.ProjectItem AddFromFile(string fileName)
        {
            string relative = Relative(fileName);
            bool added = _Project.Edit(fileName.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) ? "Compile" : "None", relative, null, null);
            var item = _Project.RootItems.File(relative).Self;
            if (added) _Project.Events.Added(item);
            return item;
        }

        public EnvDTE.ProjectItem AddFromDirectory(string directory)
        {
            string relative = Relative(directory);
            bool added = _Project.Edit("Folder", relative + "\\", null, null);
            var item = _Project.RootItems.Folder(relative).Self;
            if (added) _Project.Events.Added(item);
            return item;
        }
    }

    public class ItemModel
    {
        private readonly ProjectModel _Project;
        private readonly string _Relative;

        public ItemModel(ProjectModel project, string name, string kind, string relative)
        {
            _Project = project;
            Name = name;
            Kind = kind;
            _Relative = relative.Replace('/', '\\');
            Children = new ItemsModel(project, relative);
            Self = StandIn.Of<EnvDTE.ProjectItem>(this);
        }

        public EnvDTE.ProjectItem Self { get; }
        internal ItemsModel Children { get; }
        public string Name { get; }
        public string Kind { get; }
        public EnvDTE.Project ContainingProject { get { return _Project.Self; } }
        public EnvDTE.ProjectItems ProjectItems { get { return StandIn.Of<EnvDTE.ProjectItems>(Children); } }

        public EnvDTE.Properties Properties
        {
            get
            {
                bool folder = Kind == ProjectModel.FolderKind;
                string path = Path.Combine(_Project.Directory, _Relative.Replace('\\', Path.DirectorySeparatorChar));
                string directory = folder ? _Relative : Path.GetDirectoryName(_Relative.Replace('\\', '/'));
                var values = new Dictionary<string, Func<object>>
                {
                    { "FullPath", () => folder ? path + Path.DirectorySeparatorChar : path },
                    { "DefaultNamespace", () => _Project.Namespace + (string.IsNullOrEmpty(directory) ? "" : "." + directory.Replace('\\', '.').Replace('/', '.')) },
                };
                if (folder) return PropertiesModel.Of(values, null);
                // Reading always gives 0 here, whatever the .csproj holds, unlike Visual Studio,
                // which reports the item's current setting; only writing goes through to the file.
                values.Add("CopyToOutputDirectory", () => 0);
                return PropertiesModel.Of(values, (name, value) =>
                {
                    // 0 DoNotCopy, 1 CopyAlways, 2 CopyIfNewer, as Visual Studio writes them.
                    int copy = Convert.ToInt32(value);
                    _Project.Edit(null, _Relative, "CopyToOutputDirectory", copy == 1 ? "Always" : copy == 2 ? "PreserveNewest" : null);
                });
            }
        }
    }

    public class PropertiesModel
    {
        private readonly Dictionary<string, Func<object>> _Values;
        private readonly Action<string, object> _Set;

        private PropertiesModel(Dictionary<string, Func<object>> values, Action<string, object> set)
        {
            _Values = values;
            _Set = set;
        }

        public static EnvDTE.Properties Of(Dictionary<string, Func<object>> values, Action<string, object> set)
        {
            return StandIn.Of<EnvDTE.Properties>(new PropertiesModel(values, set));
        }

        public EnvDTE.Property Item(object index)
        {
            string name = Convert.ToString(index);
            if (!_Values.ContainsKey(name)) throw new ArgumentException("No such property: " + name);
            return StandIn.Of<EnvDTE.Property>(new PropertyModel(name, _Values[name], _Set));
        }
    }

    public class PropertyModel
    {
        private readonly Func<object> _Get;
        private readonly Action<string, object> _Set;

        public PropertyModel(string name, Func<object> get, Action<string, object> set)
        {
            Name = name;
            _Get = get;
            _Set = set;
        }

        public string Name { get; }
        public object Value
        {
            get { return _Get(); }
            set
            {
                if (_Set == null) throw new InvalidOperationException(Name + " is read-only.");
                _Set(Name, value);
            }
        }
    }
}
