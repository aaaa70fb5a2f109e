namespace ExitGames.Client.Photon
{
    using System;
    using System.Buffers.Binary;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// What a message on the wire is; its first value.
    /// </summary>
    public enum MessageKind : byte
    {
        /// <summary>(kind, application name) from the client.</summary>
        Init = 0,

        /// <summary>(kind, channel id, operation code, invocation id, parameters) from the client.</summary>
        Operation = 1,

        /// <summary>(kind, operation code, return code, invocation id, values) from the server.</summary>
        Response = 2,

        /// <summary>(kind, event code, data) from the server.</summary>
        Event = 3
    }

    /// <summary>
    /// The wire format that client and server share: each message is framed on the stream by its
    /// length, and holds typed values, so that null, byte, short, int, string and Hashtable (keys
    /// and values, nested) arrive as the same types.
    /// </summary>
    public static class Protocol
    {
        /// <summary>
        /// Writes one message holding the given values.
        /// </summary>
        public static void Write(Stream stream, params object[] values)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            writer.Write(0);
            foreach (object value in values)
            {
                WriteValue(writer, value);
            }

            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((int)buffer.Length - 4);
            stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
        }

        /// <summary>
        /// Reads one message's values; null when the stream has ended.
        /// </summary>
        public static object[] Read(Stream stream)
        {
            byte[] length = new byte[4];
            if (stream.ReadAtLeast(length, 4, false) < 4)
            {
                return null;
            }

            byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
            if (stream.ReadAtLeast(body, body.Length, false) < body.Length)
            {
                return null;
            }

            BinaryReader reader = new BinaryReader(new MemoryStream(body));
            List<object> values = new List<object>();
            while (reader.BaseStream.Position < body.Length)
            {
                values.Add(ReadValue(reader));
            }

            return values.ToArray();
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.Write((byte)'n');
                    break;
                case byte b:
                    writer.Write((byte)'b');
                    writer.Write(b);
                    break;
                case short s:
                    writer.Write((byte)'k');
                    writer.Write(s);
                    break;
                case int i:
                    writer.Write((byte)'i');
                    writer.Write(i);
                    break;
                case string text:
                    writer.Write((byte)'s');
                    writer.Write(text);
                    break;
                case Hashtable table:
                    writer.Write((byte)'h');
                    writer.Write(table.Count);
                    foreach (DictionaryEntry entry in table)
                    {
                        WriteValue(writer, entry.Key);
                        WriteValue(writer, entry.Value);
                    }

                    break;
                default:
                    throw new ArgumentException("Type not supported by the wire format: " + value.GetType());
            }
        }

        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case (byte)'n':
                    return null;
                case (byte)'b':
                    return reader.ReadByte();
                case (byte)'k':
                    return reader.ReadInt16();
                case (byte)'i':
                    return reader.ReadInt32();
                case (byte)'s':
                    return reader.ReadString();
                case (byte)'h':
                    Hashtable table = new Hashtable();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                    {
                        object key = ReadValue(reader);
                        table[key] = ReadValue(reader);
                    }

                    return table;
                default:
                    throw new InvalidDataException("Unknown type code " + type);
            }
        }
    }
}
