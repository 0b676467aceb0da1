// Stand-in for Mono.Android's Java.Net: the TCP socket only Wi-Fi code names, which no offered job runs; it throws
// NotSupportedException.
using System;

namespace Java.Net
{
    public abstract class SocketAddress : Java.Lang.Object
    {
    }

    public class InetSocketAddress : SocketAddress
    {
        public InetSocketAddress(string host, int port)
        {
            throw new NotSupportedException();
        }
    }

    public class Socket : Java.Lang.Object
    {
        public System.IO.Stream InputStream => throw new NotSupportedException();
        public System.IO.Stream OutputStream => throw new NotSupportedException();
        public bool IsConnected => throw new NotSupportedException();
        public bool IsOutputShutdown => throw new NotSupportedException();
        public int SendBufferSize { set => throw new NotSupportedException(); }

        public void Connect(SocketAddress endpoint, int timeout) => throw new NotSupportedException();
        public void Close() => throw new NotSupportedException();
    }
}
