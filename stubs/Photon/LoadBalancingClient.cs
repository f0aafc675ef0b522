// Stand-in for the Photon realtime client library (not the vendor's code): the client of the room
// server in stubs/PhotonServer. Connect() takes the server's address from the environment variable
// PHOTON_SERVER (host:port) and joins the lobby by itself; Service(), called by the game every frame,
// hands out on the caller's thread everything the network thread has received: it updates State, the
// lobby's room list, CurrentRoom and its players, then calls OnOperationResponse or OnEvent.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingClient
    {
        public readonly LoadBalancingPeer loadBalancingPeer = new LoadBalancingPeer();

        public ClientState State { get; private set; }
        /// <summary>This client's player; while in a room it is the very object in CurrentRoom.Players.</summary>
        public Player LocalPlayer { get; }
        /// <summary>The room this client is in, null out of a room.</summary>
        public Room CurrentRoom { get; private set; }
        /// <summary>The open, visible rooms by name; kept up to date while in the lobby.</summary>
        public Dictionary<string, RoomInfo> RoomInfoList { get; private set; } = new Dictionary<string, RoomInfo>();
        public int PlayersInRoomsCount { get; private set; }
        /// <summary>Connected players not in a room.</summary>
        public int PlayersOnMasterCount { get; private set; }
        /// <summary>All rooms, listed or not.</summary>
        public int RoomsCount { get; private set; }

        public LoadBalancingClient()
        {
            State = ClientState.Uninitialized;
            LocalPlayer = new Player(loadBalancingPeer, -1, null);
        }

        /// <summary>The local player's name, sent when it creates or joins a room.</summary>
        public string PlayerName
        {
            get { return LocalPlayer.Name; }
            set { LocalPlayer.Name = value; }
        }

        /// <summary>
        /// Starts connecting to the server named by PHOTON_SERVER=host:port and then joins the lobby:
        /// State goes Connecting, then JoinedLobby (or Disconnected if the server can't be reached) in a
        /// later Service(). With PHOTON_SERVER unset or not host:port, State goes Disconnected at once and
        /// this returns false.
        /// </summary>
        public bool Connect()
        {
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            int colon = address == null ? -1 : address.LastIndexOf(':');
            int port;
            if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
            {
                State = ClientState.Disconnected;
                return false;
            }
            State = ClientState.Connecting;
            loadBalancingPeer.Connect(address.Substring(0, colon), port);
            return true;
        }

        /// <summary>Closes the connection (the server takes it as leaving the room) at once.</summary>
        public void Disconnect()
        {
            loadBalancingPeer.Disconnect();
            LeftRoom();
            State = ClientState.Disconnected;
        }

        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            Message request = JoinRequest(OperationCode.CreateGame);
            request[WireKey.RoomName] = roomName;
            request[WireKey.MaxPlayers] = roomOptions == null ? (byte)0 : roomOptions.MaxPlayers;
            return SendJoin(request);
        }

        /// <summary>Joins a room by name; a free actorNumber other than 0 is taken as this player's number.</summary>
        public bool OpJoinRoom(string roomName, int actorNumber = 0)
        {
            Message request = JoinRequest(OperationCode.JoinGame);
            request[WireKey.RoomName] = roomName;
            request[ParameterCode.ActorNr] = actorNumber;
            return SendJoin(request);
        }

        /// <summary>Joins an open, visible room that is not full, whose properties include the expected ones (if any) and, unless expectedMaxPlayers is 0, with that many seats.</summary>
        public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            Message request = JoinRequest(OperationCode.JoinRandomGame);
            request[WireKey.RoomProperties] = expectedCustomRoomProperties;
            request[WireKey.MaxPlayers] = expectedMaxPlayers;
            return SendJoin(request);
        }

        /// <summary>Leaves the room: State goes Leaving, then JoinedLobby with CurrentRoom null.</summary>
        public bool OpLeaveRoom()
        {
            if (State != ClientState.Joined || !loadBalancingPeer.Send(new Message(Protocol.Request, OperationCode.Leave)))
                return false;
            State = ClientState.Leaving;
            return true;
        }

        public void Service()
        {
            Message message;
            while (loadBalancingPeer.TryReceive(out message))
            {
                if (message.Type == Protocol.Status)
                    TakeStatus(message.Code);
                else if (message.Type == Protocol.Response)
                    TakeResponse(message);
                else if (message.Code == EventCode.RoomList)
                    TakeRoomList(message);
                else
                    TakeEvent(message);
            }
        }

        /// <summary>
        /// Called from Service() for every event of the room: the other players' own events, and Join,
        /// Leave and PropertiesChanged after CurrentRoom has been updated for them.
        /// </summary>
        protected virtual void OnEvent(EventData photonEvent)
        {
        }

        /// <summary>
        /// Called from Service() for the server's answer to joining the lobby, creating, joining or leaving
        /// a room, after State has changed for it (a failed join leaves the client in JoinedLobby).
        /// </summary>
        protected virtual void OnOperationResponse(OperationResponse operationResponse)
        {
        }

        Message JoinRequest(byte operationCode)
        {
            Message request = new Message(Protocol.Request, operationCode);
            request[WireKey.PlayerName] = LocalPlayer.Name;
            request[WireKey.PlayerProperties] = LocalPlayer.CustomProperties;
            return request;
        }

        bool SendJoin(Message request)
        {
            if (State != ClientState.JoinedLobby || !loadBalancingPeer.Send(request))
                return false;
            State = ClientState.Joining;
            return true;
        }

        void TakeStatus(byte status)
        {
            if (status == Protocol.Connected)
            {
                loadBalancingPeer.Send(new Message(Protocol.Request, OperationCode.JoinLobby));
            }
            else
            {
                Disconnect();
            }
        }

        void TakeResponse(Message response)
        {
            int returnCode = (int)response[WireKey.ReturnCode];
            byte operationCode = response.Code;
            if (operationCode == OperationCode.Leave)
            {
                LeftRoom();
                State = ClientState.JoinedLobby;
            }
            else if (operationCode == OperationCode.JoinLobby || returnCode != ErrorCode.Ok)
            {
                State = ClientState.JoinedLobby;
            }
            else
            {
                EnterRoom(response);
                State = ClientState.Joined;
            }
            OnOperationResponse(new OperationResponse
            {
                OperationCode = operationCode,
                ReturnCode = returnCode,
                DebugMessage = (string)response[WireKey.DebugMessage]
            });
        }

        void EnterRoom(Message response)
        {
            Room room = new Room(loadBalancingPeer, (string)response[WireKey.RoomName], (bool)response[WireKey.IsOpen], (bool)response[WireKey.IsVisible]);
            Room.Merge(room.CustomProperties, (Hashtable)response[WireKey.RoomProperties]);
            LocalPlayer.ID = (int)response[ParameterCode.ActorNr];
            int[] actors = (int[])response[ParameterCode.ActorList];
            string[] names = (string[])response[WireKey.PlayerNames];
            Hashtable properties = (Hashtable)response[WireKey.PlayerProperties];
            for (int i = 0; i < actors.Length; i++)
            {
                if (actors[i] == LocalPlayer.ID)
                    AddPlayer(room, LocalPlayer);
                else
                    AddPlayer(room, NewPlayer(actors[i], names[i], (Hashtable)properties[actors[i]]));
            }
            CurrentRoom = room;
        }

        void LeftRoom()
        {
            if (CurrentRoom == null)
                return;
            foreach (Player player in CurrentRoom.Players.Values)
                player.room = null;
            CurrentRoom = null;
        }

        Player NewPlayer(int actorNr, string name, Hashtable properties)
        {
            Player player = new Player(loadBalancingPeer, actorNr, name);
            Room.Merge(player.CustomProperties, properties);
            return player;
        }

        static void AddPlayer(Room room, Player player)
        {
            room.Players[player.ID] = player;
            player.room = room;
        }

        void TakeRoomList(Message list)
        {
            string[] names = (string[])list[WireKey.RoomNames];
            int[] counts = (int[])list[WireKey.RoomPlayerCounts];
            Dictionary<string, RoomInfo> rooms = new Dictionary<string, RoomInfo>();
            for (int i = 0; i < names.Length; i++)
                rooms[names[i]] = new RoomInfo(names[i], counts[i]);
            RoomInfoList = rooms;
            PlayersInRoomsCount = (int)list[WireKey.PlayersInRoomsCount];
            PlayersOnMasterCount = (int)list[WireKey.PlayersOnMasterCount];
            RoomsCount = (int)list[WireKey.RoomsCount];
        }

        void TakeEvent(Message message)
        {
            Room room = CurrentRoom;
            Player player;
            if (message.Code == EventCode.Join)
            {
                AddPlayer(room, NewPlayer((int)message[ParameterCode.ActorNr], (string)message[WireKey.PlayerName], (Hashtable)message[WireKey.PlayerProperties]));
            }
            else if (message.Code == EventCode.Leave)
            {
                if (room.Players.Remove((int)message[ParameterCode.ActorNr], out player))
                    player.room = null;
            }
            else if (message.Code == EventCode.PropertiesChanged)
            {
                int target = (int)message[ParameterCode.TargetActorNr];
                Hashtable properties = (Hashtable)message[ParameterCode.Properties];
                if (target == 0)
                {
                    if (properties != null)
                        Room.Merge(room.CustomProperties, properties);
                    room.SetOpenVisible(message[WireKey.IsOpen], message[WireKey.IsVisible]);
                }
                else if (properties != null && room.Players.TryGetValue(target, out player))
                {
                    Room.Merge(player.CustomProperties, properties);
                }
            }
            OnEvent(new EventData { Code = message.Code, Parameters = message.Parameters });
        }
    }
}
