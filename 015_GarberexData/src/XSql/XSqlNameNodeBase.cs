/*
 * Abstract base for XSql nodes that carry a name, filling Name from the XML node's "name"
 * attribute when the node loads.
 */
namespace Garberex.Data.XSql
{
    internal abstract class XSqlNameNodeBase : XSqlNodeBase, IXSqlName
    {
        private string _Name;
        /// <summary>
        /// 名字
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 加载
        /// </summary>
        protected override void Load(System.Xml.Linq.XNode node)
        {
            // Load replaces any Name assigned earlier through the setter.
            _Name = GetAttribute(node, "name");
        }
    }
}
