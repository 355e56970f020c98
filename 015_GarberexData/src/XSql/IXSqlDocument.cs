using System.Xml;
using System.IO;

namespace Garberex.Data.XSql {
    /// <summary>
    /// Documentインターフェイスです。XSqlNodeの識別名で個々のXSqlNodeを返却します。提供している操作処理は、XSqlNode全体のXMLドキュメント操作処理を行います。
    /// </summary>
    public interface IXSqlDocument : INameNode {

        /// <summary>
        /// XSqlNode名でXSqlNodeを取得します
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IXSqlNode this[string name] { get; }

        /// <summary>
        /// EngineBase差し違いによる動作の切り替えのためのクラスです
        /// </summary>
        QueryEngineBase Engine { get; }

        /// <summary>
        /// XsqlNodeリストです。
        /// </summary>
        IXSqlNodeCollection XSqls { get; }

        /// <summary>
        /// Caller data carried with the document.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// ファイルシステムのフルパスです
        /// </summary>
        string Path { get; }

        /// <summary>
        /// XMLのXSql要素の属性値なしのドキュメント文字列を作成する。
        /// </summary>
        /// <returns></returns>
        string CreateXml();
        /// <summary>
        /// ドキュメント文字列をファイルに保存します
        /// </summary>
        void Save(string fileName);
        /// <summary>
        /// ドキュメント文字列をストリームに書込みます
        /// </summary>
        /// <param name="writer"></param>
        void Save(TextWriter writer);
        /// <summary>
        /// Overload of Save that writes to an XmlWriter.
        /// </summary>
        void Save(XmlWriter writer);

        /// <summary>
        /// XSqlNodeの識別名でExecuteCommandクラスを作成します
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ExecuteCommand CreateCommand(string name);

        /// <summary>
        /// XSqlNodeの識別名で、コマンド引数のCollectionを指定してExecuteCommandを作成します
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        ExecuteCommand CreateCommand(string name , XSqlParameterCollection parameters);
        /// <summary>
        /// Builds a command from a node already held, so no lookup by name is needed.
        /// </summary>
        ExecuteCommand CreateCommand(IXSqlNode xsql);
        /// <summary>
        /// Same as the overload above, with the command arguments supplied up front.
        /// </summary>
        ExecuteCommand CreateCommand(IXSqlNode xsql,XSqlParameterCollection parameters);
    }
}
