/*
 * Trim element that compiles its children and, when they produce non-blank SQL, emits its prefix,
 * one space and the child text after TrimText. Its prefix is saved to and loaded from a prefix
 * attribute.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql {
    internal class XSqlTrimNode : XSqlTrimNodeBase, IXSqlTrimNode {
        public const string NodeName = "trim";

        string _Prefix;

        public override XSqlType Type {
            get { return XSqlType.Trim; }
        }

        #region Property
        /// <summary>
        /// 前方に出現する予約語(先頭の空白はトリムされるため、末尾を意識して記入する)
        /// </summary>
        public string Prefix {
            get {
                return _Prefix;
            }
            set {
                _Prefix = value;
            }
        }
        #endregion
        #region Io
        public override System.Xml.Linq.XObject CreateXObject() {
            var node = new XElement(NodeName);
            node.SetAttributeValue("prefix", _Prefix);
            // The Trim value is written under an attribute named trim, the same string as the
            // element name.
            node.SetAttributeValue(NodeName, Trim);
            CreateXChildren(node);
            return node;
        }
        protected override void Load(System.Xml.Linq.XNode node) {
            base.Load(node);
            _Prefix = TryGetAttribute(node, "prefix");
        }
        #endregion
        #region Compile
        public override string Compile(XSqlParameterCollection parameters) {
            string text = Children.Compile(parameters);
            // Blank child output yields null, so when every child compiles to empty, neither the
            // prefix nor the space is emitted.
            if (string.IsNullOrWhiteSpace(text)) return null;
            //先頭の空白文字を除去して、自ら当たり障りのないprifixを付け、字句解析時の空白文字を意識しないような作話を行います。
            text = TrimText(text);
            // If TrimText returns a = 1 and the prefix is WHERE, the result is "WHERE a = 1"; a
            // null prefix leaves a leading space.
            return _Prefix + " " + text;
        }
        #endregion
    }
}
