/*
 * Turns bytes pulled one at a time from an FGSocketStream back into values: little-endian
 * integers, marker-checked UTF-16 strings and blobs, length-prefixed UTF-8 strings, typed lists,
 * hashtables, DataTables and object graphs. Apart from the markers and the type strings, nothing
 * on the wire names its own type, so every call must follow the order in which the writer emitted
 * the values. readObject builds each object by reflection and then passes this deserializer to the
 * object's own readObject, which calls these read methods for its fields. Objects are registered
 * by id in mObjectTable so later back-references return the same instance, and endDataStructure
 * clears that table between independent structures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Data;



namespace org.fg
{
    public partial class Deserializer
    {
        /// <summary>
        /// Markers compared with the first Int32 of a string, blob or object; the reading method
        /// logs and throws when the expected marker is absent, which stops a misaligned read early.
        /// </summary>
        internal const int STRING_MARK = unchecked((int)0xAFFE1111);
        private const int BLOB_MARK = unchecked((int)0xF0F0F0F0);
        internal const int REFERENCE_OBJECT = unchecked((int)0xAF00AF00);
        internal const int NEW_OBJECT = 0x11001100;
        /// <summary>
        /// Only this exact byte reads as true; readBool maps every other value, not just 0, to
        /// false.
        /// </summary>
        private const byte TRUE = 1;

        /// <summary>
        /// Source of every byte; it stays null after the parameterless constructor until setStream
        /// is called, so any read before that fails.
        /// </summary>
        FGSocketStream mStream;
        /// <summary>
        /// Maps each object id seen in the current structure to its instance; it lives until
        /// endDataStructure replaces it.
        /// </summary>
        Hashtable mObjectTable = new Hashtable();

        public Deserializer()
        {
        }

        public Deserializer(FGSocketStream stream)
        {
            mStream = stream;
        }

        public void setStream(FGSocketStream stream)
        {
            mStream = stream;
        }

        public int readInt32()
        {
            int result = 0;
            byte tmp = 0;
            for (int i = 0; i < 4; i++)
            {
                tmp = mStream.next();
                // Each byte enters at the top and is shifted down, so the first byte read ends
                // lowest: bytes 01 02 00 00 give 0x0201 = 513, which is little-endian order.
                result |= tmp << 24;
                if (i < 3)
                {
                    result = result>>8;
                    // The mask keeps the low 24 bits, clearing the copies of the sign bit that >>
                    // drags in when a byte of 0x80 or more sits on top.
                    result &= (255*65536+255*256+255);
                }
            }
            return result;
        }

        public long readLong()
        {
            long result = 0;
            byte tmp = 0;
            for (int i = 0; i < 8; i++)
            {
                tmp = mStream.next();
                // Same scheme over eight bytes; the mask keeps the low 56 bits after each
                // arithmetic shift, so the result is a little-endian 64-bit value.
                result |= (long)tmp << 56;
                if (i < 7)
                {
                    result = result>>8;
                    result &= (255L*256L*256L*256L*256L*256L*256L + 
                        255L*256L*256L*256L*256L*256L + 
                        255L*256L*256L*256L*256L + 
                        255L*256L*256L*256L+
                        255L*256L*256L+255L*256L+255L);
                }
            }
            return result;
        }

        public String readString()
        {
            // Layout: STRING_MARK, then a char count, then two bytes per char with the low byte
            // first; a count of 0 yields an empty string.
            int first = readInt32();
            if (first != STRING_MARK)
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "String expected",null,null);
                throw new Exception("String expected");
            }
            int len = readInt32();
            char[] chars = new char[len];
            for (int i=0; i < len; i++)
            {
                byte lo = mStream.next();
                byte hi = mStream.next();
                chars[i] = (char)(lo |(hi<<8));
            }
            return(new String(chars));
        }

        public String readStringUTF8()
        {
            // Unlike readString there is no marker here; the prefix counts bytes rather than
            // chars, and 0 returns an empty string without touching the stream.
            int len = readInt32();
            if (len != 0)
            {
                byte[] bytes = new byte[len];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = mStream.next();
                }
               
                UTF8Encoding u8 = new UTF8Encoding();
                return u8.GetString(bytes, 0, bytes.Length);
            }
            return "";
        }

        public DateTime readDateTime()
        {
            long value = readLong();
            // The Int64 is taken as a tick count, so the DateTime has Kind Unspecified, and a
            // value outside DateTime's range throws.
            return new DateTime(value);
        }

        public Single readSingle()
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = mStream.next();
            }
            // BitConverter interprets the four bytes in the machine's native byte order, which on
            // little-endian hardware matches readInt32.
            return BitConverter.ToSingle(bytes, 0);
        }
        public byte readByte()
        {
            return mStream.next();
        }
        public bool readBool()
        {
            return (mStream.next() == TRUE);
        }
        
        public ArrayList readArrayList()
        {
            // Layout: element count, then a type name only if the count is non-zero, then the
            // elements; an empty list carries no type name.
            int length = readInt32();
            if (length != 0)
            {
                // Type.GetType needs a name it can resolve from here, such as "System.Int32"; the
                // switch then compares the short Name, so that name becomes "Int32".
                Type type = Type.GetType(this.readStringUTF8());
                ArrayList arr = new ArrayList();
                // Used only by the default branch, which hands each element to it together with
                // this deserializer so that reading continues on the same stream.
                serwer.test.AutoSerializationDeserialization auto = new serwer.test.AutoSerializationDeserialization();
                switch (type.Name)
                {
                    case "Int32":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readInt32());
                        break;
                    case "Int64":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readLong());
                        break;
                    case "String":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readStringUTF8());
                        break;
                    case "DateTime":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readDateTime());
                        break;
                    case "Single":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readSingle());
                        break;
                    case "Decimal":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readDecimal());
                        break;
                    case "Byte":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readByte());
                        break;
                    case "Boolean":
                        for (int i = 0; i < length; i++)
                            arr.Add(this.readBool());
                        break;
                    default:
                        for (int i = 0; i < length; i++)
                            arr.Add(auto.deserializeObject(this));
                        break;
                }
 
                return arr;
            }
            return new ArrayList();
        }
        
        public Hashtable readHashTable()
        {
            // The leading flag is true for an empty table, in which case nothing else is read.
            bool isEmpty = this.readBool();
            if (isEmpty)
            {
                return new Hashtable();
            }
            // Keys and values arrive as two separate lists paired by index; a repeated key makes
            // Hashtable.Add throw.
            ArrayList klucze = this.readArrayList();
            ArrayList wartosci = this.readArrayList();
            Hashtable table = new Hashtable();
            for (int i = 0; i < klucze.Count; i++)
                table.Add(klucze[i], wartosci[i]);
            return table;
        }
        
        public DataTable readDataTable()
        {
            bool isNull = readBool();
            if (isNull)
            {
                return null;
            }
            DataTable outTable = new DataTable();
            outTable.TableName = readStringUTF8();
            List<string> types = new List<string>();
            // Each column carries a name and a full type name, and the type strings are kept so
            // that each row cell can be read with the matching method.
            int lenCol = readInt32();
            DataColumn column = null;
            string typeString = null;
            for (int i = 0; i < lenCol; i++)
            {
                column = new DataColumn(readStringUTF8());
                typeString = readStringUTF8();
                // The same string becomes the column's DataType, so it must be a name Type.GetType
                // resolves, such as "System.Decimal".
                column.DataType = Type.GetType(typeString);
                outTable.Columns.Add(column);
                types.Add(typeString);
            }
         
            // Cells follow row by row in column order, with no separators or per-cell type tags.
            int lenRow = readInt32();
            string typeName = null;
            DataRow row = null;
            for (int j = 0; j < lenRow; j++)
            {
                row = outTable.NewRow();
                for (int i = 0; i < types.Count; i++)
                {
                    typeName = types[i];
                    // Matched against full names here, unlike readArrayList's short names; a
                    // column of any other type fails on its first cell, so with zero rows such a
                    // column is accepted.
                    switch (typeName)
                    {
                        case "System.Int32":
                            row[i] = readInt32();
                            break;
                        case "System.Int64":
                            row[i] = readLong();
                            break;
                        case "System.String":
                            row[i] = readStringUTF8();
                            break;
                        case "System.DateTime":
                            row[i] = readDateTime();
                            break;
                        case "System.Single":
                            row[i] = readSingle();
                            break;
                        case "System.Decimal":
                            row[i] = readDecimal();
                            break;
                        case "System.Byte":
                            row[i] = readByte();
                            break;
                        case "System.Boolean":
                            row[i] = readBool();
                            break;
                        default:
                            org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "Nie obsluzony typ - readDataTable(Deserializer.cs)",null,null);
                            throw new ApplicationException("Nie obsluzony typ - readDataTable(Deserializer.cs)");

                    }
                }
                outTable.Rows.Add(row);
            }
            return outTable;
        }


        public byte[] readBlob()
        {
            int first = readInt32();
            if (first != BLOB_MARK)
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "Blob expected",null,null);
                throw new Exception("Blob expected");
            }
            int len = readInt32();
            byte[] blob = new byte[len];
            for (int i = 0; i < len; i++)
                blob[i] = mStream.next();
            return blob;
        }

        public FGSerializeable readObject()
        {
            // The first Int32 says whether an object follows in full or as a reference to one
            // already read in this structure.
            int reference = readInt32();
            if (reference == REFERENCE_OBJECT)
            {
                int id = readInt32();
                // Ids are boxed ints, so lookup works by value; an id not yet registered is an
                // error.
                if (mObjectTable[id] == null)
                {
                    org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "could not find object reference",null,null);
                    throw new Exception("could not find object reference");
                }
                return (FGSerializeable)mObjectTable[id];
            }
            else if (reference == NEW_OBJECT)
            {
                // A new object carries its id and its class name, the name in the marked UTF-16
                // string format.
                int id = readInt32();
                String cname = readString();
                String firstLetter = cname.Substring(0,1);
                String restOfName = cname.Substring(1,cname.Length-1);
                // The name is mapped by lowering its first letter and turning every '1' into a
                // dot, e.g. "Org1fg1Item" becomes "org.fg.Item".
                String classToCreate = firstLetter.ToLower() + restOfName.Replace("1", ".");
                Type type = Type.GetType(classToCreate);
                if (type == null)
                {
                    org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "class " + classToCreate + " not found",null,null);
                    throw new Exception("class " + classToCreate + " not found"); 
                }
                // Only concrete FGSerializeable types with a public parameterless constructor can
                // be created; each failure is logged before it throws.
                if (!typeof(FGSerializeable).IsAssignableFrom(type) || type.IsAbstract)
                {
                    org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "class " + classToCreate + " is not serializeable",null,null);
                    throw new Exception("class " + classToCreate + " is not serializeable");
                }
                Type[] ctorParams = new Type[] { };
                ConstructorInfo ctor = type.GetConstructor(ctorParams);
                if (ctor == null)
                {
                    org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "class " + classToCreate + " has no default constructor",null,null);
                    throw new Exception("class " + classToCreate + " has no default constructor");
                }
                object[] ctorArgs = new object[] { };
                FGSerializeable result = (FGSerializeable)ctor.Invoke(ctorArgs);
                // The object is registered before its fields are read, so a nested reference back
                // to it (a cycle) resolves; reusing an id within one structure makes Add throw.
                mObjectTable.Add(id, result);
                result.readObject(this);
                return result;
            }
            else
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.SER_DESER, "expected Object, found otherwise",null,null);
                throw new Exception("expected Object, found otherwise");
            }
        }


        /// <summary>
        /// Starts a fresh id table; call it between independent structures so their ids neither
        /// clash nor resolve to earlier objects.
        /// </summary>
        public void endDataStructure()
        {
            mObjectTable = new Hashtable();
        }

    }
}
