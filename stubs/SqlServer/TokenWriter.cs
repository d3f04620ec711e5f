// Stand-in for SQL Server: writes the response tokens (LOGINACK, ENVCHANGE, COLMETADATA, ROW,
// DONE, ERROR, RETURNSTATUS).
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    class TokenWriter
    {
        readonly MemoryStream _ms = new MemoryStream();

        public byte[] ToArray()
        {
            return _ms.ToArray();
        }

        void Byte(int b) { _ms.WriteByte((byte)b); }
        void Bytes(byte[] b) { _ms.Write(b, 0, b.Length); }
        void UInt16(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        void Int32(int v) { Bytes(BitConverter.GetBytes(v)); }
        void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { UInt16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UInt16(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeBytes(int type, byte[] value)
        {
            Byte(0xE3);
            UInt16(3 + value.Length);
            Byte(type);
            Byte(value.Length);
            Bytes(value);
            Byte(0);
        }

        public void LoginAck(byte[] tdsVersion)
        {
            string program = "Microsoft SQL Server";
            // The program name and version bytes are fixed in this stub, whereas SQL Server
            // reports its own build.
            Byte(0xAD);
            UInt16(1 + 4 + 1 + program.Length * 2 + 4);
            Byte(1);
            Bytes(tdsVersion);
            BVarChar(program);
            Bytes(new byte[] { 10, 0, 0x06, 0x40 });
        }

        public void Done(byte token, ushort status, long count)
        {
            Byte(token);
            UInt16(status);
            UInt16(0xC1);
            Bytes(BitConverter.GetBytes(count));
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int32(value);
        }

        public void Error(SqlError e, string server)
        {
            Byte(0xAA);
            // State and line number are always written as 1 and the procedure name is left empty,
            // whereas SQL Server sends the real state, procedure and line of the error.
            UInt16(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int32(e.Number);
            Byte(1);
            Byte(e.Class);
            UsVarChar(e.Message);
            BVarChar(server);
            Byte(0);
            Int32(1);
        }

        public void Columns(Column[] columns)
        {
            Byte(0x81);
            UInt16(columns.Length);
            foreach (Column c in columns)
            {
                Int32(0);
                UInt16(0x0001 | 0x0008);
                switch (c.Type)
                {
                    case "int": Byte(0x26); Byte(4); break;
                    case "bigint": Byte(0x26); Byte(8); break;
                    case "bit": Byte(0x68); Byte(1); break;
                    case "float": Byte(0x6D); Byte(8); break;
                    case "datetime": Byte(0x6F); Byte(8); break;
                    case "uniqueidentifier": Byte(0x24); Byte(16); break;
                    case "varbinary": case "binary": case "image":
                        Byte(0xA5); UInt16(c.Length < 0 ? 0xFFFF : c.Length); break;
                    default:
                        // every string type is sent as nvarchar
                        Byte(0xE7); UInt16(c.Length < 0 || c.Length > 4000 ? 0xFFFF : c.Length * 2);
                        Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        break;
                }
                BVarChar(c.Name);
            }
        }

        public void Row(Column[] columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                Column c = columns[i];
                object v = values[i];
                bool isNull = v == null || v == DBNull.Value;
                switch (c.Type)
                {
                    case "int": case "bigint": case "bit": case "float": case "datetime": case "uniqueidentifier":
                        if (isNull) { Byte(0); break; }
                        byte[] b = c.Type == "int" ? BitConverter.GetBytes(Convert.ToInt32(v))
                            : c.Type == "bigint" ? BitConverter.GetBytes(Convert.ToInt64(v))
                            : c.Type == "bit" ? new[] { (byte)(Convert.ToBoolean(v) ? 1 : 0) }
                            : c.Type == "float" ? BitConverter.GetBytes(Convert.ToDouble(v))
                            : c.Type == "datetime" ? DateTimeBytes(Convert.ToDateTime(v))
                            : ((Guid)v).ToByteArray();
                        Byte(b.Length);
                        Bytes(b);
                        break;
                    default:
                        byte[] data = isNull ? null : v is byte[] ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v));
                        bool binary = c.Type == "varbinary" || c.Type == "binary" || c.Type == "image";
                        if (c.Length < 0 || (!binary && c.Length > 4000))
                        {
                            if (data == null) { Bytes(BitConverter.GetBytes(-1L)); break; }
                            Bytes(BitConverter.GetBytes((long)data.Length));
                            if (data.Length > 0) { Int32(data.Length); Bytes(data); }
                            Int32(0);
                        }
                        else if (data == null)
                            UInt16(0xFFFF);
                        else
                        {
                            UInt16(data.Length);
                            Bytes(data);
                        }
                        break;
                }
            }
        }

        static byte[] DateTimeBytes(DateTime t)
        {
            DateTime day = t.Date;
            byte[] b = new byte[8];
            BitConverter.GetBytes((int)(day - new DateTime(1900, 1, 1)).TotalDays).CopyTo(b, 0);
            BitConverter.GetBytes((uint)Math.Round((t - day).TotalMilliseconds * 3 / 10)).CopyTo(b, 4);
            return b;
        }
    }
}
