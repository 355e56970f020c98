/*
 * Holds string constants for a file's build action in a compiled project; each value equals its
 * own name.
 */
namespace XSqlModelGenerator
{
    /// <summary> 指定文件在编译后项目中的状况。</summary>
    public static class BuildAction
    {
        public const string None = "None";
        public const string Compile = "Compile";
        public const string Content = "Content";
        public const string EmbeddedResource = "EmbeddedResource";
    }
}
