/*
 * Pairs an implementing object with a reference count and holds no logic.
 */
namespace org.fg.sORB{
	public class RemoteObject
	{
		public object mImplementor;
		public int mRefCount;

		public RemoteObject()
		{

		}
	}
}
