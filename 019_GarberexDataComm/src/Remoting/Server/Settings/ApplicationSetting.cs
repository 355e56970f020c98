/*
 * Holds the application-level configuration node and its hosts, keyed by name without regard to
 * case. Hosts come either from Initialization, which builds one HostSetting per Host child
 * element, or from AddHost at run time. Each host gets a back-reference to this object so that
 * errors it raises carry the application. Enumerating the object yields the host settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class ApplicationSetting : SettingBase, IEnumerable<HostSetting>
    {
        private Dictionary<String, HostSetting> _Hosts;

        /// <summary>
        /// Returns null for an unknown name. Like Count and enumeration, it needs _Hosts to have
        /// been created first by Initialization or AddHost.
        /// </summary>
        public HostSetting this[string hostName]
        {
            get
            {
                HostSetting host;
                if (_Hosts.TryGetValue(hostName, out host)) { return host; }
                return null;
            }
        }

        public IEnumerable<HostSetting> Hosts
        {
            get
            {
                if (_Hosts == null) { return new List<HostSetting>(0); }
                return _Hosts.Values;
            }
        }

        public int Count
        {
            get { return _Hosts.Count; }
        }

        public HostSetting AddHost(string hostName, int port)
        {
            return AddHost(hostName, port, this.ReturnsError);
        }

        public HostSetting AddHost(string hostName, int port, Boolean returnsError)
        {
            // The ThorwEceptionWithIsOpen call and the empty and duplicate name checks all run
            // before the dictionary is changed, so a failed call adds nothing. Names compare
            // without case, so adding "Main" after "main" is rejected.
            RemotingApplication.ThorwEceptionWithIsOpen();
            if (_Hosts == null) { _Hosts = new Dictionary<string, HostSetting>(StringComparer.OrdinalIgnoreCase); }
            if (String.IsNullOrEmpty(hostName)) { throw new ArgumentException("添加的主机名称不能为空！"); }
            if (_Hosts.ContainsKey(hostName)) { throw new ArgumentException("添加的主机名称“" + hostName + "”已存在。"); }

            HostSetting result = new HostSetting();
            result._Application = this;
            result.Name = hostName;
            result.Port = port;
            result.ReturnsError = returnsError;
            _Hosts.Add(hostName, result);

            return result;
        }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);
            XmlNodeList hosts = element.SelectNodes(HostElement);
            // A new dictionary replaces any earlier one, so hosts added before this call are
            // dropped. A host name repeated without regard to case makes Add throw.
            _Hosts = new Dictionary<string, HostSetting>(hosts.Count, StringComparer.OrdinalIgnoreCase);
            HostSetting host;
            foreach (XmlElement hostNode in hosts)
            {
                host = new HostSetting();
                host._Application = this;
                host.Initialization(hostNode);
                _Hosts.Add(host.Name, host);
            }
        }

        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = this };
        }

        IEnumerator<HostSetting> IEnumerable<HostSetting>.GetEnumerator()
        {
            return _Hosts.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Hosts.Values.GetEnumerator();
        }
    }
}
