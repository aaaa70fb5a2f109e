namespace ExitGames.Client.Photon
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// The client's connection to a server application over TCP. Every callback to the listener runs
    /// inside Service, on the thread that calls it.
    /// </summary>
    public class PhotonPeer
    {
        private readonly IPhotonPeerListener listener;

        /// <summary>Callbacks waiting for the next Service.</summary>
        private readonly ConcurrentQueue<Action> callbacks = new ConcurrentQueue<Action>();

        /// <summary>Operation messages waiting for the next Service.</summary>
        private readonly ConcurrentQueue<object[]> outgoing = new ConcurrentQueue<object[]>();

        /// <summary>Set once the connection is up and the init is sent; cleared on disconnect.</summary>
        private volatile NetworkStream stream;

        private int invocationId;

        public PhotonPeer(IPhotonPeerListener listener)
        {
            this.listener = listener;
            this.ChannelCount = 2;
        }

        /// <summary>
        /// The number of channels; operations go on channels 0 to ChannelCount - 1.
        /// </summary>
        public byte ChannelCount { get; set; }

        /// <summary>
        /// Starts connecting to "host:port" and tells the server the application name. Returns false
        /// when the address has no port or its host can't be resolved; true only means the attempt
        /// started: Service reports StatusCode.Connect or StatusCode.Disconnect later.
        /// </summary>
        public bool Connect(string serverAddress, string appName)
        {
            int colon = serverAddress.LastIndexOf(':');
            int port;
            IPAddress[] addresses;
            if (colon < 0 || !int.TryParse(serverAddress.Substring(colon + 1), out port))
            {
                return false;
            }

            try
            {
                addresses = Dns.GetHostAddresses(serverAddress.Substring(0, colon));
            }
            catch (SocketException)
            {
                return false;
            }

            if (addresses.Length == 0)
            {
                return false;
            }

            new Thread(() => this.Receive(addresses, port, appName)) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Runs the callbacks that are due, then sends the queued operations.
        /// </summary>
        public void Service()
        {
            Action callback;
            while (this.callbacks.TryDequeue(out callback))
            {
                callback();
            }

            object[] message;
            NetworkStream current = this.stream;
            while (current != null && this.outgoing.TryDequeue(out message))
            {
                try
                {
                    Protocol.Write(current, message);
                }
                catch (Exception e)
                {
                    // Closing the stream ends the receiving thread, which reports the Disconnect.
                    this.listener.DebugReturn(DebugLevel.ERROR, "Send failed: " + e.Message);
                    current.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Queues an operation for the next Service and returns its invocation id, which comes back
        /// in its OperationResult. sendReliable changes nothing over TCP.
        /// </summary>
        public short OpCustom(byte customOpCode, Hashtable customOpParameters, bool sendReliable, byte channelId = 0)
        {
            if (channelId >= this.ChannelCount)
            {
                this.callbacks.Enqueue(() => this.listener.DebugReturn(DebugLevel.ERROR,
                    "Operation " + customOpCode + " not sent: channel " + channelId + " is not below ChannelCount " + this.ChannelCount));
                return -1;
            }

            short id = (short)Interlocked.Increment(ref this.invocationId);
            this.outgoing.Enqueue(new object[] { (byte)MessageKind.Operation, channelId, customOpCode, id, customOpParameters });
            return id;
        }

        /// <summary>
        /// Runs on its own thread: connects, sends the init, then queues the dispatch of each
        /// message that arrives, and the Disconnect status when the connection fails or ends.
        /// </summary>
        private void Receive(IPAddress[] addresses, int port, string appName)
        {
            string reason = null;
            foreach (IPAddress address in addresses)
            {
                using (TcpClient client = new TcpClient(address.AddressFamily))
                {
                    try
                    {
                        client.Connect(address, port);
                    }
                    catch (SocketException e)
                    {
                        reason = "Connect to " + address + " failed: " + e.Message;
                        continue;
                    }

                    try
                    {
                        NetworkStream connected = client.GetStream();
                        Protocol.Write(connected, (byte)MessageKind.Init, appName);
                        this.stream = connected;
                        this.callbacks.Enqueue(() => this.listener.PeerStatusCallback(StatusCode.Connect));

                        object[] message;
                        while ((message = Protocol.Read(connected)) != null)
                        {
                            this.Dispatch(message);
                        }

                        reason = "The server closed the connection";
                    }
                    catch (Exception e)
                    {
                        reason = e.Message;
                    }

                    this.stream = null;
                    break;
                }
            }

            this.callbacks.Enqueue(() => this.listener.DebugReturn(DebugLevel.ERROR, reason));
            this.callbacks.Enqueue(() => this.listener.PeerStatusCallback(StatusCode.Disconnect));
        }

        private void Dispatch(object[] message)
        {
            switch ((MessageKind)(byte)message[0])
            {
                case MessageKind.Response:
                    this.callbacks.Enqueue(() => this.listener.OperationResult((byte)message[1], (short)message[2], (Hashtable)message[4], (short)message[3]));
                    break;
                case MessageKind.Event:
                    this.callbacks.Enqueue(() => this.listener.EventAction((byte)message[1], (Hashtable)message[2]));
                    break;
            }
        }
    }
}
