/*
 * Holds the top-level set of host settings, keyed by host name without regard to case, filled
 * either from an XML element or by AddHost calls. Initialization reads the shared Name and
 * ReturnsError through SettingBase, then builds one HostSetting per child Host element. Each host
 * is linked back to this object so its errors can name the application. Lookups and enumeration
 * tolerate a collection that was never filled by returning null or an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class ApplicationSetting : SettingBase, IEnumerable<HostSetting>
    {
        private Dictionary<string, HostSetting> _Hosts;

        /// <summary>
        /// Returns null for an unknown name or when no host has been added yet; a null name on a
        /// filled dictionary makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public HostSetting this[string hostName]
        {
            get
            {
                HostSetting ret;
                if (_Hosts != null && _Hosts.TryGetValue(hostName, out ret)) return ret;
                return null;
            }
        }

        public IEnumerable<HostSetting> Hosts
        {
            get
            {
                if (_Hosts == null) return new List<HostSetting>(0);
                return _Hosts.Values;
            }
        }

        /// <summary>
        /// 宿主数量
        /// </summary>
        public int Count { get { return _Hosts == null ? 0 : _Hosts.Count; } }

        public HostSetting AddHost(string hostName, int port)
        {
            // The new host takes this application's ReturnsError value, which may itself have come
            // from XML.
            return AddHost(hostName, port, ReturnsError);
        }

        public HostSetting AddHost(string hostName, int port, bool returnsError)
        {
            RemotingApplication.ThorwEceptionWithIsOpen();

            if (_Hosts == null) _Hosts = new Dictionary<string, HostSetting>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentException("添加的主机名称不能为空！");

            // "Main" and "MAIN" count as the same name because the dictionary comparer ignores
            // case.
            if (_Hosts.ContainsKey(hostName)) throw new ArgumentException("添加的主机名称“" + hostName + "”已存在。");

            var host = new HostSetting();
            host._Application = this;
            host.Name = hostName;
            host.Port = port;
            host.ReturnsError = returnsError;
            _Hosts.Add(hostName, host);
            return host;
        }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);

            var hostNodes = element.SelectNodes(HostElement);
            // Replaces any existing dictionary, so hosts added earlier by AddHost are dropped. A
            // second Host element whose name differs only in case makes Add throw
            // ArgumentException.
            _Hosts = new Dictionary<string, HostSetting>(hostNodes.Count, StringComparer.OrdinalIgnoreCase);
            HostSetting host;
            foreach (XmlElement hostNode in hostNodes)
            {
                host = new HostSetting();
                // Set before Initialization so any SettingException raised while reading the host
                // can carry this application.
                host._Application = this;
                host.Initialization(hostNode);
                _Hosts.Add(host.Name, host);
            }
        }

        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            return new SettingException(errorCode, propertyName, propertyValue) {_Application = this};
        }

        IEnumerator<HostSetting> IEnumerable<HostSetting>.GetEnumerator()
        {
            return Hosts.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Hosts.GetEnumerator();
        }
    }
}
