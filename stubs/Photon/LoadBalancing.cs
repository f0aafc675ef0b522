// Stand-in for the Photon realtime client library (not the vendor's code): the codes, options, rooms and
// players of the load-balancing API. The enums in the game's own LoadBalancingEnums.cs are not
// repeated here.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.Lite;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        Uninitialized,
        /// <summary>Connecting to the server and joining the lobby.</summary>
        Connecting,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        Disconnected
    }

    /// <summary>Event codes the server sends; the game's own events use codes below 200.</summary>
    public static class EventCode
    {
        /// <summary>A player joined the room. ActorNr: the new player (already in CurrentRoom.Players).</summary>
        public const byte Join = 255;
        /// <summary>A player left the room. ActorNr: who left (already gone from CurrentRoom.Players); ActorList: who is left.</summary>
        public const byte Leave = 254;
        /// <summary>Another client changed properties. ActorNr: who changed them; TargetActorNr: the player, or 0 for the room; Properties: the changes.</summary>
        public const byte PropertiesChanged = 253;
        // The lobby's room list; taken in by the client, not handed to OnEvent.
        internal const byte RoomList = 252;
    }

    public static class ParameterCode
    {
        public const byte ActorNr = 250;
        public const byte TargetActorNr = 251;
        public const byte ActorList = 252;
        public const byte Properties = 253;
        public const byte CustomEventContent = 254;
    }

    public static class OperationCode
    {
        public const byte JoinLobby = 1;
        public const byte CreateGame = 2;
        public const byte JoinGame = 3;
        public const byte JoinRandomGame = 4;
        public const byte Leave = 5;
        internal const byte RaiseEvent = 6;
        internal const byte SetProperties = 7;
    }

    public static class ErrorCode
    {
        public const int Ok = 0;
        public const int OperationNotAllowedInCurrentState = 1;
        public const int GameIdAlreadyExists = 2;
        public const int GameDoesNotExist = 3;
        public const int GameClosed = 4;
        public const int GameFull = 5;
        public const int NoRandomMatchFound = 6;
    }

    /// <summary>The server's answer to JoinLobby, CreateGame, JoinGame, JoinRandomGame or Leave.</summary>
    public class OperationResponse
    {
        public byte OperationCode;
        public int ReturnCode;
        public string DebugMessage;
    }

    public class RaiseEventOptions
    {
        public EventCaching CachingOption;
    }

    public class RoomOptions
    {
        /// <summary>0: no limit.</summary>
        public byte MaxPlayers;
    }

    /// <summary>The server has one lobby; this only names it.</summary>
    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    /// <summary>A room as listed in the lobby (LoadBalancingClient.RoomInfoList).</summary>
    public class RoomInfo
    {
        public string Name { get; }
        public virtual int PlayerCount { get; }

        internal RoomInfo(string name, int playerCount)
        {
            Name = name;
            PlayerCount = playerCount;
        }
    }

    /// <summary>The room this client is in (LoadBalancingClient.CurrentRoom).</summary>
    public class Room : RoomInfo
    {
        readonly LoadBalancingPeer peer;
        bool isOpen;
        bool isVisible;

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public Hashtable CustomProperties { get; } = new Hashtable();

        internal Room(LoadBalancingPeer peer, string name, bool isOpen, bool isVisible) : base(name, 0)
        {
            this.peer = peer;
            this.isOpen = isOpen;
            this.isVisible = isVisible;
        }

        public override int PlayerCount
        {
            get { return Players.Count; }
        }

        /// <summary>The player with the lowest actor number.</summary>
        public int MasterClientId
        {
            get { return Players.Count == 0 ? 0 : Players.Keys.Min(); }
        }

        /// <summary>Whether others can join. Setting it tells the server and the other players.</summary>
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                peer.OpSetProperties(0, null, value, null);
            }
        }

        /// <summary>Whether the lobby lists the room. Setting it tells the server and the other players.</summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                peer.OpSetProperties(0, null, null, value);
            }
        }

        /// <summary>Merges the properties here (a null value removes the key) and sends them to the server and the other players.</summary>
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Merge(CustomProperties, propertiesToSet);
            peer.OpSetProperties(0, propertiesToSet, null, null);
        }

        internal void SetOpenVisible(object open, object visible)
        {
            if (open != null)
                isOpen = (bool)open;
            if (visible != null)
                isVisible = (bool)visible;
        }

        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (KeyValuePair<object, object> entry in changes)
            {
                if (entry.Value == null)
                    target.Remove(entry.Key);
                else
                    target[entry.Key] = entry.Value;
            }
        }
    }

    /// <summary>A player in a room; equal to another Player with the same actor number (ID).</summary>
    public class Player
    {
        readonly LoadBalancingPeer peer;
        internal Room room;

        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        internal Player(LoadBalancingPeer peer, int id, string name)
        {
            this.peer = peer;
            ID = id;
            Name = name;
        }

        public bool IsMasterClient
        {
            get { return room != null && room.MasterClientId == ID; }
        }

        /// <summary>The player with the next higher actor number in the room, wrapping round to the lowest.</summary>
        public Player GetNext()
        {
            if (room == null)
                return null;
            int[] ids = room.Players.Keys.OrderBy(id => id).ToArray();
            int next = ids.FirstOrDefault(id => id > ID);
            return room.Players[next != 0 ? next : ids[0]];
        }

        /// <summary>
        /// Merges the properties here (a null value removes the key). In a room they also go to the server
        /// and the other players; out of a room the local player's properties are sent when it joins one.
        /// </summary>
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Room.Merge(CustomProperties, propertiesToSet);
            if (room != null)
                peer.OpSetProperties(ID, propertiesToSet, null, null);
        }

        public override bool Equals(object obj)
        {
            Player other = obj as Player;
            return other != null && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID;
        }
    }
}
