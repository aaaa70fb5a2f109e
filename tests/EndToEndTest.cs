/*
 * Runs the built EZClient.dll as a separate dotnet process alongside an EZServerApplication on
 * port 5055. It types a member id, password and name on the client's standard input. It then
 * checks that the output shows the connect, the login reply and the greeting, in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using EZServer;
using Xunit;

namespace Tests
{
    public class EndToEndTest
    {
        [Fact]
        public void TheClientLogsInAndGetsItsWaitingRoomReply()
        {
            EZServerApplication server = new EZServerApplication();
            server.Start(5055);
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "EZClient.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            StringBuilder output = new StringBuilder();
            using (Process client = Process.Start(start))
            {
                // Output lines arrive on another thread, so the builder is written and read only
                // under its lock.
                client.OutputDataReceived += (sender, line) => { lock (output) { output.AppendLine(line.Data); } };
                client.BeginOutputReadLine();
                client.StandardInput.Write("test\n1234\nTom\n");
                client.StandardInput.Flush();
                // Polls every 100 ms, up to 300 times (30 seconds), for the greeting; if it never
                // comes, the checks below report what is missing.
                for (int i = 0; i < 300 && !Read(output).Contains("Hello Tom"); i++)
                {
                    Thread.Sleep(100);
                }

                // The client's loop never ends by itself.
                client.Kill();
                server.Stop();
            }

            string text = Read(output);
            int at = 0;
            foreach (string expected in new[] { "PeerStatusCallback:Connect", "Login Success", "Ret=1", "MemberID=test", "MemberPW=1234", "Hello Tom" })
            {
                // Each search starts where the previous match began, so the expected texts must
                // appear in this order.
                at = text.IndexOf(expected, at);
                Assert.True(at >= 0, expected + " missing or out of order in:\n" + text);
            }
        }

        private static string Read(StringBuilder output)
        {
            lock (output)
            {
                return output.ToString();
            }
        }
    }
}
