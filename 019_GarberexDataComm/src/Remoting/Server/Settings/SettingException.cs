/*
 * A configuration error that carries an error code, the offending property name and value, and the
 * application, host and service it came from. Its Message comes from a per-culture table of texts,
 * loaded once when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class SettingException : Exception
    {
        private const String FullMessageFormat = "[ErrorCode]: {0}\r\n[Application]: {1}\r\n[Host]: {2}\r\n[ServiceSetting]: {3}\r\n[PropertyName]: {4}\r\n[PropertyValue]: {5}";

        internal ApplicationSetting _Application;
        internal HostSetting _Host;
        internal ServiceSetting _Service;
        private ServerErrorCode _ErrorCode;
        private String _PropertyName;
        private String _PropertyValue;

        private static readonly Dictionary<ServerErrorCode, String> ErrorCodeInfos;

        public ApplicationSetting Application
        {
            get { return _Application; }
        }

        public HostSetting Host
        {
            get { return _Host; }
        }

        public ServiceSetting Service
        {
            get { return _Service; }
        }

        public ServerErrorCode ErrorCode
        {
            get { return _ErrorCode; }
        }

        public String PropertyName
        {
            get { return _PropertyName; }
        }

        public String PropertyValue
        {
            get { return _PropertyValue; }
        }

        /// <summary>
        /// Missing context prints as NULL and a missing property as NONE. An application-level
        /// error with no property therefore shows Host and ServiceSetting as NULL and both property
        /// fields as NONE.
        /// </summary>
        public String FullMessage
        {
            get
            {
                return String.Format(FullMessageFormat
                    , _ErrorCode
                    , _Application == null ? "NULL" : _Application.Name
                    , _Host == null ? "NULL" : _Host.Name
                    , _Service == null ? "NULL" : _Service.Name
                    , _PropertyName ?? "NONE"
                    , _PropertyValue ?? "NONE"
                );
            }
        }

        internal SettingException() { }
        internal SettingException(ServerErrorCode errorCode) : this(errorCode, null, null) { }
        internal SettingException(ServerErrorCode errorCode, String propertyName) : this(errorCode, propertyName, null) { }
        /// <summary>
        /// The message text is looked up by code, so a code absent from the loaded table makes this
        /// constructor throw KeyNotFoundException.
        /// </summary>
        internal SettingException(ServerErrorCode errorCode, String propertyName, String propertyValue)
            : base(ErrorCodeInfos[errorCode])
        {
            _ErrorCode = errorCode;
            _PropertyName = propertyName;
            _PropertyValue = propertyValue;
        }

        /// <summary>
        /// Climbs to the ancestor just below the invariant culture: "en-US" gives "en", and a
        /// neutral culture such as "fr" returns itself.
        /// </summary>
        private static String GetCultureOwnerName(CultureInfo culture)
        {
            if (String.IsNullOrEmpty(culture.Parent.Name))
            {
                return culture.Name;
            }
            return GetCultureOwnerName(culture.Parent);
        }

        static SettingException()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The culture of whichever thread first touches the type decides the table for the
            // whole process.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            String cultureName = GetCultureOwnerName(culture);
            Boolean isLoad = false;
            String filePath;
            // For any culture other than zh-Hans, a file named like "SettingException.en.xml" is
            // looked for relative to the current directory. Otherwise, or if that file is absent,
            // the embedded SettingException.xml resource is used.
            if (cultureName != "zh-Hans")
            {
                filePath = "SettingException." + cultureName + ".xml";
                if (File.Exists(filePath))
                {
                    doc.Load(filePath);
                    isLoad = true;
                }
            }
            
            if(!isLoad)
            {
                Stream xml = typeof(SettingException).Assembly.GetManifestResourceStream(typeof(SettingException).Namespace + ".SettingException.xml");
                doc.Load(xml);
            }

            XmlNodeList errorInfoNodes = doc.DocumentElement.SelectNodes("Error");
            ErrorCodeInfos = new Dictionary<ServerErrorCode, string>(errorInfoNodes.Count);
            String codeValue, text;
            foreach (XmlElement errorInfoNode in errorInfoNodes)
            {
                codeValue = errorInfoNode.GetAttribute("Code");
                text = errorInfoNode.InnerText;
                // Each Error element's Code attribute must name a ServerErrorCode, or this throws;
                // a repeated code also throws. A failure in this static constructor surfaces as
                // TypeInitializationException on any later use.
                ErrorCodeInfos.Add((ServerErrorCode)Enum.Parse(typeof(ServerErrorCode), codeValue), text);
            }
        }

        /// <summary>
        /// Puts the context summary ahead of the standard exception text and stack trace.
        /// </summary>
        public override String ToString()
        {
            String exceptionDescription = base.ToString();
            return this.FullMessage + "\r\n" + exceptionDescription;
        }
    }
}
