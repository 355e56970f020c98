/*
 * Represents one named xsql statement: it loads an optional cache attribute into a cache mode and
 * compiles by concatenating its children.
 */
using System;
using System.Xml;

namespace Garberex.Data.XSql
{
	internal class XSqlNode : XSqlNameNodeBase, IXSqlNode
	{
		public const string NodeName = "xsql";

		public override XSqlType Type
		{
			get { return XSqlType.XSql; }
		}

		private XSqlCacheMode _CacheMode = XSqlCacheMode.None;
        public XSqlCacheMode CacheMode
        {
            get { return _CacheMode; }
            set { _CacheMode = value; }
        }

        #region IXSqlNode 成员

        protected override void Load(XmlNode node)
        {
            // The name is read first, so a missing name throws before the cache attribute is
            // examined.
            base.Load(node);
            // Only the exact lower-case words values, names and forever change the mode; an
            // absent, empty or other value leaves it at None.
            string value = TryGetAttribute(node, "cache");
            if (value != null)
            {
                switch (value)
                {
                    case "values":
                        _CacheMode = XSqlCacheMode.Values;
                        return;
                    case "names":
                        _CacheMode = XSqlCacheMode.Names;
                        return;
                    case "forever":
                        _CacheMode = XSqlCacheMode.Forever;
                        return;
                }
            }
        }

        #endregion

        #region IXSqlCompile 成员

        /// <summary>
        /// The cache mode is not consulted here.
        /// </summary>
        public override string Compile(XSqlParameterCollection parameters)
        {
            return Children.Compile(parameters);
        }

        #endregion
    }
}
