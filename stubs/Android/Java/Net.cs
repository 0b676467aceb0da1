// Stand-in for Mono.Android's Java.Net: a real TCP socket (System.Net.Sockets). Connect failures are
// Java.Lang.Exception; stream errors System.IO.IOException; a read at end of stream returns 0.
using System;
using System.Net.Sockets;

namespace Java.Net
{
    public abstract class SocketAddress : Java.Lang.Object
    {
    }

    public class InetSocketAddress : SocketAddress
    {
        public InetSocketAddress(string host, int port)
        {
            HostName = host;
            Port = port;
        }

        public string HostName { get; }
        public int Port { get; }
    }

    public class Socket : Java.Lang.Object
    {
        private readonly System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(SocketType.Stream, ProtocolType.Tcp);
        private NetworkStream stream;

        public System.IO.Stream InputStream => stream;
        public System.IO.Stream OutputStream => stream;
        /// <summary>
        /// As in Java: true once connected, also after Close.
        /// </summary>
        public bool IsConnected { get; private set; }
        public bool IsOutputShutdown => false;

        public int SendBufferSize
        {
            get { return socket.SendBufferSize; }
            set { socket.SendBufferSize = value; }
        }

        /// <summary>
        /// A timeout of 0 waits without limit.
        /// </summary>
        public void Connect(SocketAddress endpoint, int timeout)
        {
            InetSocketAddress address = (InetSocketAddress)endpoint;
            try
            {
                if (!socket.ConnectAsync(address.HostName, address.Port).Wait(timeout > 0 ? timeout : -1))
                {
                    socket.Close();
                    throw new Java.Lang.Exception("connect timed out");
                }
            }
            catch (AggregateException e)
            {
                throw new Java.Lang.Exception(e.InnerException.Message, e.InnerException);
            }
            catch (ObjectDisposedException e)
            {
                throw new Java.Lang.Exception("Socket closed", e);
            }
            stream = new NetworkStream(socket);
            IsConnected = true;
        }

        public void Close()
        {
            socket.Close();
        }
    }
}
