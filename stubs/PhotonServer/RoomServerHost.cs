// Stand-in for the Photon cloud: a room server on 127.0.0.1 for the client library in stubs/Photon,
// using its wire codec. One lobby with the list of open, visible rooms pushed to the clients in it;
// rooms with a player limit, actor numbers from 1, player and room properties, events to the other
// players only, an event cache handed to late joiners, Leave notices. The master client is the
// lowest actor number, which every client works out from the room's players. One thread reads each
// connection; all state is changed under one lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using ExitGames.Client.Photon.LoadBalancing;

namespace PhotonServer
{
    public static class RoomServerHost
    {
        /// <summary>Listens on 127.0.0.1:port until disposed.</summary>
        public static IDisposable Start(int port)
        {
            return new RoomServer(port);
        }
    }

    class Connection
    {
        public readonly TcpClient Tcp;
        public readonly NetworkStream Stream;
        public bool InLobby;
        public GameRoom Room;
        public int ActorNr;
        public string Name;
        public Hashtable Properties;

        public Connection(TcpClient tcp)
        {
            Tcp = tcp;
            Stream = tcp.GetStream();
        }
    }

    class GameRoom
    {
        public readonly string Name;
        public readonly byte MaxPlayers;
        public bool IsOpen = true;
        public bool IsVisible = true;
        public readonly Hashtable Properties = new Hashtable();
        public readonly SortedDictionary<int, Connection> Actors = new SortedDictionary<int, Connection>();
        public readonly List<byte[]> Cache = new List<byte[]>();
        public int NextActorNr = 1;

        public GameRoom(string name, byte maxPlayers)
        {
            Name = name;
            MaxPlayers = maxPlayers;
        }

        public bool IsFull
        {
            get { return MaxPlayers != 0 && Actors.Count >= MaxPlayers; }
        }
    }

    class RoomServer : IDisposable
    {
        readonly object gate = new object();
        readonly TcpListener listener;
        readonly List<Connection> connections = new List<Connection>();
        readonly Dictionary<string, GameRoom> rooms = new Dictionary<string, GameRoom>();

        public RoomServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (gate)
            {
                foreach (Connection connection in connections)
                    connection.Tcp.Close();
            }
        }

