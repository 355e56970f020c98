/*
 * Choices for copying a file to output: never, always, if newer.
 */
namespace XSqlModelGenerator
{
    /// <summary> 指定文件是否复制到编译目录。 </summary>
    public enum CopyToOutputDirectory
    {
        DoNotCopy,
        CopyAlways,
        CopyIfNewer
    }
}
