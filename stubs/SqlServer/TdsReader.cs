// Stand-in for SQL Server: reads the typed parameter values of an RPC call.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    class TdsReader
    {
        readonly byte[] _m;
        int _at;

        public TdsReader(byte[] m, int at)
        {
            _m = m;
            _at = at;
        }

        public bool End
        {
            get { return _at >= _m.Length || _m[_at] == 0x80 || _m[_at] == 0xFF; }
        }

        public byte Byte()
        {
            return _m[_at++];
        }

        public int UInt16()
        {
            int v = BitConverter.ToUInt16(_m, _at);
            _at += 2;
            return v;
        }

        public int Int32()
        {
            int v = BitConverter.ToInt32(_m, _at);
            _at += 4;
            return v;
        }

        public byte[] Bytes(int count)
        {
            byte[] b = new byte[count];
            Buffer.BlockCopy(_m, _at, b, 0, count);
            _at += count;
            return b;
        }

        public string Unicode(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(chars * 2));
        }

        /// <summary>
        /// A TYPE_INFO followed by its value, as a .NET value (DBNull for NULL).
        /// </summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x30: return (int)Byte();
                case 0x32: return Byte() != 0;
                case 0x34: return (int)BitConverter.ToInt16(Bytes(2), 0);
                case 0x38: return Int32();
                case 0x7F: return BitConverter.ToInt64(Bytes(8), 0);
                case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);
                case 0x3D: return DateTimeValue(Bytes(8));
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    {
                        Byte();
                        int length = Byte();
                        return length == 0 ? (object)DBNull.Value : Fixed(type, Bytes(length));
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = UInt16();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text)
                            Bytes(5);
                        byte[] data;
                        if (max == 0xFFFF)
                            data = Plp();
                        else
                        {
                            int length = UInt16();
                            data = length == 0xFFFF ? null : Bytes(length);
                        }
                        return Decode(type, data);
                    }
                case 0x22: case 0x23: case 0x63:
                    {
                        Int32();
                        if (type != 0x22)
                            Bytes(5);
                        int length = Int32();
                        return Decode(type, length == -1 ? null : Bytes(length));
                    }
                default:
                    // Any type code not listed here raises error 8016 in this stub, whereas SQL
                    // Server also takes parameters of other types, such as decimal and money.
                    throw new SqlError(8016, 16, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        byte[] Plp()
        {
            long total = BitConverter.ToInt64(Bytes(8), 0);
            if (total == -1)
                return null;
            MemoryStream ms = new MemoryStream();
            int chunk;
            while ((chunk = Int32()) != 0)
                ms.Write(Bytes(chunk), 0, chunk);
            return ms.ToArray();
        }

        static object Decode(byte type, byte[] data)
        {
            if (data == null)
                return DBNull.Value;
            if (type == 0xA5 || type == 0xAD || type == 0x22)
                return data;
            if (type == 0xA7 || type == 0xAF || type == 0x23)
                return Encoding.GetEncoding(1252).GetString(data);
            return Encoding.Unicode.GetString(data);
        }

        static object Fixed(byte type, byte[] b)
        {
            switch (type)
            {
                case 0x26:
                    return b.Length == 8 ? (object)BitConverter.ToInt64(b, 0) : b.Length == 4 ? BitConverter.ToInt32(b, 0) : b.Length == 2 ? BitConverter.ToInt16(b, 0) : (int)b[0];
                case 0x68: return b[0] != 0;
                case 0x6D: return b.Length == 8 ? BitConverter.ToDouble(b, 0) : BitConverter.ToSingle(b, 0);
                case 0x6F: return b.Length == 8 ? DateTimeValue(b) : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                default: return new Guid(b);
            }
        }

        public static DateTime DateTimeValue(byte[] b)
        {
            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10.0 / 3);
        }
    }
}
