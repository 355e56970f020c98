/*
 * Common base for every XML-defined node: it keeps the owning document, tree links and lazily
 * created children, records the node's source XML when loaded, and offers attribute helpers and
 * exception raisers that tie each error to the node.
 */
using System;
using System.Xml;

namespace Garberex.Data.XSql
{
	internal abstract class XSqlNodeBase : IXSql, IXSqlCompile
	{
		#region IXSqlNode 成员

		private XSqlDocument _Document;

		IXSqlDocument IXSql.Document
		{
			get { return _Document; }
		}
		public XSqlDocument Document
		{
			get { return _Document; }
			set { _Document = value; }
		}

		private IXSql _Parent;

		public IXSql Parent
		{
			get { return _Parent; }
			set { _Parent = value; }
		}

		private IXSql _Previous;
		public IXSql Previous
		{
			get { return _Previous; }
			set { _Previous = value; }
		}

		private IXSql _Next;

		public IXSql Next
		{
			get { return _Next; }
			set { _Next = value; }
		}

		private XSqlNodeCollection _Children;
		public XSqlNodeCollection Children
		{
			get
			{
				// Created on first access, so a leaf node never returns null children.
				if (_Children == null)
					_Children = new XSqlNodeCollection();
				return _Children;
			}
			set { _Children = value; }
		}

		private string _Xml;
		public string Xml
		{
			get { return _Xml; }
		}

		#endregion

		#region IXSql 成员

		public abstract XSqlType Type { get; }

		void IXSql.Load(XmlNode node)
		{
			// OuterXml is stored before the subclass Load runs, so a node that throws while
			// loading still has its XML for ToString.
			_Xml = node.OuterXml;
			Load(node);
		}

		protected abstract void Load(XmlNode node);

		#endregion

		#region IXSqlCompile 成员

		public abstract string Compile(XSqlParameterCollection parameters);

		#endregion

		#region Members

		protected void ThrowException(XSqlError error)
		{
			throw new XSqlException(this, error);
		}

		protected void ThrowExceptionMessage(XSqlError error, string message)
		{
			throw new XSqlException(this, error, message);
		}

		/// <summary>
		/// Records on the exception which attribute was at fault.
		/// </summary>
		protected void ThrowException(XSqlError error, string attributeName)
		{
			throw new XSqlException(this, error)
			{
				AttributeName = attributeName
			};
		}

		#region Helper

		protected string TryGetAttribute(XmlNode node, string attrName)
		{
			XmlAttribute attr = node.Attributes[attrName];
			// A missing attribute and an empty one are treated alike and yield null.
			if (attr == null || string.IsNullOrEmpty(attr.Value))
				return null;

			return attr.Value;
		}

		protected string GetAttribute(XmlNode node, string attrName)
		{
			XmlAttribute attr = node.Attributes[attrName];
			// ThrowException always throws, so the return below is reached only with a non-empty
			// value.
			if (attr == null || string.IsNullOrEmpty(attr.Value))
				ThrowException(XSqlError.UnfoundAttribute, attrName);

			return attr.Value;
		}

		#endregion

        public override string ToString()
        {
            // Before loading, falls back to the type name.
            return _Xml ?? base.ToString();
        }
		#endregion
	}
}
