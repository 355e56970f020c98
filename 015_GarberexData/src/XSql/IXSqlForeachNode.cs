using System;

namespace Garberex.Data.XSql {
    /// <summary>Foreach特別継承機能のインターフェイス
    /// </summary>
    public interface IXSqlForeachNode : IXSqlTrim {
        /// <summary>
        /// foreachで使用する変数名
        /// </summary>
        string Var { get; }
        /// <summary>
        /// foreachで走査する配列、コレクション、データーセット
        /// </summary>
        string In { get; }
        /// <summary>
        /// foreach走査を何番目で処理しているかを保持する変数
        /// </summary>
        string Index { get; }
    }

}
