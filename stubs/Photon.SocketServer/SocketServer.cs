// Stand-in for the socket-server host's Photon.SocketServer API, which no registry serves: the
// members that EZServer calls, and the host's part of serving an Application over TCP on loopback.
// Messages use the wire format of the client library (ExitGames.Client.Photon.Protocol).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace Photon.SocketServer
{
    /// <summary>
    /// Over TCP every message is delivered reliably; callers cast their numbers to this type.
    /// </summary>
    public enum Reliability : byte
    {
    }

    /// <summary>
    /// A client's connection, as seen by the application's code.
    /// </summary>
    public interface IPeer
    {
        void OnOperationRequest(OperationRequest request);

        void OnDisconnect();
    }

    /// <summary>
    /// What the client asked for when it connected.
    /// </summary>
    public class InitRequest
    {
        public InitRequest(string applicationId)
        {
            this.ApplicationId = applicationId;
        }

        public string ApplicationId { get; private set; }
    }

    public class OperationRequest
    {
        public OperationRequest(byte channelId, byte operationCode, short invocationId, Dictionary<short, object> parameters)
        {
            this.ChannelId = channelId;
            this.OperationCode = operationCode;
            this.InvocationId = invocationId;
            this.Params = parameters;
        }

        public byte ChannelId { get; private set; }

        public byte OperationCode { get; private set; }

        public short InvocationId { get; private set; }

        public Dictionary<short, object> Params { get; private set; }
    }

    public class OperationResponse
    {
        public OperationResponse(OperationRequest request, short returnCode, string debugMessage, Dictionary<short, object> parameters)
        {
            this.Request = request;
            this.ReturnCode = returnCode;
            this.Parameters = parameters;
        }

        public OperationRequest Request { get; private set; }

        public short ReturnCode { get; private set; }

        public Dictionary<short, object> Parameters { get; private set; }
    }

    public class EventData
    {
        public EventData(byte eventCode, Dictionary<short, object> data, Reliability reliability, byte channelId, bool encrypted)
        {
            this.Code = eventCode;
            this.Data = data;
        }

        public byte Code { get; private set; }

        public Dictionary<short, object> Data { get; private set; }
    }

    /// <summary>
    /// The low-level peer: writes responses and events to its client.
    /// </summary>
    public class PhotonPeer
    {
        private readonly Stream stream;

        public PhotonPeer(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Sends the response with its request's operation code and invocation id.
        /// </summary>
        public void SendOperationResponse(OperationResponse response)
        {
            this.Send((byte)MessageKind.Response, response.Request.OperationCode, response.ReturnCode, response.Request.InvocationId, ToHashtable(response.Parameters));
        }

        public void SendEvent(EventData eventData)
        {
            this.Send((byte)MessageKind.Event, eventData.Code, ToHashtable(eventData.Data));
        }

        private void Send(params object[] message)
        {
            lock (this.stream)
            {
                Protocol.Write(this.stream, message);
            }
        }

        // The client receives parameters as a Hashtable with byte keys.
        private static Hashtable ToHashtable(Dictionary<short, object> parameters)
        {
            Hashtable table = new Hashtable();
            foreach (KeyValuePair<short, object> entry in parameters)
            {
                table[(byte)entry.Key] = entry.Value;
            }

            return table;
        }
    }

    /// <summary>
    /// The server application that the host loads.
    /// </summary>
    public abstract class Application
    {
        private TcpListener listener;

        /// <summary>
        /// Calls Setup, then serves clients on the loopback address and the given port (0 picks a
        /// free one) until Stop. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            this.Setup();
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)this.listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops accepting clients and calls TearDown.
        /// </summary>
        public void Stop()
        {
            this.listener.Stop();
            this.TearDown();
        }

        protected abstract IPeer CreatePeer(PhotonPeer photonPeer, InitRequest initRequest);

        protected abstract void Setup();

        protected abstract void TearDown();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = this.listener.AcceptTcpClient();
                    new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        // Reads the client's init, then hands each request to its peer until the client goes.
        private void Serve(TcpClient client)
        {
            IPeer peer = null;
            try
            {
                NetworkStream stream = client.GetStream();
                object[] message = Protocol.Read(stream);
                if (message == null || (MessageKind)(byte)message[0] != MessageKind.Init)
                {
                    return;
                }

                peer = this.CreatePeer(new PhotonPeer(stream), new InitRequest((string)message[1]));
                while ((message = Protocol.Read(stream)) != null)
                {
                    Dictionary<short, object> parameters = new Dictionary<short, object>();
                    foreach (DictionaryEntry entry in (Hashtable)message[4])
                    {
                        parameters[Convert.ToInt16(entry.Key)] = entry.Value;
                    }

                    peer.OnOperationRequest(new OperationRequest((byte)message[1], (byte)message[2], (short)message[3], parameters));
                }
            }
            catch (Exception)
            {
                // The connection was lost, or sent what the wire format can't read: drop it.
            }
            finally
            {
                client.Close();
                if (peer != null)
                {
                    peer.OnDisconnect();
                }
            }
        }
    }
}
