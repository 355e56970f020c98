using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Garberex.DataComm.vRemoting.Client;
using Garberex.DataComm.vRemoting.Server;
using vRemotingTest.Comm;
using Xunit;

namespace Garberex.DataComm.vRemoting.Tests
{
    /// <summary>
    /// A contract the server does not host, used to check that a mismatched contract is refused.
    /// </summary>
    public interface IOther { int Sum(int a, int b); }

    /// <summary> One RemotingApplication (it is static) on a loopback port, hosting 009's HelloService twice: as HelloService and, with ReturnsError="false", as Quiet.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// These lists are filled by event handlers on server threads; all three are guarded by
        /// locking Joined.
        /// </summary>
        public readonly List<string> Joined = new List<string>(), Quitted = new List<string>();
        public readonly List<ClientFailedEventArgs> Failed = new List<ClientFailedEventArgs>();
        /// <summary>
        /// Volatile because the test thread writes it while the ClientFailed handler on a server
        /// thread reads it.
        /// </summary>
        public volatile bool TerminateOnFailure;

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port, and stopping the listener
        /// releases it for the server to bind.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static string Settings(int port, string returnsError = "true")
        {
            const string service = "Type=\"vRemotingTest.Server.HelloService, vRemotingTestServer\" Contract=\"vRemotingTest.Comm.IService, vRemotingTest.Comm\"";
            return "<Application Name=\"Test\"><Host Name=\"One\" Port=\"" + port + "\" Address=\"127.0.0.1\"><Service Name=\"HelloService\" " + service
                + " /><Service Name=\"Quiet\" ReturnsError=\"" + returnsError + "\" " + service + " /></Host></Application>";
        }

