/*
 * Turns SQL text with #{...} placeholders into the final command text: bound placeholders become
 * engine parameters whose values are converted to the declared type in the collection, and unbound
 * ones are replaced by the current parameter values as text. The rewritten text and the
 * placeholder lists are kept and reused unless a loop redirection is active, in which case they
 * are rebuilt on every call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Garberex.Data.XSql
{
    internal class XSqlTextNode : XSqlNodeBase, IXSqlTextNode
    {
        private string _Text;
        private MatchCollection _textMatches;
        private List<XSqlBindItem> _bindList;
        private List<string> _nonBindList;
        private string _compiledText;

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                _textMatches = null;
            }
        }

        public override XSqlType Type
        {
            get { return XSqlType.Text; }
        }

        protected override void Load(System.Xml.XmlNode node)
        {
            _Text = node.InnerText;

            // Text without any placeholder is flagged so Compile returns it unchanged and no lists
            // are ever built.
            _textMatches = BindRegex.Matches(_Text);
            if (_textMatches.Count > 0)
            {
                _bindList = new List<XSqlBindItem>(_textMatches.Count);
            }
            else
            {
                _onceCompiled = true;
            }
        }

        /// <summary>
        /// Matches #{ followed by at least one character other than } and then the closing brace;
        /// #{} does not match.
        /// </summary>
        private static readonly Regex BindRegex = new Regex("#{[^}]+}", RegexOptions.Compiled);

        private bool _onceCompiled = false;
        private string CompileText(XSqlParameterCollection parameters)
        {
            StringBuilder builder = new StringBuilder();
            Match preMatch = null;
            int preIndex;
            foreach (Match match in _textMatches)
            {
                #region 绑定变量替换
                if (preMatch == null)
                {
                    // Literal text before the first placeholder, and then between consecutive
                    // ones, is copied as is.
                    builder.Append(_Text.Substring(0, match.Index));
                }
                else
                {
                    preIndex = preMatch.Index + preMatch.Length;
                    builder.Append(_Text.Substring(preIndex, match.Index - preIndex));
                }

                XSqlBindItem item = parameters.CreateBindItem(match.Value);
                if (item.IsBind)
                {
                    builder.Append(Document.Engine.ParameterPrefixWithText);
                    builder.Append(item.Name);
                    _bindList.Add(item);
                }
                else
                {
                    if (_nonBindList == null)
                        _nonBindList = new List<string>();
                    // Unbound placeholders become composite format items numbered in order, {0},
                    // {1}, filled by string.Format later.
                    builder.Append("{");
                    builder.Append(_nonBindList.Count);
                    builder.Append("}");
                    _nonBindList.Add(item.Name);
                }
                preMatch = match;
                #endregion
            }
            if (preMatch != null)
            {
                preIndex = preMatch.Index + preMatch.Length;
                builder.Append(_Text.Substring(preIndex));
            }
            return builder.ToString();
        }

        private void ConvertBindValues(XSqlParameterCollection parameters)
        {
            if (_bindList != null)
            {
                foreach (XSqlBindItem item in _bindList)
                {
                    item.ConvertParameter(parameters);
                }
            }
        }

        private string CompileText(bool cache, XSqlParameterCollection parameters)
        {
            if (cache)
            {
                if (_compiledText == null)
                {
                    lock (this)
                    {
                        if (_compiledText == null)
                            _compiledText = CompileText(parameters);
                    }
                }
            }
            lock (this)
            {
                // Without redirections the rewrite happens once and is reused; under a loop
                // redirection the bound names differ per element, so the lists are cleared and the
                // text rebuilt each time.
                if (!cache)
                {
                    if (_bindList != null)
                        _bindList.Clear();
                    _nonBindList = null;
                    _compiledText = CompileText(parameters);
                }
                // Conversion runs on every call, even with cached text, because parameter values
                // can change between calls.
                ConvertBindValues(parameters);
                if (_nonBindList == null)
                    return _compiledText;
                object[] values = new object[_nonBindList.Count];
                for (int i = 0; i < _nonBindList.Count; i++)
                {
                    values[i] = parameters.GetValue(_nonBindList[i]);
                }
                // For where id = #{id,int} and t = #{tbl,nonBind}, the text holds the engine
                // prefix followed by id, then and t = {0}, and {0} receives tbl's current value;
                // once unbound items exist, any other braces in the text are also read by
                // string.Format.
                return string.Format(_compiledText, values);
            }
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            if (_onceCompiled)
                return _Text;

            return CompileText(!parameters.IsDynamicBind, parameters);
        }
    }
}
