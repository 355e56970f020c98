using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// RemotingApplication, ProxyFactory and the session cache are process-wide: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garberex.DataComm.Tests
{
    static class Loopback
    {
        /// <summary>A free loopback port picked by the system.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs a call with a bounded wait, so a missing reply fails the test instead of hanging it.</summary>
        public static T Bounded<T>(Func<T> call, int seconds = 20)
        {
            var task = Task.Run(call);
            Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "no answer within " + seconds + " s");
            return task.Result;
        }

        /// <summary>The exception a bounded call ends with.</summary>
        public static Exception BoundedError(Action call, int seconds = 20)
        {
            var task = Task.Run(call);
            try { Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "no answer within " + seconds + " s"); }
            catch (AggregateException e) { return e.InnerException; }
            return null;
        }
    }
}
