/*
 * Reports invalid remoting settings with an error code, the offending property name and value, and
 * the application, host and service it arose in. The message text comes from a static table keyed
 * by ServerErrorCode. That table is loaded once, from an XML file chosen by the current culture or
 * from an embedded resource. FullMessage combines all these fields, and ToString puts it before
 * the standard exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    /// <summary>
    /// 远程服务异常
    /// </summary>
    public class SettingException : Exception
    {
        internal ApplicationSetting _Application;
        internal HostSetting _Host;
        internal ServiceSetting _Service;
        private ServerErrorCode _ErrorCode;
        private string _PropertyName;
        private string _PropertyValue;
        private const string FullMessageFormat =
@"[ErrorCode]: {0}
[Application]: {1}
[Host]: {2}
[ServiceSetting]: {3}
[PropertyName]: {4}
[PropertyValue]: {5}";

        /// <summary>
        /// 应用程序设置堆栈
        /// </summary>
        public ApplicationSetting Application { get { return _Application; } }

        /// <summary>
        /// 所属主机
        /// </summary>
        public HostSetting Host { get { return _Host; } }

        /// <summary>
        /// 所属远程服务设置
        /// </summary>
        public ServiceSetting Service { get { return _Service; } }

        /// <summary>
        /// 错误码
        /// </summary>
        public ServerErrorCode ErrorCode { get { return _ErrorCode; } }

        public string PropertyName { get { return _PropertyName; } }

        public string PropertyValue { get { return _PropertyValue; } }

        /// <summary>
        /// 全面完整的错误，包含错误码、表现、内部错误堆栈
        /// </summary>
        public string FullMessage
        {
            get
            {
                // Missing links print as "NULL" and missing property data as "NONE".
                return string.Format(FullMessageFormat, _ErrorCode, _Application == null ? "NULL" : _Application.Name, _Host == null ? "NULL" : _Host.Name, _Service == null ? "NULL" : _Service.Name, _PropertyName ?? "NONE", _PropertyValue ?? "NONE");
            }
        }

        /// <summary>
        /// Leaves the message at the base default and the error code at its default value.
        /// </summary>
        internal SettingException()
            : base()
        { }

        internal SettingException(ServerErrorCode errorCode)
            : this(errorCode, null, null)
        { }

        internal SettingException(ServerErrorCode errorCode, string propertyName)
            : this(errorCode, propertyName, null)
        { }

        /// <summary>
        /// Looks the message up in ErrorCodeInfos, so a code with no entry in the loaded table
        /// throws KeyNotFoundException here.
        /// </summary>
        internal SettingException(ServerErrorCode errorCode, string propertyName, string propertyValue)
            : base(ErrorCodeInfos[errorCode])
        {
            _ErrorCode = errorCode;
            _PropertyName = propertyName;
            _PropertyValue = propertyValue;
        }

        private static readonly Dictionary<ServerErrorCode, string> ErrorCodeInfos;

        /// <summary>
        /// Climbs to the culture just below the invariant one; for "en-US" the parent is "en",
        /// whose parent has an empty name, so it returns "en".
        /// </summary>
        private static string GetCultureOwnerName(System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(culture.Parent.Name)) return culture.Name;
            return GetCultureOwnerName(culture.Parent);
        }

        static SettingException()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            var name = GetCultureOwnerName(cultureInfo);
            var isLoad = false;
            // For cultures other than zh-Hans, a file named like "SettingException.en.xml" is
            // looked for by relative path, so it resolves against the current directory. If that
            // file is absent, the embedded resource is used.
            if (name != "zh-Hans")
            {
                name = "SettingException." + name + ".xml";
                if (System.IO.File.Exists(name))
                {
                    doc.Load(name);
                    isLoad = true;
                }
            }

            if (!isLoad)
            {
                var stream = typeof(SettingException).Assembly.GetManifestResourceStream("Garberex.DataComm.Remoting.Server.Settings.SettingException.xml");
                doc.Load(stream);
            }

            // Each Error child of the root supplies one entry: its Code attribute, parsed as a
            // ServerErrorCode name or number, and its inner text as the message. A duplicate or
            // unknown code throws, and because this is a static constructor the type then fails to
            // initialize.
            var nodeList = doc.DocumentElement.SelectNodes("Error");
            ErrorCodeInfos = new Dictionary<ServerErrorCode, string>(nodeList.Count);
            string text;
            string code;
            foreach (XmlElement node in nodeList)
            {
                code = node.GetAttribute("Code");
                text = node.InnerText;
                ErrorCodeInfos.Add((ServerErrorCode)Enum.Parse(typeof(ServerErrorCode), code), text);
            }
        }

        public override string ToString()
        {
            // The base text adds the exception type, message and stack trace after the settings
            // summary.
            string baseToString = base.ToString();
            return this.FullMessage + "\r\n" + baseToString;
        }
    }
}
