/*
 * Shared base for the application, host and service settings. It holds the XML attribute and
 * element names, the Name and ReturnsError that every level has, and the CreateException overloads
 * that fill missing property details with null. Each subclass supplies the three-argument
 * CreateException to attach its own context.
 */
using System;
using System.Xml;
using Garberex.Utils;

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

        private String _Name;
        private Boolean _ReturnsError = true;

        internal abstract SettingException CreateException(ServerErrorCode errorCode, String propertyName, String propertyValue);

        public String Name
        {
            get { return _Name; }
            internal set { _Name = value; }
        }

        public Boolean ReturnsError
        {
            get { return _ReturnsError; }
            internal set { _ReturnsError = value; }
        }

        internal SettingException CreateException(ServerErrorCode errorCode, String propertyName)
        {
            return CreateException(errorCode, propertyName, null);
        }

        internal SettingException CreateException(ServerErrorCode errorCode)
        {
            return CreateException(errorCode, null, null);
        }

        internal String GetParentValue(XmlNode node, String name)
        {
            // Walks up the XML ancestors until one has a non-empty attribute of that name,
            // returning null past the root. A Service without ReturnsError therefore inherits its
            // Host's value, and failing that its Application's.
            if (node == null) { return null; }
            String result = node.TryGetAttribute(name);
            if (String.IsNullOrEmpty(result))
            {
                return GetParentValue(node.ParentNode, name);
            }
            return result;
        }

        internal virtual void Initialization(XmlElement element)
        {
            // A setting can be initialized only once. If Name is already set, whether by an
            // earlier call or by AddHost or AddService, this raises SettingInitialized.
            if (_Name != null) { throw CreateException(ServerErrorCode.SettingInitialized); }
            String value = element.TryGetAttribute(NameAttribute);
            if (String.IsNullOrEmpty(value)) { throw CreateException(ServerErrorCode.EmptyAttribute, NameAttribute); }
            _Name = value;
            value = GetParentValue(element, ReturnsErrorAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                // Only "true", in any letter case, counts as true, so "False" or "yes" give false.
                // With no value anywhere up the tree, the default of true stays.
                _ReturnsError = value.ToLower() == "true";
            }
        }
    }
}
