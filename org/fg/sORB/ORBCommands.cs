/*
 * Message types of the protocol. Each one writes its fields in the same order its readObject reads
 * them back, so the two methods must change together. EndSession and SuccessResponse have no
 * fields; on the wire they are only the header that Serializer.writeObject writes.
 */
using System;

namespace org.fg.sORB{

	public class ChangeRefCount : FGSerializeable
	{
		public IOR mIOR;
		public int mRefDelta;

		public void writeObject(Serializer ser)
		{
			// The IOR goes through writeObject, so it gets its own object header or a
			// back-reference.
			ser.writeObject(mIOR);
			ser.writeInt32(mRefDelta);
		}

		public void readObject(Deserializer des)
		{
			mIOR = (IOR)des.readObject();
			mRefDelta = des.readInt32();
		}
	}


	public class CreateObject : FGSerializeable
	{
		public string mClassname;

		public void writeObject(Serializer ser)
		{
			ser.writeString(mClassname);
		}

		public void readObject(Deserializer des)
		{
			mClassname = des.readString();
		}
	}


	public class EndSession : FGSerializeable
	{
		
		public void writeObject(Serializer ser)
		{
          
		}


		public void readObject(Deserializer des)
		{
           
		}
	}


	/// <summary>
	/// Only mMessage travels on the wire; the base exception message is set only by the string
	/// constructor.
	/// </summary>
	public class FGException : System.Exception, FGSerializeable
	{
		public string   mMessage;


		public FGException()
		{
		}
		
		public FGException(string msg) : base(msg)
		{
			mMessage =  msg;
		}
		

		public void writeObject(Serializer ser)
		{
			
			ser.writeString(mMessage);

		}


		public void readObject(Deserializer des)
		{

			mMessage = des.readString();

		}
	}


	public class Invoke : FGSerializeable
	{
		public string mMethodname;
		public FGSerializeable mArgument;
		public IOR mObjectIOR;

		/// <summary>
		/// The argument and the IOR are nested objects, each with its own header; a repeated object
		/// becomes a reference.
		/// </summary>
		public void writeObject(Serializer ser)
		{
			ser.writeString(mMethodname);
			ser.writeObject(mArgument);
			ser.writeObject(mObjectIOR);
		}


		public void readObject(Deserializer des)
		{
			mMethodname = des.readString();
			mArgument = des.readObject();
			mObjectIOR = (IOR) des.readObject();
		}

	}


	public class SuccessResponse : FGSerializeable
	{

		public void writeObject(Serializer ser)
		{
          
		}

		public void readObject(Deserializer des)
		{
           
        }
    }
}
