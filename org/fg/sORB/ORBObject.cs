/*
 * Client proxy for one remote object: it holds the object's IOR and routes invocations and
 * reference-count changes through the ORBClient that created it.
 */
namespace org.fg.sORB{
	public class ORBObject
	{
		public IOR mIOR;
		private ORBClient mClient;

		public ORBObject(ORBClient client,IOR ior){
			mClient=client;
			mIOR=ior;
		}

		public FGSerializeable invoke(string methodName,FGSerializeable argument){
			return mClient.invokeRemotely(this,methodName, argument);
		}

        public FGSerializeable invokeLogOn(string methodName, FGSerializeable argument, string md5Key)
        {
            return mClient.invokeLogOnRemotely(this, methodName, argument, md5Key);
        }

		public void release(){
			mClient.release(mIOR);
		}

		/// <summary>
		/// Raises the remote reference count and returns this same proxy, not a new one.
		/// </summary>
		public ORBObject copy(){
			mClient.copy(mIOR);
			return this;
		}

		public IOR getIOR(){
			return mIOR;
		}
	}
}
