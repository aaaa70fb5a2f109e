/*
 * Drives the client library's PhotonPeer through a Recorder. The first class checks connect
 * failures with no server running. The second starts an EZServerApplication on a free loopback
 * port for each test and waits for Connect. Each test then sends LoginOperation requests on chosen
 * channels and checks the first OperationResult. xUnit builds a new instance, and so a new server
 * and client, for each test, which is why Results[0] is the first reply within that test.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using EZServer;
using ExitGames.Client.Photon;
using Xunit;
using ZalviLio;

namespace Tests
{
    /// <summary>
    /// The client library without a server.
    /// </summary>
    public class ClientLibraryTests
    {
        [Fact]
        public void ConnectFailsForAHostThatCannotBeResolved()
        {
            // The .invalid top-level domain is reserved and never resolves, so
            // Dns.GetHostAddresses throws and Connect returns false before any thread starts.
            Assert.False(new Recorder().Peer.Connect("no-such-host.invalid:5055", "EZServer"));
        }

        [Fact]
        public void ServiceReportsDisconnectWhenNothingListens()
        {
            // Binding port 0 yields a free port; stopping the listener right after leaves nothing
            // there, so the connection attempt is refused.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Recorder nobody = new Recorder();
            // Connect still returns true because the address parses and resolves; the refusal
            // comes later, when Receive queues an error and then Disconnect, which Pump's Service
            // calls run.
            Assert.True(nobody.Peer.Connect("127.0.0.1:" + port, "EZServer"));
            nobody.Pump(() => nobody.Statuses.Contains(StatusCode.Disconnect));
            // Receive queues Connect only after a TCP connect and the init write succeed, so its
            // absence shows no connection was made.
            Assert.DoesNotContain(StatusCode.Connect, nobody.Statuses);
        }
    }

    /// <summary>
    /// The client library, and the server's error branches behind the stand-in host, sent with the
    /// client library's PhotonPeer.
    /// </summary>
    public class ClientServerTests : IDisposable
    {
        private readonly EZServerApplication server = new EZServerApplication();
        private readonly Recorder client = new Recorder();

        public ClientServerTests()
        {
            // Port 0 lets the listener pick a free port; waiting for Connect means the peer's
            // stream is set, so operations a test queues go out on the next Service.
            int port = this.server.Start(0);
            Assert.True(this.client.Peer.Connect("127.0.0.1:" + port, "EZServer"));
            this.client.Pump(() => this.client.Statuses.Contains(StatusCode.Connect));
        }

        public void Dispose()
        {
            this.server.Stop();
        }

        /// <summary>
        /// The first call is refused inside OpCustom, which returns -1 and queues only an error
        /// callback; this relies on (byte)Channel.Max being at least the default ChannelCount of 2.
        /// </summary>
        [Fact]
        public void AChannelAtOrAboveChannelCountIsNotSent()
        {
            // Were it sent, the server's "Unknow channelId" reply would come before the login's.
            this.client.Peer.OpCustom((byte)OperationCode.LoginOperation, new Hashtable(), true, (byte)Channel.Max);
            this.client.Peer.OpCustom((byte)OperationCode.LoginOperation, new Hashtable(), true);
            this.client.Pump(() => this.client.Results.Count > 0);

            // One error is the refused channel; the plain login's failure being the first reply
            // shows nothing went out on Channel.Max.
            Assert.Single(this.client.Errors);
            Assert.Equal("Login Fail", this.client.Results[0].Values[(byte)1]);
        }

        [Fact]
        public void AWrongPasswordGetsCode2AndTheMessage()
        {
            MemberData member = new MemberData { MemberID = "test", MemberPW = "4321" };
            var result = this.Send(new Hashtable { { (byte)ParamKey.Params, member.GetHashtable() } }, Channel.MemberIO);

            Assert.Equal(((byte)OperationCode.LoginOperation, 2), (result.OpCode, result.ReturnCode));
            Assert.Equal("帳號密碼錯誤；IDまたはパスワードが正しくありません；Wrong id or password", result.Values[(byte)ParamKey.Message]);
        }

        [Fact]
        public void ALoginWithOtherThanOneParameterFails()
        {
            var result = this.Send(new Hashtable(), Channel.MemberIO);

            Assert.Equal(2, result.ReturnCode);
            Assert.Equal("Login Fail", result.Values[(byte)1]);
        }

        [Fact]
        public void AnUnknownChannelGetsCode2()
        {
            // Raising ChannelCount to 3 lets Channel.Max past the client's own check, so the
            // server is what rejects the channel.
            this.client.Peer.ChannelCount = 3;
            var result = this.Send(new Hashtable { { (byte)ParamKey.Params, "x" } }, Channel.Max);

            Assert.Equal(2, result.ReturnCode);
            Assert.Equal("Unknow channelId", result.Values[(byte)1]);
        }

        /// <summary>
        /// Sends one LoginOperation on the given channel and pumps until the first OperationResult
        /// arrives, returning that reply.
        /// </summary>
        private (byte OpCode, int ReturnCode, Hashtable Values) Send(Hashtable parameters, Channel channel)
        {
            this.client.Peer.OpCustom((byte)OperationCode.LoginOperation, parameters, true, (byte)channel);
            this.client.Pump(() => this.client.Results.Count > 0);
            return this.client.Results[0];
        }
    }
}
