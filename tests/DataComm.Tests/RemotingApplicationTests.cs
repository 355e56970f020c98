/*
 * Builds a server application in code on loopback ports, opens it once for the test class through
 * CodeBuiltApplication, and calls it through proxies. The tests check session values, instance
 * lifetimes, ref and out values, error reporting, and the guards of an opened application.
 * RemotingApplication is process-wide state, so handlers added to its events are removed in
 * finally blocks and in the fixture's Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Garberex.DataComm.Remoting;
using Garberex.DataComm.Remoting.Client;
using Garberex.DataComm.Remoting.Server;
using Garberex.DataComm.Remoting.Server.Settings;
using Xunit;

namespace Garberex.DataComm.Tests
{
    public interface ICounter { int Next(); }
    public interface IInstanceId { int Id(); }
    public interface IFailing { int Fail(string message); }
    public interface IGuarded { int Ping(); }
    public interface INamed { string Name { get; } }
    /// <summary>
    /// IRefs inherits INamed, so a proxy for it must also forward the base interface's property.
    /// </summary>
    public interface IRefs : INamed { int Twice(ref int value, out string text); }

    public class Counter : ICounter
    {
        /// <summary>Counts in the caller's session.</summary>
        public int Next()
        {
            var context = RemotingContext.Current;
            // Values set by key on RemotingContext.Current last for the caller's session. On the
            // first call the key is unset, so 0 + 1 = 1 is stored and returned.
            int next = (int)(context["n"] ?? 0) + 1;
            context["n"] = next;
            return next;
        }
    }

    public class Instance : IInstanceId, IGuarded
    {
        static int last;
        /// <summary>
        /// Interlocked.Increment on a shared static gives each new object the next number, 1, 2, 3
        /// and so on, so Id tells objects apart across threads.
        /// </summary>
        readonly int id = Interlocked.Increment(ref last);
        public int Id() { return id; }
        public int Ping() { return 1; }
    }

    public class Refs : IRefs
    {
        public string Name { get { return "refs"; } }
        /// <summary>
        /// With value 21: value becomes 42, text "t42", and the return value is -42.
        /// </summary>
        public int Twice(ref int value, out string text) { value *= 2; text = "t" + value; return -value; }
    }

    public class Failing : IFailing
    {
        public int Fail(string message) { throw new InvalidOperationException(message); }
    }

    /// <summary>An application built in code (AddHost / AddService) on a loopback port, opened for the class.</summary>
    public sealed class CodeBuiltApplication : IDisposable
    {
        public readonly int Port = Loopback.FreePort();
        /// <summary>
        /// The second port serves the Quiet host, which is added with false as its third argument.
        /// </summary>
        public readonly int QuietPort = Loopback.FreePort();
        public readonly Instance CustomInstance = new Instance();
        public readonly List<string> States = new List<string>();
        public readonly Result Opened;

        public CodeBuiltApplication()
        {
            var application = new ApplicationSetting();
            var host = application.AddHost("H", Port);
            host.Address = IPAddress.Loopback;
            host.AddService<ICounter>("Counter", typeof(Counter));
            host.AddService<IInstanceId>("Default", typeof(Instance), InstanceRegisterMode.Default);
            host.AddService<IInstanceId>("Call", typeof(Instance), InstanceRegisterMode.Call);
            host.AddService<IInstanceId>("Global", typeof(Instance), InstanceRegisterMode.Global);
            // Two Global services of the same type, used to show they share one object.
            host.AddService<IInstanceId>("Global2", typeof(Instance), InstanceRegisterMode.Global);
            // In Custom mode the InstanceCreating handler supplies the object, here always the
            // fixture's CustomInstance.
            host.AddService<IInstanceId>("Custom", typeof(Instance), InstanceRegisterMode.Custom).InstanceCreating += (s, e) => e.Instance = CustomInstance;
            host.AddService<IGuarded>("Guarded", typeof(Instance));
            host.AddService<IFailing>("Failing", typeof(Failing));
            host.AddService<IRefs>("Refs", typeof(Refs));
            // Failures from this host are expected to reach clients only as the code DefaultError.
            var quiet = application.AddHost("Quiet", QuietPort, false);
            quiet.Address = IPAddress.Loopback;
            quiet.AddService<IFailing>("Failing", typeof(Failing));

            // Initialization must come before Open. The state handler is attached between them, so
            // States holds exactly "Opening" and "Opened".
            RemotingApplication.Initialization(application);
            RemotingApplication.ApplicationStateChanged += Record;
            Opened = RemotingApplication.Open();
        }

        void Record(object sender, CommunicationStateEventArgs e) { lock (States) States.Add(e.State.ToString()); }

        public T Proxy<T>(string service, string host = "H") where T : class
        {
            int port = host == "H" ? Port : QuietPort;
            string name = typeof(T).Name + "/" + host + "/" + service;
            ProxyFactory.Register(name, typeof(T), "tcp://127.0.0.1:" + port + "/" + host + "/" + service + ".v");
            // Creating the proxy is bounded because it needs an answer from the server.
            return Loopback.Bounded(() => ProxyFactory<T>.Create(name));
        }

        public void Dispose()
        {
            RemotingApplication.Close();
            RemotingApplication.ApplicationStateChanged -= Record;
        }
    }

    public class RemotingApplicationTests : IClassFixture<CodeBuiltApplication>
    {
        readonly CodeBuiltApplication app;
        public RemotingApplicationTests(CodeBuiltApplication app) { this.app = app; }

        [Fact]
        public void CodeBuiltSettingOpens()
        {
            Assert.True(app.Opened.IsSucceed, app.Opened.Message);
            Assert.True(RemotingApplication.Actived);
            Assert.Equal(new[] { "Opening", "Opened" }, app.States.ToArray());
        }

        [Fact]
        public void JoinedHandlerCanRefuseTheUser()
        {
            string contract = null;
            // The handler reads the joining client's contract name and sets IsValidUser to false,
            // so proxy creation fails with the code InvalidCertificate.
            EventHandler refuse = (s, e) => { contract = RemotingContext.Current.Certificate.ContractName; RemotingContext.Current.IsValidUser = false; };
            RemotingApplication.ClientJoined += refuse;
            try
            {
                ProxyFactory.Register("guarded", typeof(IGuarded), "tcp://127.0.0.1:" + app.Port + "/H/Guarded.v");
                Assert.Equal("InvalidCertificate", Loopback.BoundedError(() => ProxyFactory.CreateObject("guarded")).Message);
                Assert.Equal(typeof(IGuarded).FullName, contract);
            }
            finally { RemotingApplication.ClientJoined -= refuse; }
        }

        [Fact]
        public void SessionValuesReachTheNextCall()
        {
            // Baseline count, so the final check only requires that this test's clients have left
            // again.
            int contexts = System.Linq.Enumerable.Count(RemotingApplication.Contexts);
            var counter = app.Proxy<ICounter>("Counter");
            Assert.Equal(1, Loopback.Bounded(() => counter.Next()));
            Assert.Equal(2, Loopback.Bounded(() => counter.Next()));
            ProxyFactory.Destroy(counter);
            // The client keeps the session id per contract, so a new proxy resumes the session.
            var again = app.Proxy<ICounter>("Counter");
            // The new proxy carries the same session, so the count goes on from 2 to 3.
            Assert.Equal(3, Loopback.Bounded(() => again.Next()));
            ProxyFactory.Destroy(again);
            // Departed clients leave the application's contexts.
            Assert.True(SpinWait.SpinUntil(() => System.Linq.Enumerable.Count(RemotingApplication.Contexts) <= contexts, 10000));
        }

        [Fact]
        public void InstanceModesGiveTheirLifetimes()
        {
            // Each lookup creates, calls and destroys its own proxy, so equal ids can only come
            // from an object the server keeps between connections.
            Func<string, int> id = service =>
            {
                var proxy = app.Proxy<IInstanceId>(service);
                try { return Loopback.Bounded(() => proxy.Id()); } finally { ProxyFactory.Destroy(proxy); }
            };
            Assert.Equal(id("Default"), id("Default"));        // one per server
            Assert.NotEqual(id("Call"), id("Call"));           // one per call
            Assert.Equal(id("Global"), id("Global2"));         // one per type, across services
            Assert.NotEqual(id("Default"), id("Global"));
            // CustomInstance.Id() is read locally, from the object the InstanceCreating handler
            // hands out.
            Assert.Equal(app.CustomInstance.Id(), id("Custom")); // InstanceCreating's
        }

        [Fact]
        public void ProxyCarriesRefOutValuesAndInheritedMembers()
        {
            var proxy = app.Proxy<IRefs>("Refs");
            int value = 21;
            string text = null;
            // The ref and out values set on the server are copied back into the caller's
            // variables.
            Assert.Equal(-42, Loopback.Bounded(() => proxy.Twice(ref value, out text)));
            Assert.Equal(42, value);
            Assert.Equal("t42", text);
            Assert.Equal("refs", Loopback.Bounded(() => proxy.Name)); // property of the base interface
            ProxyFactory.Destroy(proxy);
        }

        [Fact]
        public void ServiceFailureReachesClientFailedAndTheClient()
        {
            var failures = new List<Exception>();
            // The handler records the service exception and sets TerminateConnection, so the next
            // call on the same proxy fails with TerminateException.
            ClientFailedEventHandler record = (s, e) => { lock (failures) failures.Add(e.Exception); e.TerminateConnection = true; };
            RemotingApplication.ClientFailed += record;
            try
            {
                var proxy = app.Proxy<IFailing>("Failing");
                // On host H the server exception's message reaches the client.
                Assert.Contains("boom", Loopback.BoundedError(() => proxy.Fail("boom")).Message);
                Assert.Equal("boom", Assert.IsType<InvalidOperationException>(Assert.Single(failures)).Message);
                // TerminateConnection: the client closed its connection.
                Assert.IsType<TerminateException>(Loopback.BoundedError(() => proxy.Fail("again")));

                var quiet = app.Proxy<IFailing>("Failing", "Quiet"); // ReturnsError="false": only the code
                Assert.Equal("DefaultError", Loopback.BoundedError(() => quiet.Fail("hidden")).Message);
                ProxyFactory.Destroy(quiet);
            }
            finally { RemotingApplication.ClientFailed -= record; }
        }

        [Fact]
        public void OpenApplicationRefusesASecondOpenAndNewHosts()
        {
            // A second Open comes back as a failed result with a message, while Initialization and
            // AddHost on the opened application throw.
            Assert.Equal("应用程序已启动。", RemotingApplication.Open().Message);
            Assert.Throws<Exception>(() => RemotingApplication.Initialization(new ApplicationSetting()));
            Assert.Throws<Exception>(() => RemotingApplication.Setting.AddHost("Late", 1));
        }
    }
}
