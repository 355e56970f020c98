/*
 * Read-only Name contract; documents and parameter nodes extend it.
 */
namespace Garberex.Data.XSql {
    public interface INameNode {
        string Name { get; }
    }

}
