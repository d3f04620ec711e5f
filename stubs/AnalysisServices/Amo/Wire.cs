// Stand-in for the AMO client library: how its messages cross the connection to the stand-in
// server (a length, then UTF-8 text whose first line is the verb or the answer).
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("AnalysisServicesServer")]

namespace Microsoft.AnalysisServices
{
    internal static class Wire
    {
        public static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] message = new byte[data.Length + 4];
            BitConverter.GetBytes(data.Length).CopyTo(message, 0);
            data.CopyTo(message, 4);
            lock (stream)
                stream.Write(message, 0, message.Length);
        }

        /// <summary>
        /// The next message, or null when the other side has closed.
        /// </summary>
        public static string Read(Stream stream)
        {
            byte[] length = new byte[4];
            if (!ReadFully(stream, length))
                return null;
            byte[] data = new byte[BitConverter.ToInt32(length, 0)];
            return ReadFully(stream, data) ? Encoding.UTF8.GetString(data) : null;
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            try
            {
                while (read < buffer.Length)
                {
                    int n = stream.Read(buffer, read, buffer.Length - read);
                    if (n <= 0)
                        return false;
                    read += n;
                }
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a connection to the server a "host:port" data source names (port 2383 by
        /// default).
        /// </summary>
        public static TcpClient Open(string dataSource)
        {
            string[] parts = dataSource.Split(':');
            return new TcpClient(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 2383);
        }
    }
}
