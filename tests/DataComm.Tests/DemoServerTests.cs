/*
 * Runs a demo remoting server executable under mono as a child process, shared by every test of
 * the class through an xUnit class fixture, and checks its startup output and the calls made to
 * it. DemoServer copies the settings file into a new temporary folder with the port rewritten,
 * starts the process, and keeps every line it prints. Tests block in WaitFor until a matching line
 * appears or 20 s pass. Proxy registrations go to the process-wide ProxyFactory, so they outlast
 * the test that makes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Garberex.DataComm.Remoting.Client;
using RemotingInterfaces;
using Xunit;

namespace Garberex.DataComm.Tests
{
    /// <summary>007's GarberexDemo1.exe, started under mono in a folder holding its shipped
    /// DefaultSetting.xml with the port changed to one the test picked.</summary>
    public sealed class DemoServer : IDisposable
    {
        public readonly int Port = Loopback.FreePort();
        readonly Process process;
        /// <summary>
        /// The list is both the lock and the monitor that WaitFor sleeps on, and the output handler
        /// pulses it for each new line.
        /// </summary>
        readonly List<string> lines = new List<string>();

        public DemoServer()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "demo1-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Only the exact attribute text Port="8732" is replaced, so a settings file written
            // any other way would keep its own port.
            string setting = File.ReadAllText(Path.Combine(bin, "DefaultSetting.xml")).Replace("Port=\"8732\"", "Port=\"" + Port + "\"");
            File.WriteAllText(Path.Combine(dir, "DefaultSetting.xml"), setting);
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "GarberexDemo1.exe") + "\"")
                {
                    WorkingDirectory = dir, UseShellExecute = false,
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                }
            };
            // A null Data marks the end of the stream and is skipped. Standard error is read too,
            // but no handler records it.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The constructor returns only once startup has printed this line; otherwise WaitFor
            // fails the fixture after 20 s.
            WaitFor(l => l.StartsWith("Application State Opened"));
        }

        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        /// <summary>Waits (at most 20 s) for a printed line that matches.</summary>
        public string WaitFor(Func<string, bool> match)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            lock (lines)
            {
                string line;
                // The search always starts from the first printed line, so a line printed before
                // the call also matches. A second wait for "<<Invoked>>" returns the first such
                // line.
                while ((line = lines.FirstOrDefault(match)) == null)
                {
                    var left = until - DateTime.UtcNow;
                    Assert.True(left > TimeSpan.Zero, "demo server did not print the line; it printed:\n" + string.Join("\n", lines));
                    // Monitor.Wait releases the lock while it waits and returns on a pulse or when
                    // the time left runs out. The loop then searches again, and the assert above
                    // fails once no time is left.
                    Monitor.Wait(lines, left);
                }
                return line;
            }
        }

        public string Address(string service) { return "tcp://127.0.0.1:" + Port + "/Demo/" + service + ".v"; }

        public void Dispose()
        {
            // An empty line on the server's standard input is the stop request used here, and an
            // already closed pipe is ignored. A process still running after 10 s is killed.
            try { process.StandardInput.WriteLine(); } catch (IOException) { }
            if (!process.WaitForExit(10000)) process.Kill();
        }
    }

    /// <summary>
    /// A contract the server does not host, used to get UnfoundContract.
    /// </summary>
    public interface IUnknownContract { double Add(double x, double y); }

    public class TestClient : ClientBase<ITest>
    {
        public TestClient(string name) : base(name) { }
    }

    public class DemoServerTests : IClassFixture<DemoServer>
    {
        readonly DemoServer server;
        public DemoServerTests(DemoServer server) { this.server = server; }

        [Fact]
        public void MainOpensTheSettingsFileAndPrintsStates()
        {
            var lines = server.Lines;
            // Finds the first "Application State Opening" and requires the next four printed lines
            // to be exactly the startup sequence.
            int opening = Array.IndexOf(lines, "Application State Opening");
            Assert.True(opening >= 0);
            Assert.Equal(new[] { "Application State Opening", "Server State Opening", "Server State Opened", "Application State Opened" },
                lines.Skip(opening).Take(4).ToArray());
            Assert.Equal("", server.WaitFor(l => l.Length == 0)); // (string)Result.Successfully
        }

        [Fact]
        public void ProxyCallsAddAndTheServerPrintsTheCall()
        {
            string address = server.Address("Test");
            // The address is registered without a name, so the parameterless Create below takes it
            // as the first registration for ITest.
            ProxyFactory<ITest>.Register(address);
            // Destroy in finally releases the proxy even when Add throws. Bounded fails the test
            // instead of hanging if no reply comes.
            double sum = Loopback.Bounded(() =>
            {
                ITest proxy = ProxyFactory<ITest>.Create();
                try { return proxy.Add(1.5, 2.25); }
                finally { ProxyFactory.Destroy(proxy); }
            });
            Assert.Equal(3.75, sum);
            Assert.Equal(5.0, Loopback.Bounded(() => ProxyFactory<ITest>.Remote(p => p.Add(2, 3))));
            // TestClient is constructed with the contract's full name as its registration name.
            Assert.Equal(-1.0, Loopback.Bounded(() => { using (var client = new TestClient(typeof(ITest).FullName)) return client.Proxy.Add(1, -2); }));

            // Each call event must print the service address and the contract. WaitFor searches
            // all output, so lines from earlier calls also count.
            foreach (var tag in new[] { "<<Joined>>", "<<Invoking>>", "<<Invoked>>", "<<Quitted>>" })
            {
                string line = server.WaitFor(l => l.StartsWith(tag));
                Assert.Contains("Address:Demo/Test.v\tContractName:RemotingInterfaces.ITest\tUsername:", line);
            }
            Assert.EndsWith("MethodName:Add", server.WaitFor(l => l.StartsWith("<<Invoked>>")));
        }

        [Fact]
        public void WrongAddressOrContractIsRefusedWithItsCode()
        {
            // (ProxyFactory<ITest>.Create() takes the first registration of its type: these are removed again.)
            ProxyFactory.Register("wrong", typeof(ITest), server.Address("Nothing"));
            // An address whose service path the server does not host is refused with the code
            // InvalidAddress as the message.
            Assert.Equal("InvalidAddress", Loopback.BoundedError(() => ProxyFactory.CreateObject("wrong")).Message);
            ProxyFactory.Register("contract", typeof(IUnknownContract), server.Address("Test"));
            // The service exists, but the registered contract is not one it offers, so the code is
            // UnfoundContract.
            Assert.Equal("UnfoundContract", Loopback.BoundedError(() => ProxyFactory.CreateObject("contract")).Message);
            ProxyFactory.Register("none", typeof(ITest), "tcp://127.0.0.1:" + Loopback.FreePort() + "/Demo/Test.v");
            Assert.NotNull(Loopback.BoundedError(() => ProxyFactory.CreateObject("none"))); // fails at once, no hang
            ProxyFactory.Unregister("wrong");
            ProxyFactory.Unregister("none");
        }

        [Fact]
        public void AConnectionDroppedBeforeTheReplyFailsTheWaitingCall()
        {
            // The peer accepts one connection, reads one byte, and closes it without ever
            // replying, so the call waiting for a reply must end with TerminateException.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            System.Threading.Tasks.Task.Run(() => { using (var peer = listener.AcceptSocket()) peer.Receive(new byte[1]); });
            ProxyFactory.Register("dropped", typeof(ITest), "tcp://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/Demo/Test.v");
            try { Assert.IsType<Garberex.DataComm.Remoting.TerminateException>(Loopback.BoundedError(() => ProxyFactory.CreateObject("dropped"))); }
            finally { ProxyFactory.Unregister("dropped"); listener.Stop(); }
        }
    }
}
