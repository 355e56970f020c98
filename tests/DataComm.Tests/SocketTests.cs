/*
 * Exercises the socket layer over loopback. It covers the async server and client with the Full,
 * Once and None receive modes, the synchronous SocketServer and SocketClient over TCP and UDP, and
 * messages larger than the receive buffer. It also covers failures on open and after close.
 * Handlers run on other threads, so each test gathers what they see in an Inbox and waits for the
 * expected count for at most 20 s.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garberex.DataComm.Net;
using Garberex.DataComm.Net.Async;
using Xunit;

namespace Garberex.DataComm.Tests
{
    /// <summary>
    /// A message type with public fields, sent with the default formatter and read back on the
    /// client with GetEntity.
    /// </summary>
    public class Note
    {
        public int Number;
        public string Text;
    }

    public class SocketTests
    {
        /// <summary>Collects values from event threads and waits (at most 20 s) for a count.</summary>
        sealed class Inbox<T>
        {
            readonly List<T> items = new List<T>();
            public void Add(T item) { lock (items) { items.Add(item); Monitor.PulseAll(items); } }
            public T[] Wait(int count)
            {
                var until = DateTime.UtcNow.AddSeconds(20);
                lock (items)
                    while (items.Count < count)
                        Assert.True(Monitor.Wait(items, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero) || items.Count >= count,
                            "got " + items.Count + " of " + count);
                // Returns a copy, so callers can index it while handlers keep adding.
                lock (items) return items.ToArray();
            }
        }

        static AsyncSocketServer AsyncServer(int port, int bufferSize = 2048)
        {
            return new AsyncSocketServer("test" + port, new SocketInfo(ProtocolMode.Tcp, "127.0.0.1", port), 16, bufferSize);
        }

        [Fact]
        public void AsyncServerAndClientExchangeFramedMessages()
        {
            int port = Loopback.FreePort();
            var server = AsyncServer(port);
            var atServer = new Inbox<string>();
            server.AsyncReceive += (s, e) =>
            {
                string text = e.GetString();
                atServer.Add(e.Mode + ":" + text);
                // The reply is a Note with the text's length and its upper-case form: "hello"
                // gives Number 5 and "HELLO".
                server.SendTo(e.Socket, AsyncSocketBase.DefaultFormatter.FastWriteBytes(new Note { Number = text.Length, Text = text.ToUpper() }));
            };
            var client = AsyncSocketClient.CreateTcp("127.0.0.1", port);
            var atClient = new Inbox<Note>();
            client.AsyncReceive += (s, e) => atClient.Add(e.GetEntity<Note>());
            var sent = new Inbox<int>();
            client.AsyncSend += (s, e) => sent.Add(e.SendLength);
            server.Open();
            try
            {
                client.Open();
                client.Send("hello");
                Assert.Equal("Full:hello", atServer.Wait(1)[0]);
                var note = atClient.Wait(1)[0];
                Assert.Equal(5, note.Number);
                Assert.Equal("HELLO", note.Text);
                // OnceSend arrives at the server in Once mode.
                client.OnceSend(Encoding.UTF8.GetBytes("once"));
                Assert.Equal("Once:once", atServer.Wait(2)[1]);
                server.EnabledNoneMode = true; // headerless data is handed over as it comes
                // NoneSend sends headerless bytes, which arrive in None mode once EnabledNoneMode
                // is set.
                client.NoneSend(Encoding.UTF8.GetBytes("raw"));
                Assert.Equal("None:raw", atServer.Wait(3)[2]);
                // SendLength counts only the payload: "hello" 5, "once" 4, "raw" 3, whatever
                // header the mode adds.
                Assert.Equal(new[] { 5, 4, 3 }, sent.Wait(3)); // the payload, with or without a header
            }
            finally { client.Close(); server.Close(); }
        }

        [Fact]
        public void SyncServerAndClientExchangeMessages()
        {
            int port = Loopback.FreePort();
            var server = new SocketServer(ProtocolMode.Tcp, "127.0.0.1", port);
            var atServer = new Inbox<string>();
            // The server answers each received message by sending "pong" back on the same socket.
            server.Received += (s, e) => { atServer.Add(Encoding.UTF8.GetString(e.Data)); server.BeginSendTo(Encoding.UTF8.GetBytes("pong"), e.Socket); };
            var client = new SocketClient(ProtocolMode.Tcp, "127.0.0.1", port);
            var atClient = new Inbox<string>();
            client.Received += (s, e) => atClient.Add(Encoding.UTF8.GetString(e.Data));
            server.Open();
            try
            {
                client.Open();
                client.BeginSend(Encoding.UTF8.GetBytes("ping"));
                Assert.Equal("ping", atServer.Wait(1)[0]);
                Assert.Equal("pong", atClient.Wait(1)[0]);
            }
            finally { client.Close(); server.Close(); }

            // The UDP server reuses the port once the TCP pair is closed. A plain UdpClient sends
            // the 8-byte datagram without any framing.
            var udpServer = new SocketServer(ProtocolMode.Udp, "127.0.0.1", port);
            udpServer.Received += (s, e) => atServer.Add(Encoding.UTF8.GetString(e.Data));
            var udpClient = new System.Net.Sockets.UdpClient();
            udpServer.Open();
            try
            {
                udpClient.Send(Encoding.UTF8.GetBytes("datagram"), 8, "127.0.0.1", port);
                Assert.Equal("datagram", atServer.Wait(2)[1]);
            }
            finally { udpClient.Close(); udpServer.Close(); }
        }

        [Fact]
        public void MessagesLargerThanTheBufferAreJoinedAndCountedInOnceMode()
        {
            int port = Loopback.FreePort();
            // A 128-byte buffer forces the 5000-character message across many reads.
            var server = AsyncServer(port, 128);
            var full = new Inbox<string>();
            var once = new Inbox<AsyncSocketReceiveEventArgs>();
            var onceRead = new List<int>();
            server.AsyncReceive += (s, e) =>
            {
                // In Full mode GetValue unpacks the two values written by Send(7, big) into number
                // and text.
                if (e.Mode == ReceiveMode.Full) { int number; string text; e.GetValue(out number, out text); full.Add(number + ":" + text); }
                else { lock (onceRead) onceRead.Add(e.ReadLength); if (e.IsCompleted) once.Add(e); }
            };
            var client = AsyncSocketClient.CreateTcp("127.0.0.1", port);
            server.Open();
            try
            {
                client.Open();
                string big = new string('x', 5000);
                client.Send(7, big);
                client.Send(8, "small"); // may arrive in the same chunk as the tail of the first
                var got = full.Wait(2);
                Assert.Equal("7:" + big, got[0]);
                Assert.Equal("8:small", got[1]);
                client.OnceSend(new byte[3000]);
                var last = once.Wait(1)[0];
                Assert.Equal(3000, last.TotalLength);
                // The 3000 bytes must take more than one read, and the ReadLength values must
                // never decrease.
                lock (onceRead) Assert.True(onceRead.Count > 1 && onceRead.SequenceEqual(onceRead.OrderBy(n => n)), string.Join(",", onceRead));
            }
            finally { client.Close(); server.Close(); }
        }

        [Fact]
        public void SyncMessagesOfOneBufferAndLargerArriveWholeAndApart()
        {
            int port = Loopback.FreePort();
            var server = new SocketServer(ProtocolMode.Tcp, "127.0.0.1", port);
            var received = new Inbox<byte[]>();
            server.Received += (s, e) => received.Add(e.Data);
            var client = new SocketClient(ProtocolMode.Tcp, "127.0.0.1", port);
            // Both arrays use the values 1 to 255 only (i % 255 + 1 and i % 251 + 1), so no data
            // byte is 0, the value of the end mark. The first fills exactly one
            // DefaultBufferLength.
            byte[] one = Enumerable.Range(0, SocketBase.DefaultBufferLength).Select(i => (byte)(i % 255 + 1)).ToArray();
            byte[] large = Enumerable.Range(0, 20000).Select(i => (byte)(i % 251 + 1)).ToArray();
            server.Open();
            try
            {
                client.Open();
                client.BeginSend(one); // padded with one 0 byte as an end mark
                Assert.Equal(one, received.Wait(1)[0]);
                client.BeginSend(large);
                Assert.Equal(large, received.Wait(2)[1]);
            }
            finally { client.Close(); server.Close(); }
        }

        [Fact]
        public void ClientToAMissingServerFailsItsOpen()
        {
            // No listener is on the freshly released port, so Open fails.
            var client = AsyncSocketClient.CreateTcp("127.0.0.1", Loopback.FreePort());
            var states = new List<CommunicationStateEventArgs>();
            client.StateChanged += (s, e) => states.Add(e);
            client.Open();
            Assert.False(client.IsRunning);
            // The last state is the failed one, and it carries the SocketException from the
            // connect.
            var failed = Assert.IsType<CommunicationFailedStateEventArgs>(states.Last());
            Assert.IsType<SocketException>(failed.Exception);
            var unwatched = AsyncSocketClient.CreateTcp("127.0.0.1", Loopback.FreePort());
            unwatched.Open(); // with no StateChanged handler the failure closes it all the same
            Assert.False(unwatched.IsRunning);
        }

        [Fact]
        public void SendsAfterCloseFailWithoutBlocking()
        {
            int port = Loopback.FreePort();
            var server = AsyncServer(port);
            var client = AsyncSocketClient.CreateTcp("127.0.0.1", port);
            var faults = new Inbox<Exception>();
            client.SocketFaild += (s, e) => faults.Add(e.Exception);
            server.Open();
            try
            {
                client.Open();
                client.Close();
                // After Close each Send raises SocketFaild instead of throwing or waiting, and
                // Bounded would fail the test if a send blocked.
                Loopback.Bounded(() => { client.Send("one"); client.Send("two"); return true; });
                Assert.Equal(2, faults.Wait(2).Length);
            }
            finally { server.Close(); }
        }

        [Fact]
        public void AHeaderSplitOverSmallReadsIsJoined()
        {
            int port = Loopback.FreePort();
            var server = AsyncServer(port);
            var atServer = new Inbox<string>();
            server.AsyncReceive += (s, e) => atServer.Add(e.Mode + ":" + e.GetString());
            server.Open();
            try
            {
                // NoDelay makes each small write go out at once instead of being merged with the
                // next one.
                using (var raw = new TcpClient { NoDelay = true })
                {
                    raw.Connect("127.0.0.1", port);
                    var stream = raw.GetStream();
                    byte[] text = Encoding.UTF8.GetBytes("hello world");
                    // The frame is 1 mode byte, a 4-byte length from BitConverter, then the 11
                    // text bytes, 16 bytes in all.
                    byte[] frame = new byte[] { (byte)ReceiveMode.Full }.Concat(BitConverter.GetBytes(text.Length)).Concat(text).ToArray();
                    // The pieces cover bytes 0–1, 2–3, 4 and 5–15, so the header is split across
                    // three writes before the text follows.
                    foreach (var piece in new[] { new[] { 0, 2 }, new[] { 2, 2 }, new[] { 4, 1 }, new[] { 5, text.Length } })
                    {
                        stream.Write(frame, piece[0], piece[1]);
                        Thread.Sleep(300); // each piece arrives as a receive of its own
                    }
                    Assert.Equal("Full:hello world", atServer.Wait(1)[0]);
                }
            }
            finally { server.Close(); }
        }
    }
}
