using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Garberex.DataComm;
using Garberex.DataComm.SMS;
using Xunit;

namespace SMS.Tests
{
    // The stand-in modem (stubs/sms/libsms.so) is on COM1 with own number 10000; its state is
    // process-wide like the vendor driver's, so these tests run one after another in one class.
    public class SMSConnectionTests
    {
        const uint ModemPort = 1, Baud = 9600;
        const string OwnNumber = "10000";

        /// <summary>
        /// Stored messages persist between tests, so a fresh text lets Contains match only this
        /// test's message.
        /// </summary>
        static string Unique() { return "测试 " + Guid.NewGuid().ToString("N"); }

        [Fact]
        public void OpensOnFirstUseAndReadsModemType()
        {
            using (var sms = new SMSConnection(ModemPort, Baud))
            {
                // Null until the connection opens. SMSReceive opens it on first use.
                Assert.Null(sms.MobileType);
                Assert.True(sms.SMSReceive(SMSType.All).IsSucceed);
                Assert.Equal(CommunicationState.Opened, sms.State);
                Assert.Equal("Garberex stand-in GSM modem", sms.MobileType);
            }
        }

        [Fact]
        public void SentMessageReadsBackAsSend()
        {
            using (var sms = new SMSConnection(ModemPort, Baud))
            {
                string text = Unique();
                Assert.True(sms.SMSSend("13900000001", text).IsSucceed);
                Assert.Contains(text, sms.SMSReceive(SMSType.Send).Value);
                Assert.DoesNotContain(text, sms.SMSReceive(SMSType.Unread).Value);
            }
        }

        [Fact]
        public void ReceivesByTypeReadsFlagsAndDeletesByIndex()
        {
            using (var sms = new SMSConnection(ModemPort, Baud))
            {
                string text = Unique();
                // Sending to the modem's own number makes it receive the message too, which sets
                // both flags.
                Assert.True(sms.SMSSend(OwnNumber, text).IsSucceed);
                Assert.True(sms.SMSNewFlag);
                Assert.True(sms.SMSAutoFlag);
                Assert.Contains(text, sms.SMSReceive(SMSType.Unread).Value);
                // Reading the unread messages clears NewFlag and moves the message to Read.
                Assert.False(sms.SMSNewFlag);
                Assert.DoesNotContain(text, sms.SMSReceive(SMSType.Unread).Value);
                Assert.Contains(text, sms.SMSReceive(SMSType.Read).Value);

                var indexes = sms.SMSReceive(SMSType.All).Value.Split('\n')
                    .Where(line => line.EndsWith(text)).Select(line => line.Split('|')[0]).ToArray();
                Assert.Equal(2, indexes.Length); // the sent copy and the received one
                // Indexes are joined with commas, for example "3,4".
                Assert.True(sms.SMSDelete(string.Join(",", indexes)).IsSucceed);
                Assert.DoesNotContain(text, sms.SMSReceive(SMSType.All).Value);
            }
        }

        [Fact]
        public void AutoReceiveRaisesStartReceiveAndStop()
        {
            using (var sms = new SMSConnection(ModemPort, Baud))
            {
                string text = Unique();
                Assert.True(sms.SMSSend(OwnNumber, text).IsSucceed);
                bool started = false;
                AutoReceiveEventArgs received = null;
                var stopped = new ManualResetEventSlim();
                sms.StartAutoReceive += (s, e) => started = true;
                sms.AutoReceive += (s, e) => received = e;
                sms.StopAutoReceive += (s, e) => stopped.Set();
                sms.AutoReceiveType = SMSType.Unread;
                sms.AutoReceiveInterval = 1000; // raised to the 30 s minimum

                var watch = Stopwatch.StartNew();
                sms.AutoReceiveEnabled = true;
                // StartAutoReceive is raised synchronously when polling is enabled.
                Assert.True(started);
                // Polling stops only after one more read, so received is set when stopped fires.
                sms.AutoReceiveEnabled = false; // polling ends at the next tick
                Assert.True(stopped.Wait(TimeSpan.FromSeconds(45)));
                // 29 s rather than 30 s leaves slack for timer resolution.
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(29));
                Assert.Null(received.Exception);
                Assert.Contains(text, received.Content);
            }
        }

        [Fact]
        public void UnreachableModemThrowsConnectionErrorAndNextCallRetries()
        {
            // No modem answers on port 99.
            using (var sms = new SMSConnection(99, Baud))
            {
                CommunicationFailedStateEventArgs failed = null;
                sms.StateChanged += (s, e) => failed = e as CommunicationFailedStateEventArgs ?? failed;
                var ex = Assert.Throws<Exception>(() => sms.SMSSend("13900000001", "x"));
                Assert.Equal("无法连接到短信猫设备！", ex.Message);
                // The same exception object is thrown and passed to StateChanged.
                Assert.Same(ex, failed.Exception);
                Assert.Equal(CommunicationState.Closed, sms.State);

                // After a failed open the connection is closed, and the next call opens again on
                // the new port.
                sms.Port = ModemPort;
                Assert.True(sms.SMSSend("13900000001", Unique()).IsSucceed);
            }
        }

        [Fact]
        public void FailedSendAndDeleteReturnErrors()
        {
            using (var sms = new SMSConnection(ModemPort, Baud))
            {
                string text = Unique();
                Result sent = sms.SMSSend("not-a-number", text);
                Assert.False(sent.IsSucceed);
                Assert.Equal("发送“" + text + "”到 not-a-number 失败！", sent.Message);
                // A send that fails leaves the message stored as Outgoing.
                Assert.Contains(text, sms.SMSReceive(SMSType.Outgoing).Value);

                Result deleted = sms.SMSDelete("999999");
                Assert.False(deleted.IsSucceed);
                Assert.Equal("删除短信索引“999999”失败！", deleted.Message);
            }
        }

        [Fact]
        public void FailedAutoReadReportsErrorAndStopsWhileStillEnabled()
        {
            using (var sms = new SMSConnection(ModemPort, Baud))
            {
                AutoReceiveEventArgs received = null;
                var stopped = new ManualResetEventSlim();
                sms.AutoReceive += (s, e) => received = e;
                sms.StopAutoReceive += (s, e) => stopped.Set();
                sms.AutoReceiveType = (SMSType)9; // a type the modem does not know: the read fails
                sms.AutoReceiveEnabled = true;
                Assert.True(stopped.Wait(TimeSpan.FromSeconds(45)));
                // A failed read stops polling but leaves AutoReceiveEnabled set.
                Assert.True(sms.AutoReceiveEnabled);
                Assert.Null(received.Content);
                Assert.Equal("短信猫设备的短信读取失败！", received.Exception.Message);
            }
        }
    }
}
