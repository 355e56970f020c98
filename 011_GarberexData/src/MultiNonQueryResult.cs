namespace Garberex.Data
{
    /// <summary>表示多条命令的错误返回结果集。</summary>
    public class MultiNonQueryResult : NonQueryResult
    {
        /// <summary>表示导致错误的命令索引。</summary>
        private int _ErrorIndex;
        /// <summary>初始化 MultiNonQueryResult 类的新实例。</summary>
        /// <param name="errorIndex">导致错误的命令索引。</param>
        internal MultiNonQueryResult(int errorIndex) { this._ErrorIndex = errorIndex; }
        /// <summary>获取导致错误的命令索引。</summary>
        public int ErrorIndex { get { return this._ErrorIndex; } }
    }
}