        void Accept()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                tcp.NoDelay = true;
                Connection connection = new Connection(tcp);
                lock (gate)
                    connections.Add(connection);
                Thread reader = new Thread(() => Serve(connection));
                reader.IsBackground = true;
                reader.Start();
            }
        }

        void Serve(Connection connection)
        {
            try
            {
                Message request;
                while ((request = Protocol.ReadFrame(connection.Stream)) != null)
                {
                    lock (gate)
                        Handle(connection, request);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (gate)
            {
                if (connection.Room != null)
                    RemoveFromRoom(connection);
                connections.Remove(connection);
                PushRoomList();
            }
            connection.Tcp.Close();
        }

        void Handle(Connection connection, Message request)
        {
            switch (request.Code)
            {
                case OperationCode.JoinLobby:
                    connection.InLobby = true;
                    Respond(connection, request.Code, ErrorCode.Ok, null);
                    PushRoomList();
                    break;
                case OperationCode.CreateGame:
                    CreateRoom(connection, request);
                    break;
                case OperationCode.JoinGame:
                    JoinRoom(connection, request);
                    break;
                case OperationCode.JoinRandomGame:
                    JoinRandomRoom(connection, request);
                    break;
                case OperationCode.Leave:
                    if (connection.Room == null)
                    {
                        Respond(connection, request.Code, ErrorCode.OperationNotAllowedInCurrentState, "Not in a room");
                        break;
                    }
                    RemoveFromRoom(connection);
                    Respond(connection, request.Code, ErrorCode.Ok, null);
                    PushRoomList();
                    break;
                case OperationCode.RaiseEvent:
                    RaiseEvent(connection, request);
                    break;
                case OperationCode.SetProperties:
                    SetProperties(connection, request);
                    break;
            }
        }

        void CreateRoom(Connection connection, Message request)
        {
            // The room name is used as given; Photon gives a room created with a null name a
            // generated unique one.
            string name = (string)request[WireKey.RoomName];
            if (!connection.InLobby || connection.Room != null)
                Respond(connection, request.Code, ErrorCode.OperationNotAllowedInCurrentState, "Not in the lobby");
            else if (rooms.ContainsKey(name))
                Respond(connection, request.Code, ErrorCode.GameIdAlreadyExists, "A room named " + name + " exists");
            else
            {
                GameRoom room = new GameRoom(name, (byte)request[WireKey.MaxPlayers]);
                rooms.Add(name, room);
                Enter(connection, room, request, 0);
            }
        }

        void JoinRoom(Connection connection, Message request)
        {
            string name = (string)request[WireKey.RoomName];
            GameRoom room;
            rooms.TryGetValue(name, out room);
            if (!connection.InLobby || connection.Room != null)
                Respond(connection, request.Code, ErrorCode.OperationNotAllowedInCurrentState, "Not in the lobby");
            else if (room == null)
                Respond(connection, request.Code, ErrorCode.GameDoesNotExist, "No room named " + name);
            else if (!room.IsOpen)
                Respond(connection, request.Code, ErrorCode.GameClosed, "The room " + name + " is closed");
            else if (room.IsFull)
                Respond(connection, request.Code, ErrorCode.GameFull, "The room " + name + " is full");
            else
                Enter(connection, room, request, (int)request[ParameterCode.ActorNr]);
        }

        void JoinRandomRoom(Connection connection, Message request)
        {
            Hashtable expected = (Hashtable)request[WireKey.RoomProperties];
            byte maxPlayers = (byte)request[WireKey.MaxPlayers];
            GameRoom room = rooms.Values.FirstOrDefault(r => r.IsOpen && r.IsVisible && !r.IsFull
                && (maxPlayers == 0 || r.MaxPlayers == maxPlayers)
                && (expected == null || expected.All(e => Equals(r.Properties[e.Key], e.Value))));
            if (!connection.InLobby || connection.Room != null)
                Respond(connection, request.Code, ErrorCode.OperationNotAllowedInCurrentState, "Not in the lobby");
            else if (room == null)
                Respond(connection, request.Code, ErrorCode.NoRandomMatchFound, "No room to join");
            else
                Enter(connection, room, request, 0);
        }

        /// <summary>Puts the player in the room as wantedActorNr if that is free, else as the next number.</summary>
        void Enter(Connection connection, GameRoom room, Message request, int wantedActorNr)
        {
            int actorNr = wantedActorNr > 0 && !room.Actors.ContainsKey(wantedActorNr) ? wantedActorNr : room.NextActorNr;
            room.NextActorNr = Math.Max(room.NextActorNr, actorNr + 1);
            connection.Room = room;
            connection.ActorNr = actorNr;
            connection.Name = (string)request[WireKey.PlayerName];
            connection.Properties = (Hashtable)request[WireKey.PlayerProperties];
            room.Actors.Add(actorNr, connection);

            Message response = Response(request.Code, ErrorCode.Ok, null);
            response[WireKey.RoomName] = room.Name;
            response[WireKey.IsOpen] = room.IsOpen;
            response[WireKey.IsVisible] = room.IsVisible;
            response[WireKey.RoomProperties] = room.Properties;
            response[ParameterCode.ActorNr] = actorNr;
            response[ParameterCode.ActorList] = room.Actors.Keys.ToArray();
            response[WireKey.PlayerNames] = room.Actors.Values.Select(c => c.Name).ToArray();
            Hashtable playerProperties = new Hashtable();
            foreach (Connection player in room.Actors.Values)
                playerProperties[player.ActorNr] = player.Properties;
            response[WireKey.PlayerProperties] = playerProperties;
            Send(connection, Protocol.Encode(response));
            foreach (byte[] cached in room.Cache)
                Send(connection, cached);

            // The Join event goes only to the players already in the room; Photon also sends it to
            // the player who joined.
            Message joined = new Message(Protocol.Event, EventCode.Join);
            joined[ParameterCode.ActorNr] = actorNr;
            joined[ParameterCode.ActorList] = room.Actors.Keys.ToArray();
            joined[WireKey.PlayerName] = connection.Name;
            joined[WireKey.PlayerProperties] = connection.Properties;
            SendToOthers(connection, joined);
            PushRoomList();
        }

        void RemoveFromRoom(Connection connection)
        {
            GameRoom room = connection.Room;
            room.Actors.Remove(connection.ActorNr);
            connection.Room = null;
            if (room.Actors.Count == 0)
            {
                rooms.Remove(room.Name);
                return;
            }
            Message left = new Message(Protocol.Event, EventCode.Leave);
            left[ParameterCode.ActorNr] = connection.ActorNr;
            left[ParameterCode.ActorList] = room.Actors.Keys.ToArray();
            byte[] frame = Protocol.Encode(left);
            foreach (Connection player in room.Actors.Values)
                Send(player, frame);
        }

        void RaiseEvent(Connection connection, Message request)
        {
            if (connection.Room == null)
                return;
            Message raised = new Message(Protocol.Event, (byte)request[WireKey.EventCode]);
            raised[ParameterCode.ActorNr] = connection.ActorNr;
            if (request.Parameters.ContainsKey(ParameterCode.CustomEventContent))
                raised[ParameterCode.CustomEventContent] = request[ParameterCode.CustomEventContent];
            // Events always go to every other player in the room; Photon can also send them to all
            // players including the sender, to the master client or to chosen actors.
            byte[] frame = SendToOthers(connection, raised);
            // Cached frames stay in the room after their sender leaves and go away only when the
            // room empties; Photon by default removes a leaving player's cached events from the
            // room.
            if (Equals(request[WireKey.Cache], (byte)EventCaching.AddToRoomCache))
                connection.Room.Cache.Add(frame);
        }

        /// <summary>Stores the changes of a player's (TargetActorNr) or the room's (0) properties and tells the others.</summary>
        void SetProperties(Connection connection, Message request)
        {
            GameRoom room = connection.Room;
            if (room == null)
                return;
            int target = (int)request[ParameterCode.TargetActorNr];
            Hashtable properties = (Hashtable)request[ParameterCode.Properties];
            if (target == 0)
            {
                if (properties != null)
                    ExitGames.Client.Photon.LoadBalancing.Room.Merge(room.Properties, properties);
                if (request[WireKey.IsOpen] != null)
                    room.IsOpen = (bool)request[WireKey.IsOpen];
                if (request[WireKey.IsVisible] != null)
                    room.IsVisible = (bool)request[WireKey.IsVisible];
            }
            else
            {
                Connection player;
                if (!room.Actors.TryGetValue(target, out player))
                    return;
                if (properties != null)
                    ExitGames.Client.Photon.LoadBalancing.Room.Merge(player.Properties, properties);
            }

            Message changed = new Message(Protocol.Event, EventCode.PropertiesChanged);
            foreach (KeyValuePair<byte, object> parameter in request.Parameters)
                changed[parameter.Key] = parameter.Value;
            changed[ParameterCode.ActorNr] = connection.ActorNr;
            SendToOthers(connection, changed);
            if (target == 0)
                PushRoomList();
        }

        /// <summary>Sends the open, visible rooms and the player counts to every client in the lobby.</summary>
        void PushRoomList()
        {
            // Each call sends the whole list, with only each room's name and player count; Photon
            // sends the full list once on joining the lobby and then only updates, and its entries
            // also carry each room's player limit.
            GameRoom[] listed = rooms.Values.Where(r => r.IsOpen && r.IsVisible).ToArray();
            Message list = new Message(Protocol.Event, EventCode.RoomList);
            list[WireKey.RoomNames] = listed.Select(r => r.Name).ToArray();
            list[WireKey.RoomPlayerCounts] = listed.Select(r => r.Actors.Count).ToArray();
            list[WireKey.PlayersInRoomsCount] = rooms.Values.Sum(r => r.Actors.Count);
            list[WireKey.PlayersOnMasterCount] = connections.Count(c => c.Room == null);
            list[WireKey.RoomsCount] = rooms.Count;
            byte[] frame = Protocol.Encode(list);
            foreach (Connection connection in connections)
            {
                if (connection.InLobby && connection.Room == null)
                    Send(connection, frame);
            }
        }

        static Message Response(byte operationCode, int returnCode, string debugMessage)
        {
            Message response = new Message(Protocol.Response, operationCode);
            response[WireKey.ReturnCode] = returnCode;
            response[WireKey.DebugMessage] = debugMessage;
            return response;
        }

        void Respond(Connection connection, byte operationCode, int returnCode, string debugMessage)
        {
            Send(connection, Protocol.Encode(Response(operationCode, returnCode, debugMessage)));
        }

        byte[] SendToOthers(Connection sender, Message message)
        {
            byte[] frame = Protocol.Encode(message);
            foreach (Connection player in sender.Room.Actors.Values)
            {
                if (player != sender)
                    Send(player, frame);
            }
            return frame;
        }

        static void Send(Connection connection, byte[] frame)
        {
            try
            {
                connection.Stream.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                // Its reader sees the closed socket and takes the player out.
                connection.Tcp.Close();
            }
        }
    }
}
