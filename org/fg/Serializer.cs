/*
 * Writes values to an FGSocketStream byte by byte in a fixed binary layout: integers low byte
 * first, strings as a length followed by encoded bytes, and collections and tables as counts
 * followed by their elements. writeObject adds object identity: the first time an object is
 * written it gets a new id, a header and its own fields, written through its writeObject. A repeat
 * of that object is written as a reference to the id. endDataStructure clears the identity table
 * between messages. Nothing reaches the socket until the stream's buffer fills or flush is called.
 */
using System;
using org.fg;
using org.fg.sORB;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Data;

namespace org.fg{
	public class Serializer
	{

		private FGSocketStream mStream;
		/// <summary>
		/// Maps objects already written in the current data structure to their ids.
		/// </summary>
		private Hashtable mObjectTable=new Hashtable();
		/// <summary>
		/// Next id to assign. endDataStructure does not reset it, so ids keep rising across
		/// messages on the same serializer.
		/// </summary>
		private Int32 mObjectCounter=0;

		public Serializer()
		{
			mObjectTable=new Hashtable();
		}

		public Serializer(FGSocketStream stream){
			this.mStream=stream;
			mObjectTable=new Hashtable();
		}

		public void setStream(FGSocketStream stream){
			this.mStream=stream;
		}

		public void endDataStructure(){
			mObjectTable=new Hashtable();
		}

		#region datatypes serialization

		/// <summary>
		/// Low byte first: 0x01020304 goes out as 04 03 02 01.
		/// </summary>
		public void writeInt32(Int32 value){
			for(int i=0;i<4;i++){
				mStream.nextPut( (byte)value );
				value=value>>8;
			}
		}

		public void writeLong(long value){
			for(int i=0;i<8;i++){
				mStream.nextPut( (byte)value );
				value=value>>8;
			}
		}

		/// <summary>
		/// Writes STRING_MARK, then the length in UTF-16 code units (bytes / 2), then the UTF-16
		/// little-endian bytes. Unlike writeStringUTF8, this method has no null case.
		/// </summary>
		public void writeString(String s){
            writeInt32(Deserializer.STRING_MARK);

			UnicodeEncoding en=new UnicodeEncoding();

			byte[] src=en.GetBytes(s);
			
			writeInt32(src.Length/2);

			foreach(byte t in src){
				mStream.nextPut(t);
			}
		}

		/// <summary>
		/// The length here is the UTF-8 byte count, not the character count. null is written as
		/// length 0, the same as an empty string.
		/// </summary>
		public void writeStringUTF8(String s){
			
			if(s == null)
				writeInt32(0);
			else{
				UTF8Encoding en = new UTF8Encoding();

				byte[] src = en.GetBytes(s);

				writeInt32(src.Length);

				foreach(byte t in src){
					mStream.nextPut(t);
				}
			}
		}

		public void writeDateTime(DateTime d){
            writeLong(d.Ticks);
        }

		/// <summary>
		/// BitConverter uses the machine's byte order, unlike writeInt32, which writes the low byte
		/// first.
		/// </summary>
		public void writeSingle(float s){
			byte[] b = BitConverter.GetBytes(s);

			for(int i=0;i<b.Length;i++){
				mStream.nextPut(b[i]);
			}
		}
		
		/// <summary>
		/// Writes the decimal's 16 bytes of in-memory representation as four Int32 values, in
		/// memory order.
		/// </summary>
		public unsafe void writeDecimal(Decimal dec){
			
			void* dl = &dec;

			for(int i=0;i<4;i++)
				writeInt32(((int*)dl)[i]);
		}

		public void writeByte(byte b){
			mStream.nextPut(b);
		}

		public void writeBool(bool b){
			if(b == true)
				mStream.nextPut(1);
			else
				mStream.nextPut(0);
		}

		/// <summary>
		/// Writes the count and, for a non-empty list, the element type name taken from the first
		/// element (object when that element is null). Every element is then cast to that type and
		/// written with its writer, so a list mixing types throws InvalidCastException part-way
		/// through. A null list is written as count 0, like an empty one.
		/// </summary>
		public void writeArrayList(ArrayList array){

			if(array == null){
				writeInt32(0);

				return;
			}
			
			int count = array.Count;

			writeInt32(count);

			if(count == 0){
				return;

            }else{
				Type type = array[0] == null ? typeof(object) : array[0].GetType();
				// The type name is followed by the simple assembly name, the part of the
				// assembly's full name before its first comma.
				writeStringUTF8(type.FullName+", "+type.Assembly.FullName.Substring(0,type.Assembly.FullName.IndexOf(",")));
				serwer.test.AutoSerializationDeserialization autoSerializer = new serwer.test.AutoSerializationDeserialization();
				for(int i=0;i<count;i++){
					switch(type.Name){

						case "Int32":
							writeInt32((int)array[i]);
							break;

						case "Int64":
							writeLong((long)array[i]);
							break;

						case "String":
							writeStringUTF8((string)array[i]);
							break;

						case "DateTime":
							writeDateTime((DateTime)array[i]);
							break;

						case "Single":
							writeSingle((float)array[i]);
							break;

						case "Decimal":
							writeDecimal((decimal)array[i]);
							break;

						case "Byte":
							writeByte((byte)array[i]);
							break;

						case "Boolean":
							writeBool((bool)array[i]);
							break;
                        	                        
                        default:

                            // Other types go to AutoSerializationDeserialization together with the
                            // element and its runtime type.
                            autoSerializer.serializeObject(array[i], array[i] == null ? null : array[i].GetType(), this);
                            break;
					}
				}
			}

		}

