/*
 * Opens a TCP connection in its constructor and builds one FGSocketStream over it, which its
 * Serializer and Deserializer share. Dispose releases that stream; the socket is closed separately
 * by its owner.
 */
using System;
using System.Net.Sockets;
using org.fg;

namespace org.fg.sORB{
	
	public class ORBConnection : IDisposable
	{
		public string mHostname;
		public int mPort;
		public TcpClient mTcpClient;
		public FGSocketStream mStream;
		public Serializer mSer;
		public Deserializer mDes;

		public ORBConnection(string hostname, int port)
		{
			mHostname = hostname;
			mPort=port;
			mTcpClient = new TcpClient(hostname,port);
			mStream = new FGSocketStream(mTcpClient);

			mSer = new Serializer(mStream);
			mDes = new Deserializer(mStream);

		}

        public void Dispose()
        {
            mStream.Dispose();
        }
    }
}
