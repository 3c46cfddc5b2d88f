/*
 * Client side of the remote object protocol. Every call writes one command object, resets the
 * serializer's reference table, flushes, and then blocks on the same connection for one response
 * object. Connections are cached per host and port and opened on first use. A response of type
 * FGException is rethrown; any other response is the result. disConnect sends EndSession on each
 * connection and closes them all.
 */
using System;
using System.Collections;

namespace org.fg.sORB{
	public class ORBClient
	{
		private string mHostname;
		private int mPort;

		/// <summary>
		/// Connection cache keyed "host:port".
		/// </summary>
		private Hashtable mConnections = Hashtable.Synchronized(new Hashtable());

		public ORBClient(string hostname, int port)
		{
			mHostname=hostname;
			mPort=port;
		}

		public ORBObject createRemoteObject(string className){

			CreateObject createCommand = new CreateObject();
			createCommand.mClassname = className;

			ORBConnection connection = getConnectionForHostAndPort(mHostname,mPort);

			connection.mSer.writeObject(createCommand);
			connection.mSer.endDataStructure();
			connection.mSer.flush();
			
			FGSerializeable response = connection.mDes.readObject();
			connection.mDes.endDataStructure();

			// The type comparison is exact, so only FGException itself is rethrown.
			if(response.GetType() == Type.GetType("org.fg.sORB.FGException"))
			{
                Logger.ErrorMsg(Logger.Tags.ORB_CL_EX, "org.fg.sORB.FGException: 1", null, null);
				throw (FGException) response;
			}
			
			IOR ior = (IOR)response;
			
			// The static IOR host and port now name this connection, so every IOR, including
			// earlier ones, routes here.
			IOR.mHostname = connection.mHostname;
			IOR.mPort = connection.mPort;

			return new ORBObject(this, ior);
		}

		private ORBConnection getConnectionForIOR(IOR ior){
			return getConnectionForHostAndPort(IOR.mHostname, IOR.mPort);
		}
					 

		private ORBConnection getConnectionForHostAndPort(string hostname, int port)
		{
			string key=hostname+":"+port;
			// Lookup and creation happen under one lock, so concurrent callers share a single
			// connection per key.
			lock(mConnections.SyncRoot)
			{
				ORBConnection connection = (ORBConnection) mConnections[key];

				if(connection==null)
				{
					connection = new ORBConnection(hostname,port);
					mConnections.Add(key,connection);
				}

				return connection;
			}
		}

		public FGSerializeable invokeRemotely(ORBObject proxy, string methodName, FGSerializeable argument){

			Invoke invokeCommand = new Invoke();

			invokeCommand.mMethodname = methodName;
			invokeCommand.mArgument = argument;
			invokeCommand.mObjectIOR = proxy.mIOR;

			ORBConnection connection = getConnectionForIOR(proxy.mIOR);

			connection.mSer.writeObject(invokeCommand);
			connection.mSer.endDataStructure();
			connection.mSer.flush();

			FGSerializeable response = connection.mDes.readObject();
			connection.mDes.endDataStructure();

			if(response.GetType()== Type.GetType("org.fg.sORB.FGException"))
			{
                Logger.ErrorMsg(Logger.Tags.ORB_CL_EX, "org.fg.sORB.FGException: 2", null, null);
				throw (FGException) response;
			}

			return response;
		}

        /// <summary>
        /// Same exchange as invokeRemotely. If the reply is a LoginResponse, both directions of
        /// this connection switch to encrypted framing with md5Key from the next message on.
        /// </summary>
        public FGSerializeable invokeLogOnRemotely(ORBObject proxy, string methodName, FGSerializeable argument, string md5Key)
        {

            Invoke invokeCommand = new Invoke();

            invokeCommand.mMethodname = methodName;
            invokeCommand.mArgument = argument;
            invokeCommand.mObjectIOR = proxy.mIOR;

            ORBConnection connection = getConnectionForIOR(proxy.mIOR);

            connection.mSer.writeObject(invokeCommand);
            connection.mSer.endDataStructure();
            connection.mSer.flush();

            FGSerializeable response = connection.mDes.readObject();
            connection.mDes.endDataStructure();

            if (response.GetType() == Type.GetType("org.fg.sORB.FGException"))
            {
                Logger.ErrorMsg(Logger.Tags.ORB_CL_EX, "org.fg.sORB.FGException: 2", null, null);
                throw (FGException)response;
            }

            if (response is serwer.test.LoginResponse)
                connection.mStream.AllowEncryptDecrypt(md5Key);

            return response;
        }

		/// <summary>
		/// Sends a reference-count change and waits for the reply; any reply other than FGException
		/// is discarded.
		/// </summary>
		private void changeRefCount(IOR ior, int refDelta){

			ChangeRefCount refCommand = new ChangeRefCount();

			refCommand.mRefDelta = refDelta;
			refCommand.mIOR = ior;

			ORBConnection connection = getConnectionForIOR(ior);

			connection.mSer.writeObject(refCommand);
			connection.mSer.endDataStructure();
			connection.mSer.flush();

			FGSerializeable response = connection.mDes.readObject();
			connection.mDes.endDataStructure();

			if(response.GetType() == Type.GetType("org.fg.sORB.FGException"))
			{
                Logger.ErrorMsg(Logger.Tags.ORB_CL_EX, "org.fg.sORB.FGException: 3", null, null);
				throw (FGException) response;
			}
		}

		public void copy(IOR ior){
			changeRefCount(ior, 1);
		}

		public void release(IOR ior){
			changeRefCount(ior, -1);
		}

		public void disConnect(){

			// Each connection gets a best-effort EndSession, and then its serializer,
			// deserializer, stream and socket are released.
			foreach(System.Collections.DictionaryEntry entry in mConnections){
		
				ORBConnection connection = (ORBConnection)entry.Value;

				try{
					connection.mSer.writeObject(new EndSession());

					connection.mSer.flush();
				}catch{ } //zerwane polaczenie i tak zamykamy

				connection.mSer = null;
				connection.mDes = null;
				connection.Dispose();
				connection.mTcpClient.Close();
				connection.mTcpClient = null;


			}
			mConnections.Clear();
		}
	}
}