        public ServerFixture()
        {
            Port = FreePort();
            // A GUID makes the file name unique; the file is deleted as soon as
            // Initialization(path) returns, and the later call passes the in-memory Setting
            // instead.
            string path = Path.Combine(Path.GetTempPath(), "vRemoting-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, Settings(Port, "false"));
            RemotingApplication.Initialization(path);
            File.Delete(path);
            // A service added in code joins the ones read from the file.
            RemotingApplication.Setting["One"].AddService<IService>("Added", typeof(vRemotingTest.Server.HelloService));
            // Re-initializes from the Setting object so the service added above is part of what
            // Open starts.
            RemotingApplication.Initialization(RemotingApplication.Setting);
            // RemotingContext.Current is read inside the handler, so it gives the endpoint of the
            // client whose event is being raised.
            RemotingApplication.ClientJoined += (s, e) => { lock (Joined) Joined.Add(RemotingContext.Current.ClientEndPoint); };
            RemotingApplication.ClientQuitted += (s, e) => { lock (Joined) Quitted.Add(RemotingContext.Current.ClientEndPoint); };
            RemotingApplication.ClientFailed += (s, e) => { lock (Joined) Failed.Add(e); e.TerminateConnection = TerminateOnFailure; };
            Assert.True(RemotingApplication.Open().IsSucceed);
            // Open only reports success; the wait, bounded at 10 seconds, makes sure the server is
            // active before any test connects.
            Assert.True(SpinWait.SpinUntil(() => RemotingApplication.Actived, 10000));
        }

        public T Create<T>(string service) where T : class
        {
            return ProxyFactory.Create<T>("tcp://127.0.0.1:" + Port + "/One/" + service + ".v");
        }

        /// <summary> Waits (bounded) until every client that joined has quitted, then forgets the events.</summary>
        public void Settle()
        {
            // Quit events arrive asynchronously after a proxy is disposed, so this waits until the
            // two counts match before clearing.
            Assert.True(SpinWait.SpinUntil(() => { lock (Joined) return Joined.Count == Quitted.Count; }, 10000));
            lock (Joined) { Joined.Clear(); Quitted.Clear(); Failed.Clear(); }
        }

        public void Dispose()
        {
            // Runs once, after the last test in the collection.
            RemotingApplication.Close();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection share one ServerFixture and run one after another, which the
    /// shared event lists rely on.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    [Collection("server")]
    public class RemotingTests
    {
        readonly ServerFixture server;

        public RemotingTests(ServerFixture server)
        {
            this.server = server;
            // Clearing here keeps events from earlier tests out of this test's assertions.
            server.Settle();
        }

        /// <summary> What 008 does, against 009's service, and the joined / quitted events with the client's endpoint.</summary>
        [Fact]
        public void ClientCallsEveryServiceMethodAndTheServerSeesItJoinAndQuit()
        {
            IService proxy = server.Create<IService>("HelloService");
            Assert.Equal(5, proxy.Sum(2, 3));
            // 2 + 3 + … + 9 = 44.
            Assert.Equal(44, proxy.Sum(new[] { 2, 3, 4, 5, 6, 7, 8, 9 }));
            Assert.Equal("THIS STRING", proxy.ToUpper("this string"));
            string text = "lower";
            proxy.MakeStringUpperCase(ref text);
            Assert.Equal("LOWER", text);
            proxy.MakeStringLowerCase("UPPER", out text);
            Assert.Equal("upper", text);
            Rectangle rectangle = new Rectangle(30, 40);
            proxy.CalculateArea(ref rectangle);
            Assert.Equal(1200, rectangle.Area);
            long squared;
            // The server casts to long before squaring: 123 × 123 = 15129.
            proxy.Square(123, out squared);
            Assert.Equal(15129L, squared);
            ((IDisposable)proxy).Dispose();

            // Disposing the proxy raises ClientQuitted asynchronously, so the test waits for it;
            // joined and quitted must name the same endpoint.
            Assert.True(SpinWait.SpinUntil(() => { lock (server.Joined) return server.Quitted.Count == 1; }, 10000));
            Assert.StartsWith("127.0.0.1:", Assert.Single(server.Joined));
            Assert.Equal(server.Joined[0], server.Quitted[0]);
            Assert.Empty(server.Failed);
        }

        [Fact]
        public void CallsFromSeveralThreadsOnOneProxyEachGetTheirOwnReply()
        {
            IService proxy = server.Create<IService>("HelloService");
            int[][] sums = new int[8][];
            // Eight long-running tasks each make 200 calls on one proxy; thread t expects t, t+1,
            // …, t+199 (thread 3 gets 3 to 202), so a reply delivered to the wrong caller shows up
            // as a wrong number.
            Task[] threads = Enumerable.Range(0, sums.Length).Select(t => Task.Factory.StartNew(() =>
                sums[t] = Enumerable.Range(0, 200).Select(i => proxy.Sum(t, i)).ToArray(), TaskCreationOptions.LongRunning)).ToArray();
            // The 20-second bound turns a deadlock into a failure instead of a stuck run.
            Assert.True(Task.WaitAll(threads, 20000), "the calls hang");
            for (int t = 0; t < sums.Length; t++) Assert.Equal(Enumerable.Range(t, 200), sums[t]);
            ((IDisposable)proxy).Dispose();
        }

        /// <summary>
        /// OnDeserialized sets the static flag, so Made shows whether a Planted object was ever
        /// built from the stream.
        /// </summary>
        [Serializable]
        public class Planted
        {
            public static bool Made;
            [System.Runtime.Serialization.OnDeserialized] void OnMade(System.Runtime.Serialization.StreamingContext context) { Made = true; }
        }

        [Fact]
        public void ASyncReplyOfAnotherTypeIsRefusedBeforeItsObjectsAreMade()
        {
            // A fake server on a free loopback port takes the client's opening message as two
            // strings, an Int32 and two strings. It then answers with 1 and a length-prefixed
            // BinaryFormatter block holding a Planted object.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (var peer = listener.AcceptTcpClient())
                {
                    var reader = new BinaryReader(peer.GetStream());
                    reader.ReadString(); reader.ReadString(); reader.ReadInt32(); reader.ReadString(); reader.ReadString();
                    var block = new MemoryStream();
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(block, new Planted());
                    var writer = new BinaryWriter(peer.GetStream());
                    writer.Write(1); writer.Write((int)block.Length); writer.Write(block.ToArray());
                    // Blocks until the client sends a byte or closes, so the socket stays open
                    // while the client handles the reply.
                    reader.ReadByte();
                }
            });
            try
            {
                // Create must fail with SerializationException while Made stays false, which means
                // the reply type was refused before deserialization constructed it.
                Assert.IsType<System.Runtime.Serialization.SerializationException>(Record.Exception(() =>
                    ProxyFactory.Create<IService>("tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/One/HelloService.v")));
                Assert.False(Planted.Made);
            }
            finally { listener.Stop(); }
        }

        /// <summary> A call that throws on the server.</summary>
        [Fact]
        public void ServerExceptionComesBackToTheClientAndRaisesClientFailed()
        {
            IService proxy = server.Create<IService>("HelloService");
            // Enumerable.Sum throws ArgumentNullException on null on the server. The client gets a
            // plain Exception whose message starts with the server-side message followed by CRLF.
            Exception error = Assert.Throws<Exception>(() => proxy.Sum((int[])null));
            // Failed is checked right after the throw, with no wait.
            ClientFailedEventArgs failed = Assert.Single(server.Failed);
            Assert.IsType<ArgumentNullException>(failed.Exception.InnerException);
            Assert.StartsWith(failed.Exception.Message + "\r\n", error.Message);
            // With TerminateOnFailure false the connection survives the failure and keeps serving
            // calls.
            Assert.Equal(5, proxy.Sum(2, 3));
            ((IDisposable)proxy).Dispose();
        }

        [Fact]
        public void QuietServiceHidesTheErrorAndATerminatingFailureClosesTheConnection()
        {
            IService quiet = server.Create<IService>("Quiet");
            // Quiet has ReturnsError="false", so the client gets a fixed message in place of the
            // server's error.
            Assert.Equal("服务端发生了异常。", Assert.Throws<Exception>(() => quiet.Sum((int[])null)).Message);
            server.TerminateOnFailure = true;
            try
            {
                // The call runs on a task, so a hang is bounded by the 10-second wait; Task
                // implements IAsyncResult.
                Task<int> call = Task.Run(() => quiet.Sum((int[])null));
                Assert.True(((IAsyncResult)call).AsyncWaitHandle.WaitOne(10000), "the terminating call hangs");
                Assert.IsType<TerminateException>(call.Exception.InnerException);
                // Once the server terminates the connection, every later call on the same proxy
                // fails with TerminateException.
                Assert.Equal("连接已关闭。", Assert.Throws<TerminateException>(() => quiet.Sum(2, 3)).Message);
            }
            finally { server.TerminateOnFailure = false; }
        }

        [Fact]
        public void ServiceAddedInCodeIsServed()
        {
            // "Added" exists only because the fixture added it in code.
            IService proxy = server.Create<IService>("Added");
            Assert.Equal(5, proxy.Sum(2, 3));
            ((IDisposable)proxy).Dispose();
        }

        [Fact]
        public void UnknownAddressAndOtherContractAreRefused()
        {
            // An unknown service name is refused when the proxy is created, not on the first call.
            Assert.Equal("服务器无法找到关联的服务契约！", Assert.Throws<TerminateException>(() => server.Create<IService>("Nothing")).Message);
            Assert.Throws<TerminateException>(() => server.Create<IOther>("HelloService"));
        }
    }
}
