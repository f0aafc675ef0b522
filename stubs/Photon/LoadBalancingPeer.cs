// Stand-in for the Photon realtime client library (not the vendor's code): the connection to the room
// server. A background thread connects and reads frames into a queue that LoadBalancingClient.Service()
// empties on the caller's thread; sends are written straight to the socket from the caller's thread.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingPeer
    {
        Connection connection;

        /// <summary>
        /// Sends an event to the other players in the room (never back to this client). The content (a
        /// Hashtable, another supported value, or null) arrives as the CustomEventContent parameter, left
        /// out when null; ActorNr is the sender. The connection is TCP, so every event is delivered in
        /// order and sendReliable changes nothing.
        /// </summary>
        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            Message request = new Message(Protocol.Request, OperationCode.RaiseEvent);
            request[WireKey.EventCode] = eventCode;
            if (customEventContent != null)
                request[ParameterCode.CustomEventContent] = customEventContent;
            if (raiseEventOptions != null)
                request[WireKey.Cache] = raiseEventOptions.CachingOption;
            return Send(request);
        }

        /// <summary>Properties of the player actorNr, or of the room when actorNr is 0.</summary>
        internal bool OpSetProperties(int actorNr, Hashtable properties, bool? isOpen, bool? isVisible)
        {
            Message request = new Message(Protocol.Request, OperationCode.SetProperties);
            request[ParameterCode.TargetActorNr] = actorNr;
            if (properties != null)
                request[ParameterCode.Properties] = properties;
            if (isOpen.HasValue)
                request[WireKey.IsOpen] = isOpen.Value;
            if (isVisible.HasValue)
                request[WireKey.IsVisible] = isVisible.Value;
            return Send(request);
        }

        internal void Connect(string host, int port)
        {
            Disconnect();
            connection = new Connection();
            connection.Start(host, port);
        }

        internal void Disconnect()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        internal bool Send(Message request)
        {
            return connection != null && connection.Send(request);
        }

        internal bool TryReceive(out Message message)
        {
            message = null;
            return connection != null && connection.Received.TryDequeue(out message);
        }

        class Connection
        {
            readonly TcpClient tcp = new TcpClient();
            volatile NetworkStream stream;

            public readonly ConcurrentQueue<Message> Received = new ConcurrentQueue<Message>();

            public void Start(string host, int port)
            {
                Thread reader = new Thread(() => Run(host, port));
                reader.IsBackground = true;
                reader.Start();
            }

            void Run(string host, int port)
            {
                try
                {
                    tcp.Connect(host, port);
                    tcp.NoDelay = true;
                    stream = tcp.GetStream();
                }
                catch (Exception)
                {
                    Received.Enqueue(new Message(Protocol.Status, Protocol.ConnectFailed));
                    return;
                }
                Received.Enqueue(new Message(Protocol.Status, Protocol.Connected));
                try
                {
                    Message message;
                    while ((message = Protocol.ReadFrame(stream)) != null)
                        Received.Enqueue(message);
                }
                catch (Exception)
                {
                }
                Received.Enqueue(new Message(Protocol.Status, Protocol.ConnectionLost));
            }

            public bool Send(Message message)
            {
                if (stream == null)
                    return false;
                byte[] frame = Protocol.Encode(message);
                try
                {
                    stream.Write(frame, 0, frame.Length);
                    return true;
                }
                catch (Exception)
                {
                    // The reader then sees the closed socket and reports the connection lost.
                    tcp.Close();
                    return false;
                }
            }

            public void Close()
            {
                tcp.Close();
            }
        }
    }
}
