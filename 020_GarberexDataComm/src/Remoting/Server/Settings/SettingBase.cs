/*
 * Shared base for application, host and service settings. It holds the XML attribute and element
 * names, the Name and ReturnsError values, and the CreateException hook that each subclass
 * overrides to tag errors with its place in the hierarchy. Initialization reads Name and an
 * inherited ReturnsError, and it may run only once per object.
 */
using System;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public abstract class SettingBase
    {
        internal const string NameAttribute = "Name";
        internal const string VersionAttribute = "Version";
        internal const string ReturnsErrorAttribute = "ReturnsError";
        internal const string InstanceModeAttribute = "InstanceMode";

        internal const string PortAttribute = "Port";
        internal const string SessionExpirationAttribute = "SessionExpiration";
        internal const string MaxConnectionCountAttribute = "MaxConnectionCount";
        internal const string MaxReceiveBufferSizeAttribute = "MaxReceiveBufferSize";
        internal const string ListenBacklogAttribute = "ListenBacklog";

        internal const string TypeAttribute = "Type";
        internal const string ContractAttribute = "Contract";

        internal const string AddressAttribute = "Address";

        internal const string ApplicationElement = "Application";
        internal const string HostElement = "Host";
        internal const string ServiceElement = "Service";

        private string _Name;

        internal abstract SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue);

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            internal set { _Name = value; }
        }

        /// <summary>
        /// Defaults to true when no element up the XML tree sets ReturnsError.
        /// </summary>
        private bool _ReturnsError = true;
        /// <summary>
        /// 是否返回错误异常
        /// </summary>
        public bool ReturnsError
        {
            get { return _ReturnsError; }
            internal set { _ReturnsError = value; }
        }

        /// <summary>
        /// The shorter overloads pass null for the missing property name and value.
        /// </summary>
        internal SettingException CreateException(ServerErrorCode errorCode, string propertyName)
        {
            return CreateException(errorCode, propertyName, null);
        }

        internal SettingException CreateException(ServerErrorCode errorCode)
        {
            return CreateException(errorCode, null, null);
        }

        internal string GetParentValue(XmlNode node, string name)
        {
            // Walks up through the ancestors until one carries a non-empty value, ending with null
            // at the top. A Service without ReturnsError therefore takes its Host's value, or else
            // its Application's.
            if (node == null) return null;
            string value = node.TryGetAttribute(name);

            if (string.IsNullOrEmpty(value)) return GetParentValue(node.ParentNode, name);
            return value;
        }

        internal virtual void Initialization(XmlElement element)
        {
            // A Name already present, from an earlier Initialization or from AddHost or
            // AddService, makes another initialization throw SettingInitialized.
            if (_Name != null)
            {
                throw CreateException(ServerErrorCode.SettingInitialized);
            }

            string value = element.TryGetAttribute(NameAttribute);
            if (string.IsNullOrEmpty(value)) throw CreateException(ServerErrorCode.EmptyAttribute, NameAttribute);
            _Name = value;

            value = GetParentValue(element, ReturnsErrorAttribute);
            if (!string.IsNullOrEmpty(value))
            {
                // Only "true", in any case, gives true; any other non-empty text, such as "yes" or
                // "1", gives false.
                _ReturnsError = value.ToLower() == "true";
            }
        }
    }
}
