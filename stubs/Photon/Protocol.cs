// Stand-in for the Photon realtime client library (not the vendor's code): the wire format between the
// client and the room server (stubs/PhotonServer uses this same codec). A frame is a 4-byte
// little-endian length and then: message type, code, parameter count, and each parameter as a key byte
// and a type-tagged value. Values: null, bool, byte, int, string, byte[], int[], string[] and Hashtable;
// an enum is written as its underlying value (so an enum key arrives as a byte).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    internal class Message
    {
        public byte Type;
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public Message(byte type, byte code)
        {
            Type = type;
            Code = code;
        }

        public object this[byte key]
        {
            get
            {
                object value;
                return Parameters.TryGetValue(key, out value) ? value : null;
            }
            set { Parameters[key] = value; }
        }
    }

    /// <summary>
    /// The framing and type tags here belong to this stub alone and only its room server reads
    /// them; Photon's client speaks its own binary protocol, so this client cannot reach a real
    /// Photon server.
    /// </summary>
    internal static class Protocol
    {
        // Message types. Status never goes over the wire: the client's reader queues it for Service().
        public const byte Status = 0;
        public const byte Request = 1;
        public const byte Response = 2;
        public const byte Event = 3;

        // Status codes.
        public const byte Connected = 1;
        public const byte ConnectFailed = 2;
        public const byte ConnectionLost = 3;

        const byte TypeNull = 0;
        const byte TypeBool = 1;
        const byte TypeByte = 2;
        const byte TypeInt = 3;
        const byte TypeString = 4;
        const byte TypeByteArray = 5;
        const byte TypeIntArray = 6;
        const byte TypeStringArray = 7;
        const byte TypeHashtable = 8;

        /// <summary>The whole frame, length first, ready to write to a socket.</summary>
        public static byte[] Encode(Message message)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8);
            writer.Write(0);
            writer.Write(message.Type);
            writer.Write(message.Code);
            writer.Write((byte)message.Parameters.Count);
            foreach (KeyValuePair<byte, object> parameter in message.Parameters)
            {
                writer.Write(parameter.Key);
                WriteValue(writer, parameter.Value);
            }
            writer.Flush();
            byte[] frame = body.ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
            return frame;
        }

        /// <summary>Reads one frame; null when the other side closed the connection.</summary>
        public static Message ReadFrame(Stream stream)
        {
            byte[] header = new byte[4];
            if (!ReadFully(stream, header))
                return null;
            byte[] frame = new byte[BitConverter.ToInt32(header, 0)];
            if (!ReadFully(stream, frame))
                return null;
            BinaryReader reader = new BinaryReader(new MemoryStream(frame), Encoding.UTF8);
            Message message = new Message(reader.ReadByte(), reader.ReadByte());
            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                byte key = reader.ReadByte();
                message.Parameters[key] = ReadValue(reader);
            }
            return message;
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Values other than null, bool, byte, int, string, byte[], int[], string[], Hashtable and
        /// enums with one of those underlying types throw NotSupportedException here, so a float,
        /// long, short, double or object[] cannot be sent, unlike Photon, whose serializer takes
        /// all of these.
        /// </summary>
        public static void WriteValue(BinaryWriter writer, object value)
        {
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));

            if (value == null)
            {
                writer.Write(TypeNull);
            }
            else if (value is bool)
            {
                writer.Write(TypeBool);
                writer.Write((bool)value);
            }
            else if (value is byte)
            {
                writer.Write(TypeByte);
                writer.Write((byte)value);
            }
            else if (value is int)
            {
                writer.Write(TypeInt);
                writer.Write((int)value);
            }
            else if (value is string)
            {
                writer.Write(TypeString);
                writer.Write((string)value);
            }
            else if (value is byte[])
            {
                byte[] bytes = (byte[])value;
                writer.Write(TypeByteArray);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (value is int[])
            {
                int[] ints = (int[])value;
                writer.Write(TypeIntArray);
                writer.Write(ints.Length);
                foreach (int i in ints)
                    writer.Write(i);
            }
            else if (value is string[])
            {
                string[] strings = (string[])value;
                writer.Write(TypeStringArray);
                writer.Write(strings.Length);
                foreach (string s in strings)
                    WriteValue(writer, s);
            }
            else if (value is Hashtable)
            {
                Hashtable table = (Hashtable)value;
                writer.Write(TypeHashtable);
                writer.Write(table.Count);
                foreach (KeyValuePair<object, object> entry in table)
                {
                    WriteValue(writer, entry.Key);
                    WriteValue(writer, entry.Value);
                }
            }
            else
            {
                throw new NotSupportedException("Cannot send a value of type " + value.GetType());
            }
        }

        public static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case TypeNull:
                    return null;
                case TypeBool:
                    return reader.ReadBoolean();
                case TypeByte:
                    return reader.ReadByte();
                case TypeInt:
                    return reader.ReadInt32();
                case TypeString:
                    return reader.ReadString();
                case TypeByteArray:
                    return reader.ReadBytes(reader.ReadInt32());
                case TypeIntArray:
                    {
                        int[] ints = new int[reader.ReadInt32()];
                        for (int i = 0; i < ints.Length; i++)
                            ints[i] = reader.ReadInt32();
                        return ints;
                    }
                case TypeStringArray:
                    {
                        string[] strings = new string[reader.ReadInt32()];
                        for (int i = 0; i < strings.Length; i++)
                            strings[i] = (string)ReadValue(reader);
                        return strings;
                    }
                case TypeHashtable:
                    {
                        Hashtable table = new Hashtable();
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            object key = ReadValue(reader);
                            table[key] = ReadValue(reader);
                        }
                        return table;
                    }
                default:
                    throw new InvalidDataException("Unknown value type " + type);
            }
        }
    }

    /// <summary>Parameter keys that only the client and the room server use between them.</summary>
    internal static class WireKey
    {
        public const byte ReturnCode = 200;
        public const byte DebugMessage = 201;
        public const byte RoomName = 202;
        public const byte MaxPlayers = 203;
        public const byte PlayerName = 204;
        public const byte PlayerNames = 205;
        public const byte PlayerProperties = 206;
        public const byte RoomProperties = 207;
        public const byte IsOpen = 208;
        public const byte IsVisible = 209;
        public const byte Cache = 210;
        public const byte RoomNames = 211;
        public const byte RoomPlayerCounts = 212;
        public const byte PlayersInRoomsCount = 213;
        public const byte PlayersOnMasterCount = 214;
        public const byte RoomsCount = 215;
        public const byte EventCode = 216;
    }
}