		/// <summary>
		/// A leading true marks null. Keys and values go out as two lists; Hashtable enumerates
		/// Values in the same order as Keys, so entry i of each list belongs to the same pair.
		/// </summary>
		public void writeHashTable(Hashtable h){
			
			if(h == null){
				writeBool(true);
				return;
			}
			
			writeBool(false);

			IEnumerator key=h.Keys.GetEnumerator(), val=h.Values.GetEnumerator();

			ArrayList alKeys=new ArrayList(), alValues=new ArrayList();
			while(key.MoveNext()){
				alKeys.Add(key.Current);
			}
			while(val.MoveNext()){
				alValues.Add(val.Current);
			}

			writeArrayList(alKeys);
			writeArrayList(alValues);

		}

		/// <summary>
		/// Layout: null flag, table name, column count, each column's name and type, row count,
		/// then every cell row by row. DBNull cells become 0, an empty string, a default DateTime
		/// or false. A column of any other type throws, and bytes already written stay in the
		/// stream's buffer.
		/// </summary>
		public void writeDataTable(DataTable dt){

			if(dt == null){
				writeBool(true);
				return;
			}
			
			writeBool(false);

			writeStringUTF8(dt.TableName);

			System.Collections.Generic.List<string> types = new System.Collections.Generic.List<string>();
			writeInt32(dt.Columns.Count);
			foreach(DataColumn c in dt.Columns){
				writeStringUTF8(c.ColumnName);
				writeStringUTF8(c.DataType.FullName);
				types.Add(c.DataType.FullName);
			}

			writeInt32(dt.Rows.Count);

			object cell = null;
			string typ = null;

			for(int i=0;i<dt.Rows.Count;i++){
				for(int k=0;k<types.Count;k++){
					typ = types[k];
					cell = dt.Rows[i][k];
					switch(typ){

						case "System.Int32":
							writeInt32(cell == System.DBNull.Value ? 0 : (int)cell);
							break;

						case "System.Int64":
							writeLong(cell == System.DBNull.Value ? 0 : (long)cell);
							break;

						case "System.String":
							if(cell == System.DBNull.Value)
								cell = "";
							writeStringUTF8((string)cell);
							break;

						case "System.DateTime":
							writeDateTime(cell == System.DBNull.Value ? new DateTime() : (DateTime)cell);
							break;

						case "System.Single":
							writeSingle(cell == System.DBNull.Value ? 0 : (float)cell);
							break;

						case "System.Decimal":
							writeDecimal(cell == System.DBNull.Value ? 0 : (decimal)cell);
							break;

						case "System.Byte":
							writeByte(cell == System.DBNull.Value ? (byte)0 : (byte)cell);
							break;

						case "System.Boolean":
							writeBool(cell != System.DBNull.Value && (bool)cell);
							break;

						default:
                            Logger.ErrorMsg(Logger.Tags.SER_DESER, "Nie obsluzony typ - writeDatatable(Serializer.cs)", null, null);
                            throw new ApplicationException("Nie obsluzony typ - writeDatatable(Serializer.cs)");
					}
				}
			}
		}
		#endregion

		public void flush(){
			mStream.flush();
		}
		
		/// <summary>
		/// Objects already written since the last endDataStructure are looked up by Equals and
		/// GetHashCode, so a repeat is sent as REFERENCE_OBJECT plus its id instead of its fields.
		/// </summary>
		public void writeObject(FGSerializeable aSerializeable){
			
			Object existingId = mObjectTable[aSerializeable];
			
			if(existingId == null){

				mObjectTable.Add(aSerializeable, mObjectCounter);

				writeInt32(Deserializer.NEW_OBJECT);
				writeInt32(mObjectCounter);

				mObjectCounter++;

				Type objectType = aSerializeable.GetType();
				string full=objectType.FullName;

				string fst = full.Substring(0,1);
				string rest = full.Substring(1,full.Length-1);
				
				// The type name is sent with its first letter upper-cased and every later dot
				// turned into '1': org.fg.sORB.IOR becomes Org1fg1sORB1IOR.
				string name = fst.ToUpper() + rest.Replace(".","1");

				writeString(name);
				aSerializeable.writeObject(this);

			}else{
				writeInt32(Deserializer.REFERENCE_OBJECT);
				writeInt32((int)existingId);
			}
		}
	}
}
