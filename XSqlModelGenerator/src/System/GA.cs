/*
 * Holds the application directory, normalised to end with a separator, and builds full paths from
 * relative ones. The directory starts as the AppDomain base directory, and SetAppDirectory can
 * replace it later.
 */
using System.IO;

namespace System
{
    /// <summary>
    /// 全局应用信息：程序（插件）所在目录。
    /// </summary>
    public static class GA
    {
        private static string _AppDirectory = WithSeparator(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// 程序目录，以目录分隔符结尾。
        /// </summary>
        public static string AppDirectory
        {
            get { return _AppDirectory; }
        }

        public static void SetAppDirectory(string directory)
        {
            _AppDirectory = WithSeparator(directory);
        }

        /// <summary>
        /// 相对程序目录的完整路径。
        /// </summary>
        public static string FullPath(string relativePath)
        {
            // Path.Combine returns relativePath unchanged when it is rooted, so an absolute path
            // passes through as it is.
            return Path.Combine(_AppDirectory, relativePath);
        }

        private static string WithSeparator(string directory)
        {
            // A trailing backslash counts even where it is not the platform separator. For
            // example, "C:\App" becomes "C:\App\", and "C:\App\" is kept as it is.
            if (directory.EndsWith(Path.DirectorySeparatorChar.ToString()) || directory.EndsWith("\\")) return directory;
            return directory + Path.DirectorySeparatorChar;
        }
    }
}
