using System;
using System.Collections;
using org.fg;

namespace serwer.test
{
    /// <summary>Wywolanie polecenia przez PDA: identyfikator urzadzenia, numer sesji (Tics) i argumenty.</summary>
    public class Request : FGSerializeable
    {
        private string id_pda;
        private long tics;
        private ArrayList argumenty = new ArrayList();

        public string Id_pda { get { return id_pda; } set { id_pda = value; } }

        public long Tics { get { return tics; } set { tics = value; } }

        public object this[int i] { get { return argumenty[i]; } }

        public int getCount() { return argumenty.Count; }

        public void addArgument(object o) { argumenty.Add(o); }

        public void writeObject(Serializer ser)
        {
            ser.writeStringUTF8(id_pda);
            ser.writeLong(tics);
            Response.writeArguments(ser, argumenty);
        }

        public void readObject(Deserializer des)
        {
            id_pda = des.readStringUTF8();
            tics = des.readLong();
            argumenty = Response.readArguments(des);
        }
    }

    /// <summary>Wynik polecenia: lista wartosci w kolejnosci dodania.</summary>
    public class Response : FGSerializeable
    {
        private ArrayList argumenty = new ArrayList();

        public object this[int i] { get { return argumenty[i]; } }

        public int getCount() { return argumenty.Count; }

        public void addArgument(object o) { argumenty.Add(o); }

        public void writeObject(Serializer ser) { writeArguments(ser, argumenty); }

        public void readObject(Deserializer des) { argumenty = readArguments(des); }

        internal static void writeArguments(Serializer ser, ArrayList args)
        {
            AutoSerializationDeserialization auto = new AutoSerializationDeserialization();
            ser.writeInt32(args.Count);
            foreach (object o in args)
                auto.serializeObject(o, o == null ? null : o.GetType(), ser);
        }

        internal static ArrayList readArguments(Deserializer des)
        {
            AutoSerializationDeserialization auto = new AutoSerializationDeserialization();
            ArrayList args = new ArrayList();
            int count = des.readInt32();
            for (int i = 0; i < count; i++)
                args.Add(auto.deserializeObject(des));
            return args;
        }
    }

    /// <summary>Blad polecenia; ErrorId rozroznia przypadki, ktore PDA obsluguje osobno.</summary>
    public class Error : FGSerializeable
    {
        private int errorId;
        private string msg = "";

        public Error() { }

        public Error(string msg) { this.msg = msg; }

        public Error(Exception e) { msg = e.Message; }

        public int ErrorId { get { return errorId; } set { errorId = value; } }

        public string Msg { get { return msg; } set { msg = value; } }

        public void writeObject(Serializer ser)
        {
            ser.writeInt32(errorId);
            ser.writeStringUTF8(msg);
        }

        public void readObject(Deserializer des)
        {
            errorId = des.readInt32();
            msg = des.readStringUTF8();
        }
    }

    public class LoginRequest : FGSerializeable
    {
        private string id_pda;
        private string id_pda_old;
        private string sha1Pass;

        public string Id_pda { get { return id_pda; } set { id_pda = value; } }

        public string Id_pda_old { get { return id_pda_old; } set { id_pda_old = value; } }

        public string Sha1Pass { get { return sha1Pass; } set { sha1Pass = value; } }

        public void writeObject(Serializer ser)
        {
            ser.writeStringUTF8(id_pda);
            ser.writeStringUTF8(id_pda_old);
            ser.writeStringUTF8(sha1Pass);
        }

        public void readObject(Deserializer des)
        {
            id_pda = des.readStringUTF8();
            id_pda_old = des.readStringUTF8();
            sha1Pass = des.readStringUTF8();
        }
    }

    public class LoginResponse : FGSerializeable
    {
        private string rola;
        private long time;
        private string guid;
        private int idMagazynu;
        private bool emailOK;
        private int cechaKh;
        private int blokada;

        public string Rola { get { return rola; } set { rola = value; } }

        public long Time { get { return time; } set { time = value; } }

        public string GUID { get { return guid; } set { guid = value; } }

        public int IdMagazynu { get { return idMagazynu; } set { idMagazynu = value; } }

        public bool EmailOK { get { return emailOK; } set { emailOK = value; } }

        public int CechaKh { get { return cechaKh; } set { cechaKh = value; } }

        public int Blokada { get { return blokada; } set { blokada = value; } }

        public void writeObject(Serializer ser)
        {
            ser.writeStringUTF8(rola);
            ser.writeLong(time);
            ser.writeStringUTF8(guid);
            ser.writeInt32(idMagazynu);
            ser.writeBool(emailOK);
            ser.writeInt32(cechaKh);
            ser.writeInt32(blokada);
        }

        public void readObject(Deserializer des)
        {
            rola = des.readStringUTF8();
            time = des.readLong();
            guid = des.readStringUTF8();
            idMagazynu = des.readInt32();
            emailOK = des.readBool();
            cechaKh = des.readInt32();
            blokada = des.readInt32();
        }
    }

    /// <summary>Uzgadnianie wersji klienta i serwera (ProduktVersion).</summary>
    public class APPVersion : FGSerializeable
    {
        private string productVersion;
        private bool serverAllowConnection;
        private bool navireoSerwer;
        private bool navireoKlient;

        public string ProductVersion { get { return productVersion; } set { productVersion = value; } }

        public bool ServerAllowConnection { get { return serverAllowConnection; } set { serverAllowConnection = value; } }

        public bool NavireoSerwer { get { return navireoSerwer; } set { navireoSerwer = value; } }

        public bool NavireoKlient { get { return navireoKlient; } set { navireoKlient = value; } }

        public void writeObject(Serializer ser)
        {
            ser.writeStringUTF8(productVersion);
            ser.writeBool(serverAllowConnection);
            ser.writeBool(navireoSerwer);
            ser.writeBool(navireoKlient);
        }

        public void readObject(Deserializer des)
        {
            productVersion = des.readStringUTF8();
            serverAllowConnection = des.readBool();
            navireoSerwer = des.readBool();
            navireoKlient = des.readBool();
        }
    }
}
