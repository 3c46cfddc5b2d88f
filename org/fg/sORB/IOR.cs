/*
 * Carries a remote object's index together with a host and port; the host and port are static, so
 * every IOR shares them. readObject checks the leading marker and reads the host and port, but
 * keeps only the object index.
 */
using System;

namespace org.fg.sORB{
	public class IOR : FGSerializeable
	{
		public static string mHostname;
		public long mObjectindex = 0;
		public static int mPort = 0;

		public void writeObject(Serializer ser){
			ser.writeInt32(0x11FF11FF);
			ser.writeString(mHostname);
			ser.writeLong(mObjectindex);
			ser.writeInt32(mPort);
		}

		public void readObject(Deserializer des){ 
			if(des.readInt32() != 0x11FF11FF){

                Logger.ErrorMsg(Logger.Tags.ORB_PROT_EX, "IOR expected", null, null);

				throw new Exception("IOR expected");
			}

			des.readString();
			mObjectindex=des.readLong();
			des.readInt32();
		}

		public override string ToString(){
			return "{IOR hostname:"+mHostname+" port:"+mPort+" objectIndex:"+mObjectindex+"}";
		}

	}
}
