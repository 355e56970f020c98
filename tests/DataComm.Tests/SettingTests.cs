/*
 * Checks that loading a settings XML file reports each kind of fault as a SettingException with
 * its ServerErrorCode, and that opening on a port already in use fails and closes again. Helpers
 * build the XML, and Load writes it to a temporary file that is deleted after the load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Garberex.DataComm.Remoting.Server;
using Garberex.DataComm.Remoting.Server.Settings;
using Xunit;

namespace Garberex.DataComm.Tests
{
    /// <summary>
    /// The only constructor takes a string, which the Call instance mode refuses.
    /// </summary>
    public class NeedsName : ICounter
    {
        public NeedsName(string name) { }
        public int Next() { return 0; }
    }

    public class SettingTests
    {
        const string Counter = "Garberex.DataComm.Tests.Counter, DataComm.Tests";
        const string ICounter = "Garberex.DataComm.Tests.ICounter, DataComm.Tests";

        static SettingException Load(string xml)
        {
            string path = Path.Combine(Path.GetTempPath(), "setting-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            // Load returns the exception Initialization must throw, and the finally deletes the
            // file even when no exception comes.
            try { return Assert.Throws<SettingException>(() => RemotingApplication.Initialization(path)); }
            finally { File.Delete(path); }
        }

        static string App(string host) { return "<Application Name='A'>" + host + "</Application>"; }
        static string Host(string attributes, string service = "") { return "<Host Name='H' Address='127.0.0.1' " + attributes + ">" + service + "</Host>"; }
        static string Service(string type, string mode = "Default") { return "<Service Name='S' Type='" + type + "' Contract='" + ICounter + "' InstanceMode='" + mode + "'/>"; }

        [Fact]
        public void MissingAttributeFailsWithTheResourceMessage()
        {
            // Host("") leaves out Port, so the error names that property, the host H and the
            // expected resource message.
            var e = Load(App(Host("")));
            Assert.Equal(ServerErrorCode.EmptyAttribute, e.ErrorCode);
            Assert.Equal("Port", e.PropertyName);
            Assert.Equal("H", e.Host.Name);
            Assert.Equal("缺少必需的属性或属性值为空。", e.Message);
        }

        public static IEnumerable<object[]> BadSettings()
        {
            // Each row holds one fault: no Application element, a port above 65535, a
            // MaxConnectionCount of 0, an unknown type, a type (System.Object) that does not
            // implement the contract, and a constructor unusable in Call mode.
            yield return new object[] { "<Root/>", ServerErrorCode.UnfoundApplication };
            yield return new object[] { App(Host("Port='70000'")), ServerErrorCode.InvalidPort };
            yield return new object[] { App(Host("Port='9' MaxConnectionCount='0'")), ServerErrorCode.MaxConnectionCount };
            yield return new object[] { App(Host("Port='9'", Service("No.Such.Type"))), ServerErrorCode.InvalidType };
            yield return new object[] { App(Host("Port='9'", Service("System.Object"))), ServerErrorCode.InvalidContract };
            yield return new object[] { App(Host("Port='9'", Service("Garberex.DataComm.Tests.NeedsName, DataComm.Tests", "Call"))), ServerErrorCode.InvalidConstructorWithCallMode };
        }

        [Theory, MemberData(nameof(BadSettings))]
        public void BadSettingsFailWithTheirCode(string xml, ServerErrorCode code)
        {
            var e = Load(xml);
            Assert.Equal(code, e.ErrorCode);
            Assert.False(string.IsNullOrEmpty(e.Message));
        }

        [Fact]
        public void OpenOnAPortInUseFailsAndClosesAgain()
        {
            // The listener holds a system-picked port, so the host cannot bind to it.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var states = new List<string>();
            CommunicationStateEventHandler record = (s, e) => states.Add(e.State.ToString());
            try
            {
                var application = new ApplicationSetting();
                var host = application.AddHost("Busy", ((IPEndPoint)taken.LocalEndpoint).Port);
                host.Address = IPAddress.Loopback;
                host.AddService<ICounter>("Counter", typeof(Counter));
                RemotingApplication.Initialization(application);
                RemotingApplication.ApplicationStateChanged += record;
                var result = RemotingApplication.Open();
                Assert.True(result.IsFailed);
                Assert.False(RemotingApplication.Actived);
                // After the failure the application closes itself: Opening and Failed are followed
                // by Closing and Closed, and Actived is false.
                Assert.Equal(new[] { "Opening", "Failed", "Closing", "Closed" }, states.ToArray());
            }
            finally
            {
                RemotingApplication.ApplicationStateChanged -= record;
                // Close and removing the handler run even when an assert fails, so later tests
                // start from a closed application.
                RemotingApplication.Close();
                taken.Stop();
            }
        }
    }
}
