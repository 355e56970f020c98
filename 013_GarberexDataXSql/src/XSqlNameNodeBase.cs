/*
 * Base for nodes that must carry a non-empty name attribute; loading throws UnfoundAttribute
 * without one.
 */
using System.Xml;

namespace Garberex.Data.XSql
{
	internal abstract class XSqlNameNodeBase : XSqlNodeBase, IXSqlName
	{
		private string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		protected override void Load(XmlNode node)
		{
			_Name = GetAttribute(node, "name");
		}
	}
}
