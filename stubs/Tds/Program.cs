// Stand-in for SQL Server: a TDS listener on 127.0.0.1 (port from the first argument). It accepts
// pre-login and login, SQL batches and RPC calls, writes each statement or procedure call with its
// parameter values to its log (second argument, else standard output), and answers done. It does
// not execute SQL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tds
{
    /// <summary>
    /// Speaks only as much TDS as a client needs to connect and send requests. Any login is
    /// accepted without checking its credentials, and pre-login declines encryption. Each batch or
    /// RPC gets a bare DONE token with no rows, so no result set is ever returned.
    /// </summary>
    internal static class Program
    {
        private static TextWriter log;

        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            log = args.Length > 1 ? TextWriter.Synchronized(new StreamWriter(args[1], true) { AutoFlush = true }) : Console.Out;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("TDS stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    int type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12: Send(stream, 0x04, PreLoginReply()); break;
                            case 0x10: Send(stream, 0x04, LoginReply(message)); break;
                            case 0x01:
                                Write("BATCH " + Ucs2(message, HeadersLength(message), message.Length - HeadersLength(message)));
                                Send(stream, 0x04, Done(0xFD));
                                break;
                            case 0x03:
                                Write("RPC " + Rpc(message));
                                Send(stream, 0x04, Done(0xFE));
                                break;
                            default:
                                // Other message types are not interpreted; they get a DONE with a
                                // status flag set.
                                Send(stream, 0x04, Done(0xFD, 0x20));
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Write("ERROR " + ex.Message);
                }
            }
        }

        private static void Write(string line)
        {
            log.WriteLine(line);
        }

        private static byte[] ReadMessage(Stream stream, out int type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(stream, 8);
                if (header == null)
                {
                    return null;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = ReadExactly(stream, length - 8);
                if (body == null)
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private static void Send(Stream stream, byte type, byte[] payload)
        {
            var packet = new byte[payload.Length + 8];
            packet[0] = type;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            Buffer.BlockCopy(payload, 0, packet, 8, payload.Length);
            stream.Write(packet, 0, packet.Length);
        }

        private static byte[] PreLoginReply()
        {
            // Options: VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT, MARS = off.
            byte[] data = { 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00 };
            var reply = new MemoryStream();
            int offset = 4 * 5 + 1;
            foreach (var option in new[] { new[] { 0, 6 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 4, 1 } })
            {
                reply.WriteByte((byte)option[0]);
                reply.WriteByte((byte)(offset >> 8));
                reply.WriteByte((byte)offset);
                reply.WriteByte(0);
                reply.WriteByte((byte)option[1]);
                offset += option[1];
            }
            reply.WriteByte(0xFF);
            reply.Write(data, 0, data.Length);
            return reply.ToArray();
        }

        private static byte[] LoginReply(byte[] login)
        {
            string user = LoginString(login, 40);
            string database = LoginString(login, 68);
            Write(string.Format("LOGIN user={0} database={1}", user, database));

            var reply = new MemoryStream();
            // The database named in the login is always reported as the current one, whether or
            // not it exists, with master as the old value.
            EnvChange(reply, 1, Ucs2Bytes(database), Ucs2Bytes("master"));
            EnvChange(reply, 7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, null);
            // The packet size is always reported as 4096, whatever the login asked for.
            EnvChange(reply, 4, Ucs2Bytes("4096"), Ucs2Bytes("4096"));

            var ack = new MemoryStream();
            ack.WriteByte(1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            byte[] name = Ucs2Bytes("TDS stand-in");
            ack.WriteByte((byte)(name.Length / 2));
            ack.Write(name, 0, name.Length);
            ack.Write(new byte[] { 15, 0, 0, 0 }, 0, 4);
            reply.WriteByte(0xAD);
            WriteUInt16(reply, (int)ack.Length);
            ack.WriteTo(reply);

            byte[] done = Done(0xFD);
            reply.Write(done, 0, done.Length);
            return reply.ToArray();
        }

        private static void EnvChange(Stream reply, byte kind, byte[] newValue, byte[] oldValue)
        {
            bool binary = kind == 7;
            oldValue = oldValue ?? new byte[0];
            reply.WriteByte(0xE3);
            WriteUInt16(reply, 3 + newValue.Length + oldValue.Length);
            reply.WriteByte(kind);
            reply.WriteByte((byte)(binary ? newValue.Length : newValue.Length / 2));
            reply.Write(newValue, 0, newValue.Length);
            reply.WriteByte((byte)(binary ? oldValue.Length : oldValue.Length / 2));
            reply.Write(oldValue, 0, oldValue.Length);
        }

        private static byte[] Done(byte token, int status = 0)
        {
            var done = new byte[13];
            done[0] = token;
            done[1] = (byte)status;
            return done;
        }

        private static string LoginString(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int chars = BitConverter.ToUInt16(login, at + 2);
            return Ucs2(login, offset, chars * 2);
        }

        private static int HeadersLength(byte[] message)
        {
            return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        }

        private static string Rpc(byte[] message)
        {
            int at = HeadersLength(message);
            int nameLength = BitConverter.ToUInt16(message, at);
            at += 2;
            string name;
            if (nameLength == 0xFFFF)
            {
                int id = BitConverter.ToUInt16(message, at);
                at += 2;
                name = id == 10 ? "sp_executesql" : "proc#" + id;
            }
            else
            {
                name = Ucs2(message, at, nameLength * 2);
                at += nameLength * 2;
            }
            at += 2;
            var parts = new List<string>();
            while (at < message.Length && message[at] != 0x80 && message[at] != 0xFF)
            {
                int paramNameLength = message[at++];
                string paramName = Ucs2(message, at, paramNameLength * 2);
                at += paramNameLength * 2 + 1;
                parts.Add(string.Format("{0}={1}", paramName, Value(message, ref at)));
            }
            return name + " " + string.Join(", ", parts);
        }

        private static string Value(byte[] m, ref int at)
        {
            byte type = m[at++];
            switch (type)
            {
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F:
                {
                    int size = type == 0x30 || type == 0x32 ? 1 : type == 0x34 ? 2 : type == 0x38 ? 4 : 8;
                    string integer = Integer(m, at, size);
                    at += size;
                    return integer;
                }
                case 0x3B: case 0x3E:
                {
                    int size = type == 0x3B ? 4 : 8;
                    string real = size == 4 ? BitConverter.ToSingle(m, at).ToString() : BitConverter.ToDouble(m, at).ToString();
                    at += size;
                    return real;
                }
                case 0x3D:
                    at += 8;
                    return DateTimeValue(m, at - 8);
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6A: case 0x6C:
                {
                    at++;
                    if (type == 0x6A || type == 0x6C)
                    {
                        at += 2;
                    }
                    int size = m[at++];
                    int start = at;
                    at += size;
                    if (size == 0)
                    {
                        return "NULL";
                    }
                    if (type == 0x24)
                    {
                        var guid = new byte[16];
                        Buffer.BlockCopy(m, start, guid, 0, 16);
                        return "'" + new Guid(guid) + "'";
                    }
                    if (type == 0x6D)
                    {
                        return size == 4 ? BitConverter.ToSingle(m, start).ToString() : BitConverter.ToDouble(m, start).ToString();
                    }
                    if (type == 0x6F && size == 8)
                    {
                        return DateTimeValue(m, start);
                    }
                    return type == 0x26 || type == 0x68 ? Integer(m, start, size) : "0x" + BitConverter.ToString(m, start, size).Replace("-", "");
                }
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                {
                    int scale = type == 0x28 ? 0 : m[at++];
                    int size = m[at++];
                    int start = at;
                    at += size;
                    if (size == 0)
                    {
                        return "NULL";
                    }
                    return "'" + Date2Value(type, m, start, size, scale) + "'";
                }
                case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
                {
                    int max = BitConverter.ToUInt16(m, at);
                    at += 2;
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text)
                    {
                        at += 5;
                    }
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        data = Plp(m, ref at);
                    }
                    else
                    {
                        int size = BitConverter.ToUInt16(m, at);
                        at += 2;
                        data = null;
                        if (size != 0xFFFF)
                        {
                            data = new byte[size];
                            Buffer.BlockCopy(m, at, data, 0, size);
                            at += size;
                        }
                    }
                    if (data == null)
                    {
                        return "NULL";
                    }
                    if (!text)
                    {
                        return "0x" + BitConverter.ToString(data).Replace("-", "");
                    }
                    // The five collation bytes skipped above are ignored, so single-byte text is
                    // decoded with this machine's default code page, not the parameter's
                    // collation.
                    string value = type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Default.GetString(data);
                    return "'" + value.Replace("'", "''") + "'";
                }
                default:
                    // A parameter of any type not listed above ends the connection: Serve logs the
                    // message as an ERROR line and closes the socket.
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
            }
        }

        private static byte[] Plp(byte[] m, ref int at)
        {
            ulong total = BitConverter.ToUInt64(m, at);
            at += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(m, at);
                at += 4;
                if (chunk == 0)
                {
                    return data.ToArray();
                }
                data.Write(m, at, chunk);
                at += chunk;
            }
        }

        private static string Integer(byte[] m, int at, int size)
        {
            switch (size)
            {
                case 1: return m[at].ToString();
                case 2: return BitConverter.ToInt16(m, at).ToString();
                case 4: return BitConverter.ToInt32(m, at).ToString();
                default: return BitConverter.ToInt64(m, at).ToString();
            }
        }

        private static string DateTimeValue(byte[] m, int at)
        {
            DateTime value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at))
                .AddMilliseconds(BitConverter.ToUInt32(m, at + 4) * 10.0 / 3.0);
            return "'" + value.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
        }

        private static string Date2Value(byte type, byte[] m, int at, int size, int scale)
        {
            int timeSize = type == 0x28 ? 0 : type == 0x2B ? size - 5 : type == 0x29 ? size : size - 3;
            long time = 0;
            for (int i = timeSize - 1; i >= 0; i--)
            {
                time = (time << 8) | m[at + i];
            }
            long ticks = time;
            for (int i = scale; i < 7; i++)
            {
                ticks *= 10;
            }
            if (type == 0x29)
            {
                return new TimeSpan(ticks).ToString();
            }
            int days = m[at + timeSize] | (m[at + timeSize + 1] << 8) | (m[at + timeSize + 2] << 16);
            DateTime value = new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
            return type == 0x28 ? value.ToString("yyyy-MM-dd") : value.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
        }

        private static void WriteUInt16(Stream stream, int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
        }

        private static byte[] Ucs2Bytes(string text)
        {
            return Encoding.Unicode.GetBytes(text);
        }

        private static string Ucs2(byte[] data, int offset, int count)
        {
            return Encoding.Unicode.GetString(data, offset, count);
        }
    }
}
