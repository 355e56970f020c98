/*
 * Starts vRemotingTestServer.exe under mono as a separate process, each run in its own temp
 * folder, with an optional DefaultSetting.xml. Run collects stdout lines under a lock, and WaitFor
 * polls them for an expected message. Enter sends a newline to stdin and waits for the process to
 * exit. Dispose kills a process that is still running and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Garberex.DataComm.vRemoting.Tests
{
    /// <summary> Runs 009 (vRemotingTestServer.exe) under mono in a folder of its own with a DefaultSetting.xml on a loopback port.</summary>
    public class ServerProgramTests
    {
        sealed class Run : IDisposable
        {
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "vRemotingServer-" + Guid.NewGuid().ToString("N"));

            public Run(string settings)
            {
                Directory.CreateDirectory(Folder);
                // A null settings string writes no DefaultSetting.xml; the missing-file case uses
                // this.
                if (settings != null) File.WriteAllText(Path.Combine(Folder, "DefaultSetting.xml"), settings);
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vRemotingTestServer.exe");
                // The working directory is Folder, where the settings file was written. UTF-8
                // output decoding lets the non-ASCII messages match.
                process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = Folder, UseShellExecute = false,
                    RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 } };
                // The handler runs on another thread, hence the lock; the end-of-stream callback
                // has null Data and appends an empty line.
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
            }

            public string Output { get { lock (output) return output.ToString(); } }

            public void WaitFor(string text)
            {
                // The failure message includes everything printed so far.
                Assert.True(SpinWait.SpinUntil(() => Output.Contains(text), 30000), "no \"" + text + "\" in:\n" + Output);
            }

            public void Enter()
            {
                Assert.False(process.HasExited);
                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(20000));
                // After the timed wait succeeds, the parameterless WaitForExit also waits for
                // redirected output to be fully read, so Output is complete.
                process.WaitForExit();
            }

            public void Dispose()
            {
                // Covers a test that failed before Enter was sent.
                if (!process.HasExited) process.Kill();
                Directory.Delete(Folder, true);
            }
        }

        /// <summary> 009 starts, serves until Enter, then closes.</summary>
        [Fact]
        public void ServerStartsServesUntilEnterAndCloses()
        {
            using (Run run = new Run(ServerFixture.Settings(ServerFixture.FreePort())))
            {
                // The startup line lists both service addresses of host One.
                run.WaitFor("One/HelloService.v,One/Quiet.v:服务启动完毕...");
                Assert.Contains("应用程序启动中...", run.Output);
                run.Enter();
                Assert.Contains("服务已关闭...", run.Output);
                Assert.Contains("应用程序关闭成功...", run.Output);
            }
        }

        [Fact]
        public void TwoHostsOnOnePortAreServedByOneServer()
        {
            int port = ServerFixture.FreePort();
            // Renames host One to Two and drops the opening Application tag, leaving "<Host
            // Name="Two" …>…</Host></Application>". This replaces the closing tag of the first
            // document, so one Application holds both hosts on one port.
            string two = ServerFixture.Settings(port).Replace("Name=\"One\"", "Name=\"Two\"").Replace("<Application Name=\"Test\">", "");
            using (Run run = new Run(ServerFixture.Settings(port).Replace("</Application>", two)))
            {
                run.WaitFor("服务启动完毕...");
                foreach (string host in new[] { "One", "Two" })
                {
                    // The host name in the URL path picks which host's HelloService answers.
                    var proxy = Garberex.DataComm.vRemoting.Client.ProxyFactory.Create<vRemotingTest.Comm.IService>("tcp://127.0.0.1:" + port + "/" + host + "/HelloService.v");
                    Assert.Equal(5, proxy.Sum(2, 3));
                    ((IDisposable)proxy).Dispose();
                }
                run.Enter();
            }
        }

        /// <summary>
        /// No settings file must print a message naming DefaultSetting.xml; Port="0" must print the
        /// InvalidPort error code.
        /// </summary>
        [Theory]
        [InlineData(null, "DefaultSetting.xml")]
        [InlineData("<Application Name=\"A\"><Host Name=\"One\" Port=\"0\" /></Application>", "[ErrorCode]: InvalidPort")]
        public void MissingOrBrokenSettingsPrintTheErrorAndWaitForEnter(string settings, string printed)
        {
            using (Run run = new Run(settings))
            {
                run.WaitFor(printed);
                Thread.Sleep(300);
                run.Enter();
                // After a settings error the program still waits for Enter, but never reaches
                // startup.
                Assert.DoesNotContain("应用程序启动中", run.Output);
            }
        }
    }
}
