using Garberex.Data;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql SqlMap 节点元素定义，参考 Ibatis
    /// </summary>
    public class XSqlElementBase
    {
        /// <summary>
        /// 配置路径
        /// </summary>
        internal string SettingPath;

        string _Name;
        string _Path;

        /// <summary>
        /// XSql 元素名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            // Only this assembly can assign Name and Path; outside callers get read-only values.
            internal set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// <see cref="XSqlElement">XSqlElement</see> 元素的相对路径
        /// </summary>
        public string Path
        {
            get
            {
                return _Path;
            }
            // Path is assigned internally alongside Name.
            internal set
            {
                _Path = value;
            }
        }
    }
}
