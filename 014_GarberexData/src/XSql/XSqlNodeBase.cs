/*
 * Base for every node in an XSql tree. It holds links to the document, parent, siblings and lazily
 * created children, and records the source XML and line position when a node is loaded. It also
 * defines the Load, CreateXObject and Compile contract that subclasses fill in. Attribute helpers
 * split optional attributes from required ones. XSqlNameNodeBase adds a required name.
 * XSqlParameterNode declares a parameter that, at compile time, adjusts an existing entry's
 * direction, binding and name instead of emitting SQL.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
	internal abstract class XSqlNodeBase : IXSql, IXSqlCompile
	{
		public abstract XSqlType Type { get; }
		XSqlDocument _Document;
		/// <summary>
		/// XML文件对象
		/// </summary>
		IXSqlDocument IXSql.Document { get { return _Document; } }
		public XSqlDocument Document
		{
			get { return _Document; }
			set { _Document = value; }
		}
		IXSql _Parent;
		public IXSql Parent
		{
			get { return _Parent; }
			set { _Parent = value; }
		}
		IXSql _Previous;
		public IXSql Previous
		{
			get { return _Previous; }
			set { _Previous = value; }
		}
		IXSql _Next;
		public IXSql Next
		{
			get { return _Next; }
			set { _Next = value; }
		}
		IXSqlCollection IXSql.Children { get { return Children; } }

		XSqlNodeCollection _Children;
		/// <summary>
		/// Created on first read, so nodes without children cost nothing until asked.
		/// </summary>
		public XSqlNodeCollection Children
		{
			get
			{
				if (_Children == null)
					_Children = new XSqlNodeCollection();
				return _Children;
			}
			set { _Children = value; }
		}
		string _Xml;
		public string Xml { get { return _Xml; } }

		void IXSql.Load(XNode node)
		{
			_Xml = node.ToString();
			// Without LoadOptions.SetLineInfo these read as zero; nodes built in code and never
			// loaded keep zero too.
			_LineNumber = ((IXmlLineInfo)node).LineNumber; _LinePosition = ((IXmlLineInfo)node).LinePosition;
			Load(node);			
		}

		int _LineNumber, _LinePosition;
		public int LineNumber { get { return _LineNumber; } }
		public int LinePosition { get { return _LinePosition; } }

		protected abstract void Load(XNode node);

		public abstract XObject CreateXObject();
		protected void CreateXChildren(XElement element)
		{
			// Reads the field, not the property, so serializing a childless node does not create
			// an empty collection.
			if (_Children == null)
				return;
			foreach (XSqlNodeBase xsql in _Children)
			{
				element.Add(xsql.CreateXObject());
			}
		}

		protected void ThrowException(XSqlError error)
		{
			throw new XSqlException(this, error, null);
		}
		protected void ThrowException(XSqlError error, string attributeName)
		{
			throw new XSqlException(this, error, attributeName);
		}
		/// <summary>
		/// 尝试获取属性值
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attrName"></param>
		/// <returns></returns>
		protected string TryGetAttribute(XNode node, string attrName)
		{
			XAttribute attribute = ((XElement)node).Attribute(attrName);
			// An empty attribute value is treated the same as a missing one.
			if (attribute == null || String.IsNullOrEmpty(attribute.Value))
			{			
				return null;
			}
			return attribute.Value;
		}
		/// <summary>
		/// 获取属性
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attrName"></param>
		/// <returns></returns>
		protected string GetAttribute(XNode node, string attrName)
		{
			XAttribute attribute = ((XElement)node).Attribute(attrName);
			if (attribute == null || String.IsNullOrEmpty(attribute.Value))
			{
				// The exception carries this node and the attribute name, so the error can point
				// at the source element.
				ThrowException(XSqlError.UnfoundAttribute, attrName);
			}
			return attribute.Value;
		}

		public override string ToString()
		{
			return _Xml ?? base.ToString();
		}
		public abstract string Compile(XSqlParameterCollection parameters);


		internal static readonly char[] XmlEscapes = { '>', '<', '"', '&' };
	}
	internal abstract class XSqlNameNodeBase : XSqlNodeBase, IXSqlName
	{
		string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		protected override void Load(XNode node)
		{
			_Name = GetAttribute(node, "name");
		}
	}

	internal class XSqlParameterNode : XSqlNameNodeBase, IXSqlParameterNode
	{
		public const string NodeName = "parameter";
		string _To;
		public string To
		{
			get { return _To; }
			set { _To = value; }
		}
		/// <summary>
		/// Input is the default, and CreateXObject omits the attribute for it.
		/// </summary>
		ParameterDirection _Direction = ParameterDirection.Input;
		public ParameterDirection Direction
		{
			get { return _Direction; }
			set { _Direction = value; }
		}
		bool _Required;
		public bool Required
		{
			get { return _Required; }
			set { _Required = value; }
		}

		public override XSqlType Type
		{
			get { return XSqlType.Parameter; }
		}
		public override XObject CreateXObject()
		{
			var x = new XElement(NodeName);
			x.SetAttributeValue("name", Name);
			x.SetAttributeValue("to", _To);
			if (_Required)
				x.SetAttributeValue("required", "true");
			if (_Direction != ParameterDirection.Input)
				x.SetAttributeValue("direction", (int)_Direction);
			return x;
		}

		protected override void Load(XNode node)
		{
			base.Load(node);
			_To = TryGetAttribute(node, "to");

			var v = TryGetAttribute(node, "direction");
			if (v != null)
			{
				v = v.Trim();
				switch (v)
				{
					case "2":case "Output":case "output":
						_Direction = ParameterDirection.Output;
						break;
					case "3": case "inputoutput": case "inputOutput": case "InputOutput":
						_Direction = ParameterDirection.InputOutput;
						break;
					case "6": case "returnvalue": case "returnValue": case "ReturnValue":
						_Direction = ParameterDirection.ReturnValue;
						break;
					// An unrecognized direction text leaves the default Input unchanged.
					default:
						break;
				}
			}
			v = TryGetAttribute(node, "required");
			// Only "true", "True" and "1" set Required; any other value leaves it false.
			if (v == "true" || v == "True" || v == "1")
				_Required = true;
		}

		/// <summary>
		/// Looks up the parameter by the bind item's name. If it is missing, a non-input parameter
		/// is created with a null value, a required input one raises NoExists, and an optional
		/// input one is skipped. Otherwise the direction and binding conversion are applied.
		/// </summary>
		public void InnerCompile(XSqlParameterCollection parameters)
		{
			var bind = new XSql.XSqlBindItem(Name);

			var name = bind.Name;
			var p = parameters[name];
			if (p == null)
			{
				if (_Direction != ParameterDirection.Input)
				{
					p = new ExecuteParameter(name, null);
					parameters.Add(p);
				}
				else if (_Required)
				{
					ThrowException(XSqlError.NoExists, name);
					return;
				}
				else
					return;
			}
			p.Direction = _Direction;
			bind.ConvertParameter(p);
			if (!String.IsNullOrEmpty(_To))
			{
				// The collection is keyed by name, so a rename needs a remove and a re-add under
				// the To name.
				parameters.Remove(p);
				p.Name = _To;
				parameters.Add(p);
			}
		}
		public override string Compile(Garberex.Data.XSqlParameterCollection parameters)
		{
			// A declaration produces no SQL text; its effect comes from InnerCompile.
			return null;
		}
	}
}
