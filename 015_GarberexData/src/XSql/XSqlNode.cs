/*
 * Represents a named SQL statement. Compiling it joins its children's text, and CreateCommand
 * turns that text plus the call's parameters into an ExecuteCommand. The 'cache' attribute sets
 * whether commands are rebuilt on each call, kept per parameter key, or built only once. A cached
 * command is cloned and then given the current parameter values, so the cached instance itself is
 * not handed out. The 'ignores' list names parameters, compared without regard to case, that are
 * left out of built commands.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlNode : XSqlNameNodeBase, IXSqlNode
    {        
        public const string NodeName = "xsql";
        protected XSqlCacheMode _CacheMode = XSqlCacheMode.None;
        
        public override XSqlType Type { get { return XSqlType.XSql; } }

        public XSqlCacheMode CacheMode { get { return _CacheMode; } set { _CacheMode = value; } }
        
        private string _Ignores;
        private string[] _ignoreArray;
        public string Ignores
        {
            get
            {
                return _Ignores;
            }
            set
            {
                _Ignores = value;
                // Example: "a,b" gives ["a", "b"]. Entries are not trimmed, so "a, b" keeps " b".
                if (_Ignores != null) _ignoreArray = _Ignores.Split(',');
            }
        }

        /// <summary>
        /// Commands are keyed by the int from XSqlCacheHelper in the values and names modes, and
        /// access is guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<int, ExecuteCommand> Cacher = new Dictionary<int, ExecuteCommand>();
        /// <summary>
        /// Holds the single command that forever mode builds once and then reuses.
        /// </summary>
        private ExecuteCommand CacheCommand;

        /// <summary>
        /// With Multiline, ^ matches at every line start, so each whitespace-only line is removed.
        /// For example, "select\n  \n from t" becomes "select\n from t", and text lines keep their
        /// indentation.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex TrimRegex = new System.Text.RegularExpressions.Regex(@"^[\s \r\n\t]*\n", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);

        public override XObject CreateXObject()
        {
            return CreateXObject(NodeName);
        }

        protected virtual XObject CreateXObject(string nodeName)
        {
            XElement x = new XElement(nodeName);
            x.SetAttributeValue("name", Name);
            x.SetAttributeValue("ignores", _Ignores);
            switch (_CacheMode)
            {
                case XSqlCacheMode.Values: x.SetAttributeValue("cache", "values"); break;
                case XSqlCacheMode.Names: x.SetAttributeValue("cache", "names"); break;
                // Forever is not written for procedures, whose constructor already sets it, and
                // None is not written for plain statements, whose field already starts at None.
                case XSqlCacheMode.Forever:
                    if (Type != XSqlType.Procedure)
                        x.SetAttributeValue("cache", "forever");
                    break;
                case XSqlCacheMode.None:
                    if (Type != XSqlType.XSql)
                        x.SetAttributeValue("cache", "none");
                    break;
            }

            CreateXChildren(x);
            return x;
        }

        protected override void Load(XNode node)
        {
            base.Load(node);
            
            Ignores = TryGetAttribute(node, "ignores");
            
            var s = TryGetAttribute(node, "cache");
            if (s != null) switch (s)
            {
                case "values": _CacheMode = XSqlCacheMode.Values; break;
                case "names": _CacheMode = XSqlCacheMode.Names; break;
                // Forever and none return early, so no new per-key cache dictionary is created; the
                // command cache is only used for values and names.
                case "forever": _CacheMode = XSqlCacheMode.Forever; return;
                case "none": _CacheMode = XSqlCacheMode.None; return;
            }
            Cacher = new Dictionary<int, ExecuteCommand>();
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            return Children.Compile(parameters);
        }

        public ExecuteCommand CreateCommand(XSqlParameterCollection parameters)
        {
            int key = 0;
            ExecuteCommand command = null;
            switch (_CacheMode)
            {
                // Values and names modes go on to the keyed lookup below, and forever mode uses
                // the single stored command. Any other mode returns a freshly built command
                // without caching or cloning it.
                case XSqlCacheMode.Values: key = XSqlCacheHelper.GetValuesKey(parameters); break;
                case XSqlCacheMode.Names: key = XSqlCacheHelper.GetNamesKey(parameters); break;
                case XSqlCacheMode.Forever:
                    // Double-checked lock: the first caller builds the command from its own
                    // parameters, and every later call reuses that command text.
                    if (CacheCommand == null) lock (this) if (CacheCommand == null) CacheCommand = InnerCreateCommand(parameters);
                    command = CacheCommand;
                    break;
                default: return InnerCreateCommand(parameters);
            }
            
            if (_CacheMode != XSqlCacheMode.Forever)
            {
                lock (Cacher)
                {
                    // The lookup and the insert happen under one lock, so concurrent callers with
                    // the same key store only one command.
                    if (!Cacher.TryGetValue(key, out command))
                    {
                        command = InnerCreateCommand(parameters);
                        Cacher.Add(key, command);
                    }
                }
            }
            
            // The clone receives this call's values. Names mode keys by parameter names only, so
            // values must be refreshed every time a cached command is reused.
            command = command.Clone() as ExecuteCommand;

            string prefix = Document.Engine.ParameterPrefixWithCollection;
            
            // Each parameter is matched by its prefixed name: with prefix P, parameter id sets
            // command parameter Pid. Names the command lacks, such as ignored ones, are skipped.
            foreach (var item in parameters)
            {
                var param = command.Parameters[prefix + item.Name];
                if (param != null)
                    param.Value = item.Value;
            }
            return command;
        }

        private ExecuteParameterCollection CreateParameters(XSqlParameterCollection parameters)
        {
            ExecuteParameterCollection col = new ExecuteParameterCollection();
            string prefix = Document.Engine.ParameterPrefixWithCollection;
            foreach (var item in parameters)
            {
                // Invalid and ignored items are left out and the command gets prefixed copies, so
                // the caller's collection stays as it was and can serve another query.
                if (!item.IsValid || _ignoreArray != null && Array.Exists(_ignoreArray, key => StringComparer.CurrentCultureIgnoreCase.Equals(key, item.Name))) continue;
                var copy = (ExecuteParameter)item.Clone();
                // Names that already start with the prefix are not prefixed a second time.
                if (!copy.Name.StartsWith(prefix)) copy.Name = prefix + copy.Name;
                col.Add(copy);
            }
            return col;
        }

        protected virtual ExecuteCommand InnerCreateCommand(XSqlParameterCollection parameters)
        {
            string commandText = Compile(parameters);
            // A null compile result, for example when every child yields null, raises
            // InvalidResult instead of producing an empty command.
            if (commandText == null) throw new XSqlException(this, XSqlError.InvalidResult, Name);
            // Trailing whitespace is trimmed first, and then whitespace-only lines are removed.
            commandText = TrimRegex.Replace(commandText.TrimEnd(), string.Empty);
            return new ExecuteCommand(commandText, CreateParameters(parameters));
        }
    }
}
