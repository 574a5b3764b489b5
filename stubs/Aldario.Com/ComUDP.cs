// Stand-in for the maker's communication library Aldario.Com, which cannot be had here:
// a UDP channel on UdpClient, one datagram handed on per callback.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Aldario.Com
{
    public class ComUDP : IAldarioComChannel
    {
        private readonly int pollMs;
        private readonly int bufferSize;
        private UdpClient client;
        private Thread receiver;

        public CallbackFunction callbackFunction { get; set; }

        /// <param name="pollMs">how long the receive thread waits before it looks for Close</param>
        /// <param name="bufferSize">the largest datagram handed on</param>
        public ComUDP(int pollMs, int bufferSize)
        {
            this.pollMs = pollMs;
            this.bufferSize = bufferSize;
        }

        public bool Open(string host, int port)
        {
            try
            {
                client = new UdpClient();
                client.Connect(host, port);
                client.Client.ReceiveTimeout = pollMs;
            }
            catch (Exception)
            {
                client = null;
                return false;
            }

            receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Start(client);
            return true;
        }

        public void SendBytes(byte[] buf, int len)
        {
            try
            {
                client.Send(buf, len);
            }
            catch (SocketException)
            {
                // nothing listens there (yet): the caller's retries and timeout decide
            }
        }

        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        private void Receive(object state)
        {
            UdpClient own = (UdpClient)state;
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);

            while (own == client)
            {
                byte[] data;
                try
                {
                    data = own.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue; // poll timeout, or the port was unreachable
                }
                catch (ObjectDisposedException)
                {
                    break;
                }

                Services.CallbackResult result = new Services.CallbackResult(bufferSize);
                result.bufLen = Math.Min(data.Length, bufferSize);
                Array.Copy(data, result.buf, result.bufLen);
                if (callbackFunction != null)
                {
                    callbackFunction(result);
                }
            }
        }
    }
}
