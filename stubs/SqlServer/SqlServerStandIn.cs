// Stand-in for Microsoft SQL Server, a whole database engine that cannot run on this machine and is not rebuilt.
// Tests start it in-process on a free port of 127.0.0.1 and stop it again; it speaks just enough TDS for
// System.Data.SqlClient: PRELOGIN (no encryption), LOGIN7, transaction requests, SQL batches and RPC calls.
// Behind it stands a tiny in-memory store of binary images with the stored procedures the Sql helpers are used
// with (SaveObject, GetObject, ObjectExists, DeleteObject, GetTotalBytes, GetObjectHash, ListObjects,
// ListObjectsXml); sp_executesql batches are kept, in order, in Batches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Listens on a loopback port chosen by the system and gives each accepted client its own
    /// background thread running Serve. Serve reads one TDS message at a time, builds the reply in
    /// a buffer and sends it with WriteMessage. RPC calls go to Execute, which answers the named
    /// procedures from _objects, a key-sorted store of byte images whose new keys come from
    /// _lastKey. The server changes the store, _lastKey and Batches only under _lock and shares
    /// them across connections, while each connection keeps its transaction snapshot locally in
    /// Serve.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly object _lock = new object();
        private SortedDictionary<int, byte[]> _objects = new SortedDictionary<int, byte[]>();
        private int _lastKey;

        public SqlServerStandIn()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        /// <summary>
        /// The connection string to hand to the Sql helpers.
        /// </summary>
        public string ConnectionString
        {
            get { return "Data Source=tcp:127.0.0.1," + Port + ";Initial Catalog=Objects;User ID=test;Password=test;Pooling=false;Encrypt=false"; }
        }

        /// <summary>
        /// Every statement sent through sp_executesql or as a plain batch, in order.
        /// </summary>
        public List<string> Batches = new List<string>();

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private sealed class Param
        {
            public string Name;
            public bool IsOutput;
            public byte Type;
            public byte[] TypeInfo;
            public byte[] Value;
            public object Result;
        }

        private void Serve(TcpClient client)
        {
            Stream stream = client.GetStream();
            SortedDictionary<int, byte[]> snapshot = null;
            int snapshotKey = 0;
            try
            {
                while (true)
                {
                    byte type;
                    byte[] message = ReadMessage(stream, out type);
                    if (message == null) { return; }
                    MemoryStream answer = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(answer, Encoding.Unicode);
                    BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: // PRELOGIN: version, then no encryption, no instance, no MARS.
                            w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF });
                            w.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 });
                            w.Write(new byte[] { 0x02, 0x00, 0x00 });
                            break;
                        case 0x10: // LOGIN7
                            // No user name or password is checked, and any database name is
                            // accepted and reported back as the current one. A real server would
                            // refuse a bad login or an unknown catalog.
                            r.BaseStream.Position = 68;
                            int offset = r.ReadUInt16(), length = r.ReadUInt16();
                            string database = length == 0 ? "master" : Encoding.Unicode.GetString(message, offset, length * 2);
                            EnvChange(w, 1, BVarChar(database), BVarChar("master"));
                            EnvChange(w, 7, BVarByte(Collation), BVarByte(new byte[0]));
                            // The packet size is announced as fixed at PacketSize whatever the
                            // client asked for in LOGIN7, and WriteMessage always splits replies
                            // on it. A real server grants the size the client requests.
                            EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
                            MemoryStream ack = new MemoryStream();
                            ack.WriteByte(1);
                            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
                            byte[] name = BVarChar("Stand-in SQL Server");
                            ack.Write(name, 0, name.Length);
                            ack.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
                            w.Write((byte)0xAD);
                            w.Write((ushort)ack.Length);
                            w.Write(ack.ToArray());
                            Done(w, 0xFD, 0, 0);
                            break;
                        case 0x0E: // Transaction manager request
                            r.BaseStream.Position = r.ReadUInt32();
                            ushort request = r.ReadUInt16();
                            byte[] descriptor = BitConverter.GetBytes(1L);
                            lock (_lock)
                            {
                                if (request == 5)
                                {
                                    snapshot = new SortedDictionary<int, byte[]>(_objects);
                                    snapshotKey = _lastKey;
                                    EnvChange(w, 8, BVarByte(descriptor), BVarByte(new byte[0]));
                                }
                                else
                                {
                                    // Putting the snapshot back replaces the whole store, so it
                                    // also undoes writes that other connections made meanwhile,
                                    // and those connections saw this connection's writes before
                                    // that. A real server undoes only this transaction's own
                                    // changes and keeps them isolated from other sessions.
                                    if (request == 8 && snapshot != null)
                                    {
                                        _objects = snapshot;
                                        _lastKey = snapshotKey;
                                    }
                                    snapshot = null;
                                    EnvChange(w, request == 7 ? (byte)9 : (byte)10, BVarByte(new byte[0]), BVarByte(descriptor));
                                }
                            }
                            Done(w, 0xFD, 0, 0);
                            break;
                        case 0x01: // SQL batch
                            r.BaseStream.Position = r.ReadUInt32();
                            // Batch text is only recorded, never run, and is always answered with
                            // an empty DONE. A real server would execute it and could return rows
                            // or errors.
                            lock (_lock) { Batches.Add(Encoding.Unicode.GetString(message, (int)r.BaseStream.Position, message.Length - (int)r.BaseStream.Position)); }
                            Done(w, 0xFD, 0, 0);
                            break;
                        case 0x03: // RPC
                            r.BaseStream.Position = r.ReadUInt32();
                            ushort nameLength = r.ReadUInt16();
                            string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(r.ReadChars(nameLength));
                            r.ReadUInt16();
                            List<Param> parameters = new List<Param>();
                            while (r.BaseStream.Position < r.BaseStream.Length)
                            {
                                parameters.Add(ReadParam(r));
                            }
                            lock (_lock) { Execute(w, procedure, parameters); }
                            break;
                        default:
                            return;
                    }
                    WriteMessage(stream, answer.ToArray());
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Close();
            }
        }

        private void Execute(BinaryWriter w, string procedure, List<Param> parameters)
        {
            Func<string, Param> param = name => parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            Func<int> key = () => BitConverter.ToInt32(param("@key").Value, 0);
            int status = 0;
            long affected = -1;
            switch (procedure)
            {
                case "sp_executesql":
                    // sp_executesql likewise only records its statement text; its parameters are
                    // ignored and nothing runs.
                    Batches.Add(Encoding.Unicode.GetString(parameters[0].Value));
                    break;
                case "SaveObject":
                    _objects[++_lastKey] = param("@image").Value;
                    param("@int32Result").Result = _lastKey;
                    affected = 1;
                    break;
                case "GetObject":
                    status = _objects.ContainsKey(key()) ? 0 : 1;
                    ResultSet(w, new[] { "Image", "Hash" }, new[] { VarBinaryMax, VarBinary32 },
                        status != 0 ? new object[0][] : new[] { new object[] { _objects[key()], Hash(_objects[key()]) } });
                    break;
                case "ObjectExists":
                    param("@boolResult").Result = _objects.ContainsKey(key()) ? 1 : 0;
                    break;
                case "DeleteObject":
                    affected = _objects.Remove(key()) ? 1 : 0;
                    break;
                case "GetTotalBytes":
                    param("@int64Result").Result = _objects.Values.Sum(image => (long)image.Length);
                    break;
                case "GetObjectHash":
                    status = _objects.ContainsKey(key()) ? 0 : 1;
                    param("@stringResult").Result = status != 0 ? null : BitConverter.ToString(Hash(_objects[key()])).Replace("-", string.Empty);
                    break;
                case "ListObjects":
                    ResultSet(w, new[] { "Key", "Length" }, new[] { Int4, Int4 }, _objects.Select(pair => new object[] { pair.Key, pair.Value.Length }).ToArray());
                    break;
                case "ListObjectsXml":
                    ResultSet(w, new[] { "XML_F52E2B61-18A1-11d1-B105-00805F49916B" }, new[] { NText },
                        _objects.Select(pair => new object[] { "<Object Key=\"" + pair.Key + "\" Length=\"" + pair.Value.Length + "\"/>" }).ToArray());
                    break;
                default:
                    byte[] message = USVarChar("Could not find stored procedure '" + procedure + "'.");
                    byte[] server = BVarChar("standin"), proc = BVarChar(string.Empty);
                    w.Write((byte)0xAA);
                    w.Write((ushort)(4 + 1 + 1 + message.Length + server.Length + proc.Length + 4));
                    w.Write(2812);
                    w.Write((byte)62);
                    w.Write((byte)16);
                    w.Write(message);
                    w.Write(server);
                    w.Write(proc);
                    w.Write(1);
                    Done(w, 0xFE, 0x0002, 0);
                    return;
            }

            if (affected >= 0)
            {
                Done(w, 0xFF, 0x0011, affected);
            }
            w.Write((byte)0x79);
            w.Write(status);
            for (int i = 0; i < parameters.Count; i++)
            {
                Param p = parameters[i];
                if (!p.IsOutput) { continue; }
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                w.Write(BVarChar(p.Name));
                w.Write((byte)0x01);
                w.Write(0u);
                w.Write((ushort)0x0001);
                w.Write(p.TypeInfo);
                WriteValue(w, p.TypeInfo, p.Result);
            }
            Done(w, 0xFE, 0, 0);
        }

        private static byte[] Hash(byte[] data)
        {
            using (SHA256 sha = SHA256.Create()) { return sha.ComputeHash(data); }
        }

        // Column types of the result sets, as TYPE_INFO.
        private static readonly byte[] Int4 = { 0x26, 4 };
        private static readonly byte[] VarBinaryMax = { 0xA5, 0xFF, 0xFF };
        private static readonly byte[] VarBinary32 = { 0xA5, 32, 0 };
        private static readonly byte[] NText = { 0x63, 0xFF, 0xFF, 0xFF, 0x7F, 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static void ResultSet(BinaryWriter w, string[] names, byte[][] types, object[][] rows)
        {
            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                w.Write(types[i]);
                if (types[i][0] == 0x63)
                {
                    w.Write((byte)1);
                    w.Write(USVarChar("Objects"));
                }
                w.Write(BVarChar(names[i]));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    WriteValue(w, types[i], row[i]);
                }
            }
            Done(w, 0xFF, 0x0011, rows.Length);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count < 0 ? 0 : count);
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        private static byte[] BVarChar(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        private static byte[] USVarChar(string text)
        {
            return BitConverter.GetBytes((ushort)text.Length).Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        private static byte[] BVarByte(byte[] data)
        {
            return new[] { (byte)data.Length }.Concat(data).ToArray();
        }

        /// <summary>
        /// Reads one RPC parameter: its name, status, TYPE_INFO (kept whole, to answer in the same type) and value.
        /// </summary>
        private static Param ReadParam(BinaryReader r)
        {
            Param p = new Param { Name = new string(r.ReadChars(r.ReadByte())) };
            p.IsOutput = (r.ReadByte() & 0x01) != 0;
            long start = r.BaseStream.Position;
            p.Type = r.ReadByte();
            int lengthSize;
            switch (p.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    r.ReadByte();
                    lengthSize = 1;
                    break;
                case 0xA5: case 0xAD:
                    lengthSize = r.ReadUInt16() == 0xFFFF ? -1 : 2;
                    break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    lengthSize = r.ReadUInt16() == 0xFFFF ? -1 : 2;
                    r.ReadBytes(5);
                    break;
                case 0x22:
                    r.ReadUInt32();
                    lengthSize = 4;
                    break;
                case 0x23: case 0x63:
                    r.ReadUInt32();
                    r.ReadBytes(5);
                    lengthSize = 4;
                    break;
                default:
                    throw new NotSupportedException("TDS type 0x" + p.Type.ToString("X2"));
            }
            long end = r.BaseStream.Position;
            r.BaseStream.Position = start;
            p.TypeInfo = r.ReadBytes((int)(end - start));

            if (lengthSize == -1)
            {
                // PLP: total length, then chunks up to a zero-length one.
                ulong total = r.ReadUInt64();
                if (total == ulong.MaxValue) { return p; }
                MemoryStream value = new MemoryStream();
                for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                {
                    value.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
                }
                p.Value = value.ToArray();
                return p;
            }
            long length = lengthSize == 1 ? r.ReadByte() : lengthSize == 2 ? r.ReadUInt16() : r.ReadUInt32();
            bool isNull = lengthSize == 1 ? length == 0 : lengthSize == 2 ? length == 0xFFFF : length == 0xFFFFFFFF;
            p.Value = isNull ? null : r.ReadBytes((int)length);
            return p;
        }

        /// <summary>
        /// Writes a value in the type its TYPE_INFO describes.
        /// </summary>
        private static void WriteValue(BinaryWriter w, byte[] typeInfo, object value)
        {
            switch (typeInfo[0])
            {
                case 0x26:
                    if (value == null) { w.Write((byte)0); return; }
                    w.Write(typeInfo[1]);
                    if (typeInfo[1] == 8) w.Write(Convert.ToInt64(value)); else w.Write(Convert.ToInt32(value));
                    return;
                case 0xA5:
                case 0xA7:
                case 0xE7:
                    byte[] data = value == null ? null : value as byte[] ?? (typeInfo[0] == 0xE7 ? Encoding.Unicode : Encoding.ASCII).GetBytes((string)value);
                    if (typeInfo[1] == 0xFF && typeInfo[2] == 0xFF)
                    {
                        if (data == null) { w.Write(ulong.MaxValue); return; }
                        w.Write((ulong)data.Length);
                        if (data.Length > 0) { w.Write((uint)data.Length); w.Write(data); }
                        w.Write(0u);
                        return;
                    }
                    if (data == null) { w.Write((ushort)0xFFFF); return; }
                    w.Write((ushort)data.Length);
                    w.Write(data);
                    return;
                case 0x63:
                    byte[] text = Encoding.Unicode.GetBytes((string)value);
                    w.Write((byte)16);
                    w.Write(new byte[16]);
                    w.Write(new byte[8]);
                    w.Write(text.Length);
                    w.Write(text);
                    return;
                default:
                    throw new NotSupportedException("TDS type 0x" + typeInfo[0].ToString("X2"));
            }
        }

        /// <summary>
        /// Reads packets up to the end of a message; null when the client has gone.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadExactly(stream, header, 8)) { return null; }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length)) { return null; }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) { return message.ToArray(); }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            for (int done = 0; done < count; )
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0) { return false; }
                done += read;
            }
            return true;
        }

        /// <summary>
        /// Sends a tabular result in packets no larger than the negotiated packet size.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] payload)
        {
            byte packetID = 1;
            for (int offset = 0; offset < payload.Length || offset == 0; packetID++)
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetID;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
                if (last) { break; }
            }
            stream.Flush();
        }
    }
}
