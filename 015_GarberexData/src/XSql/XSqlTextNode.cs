/*
 * Turns the literal text of an XSql text node into SQL by replacing each #{...} placeholder. A
 * placeholder becomes either an engine-prefixed parameter name or a string.Format slot that is
 * filled from the current parameter values. Placeholders are found once, when the text is loaded
 * or assigned, and text without any is returned unchanged. Otherwise CompileText(parameters)
 * builds a template that can be cached across calls, while bind items are converted and
 * non-binding values are formatted on every call. All of this runs under a lock on the node
 * because the lists and the cached template are shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Garberex.Data.XSql {
    internal class XSqlTextNode : XSqlNodeBase, IXSqlTextNode {
        /// <summary>
        /// バインドパターン　#{name}をマッチさせます
        /// </summary>
        static readonly Regex BindRegex = new Regex("#{[^}]+}", RegexOptions.Compiled);
        string _Text;
        /// <summary>
        /// True when the text has no placeholders, so Compile returns _Text as it is.
        /// </summary>
        bool _onceCompiled = false;
        MatchCollection _textMatches = null;
        List<XSqlBindItem> _bindList;
        List<string> _nonBindList;
        string _compiledText;

        #region IXSql Member
        public string Text {
            get {
                return _Text;
            }
            // Assigning text rescans for placeholders and discards the cached template and lists,
            // so the next Compile rebuilds from the new text.
            set {
                _Text = value;
                _textMatches = BindRegex.Matches(_Text ?? string.Empty);
                _compiledText = null;
                _nonBindList = null;
                _onceCompiled = _textMatches.Count == 0;
                _bindList = _onceCompiled ? null : new List<XSqlBindItem>(_textMatches.Count);
            }
        }

        public override XSqlType Type {
            get { return XSqlType.Text; }
        }
        
        /// <summary>
        /// Text containing any XmlEscapes character is written as a CDATA section so it round-trips
        /// without escaping; null text becomes an empty text node.
        /// </summary>
        public override System.Xml.Linq.XObject CreateXObject() {
            if (_Text != null) {
                if (_Text.IndexOfAny(XmlEscapes) > -1) {
                    return new XCData(_Text);
                }
                return new XText(_Text);
            }
            return new XText(string.Empty);
        }
        #endregion

        #region Load
        /// <summary>
        /// The node must be an XText, which includes CDATA since XCData derives from XText; the
        /// bind list is allocated only when placeholders exist, matching the _onceCompiled
        /// shortcut.
        /// </summary>
        protected override void Load(XNode node) {
            var t = node as XText;
            _Text = t.Value;
            _textMatches = BindRegex.Matches(_Text);
            if (_textMatches.Count > 0) {
                _bindList = new List<XSqlBindItem>(_textMatches.Count);
            } else {
                _onceCompiled = true;
            }
        }
        #endregion

        #region Compile
        //値を用いずにテキスト文を#{}による置き換え処理（パフォーマンス向上とメモリ消費量の向上のためにキャッシュします）
        string CompileText(XSqlParameterCollection parameters) {
            var builder = new StringBuilder();
            Match pm = null;
            // Copies the literal text before each match: from the start for the first match,
            // otherwise from the end of the previous match.
            foreach (Match m in _textMatches) {
                if (pm == null) {
                    builder.Append(_Text.Substring(0, m.Index));
                } else {
                    int pi = pm.Index + pm.Length;
                    builder.Append(_Text.Substring(pi, m.Index - pi));
                }
                // A binding placeholder becomes the engine's parameter prefix plus the item name
                // and is kept for value conversion. Any other placeholder becomes a {n} slot,
                // where n is the name's position in _nonBindList. For example, one binding and one
                // non-binding placeholder yield text, prefix plus name, more text, then {0}.
                var bindItem = parameters.CreateBindItem(m.Value);
                if (bindItem.IsBind) {
                    builder.Append(Document.Engine.ParameterPrefixWithText);
                    builder.Append(bindItem.Name);
                    _bindList.Add(bindItem); //後で値を参照させるためにバインドされた値ノードを保持する
                } else {
                    if (_nonBindList == null) _nonBindList = new List<string>();
                    builder.Append("{");
                    builder.Append(_nonBindList.Count); //string.Format用のインデックスをつける
                    builder.Append("}");
                    _nonBindList.Add(bindItem.Name);
                }
                pm = m;
            }
            // Appends the text that follows the last placeholder.
            if (pm != null) {
                int pi = pm.Index + pm.Length;
                builder.Append(_Text.Substring(pi));
            }

            return builder.ToString();
        }
        //テキスト中にバインド変数を含んでいたら真偽値の処理を行なう
        void ConvertBindValues(XSqlParameterCollection parameters) {
            if (_bindList != null) {
                foreach (var bind in _bindList) {
                    bind.ConvertParameter(parameters);
                }
            }
        }
        string CompileText(bool cache, XSqlParameterCollection parameters) {
            bool compiled = false;
            // When caching, the unlocked null check is repeated under the lock before deciding
            // whether the template must be rebuilt.
            if (cache) {
                if (_compiledText != null) {
                    compiled = true;
                } else {
                    lock (this) {
                        compiled = _compiledText != null; //DoubleCheckLooking.
                    }
                }
            }
            // A rebuild first clears the recorded bind items and non-bind names, since CompileText
            // appends to them; with caching off, this happens on every call.
            lock (this) {
                if (!compiled) {
                    _bindList.Clear();
                    _nonBindList = null;
                    _compiledText = CompileText(parameters);
                }
                // Bind items are converted on every call, even when the template is reused, so
                // they reflect the current parameters.
                ConvertBindValues(parameters);
                if (_nonBindList == null) return _compiledText;

                // Non-binding values are looked up on every call and substituted into the {n}
                // slots in the order their names were recorded.
                object[] args = new object[_nonBindList.Count];
                for (int i = 0; i < _nonBindList.Count; i++) {
                    args[i] = parameters.GetValue(_nonBindList[i]);
                }

                return string.Format(_compiledText, args);
            }
        }

        public override string Compile(XSqlParameterCollection parameters) {
            if (_onceCompiled) return _Text;
            return CompileText(!parameters.IsDynamicBind, parameters);
        }

        #endregion
    }
}
