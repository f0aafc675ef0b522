// Stand-in for the Photon realtime client library (not the vendor's code): the general types the game
// uses from it (the property and event-content table, received events, custom type registration, the
// event cache option).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Properties and event content. A missing key reads null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    /// <summary>An event handed out by LoadBalancingClient.Service().</summary>
    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        /// <summary>A missing parameter reads null.</summary>
        public object this[byte key]
        {
            get
            {
                object value;
                return Parameters.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    public static class CustomTypes
    {
        /// <summary>
        /// Nothing to register: the game sends no custom types, only the plain types that Protocol
        /// encodes.
        /// </summary>
        public static void Register()
        {
        }
    }
}

namespace ExitGames.Client.Photon.Lite
{
    public enum EventCaching : byte
    {
        DoNotCache = 0,
        /// <summary>The server keeps the event and hands it to every player who joins the room later.</summary>
        AddToRoomCache = 1
    }
}
