// Stand-in for SQL Server: one client connection speaking TDS 7.x — PRELOGIN without
// encryption, LOGIN7, SQL batches and RPC calls (sp_executesql) — answering with tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// An error that SQL Server would report with this number, severity and message.
    /// </summary>
    class SqlError : Exception
    {
        public int Number;
        public byte Class;

        public SqlError(int number, byte severity, string message) : base(message)
        {
            Number = number;
            Class = severity;
        }
    }

    class TdsSession
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly int _spid;
        int _packetSize = 4096;
        byte[] _loginTdsVersion = { 0x74, 0x00, 0x00, 0x04 };
        readonly SqlEngine _engine = new SqlEngine();

        public TdsSession(TcpClient client, int spid)
        {
            _client = client;
            _stream = client.GetStream();
            _spid = spid;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while (ReadMessage(out type, out message))
                {
                    switch (type)
                    {
                        case 0x12: Send(PreloginResponse()); break;
                        case 0x10: if (!Login(message)) return; break;
                        case 0x01: Send(Execute(Batch(message), null, false)); break;
                        case 0x03: Send(Rpc(message)); break;
                        case 0x06: Send(Done(0xFD, 0x20, 0)); break;
                        default: Send(ErrorDone(new SqlError(40000, 16, "The stand-in does not serve TDS message type " + type + "."), 0xFD)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                _client.Close();
            }
        }

        bool ReadMessage(out byte type, out byte[] message)
        {
            MemoryStream data = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header, 8))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(body, body.Length))
                {
                    message = null;
                    return false;
                }
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = data.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        void Send(byte[] tokens)
        {
            int max = _packetSize - 8;
            byte packetId = 1;
            int offset = 0;
            do
            {
                int chunk = Math.Min(max, tokens.Length - offset);
                byte[] packet = new byte[chunk + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + chunk >= tokens.Length ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[4] = (byte)(_spid >> 8);
                packet[5] = (byte)_spid;
                packet[6] = packetId++;
                Buffer.BlockCopy(tokens, offset, packet, 8, chunk);
                _stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < tokens.Length);
        }

        static byte[] PreloginResponse()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
            byte[][] values = { new byte[] { 10, 0, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            MemoryStream ms = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(offset >> 8));
                ms.WriteByte((byte)offset);
                ms.WriteByte(0);
                ms.WriteByte((byte)values[i].Length);
                offset += values[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] v in values)
                ms.Write(v, 0, v.Length);
            return ms.ToArray();
        }

        bool Login(byte[] m)
        {
            Buffer.BlockCopy(m, 4, _loginTdsVersion, 0, 4);
            Array.Reverse(_loginTdsVersion);
            int requested = BitConverter.ToInt32(m, 8);
            if (requested >= 512 && requested <= 32767)
                _packetSize = requested;
            string user = LoginString(m, 40);
            string database = LoginString(m, 68);
            string appName = LoginString(m, 48);
            if (string.IsNullOrEmpty(database))
                database = "master";
            TokenWriter w = new TokenWriter();
            // Login fails here only when the named database is missing; the password is never
            // read, unlike SQL Server, which checks the credentials.
            lock (Catalog.Lock)
            {
                if (Catalog.Find(database) == null)
                {
                    w.Error(new SqlError(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed."), _engine.ServerName);
                    w.Error(new SqlError(18456, 14, "Login failed for user '" + user + "'."), _engine.ServerName);
                    w.Done(0xFD, 0x02, 0);
                    Send(w.ToArray());
                    return false;
                }
            }
            _engine.Login = user;
            _engine.Database = database;
            _engine.AppName = appName;
            w.EnvChange(1, database, "master");
            w.EnvChangeBytes(7, Collation);
            w.EnvChange(4, _packetSize.ToString(), "4096");
            w.LoginAck(_loginTdsVersion);
            w.Done(0xFD, 0, 0);
            Send(w.ToArray());
            return true;
        }

        static string LoginString(byte[] m, int at)
        {
            int offset = BitConverter.ToUInt16(m, at);
            int length = BitConverter.ToUInt16(m, at + 2);
            return Encoding.Unicode.GetString(m, offset, length * 2);
        }

        static int SkipAllHeaders(byte[] m)
        {
            // TDS 7.2 and later put ALL_HEADERS first: its total length includes itself
            int total = BitConverter.ToInt32(m, 0);
            return total >= 4 && total < m.Length && total < 1024 ? total : 0;
        }

        static string Batch(byte[] m)
        {
            int start = SkipAllHeaders(m);
            return Encoding.Unicode.GetString(m, start, m.Length - start);
        }

        byte[] Rpc(byte[] m)
        {
            TdsReader r = new TdsReader(m, SkipAllHeaders(m));
            int nameLength = r.UInt16();
            string proc = nameLength == 0xFFFF ? "#" + r.UInt16() : r.Unicode(nameLength);
            r.UInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (!r.End)
            {
                string name = r.Unicode(r.Byte());
                r.Byte();
                parameters.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
            }
            // Only sp_executesql, by name or as procedure id 10, is run here; any other procedure
            // gives error 2812, whereas SQL Server runs any stored procedure that exists.
            if (proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                return ErrorDone(new SqlError(2812, 16, "Could not find stored procedure '" + proc + "'."), 0xFE);
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The declaration list in the second parameter is skipped, so values are matched by
            // name alone, without the type checks SQL Server makes against it.
            for (int i = 2; i < parameters.Count; i++)
                values[parameters[i].Key] = parameters[i].Value;
            return Execute((string)parameters[0].Value, values, true);
        }

        byte[] Execute(string sql, Dictionary<string, object> parameters, bool rpc)
        {
            TokenWriter w = new TokenWriter();
            try
            {
                _engine.Execute(sql, parameters ?? new Dictionary<string, object>(), w);
                if (rpc)
                {
                    w.ReturnStatus(0);
                    w.Done(0xFE, 0, 0);
                }
            }
            catch (SqlError e)
            {
                w.Error(e, _engine.ServerName);
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            }
            return w.ToArray();
        }

        byte[] ErrorDone(SqlError e, byte doneToken)
        {
            TokenWriter w = new TokenWriter();
            w.Error(e, _engine.ServerName);
            w.Done(doneToken, 0x02, 0);
            return w.ToArray();
        }

        static byte[] Done(byte token, ushort status, long count)
        {
            TokenWriter w = new TokenWriter();
            w.Done(token, status, count);
            return w.ToArray();
        }
    }
}
