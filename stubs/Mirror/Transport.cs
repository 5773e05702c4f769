// Stand-in for Mirror's transport: TCP with 4-byte length-prefixed frames. A background thread per
// socket reads frames into the owner's event queue; sends are written from the main thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Mirror
{
    internal class TcpPipe
    {
        const int MaxFrame = 16 * 1024 * 1024;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object sendLock = new object();

        public TcpPipe(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public static string AddressOf(TcpClient client)
        {
            IPAddress ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            return (ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip).ToString();
        }

        /// <summary>Reads frames on a background thread until the socket closes, then calls onClosed.</summary>
        public void StartReading(Action<byte[]> onData, Action onClosed)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    byte[] header = new byte[4];
                    while (true)
                    {
                        stream.ReadExactly(header);
                        int size = BitConverter.ToInt32(header, 0);
                        if (size < 0 || size > MaxFrame) break;
                        byte[] data = new byte[size];
                        stream.ReadExactly(data);
                        onData(data);
                    }
                }
                catch (Exception) { }
                Close();
                onClosed();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Send(byte[] data)
        {
            byte[] frame = new byte[data.Length + 4];
            BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
            data.CopyTo(frame, 4);
            lock (sendLock)
            {
                try { stream.Write(frame, 0, frame.Length); }
                catch (Exception) { Close(); }
            }
        }

        public void Close()
        {
            try { client.Close(); } catch (Exception) { }
        }
    }
}
