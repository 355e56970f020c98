/*
 * Represents a solution project or one of its folders as a target for generated files. The two
 * Create factories record the display name, the directory path and the project file path. The
 * project and namespace are looked up from those values when first read, and stored once found.
 * Validation makes sure the directory exists and belongs to the project. Write then saves each
 * file there and adds it to the project.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EnvDTE;
using System.IO;

namespace XSqlModelGenerator
{
    public class PathItem
    {
        string _Name;
        string _FullName;
        bool _IsProject;
        /// <summary>
        /// Project file path; the Project getter uses it to find the live project again.
        /// </summary>
        string _projectFullName;
        [System.Ignore]
        EnvDTE.Project _Project;
        [System.Ignore]
        string _NameSpace;

        /// <summary>
        /// Private, so instances come only from the Create factories.
        /// </summary>
        PathItem()
        {
        }
         
        public string Name
        {
            get { return _Name; }
        }
        public string FullName
        {
            get { return _FullName; }
        }
        public bool IsProject
        {
            get
            {
                return _IsProject;
            }
        }

        /// <summary>
        /// For a project, the display name is the bracketed unique name without extension, and the
        /// path is the folder holding the project file.
        /// </summary>
        public static PathItem Create(EnvDTE.Project project)
        {
            string projectPath = project.FullName;
            return new PathItem()
            {
                _Name = "[" + Path.GetFileNameWithoutExtension(project.UniqueName) + "]",
                _FullName = Path.GetDirectoryName(projectPath),
                _projectFullName = projectPath,
                _IsProject = true,
            };
        }
        /// <summary>
        /// Example: if the project directory is C:\src\App and the folder path is
        /// C:\src\App\Models, the name is "[App]\Models".
        /// </summary>
        public static PathItem Create(ProjectItem direItem)
        {
            EnvDTE.Project proj = direItem.ContainingProject;
            string prefix = "[" + Path.GetFileNameWithoutExtension(proj.UniqueName) + "]";
            string projectPath = proj.FullName;
            string projectDirectory = Path.GetDirectoryName(projectPath);
            if (projectDirectory.StartsWith("\\"))
                projectDirectory = projectDirectory.RemoveEnd();
            string dirPath = AddInHelper.GetFullPath(direItem);
            return new PathItem()
            {
                _Name = prefix + dirPath.Remove(0, projectDirectory.Length),
                _FullName = dirPath,
                _projectFullName = projectPath,
                _IsProject = false,
            };

        }

        public EnvDTE.Project Project
        {
            get
            {
                // Compares project file paths without regard to case. If no project matches, the
                // field stays null and the search runs again on every read.
                if (_Project == null)
                    foreach (EnvDTE.Project item in Connect.ApplicationObject.Solution.Projects)
                    {
                        if (string.Equals(item.FullName, this._projectFullName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this._Project = item;
                            break;
                        }
                    }
                return _Project;
            }
        }

        public string NameSpace
        {
            get
            {
                // A null result is not stored, so a failed lookup is tried again on the next read.
                if (_NameSpace == null)
                {
                    if (_IsProject)
                    {
                        EnvDTE.Project project = Project;
                        if (project != null)
                            _NameSpace = AddInHelper.GetNamespace(project);
                    }
                    else
                    {
                        Project proj = Project;
                        if (proj != null)
                        {
                            // Only the project's top-level items are scanned, not nested ones.
                            foreach (ProjectItem item in proj.ProjectItems)
                            {
                                // Only items whose Kind equals this fixed kind string are compared
                                // by path.
                                if (item.Kind == "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}")
                                {
                                    if (string.Equals(AddInHelper.GetFullPath(item), this._FullName, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        this._NameSpace = AddInHelper.GetNamespace(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return _NameSpace;
            }
        }

        public override string ToString()
        {
            return _Name;
        }

        /// <summary>
        /// 校验PathItem的正确性
        /// </summary>
        /// <returns></returns>
        public bool Validation()
        {
            Project proj = this.Project;
            if (proj == null)
                return false;
            // A missing directory is created on disk before it is added to the project, since
            // AddFromDirectory needs an existing folder.
            if (!Directory.Exists(this._FullName))
            {
                Directory.CreateDirectory(this._FullName);
                proj.ProjectItems.AddFromDirectory(this._FullName);
            }
            return true;
        }

        /// <summary>
        /// 写内容到指的的文件，将此文件加到项目的文件夹里
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        /// <param name="copyAlways"></param>
        /// <param name="openFile"></param>
        public void Write(string path, string content, bool copyAlways, bool openFile)
        {
            Connect.WriteLine("正在生成文件 {0} 。", path);
            // The file must exist before AddFromFile is called, so it is written first, using the
            // system's default encoding.
            File.WriteAllText(path, content, Encoding.Default);
            Project proj = this.Project;
            ProjectItem item = proj.ProjectItems.AddFromFile(path);
            if (copyAlways)
                item.Properties.Item("CopyToOutputDirectory").Value = (int)CopyToOutputDirectory.CopyAlways;
            if (openFile)
            {
                // The new item's Kind is passed as the view kind, and then focus goes back to the
                // main window.
                Connect.ApplicationObject.ItemOperations.OpenFile(path, item.Kind);
                Connect.ApplicationObject.MainWindow.SetFocus();
            }
            Connect.WriteLine("完成文件生成 {0} 。", path);
        }
    }
}
