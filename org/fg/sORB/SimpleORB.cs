/*
 * Runs a TCP server that accepts client connections, gives each its own background worker thread,
 * and serves a small remote-object protocol with four commands: create an object, invoke one of
 * its methods by name, change its reference count, and end the session. Each accepted connection
 * is registered in the static stThreadContexts table under a unique DateTime key. The worker, the
 * timeout watchdog and the shutdown routine all read and change that table while holding
 * Common.Synchronization.concurrencyFlag. Created objects live in a per-ORB table under
 * counter-issued indices and leave it when their reference count reaches zero. After a login
 * succeeds, the worker maps the device id to its connection in listaIdPda and switches its stream
 * to encryption keyed from the user's stored password.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.Threading;
using Common;
using serwer.test;
using System.Reflection;
using APIUzytkownikow;
using SubiektGTDatabase;
using DbManLib;
using static SerwerWspolneNamespace.Kryptografia;
using libraryForClientAndServer;

namespace org.fg.sORB
{
    /// <summary>
    /// Each instance holds one port and its own table of created objects, while the connection
    /// bookkeeping and the listener are static and shared by all instances.
    /// </summary>
    public class SimpleORB
    {
        /// <summary>
        /// The port the TcpListener in doAccept binds to.
        /// </summary>
        private int mPort;
        /// <summary>
        /// Index handed out next; it is read and incremented under a lock on this in getObjectID,
        /// so indices start at 0 and never repeat within one instance.
        /// </summary>
        private long mObjectIndexCounter = 0;
        /// <summary>
        /// Maps an object index (long) to its RemoteObject; every read or write locks the table
        /// object itself.
        /// </summary>
        private Hashtable mObjectTable = new Hashtable();

        /// <summary>
        /// Keyed by the connection's DateTime start time; each value is an object[4] of connection
        /// type, worker Thread, FGThreadContext and state, in that order. The entry array also
        /// serves as the monitor that the worker and the watchdog share.
        /// </summary>
        public static Hashtable stThreadContexts = new Hashtable();
        /// <summary>
        /// Maps a device id to the stThreadContexts key of the connection that most recently logged
        /// in with that id; a worker's cleanup deletes the device database only while this still
        /// points at its own key.
        /// </summary>
        public static Hashtable listaIdPda = new Hashtable();

        public static Thread contolTimeOut;

        public SimpleORB(int port)
        {
            mPort = port;
        }

        /// <summary>
        /// Returns the current counter and then increments it, so the first call yields 0 and the
        /// second yields 1; the lock makes the read-and-increment atomic for workers sharing this
        /// ORB.
        /// </summary>
        public long getObjectID()
        {
            Monitor.Enter(this);
            long returnValue = mObjectIndexCounter++;
            Monitor.Exit(this);

            return returnValue;
        }

        /// <summary>
        /// Returns the wrapped implementor, or null when the index is unknown or was removed after
        /// its count reached zero; Worker.work treats null as an invalid index.
        /// </summary>
        public Object getObject(long objectID)
        {
            Object returnValue = null;
            Monitor.Enter(mObjectTable);
            RemoteObject ro = (RemoteObject)mObjectTable[objectID];
            Monitor.Exit(mObjectTable);
            if (ro != null)
                returnValue = ro.mImplementor;

            return returnValue;
        }

        /// <summary>
        /// Applies a signed delta under the table lock; an unknown index or a count that goes below
        /// zero is logged and thrown back to the worker. A count that lands exactly on zero removes
        /// the entry, so count 1 with delta -1 deletes the object and later lookups return null.
        /// </summary>
        public void updateReferenceCountFor(long objectIndex, int refDelta)
        {
            lock (mObjectTable)
            {
                RemoteObject ro = (RemoteObject)mObjectTable[objectIndex];
                if (ro == null)
                {
                    Logger.ErrorMsg(Logger.Tags.SORB_EX, "remote object not found", null, null);
                    throw new Exception("remote object not found");
                }

                ro.mRefCount += refDelta;
                if (ro.mRefCount < 0)
                {
                    Logger.ErrorMsg(Logger.Tags.SORB_EX, "object reference count < 0", null, null);
                    throw new Exception("object reference count < 0");
                }
                if (ro.mRefCount == 0)
                    mObjectTable.Remove(objectIndex);
            }
        }

        public int getPort()
        {
            return mPort;
        }

        private static TcpListener server = null;

        /// <summary>
        /// Binds to the configured address and this port, marks rs as running and then accepts
        /// clients forever, giving each one an FGThreadContext and a background thread running
        /// Worker.work. The loop ends only through the return below or through a SocketException,
        /// which AcceptTcpClient throws once StopSimpleORB stops the listener.
        /// </summary>
        public void doAccept(RunningSerwer rs)
        {
            
            try
            {
                // The listener is static so that StopSimpleORB can stop it without holding this
                // instance; each call here replaces it.
                server = new TcpListener(IPAddress.Parse(Global.Parametry.Adres), mPort);
                // Start listening for client requests.
                server.Start();
                // Set only after Start succeeds; if binding fails the SocketException is caught
                // below and this line is skipped.
                rs.IsRunning = true;
                
                Logger.ErrorMsg(Logger.Tags.BRAK, "SimpleORB wystartował", null, null);

                // Enter the listening loop.
                while (true)
                {
                    TcpClient tcpClient = server.AcceptTcpClient();

                    // Taking the rs monitor serialises registration with StopSimpleORB, which
                    // holds the same monitor; a client accepted after shutdown began finds
                    // IsRunning false and gets no worker.
                    Monitor.Enter(rs);
                    try
                    {
                        if (!rs.IsRunning)
                        {
                            return;
                        }

                        //informacje nawiazanym polaczeniu
                        FGThreadContext ctx = new FGThreadContext();
                        ctx.mORB = this;
                        ctx.mTcpClient = tcpClient;
                        // This time is both the table key and the starting point for the
                        // watchdog's timeouts.
                        ctx.startWorkingTime = DateTime.Now;
                        Thread thd = new Thread(new ParameterizedThreadStart(Worker.work));
                        thd.IsBackground = true;
                        // The apartment state has to be set before Start, because
                        // SetApartmentState throws on a thread that is already running.
                        thd.SetApartmentState(System.Threading.ApartmentState.STA);

                        lock (Common.Synchronization.concurrencyFlag)
                        {
                            //klucz polaczenia musi byc unikalny, a dwa polaczenia moga przyjsc w tym samym takcie zegara
                            while (stThreadContexts.ContainsKey(ctx.startWorkingTime))
                                ctx.startWorkingTime = ctx.startWorkingTime.AddTicks(1);
                            // The entry must exist before thd.Start, because Worker.work looks
                            // itself up by this key as its first step. For example, two clients
                            // accepted at the same instant t end up with the keys t and t plus one
                            // tick.
                            stThreadContexts.Add(ctx.startWorkingTime, new object[] { StaleSerwer.connectionType.externalConnection, thd, ctx, StaleSerwer.State.Active });
                        }

                        // The key, not the context, is passed in, and the worker reaches its
                        // context through the table.
                        thd.Start(ctx.startWorkingTime);
                    }
                    finally
                    {
                        Monitor.Exit(rs);
                    }
                }
            }
            catch (SocketException e)
            {
                // Only a SocketException is caught here; any other exception type propagates to
                // the caller of doAccept.
                Logger.ErrorMsg(Logger.Tags.SORB_EX, "SimpleOrb - SocketException", e, null);
            }
            finally
            {
            }
            
        }

        /// <summary>
        /// Watchdog loop that never returns. On each pass it copies the table, then for each
        /// external connection compares the time since ctx.startWorkingTime with two limits for
        /// busy threads and two for idle ones. It interrupts a thread past the lower limit and
        /// aborts one past the higher, closing the socket first, then sleeps for sleepTime. Errors
        /// are logged and the loop carries on.
        /// </summary>
        public static void ControlConnectionTimeOut()
        {
            FGThreadContext ctx = null;
            object[] threadEntry = null;
            while (true)
            {
                try
                {
                    // Working on a copy lets threads be interrupted or aborted without holding
                    // concurrencyFlag, and it keeps the enumeration from failing when workers add
                    // or remove entries.
                    Hashtable contextsCopy = new Hashtable();

                    //tworze kopie iteracyjna z synchronized
                    lock (Common.Synchronization.concurrencyFlag)
                    {
                        IEnumerator enumerate = stThreadContexts.Keys.GetEnumerator();
                        IEnumerator enumerateValues = stThreadContexts.Values.GetEnumerator();
                        // A Hashtable's Keys and Values enumerate in matching order, so stepping
                        // both together rebuilds the same key/value pairs.
                        while ((enumerate.MoveNext()) && (enumerateValues.MoveNext()))
                        {
                            contextsCopy.Add(enumerate.Current, enumerateValues.Current);
                        }
                    }
                    //na podstawie kopi iteruje
                    Logger.ErrorMsg(Logger.Tags.CONTROL_THREAD_COUNT, "Liczba wątków: " + contextsCopy.Count, null, null);

                    IEnumerator iterator = contextsCopy.Keys.GetEnumerator();
                    while (iterator.MoveNext())
                    {
                        try
                        {
                            lock (Common.Synchronization.concurrencyFlag)
                            {
                                // The entry array is the object that Worker.work locks around its
                                // changes to iAmWorking and startWorkingTime, so holding its
                                // monitor keeps both fields consistent during the checks; the
                                // finally below releases it.
                                threadEntry = (object[])contextsCopy[iterator.Current];

                                ctx = (FGThreadContext)threadEntry[2];

                                //dodatkowo monitor dla  Thread thd = link do mojego unikalengo watku 
                                if (threadEntry != null)
                                {
                                    Monitor.Enter(threadEntry);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Only externalConnection entries are checked; the continue still runs
                            // the finally, which releases the monitor taken above.
                            StaleSerwer.connectionType conT = (StaleSerwer.connectionType)threadEntry[0];

                            if (conT != StaleSerwer.connectionType.externalConnection)
                            {
                                continue;
                            }

                            //Kill
                            if ((ctx != null) && (ctx.iAmWorking) && ((DateTime.Now - ctx.startWorkingTime).TotalMilliseconds >= StaleSerwer.ControlConnectionTimeOutForAbort))
                            {
                                // Closing the socket first makes a worker blocked on the stream
                                // fail with an error instead of waiting for data that will never
                                // come.
                                if (ctx.mTcpClient.Connected)
                                {
                                    ctx.mTcpClient.Client.Close();
                                    ctx.mTcpClient.Close();
                                }
                                Logger.ErrorMsg(Logger.Tags.ABORT, "Abort pracującego wątku: " + ((Thread)threadEntry[1]).Name, null, null);
                                ((Thread)threadEntry[1]).Abort();
                            }
                            else if ((ctx != null) && (ctx.iAmWorking) && ((DateTime.Now - ctx.startWorkingTime).TotalMilliseconds >= StaleSerwer.ControlConnectionTimeOut))
                            {
                                if (ctx.mTcpClient.Connected)
                                {
                                    ctx.mTcpClient.Client.Close();
                                    ctx.mTcpClient.Close();
                                }
                                // Thread.Interrupt only takes effect when the target blocks in a
                                // wait, sleep or join, where it raises ThreadInterruptedException;
                                // the worker's general catch then ends the session.
                                Logger.ErrorMsg(Logger.Tags.INTERRUPT, "Interrupt pracującego wątku: " + ((Thread)threadEntry[1]).Name, null, null);
                                ((Thread)threadEntry[1]).Interrupt();
                            }

                            // Idle means the worker is waiting for its next command.
                            // startWorkingTime then still holds the start of the previous command,
                            // or the accept time, so idle time is measured from that point.
                            if ((ctx != null) && (!ctx.iAmWorking) && ((DateTime.Now - ctx.startWorkingTime).TotalMilliseconds >= StaleSerwer.UnUsedConnectionTimeForAbort))
                            {
                                if (ctx.mTcpClient.Connected)
                                {
                                    ctx.mTcpClient.Client.Close();
                                    ctx.mTcpClient.Close();
                                }
                                Logger.ErrorMsg(Logger.Tags.ABORT, "Abort niepracującego wątku: " + ((Thread)threadEntry[1]).Name, null, null);
                                ((Thread)threadEntry[1]).Abort();
                            }
                            else if ((ctx != null) && (!ctx.iAmWorking) && ((DateTime.Now - ctx.startWorkingTime).TotalMilliseconds >= StaleSerwer.UnUsedConnectionTime))
                            {
                                if (ctx.mTcpClient.Connected)
                                {
                                    ctx.mTcpClient.Client.Close();
                                    ctx.mTcpClient.Close();
                                }
                                Logger.ErrorMsg(Logger.Tags.INTERRUPT, "Interrupt niepracującego wątku: " + ((Thread)threadEntry[1]).Name, null, null);
                                ((Thread)threadEntry[1]).Interrupt();
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorMsg(Logger.Tags.CONTROL_THREAD_EX, "Błąd z ContolConnectionTimeOut", ex, null);
                        }
                        finally
                        {
                            if (threadEntry != null)
                                Monitor.Exit(threadEntry);
                        }
                    }
                    contextsCopy.Clear();
                    // The table is scanned at most once per sleepTime, so a connection can run
                    // past a limit by up to that long before it is acted on.
                    Thread.Sleep(StaleSerwer.sleepTime);
                }
                catch (Exception ex)
                {
                    Logger.ErrorMsg(Logger.Tags.CONTROL_THREAD_EX, "Błąd z ContolConnectionTimeOut", ex, null);
                }
            }
        }

        /// <summary>
        /// Stores an object under an index from getObjectID; Hashtable.Add throws ArgumentException
        /// if the index is already present.
        /// </summary>
        public void listObject(RemoteObject remoteObj, long objectID)
        {
            Monitor.Enter(mObjectTable);
            mObjectTable.Add(objectID, remoteObj);
            Monitor.Exit(mObjectTable);
        }

        /// <summary>
        /// Builds an ORB on the configured port and blocks the calling thread inside doAccept until
        /// the listener stops.
        /// </summary>
        public static void StartSimpleORB(RunningSerwer rs)
        {
            SimpleORB sorb = new SimpleORB(Global.Parametry.Port);
            sorb.doAccept(rs);
        }
        
        /// <summary>
        /// Under the rs monitor, clears IsRunning, stops the listener, clears ApplicationNotStoping
        /// and copies the table entries. It then closes the socket of each external connection,
        /// aborts its thread and waits for it to exit. A failure on one entry is logged and the
        /// loop moves on to the next.
        /// </summary>
        public static void StopSimpleORB(RunningSerwer rs)
        {
            Monitor.Enter(rs);
            try
            {
                rs.IsRunning = false;
                if (server != null)
                    server.Stop();

                //watki koncza sie bez blokady: w finally biora ja, zeby usunac swoje wpisy
                ArrayList entries = new ArrayList();
                lock (Common.Synchronization.concurrencyFlag)
                {
                    // Workers that finish after this point take the stopping branch of their
                    // cleanup, which removes their entries but leaves closing the client to this
                    // method.
                    Common.Synchronization.concurrencyFlag.ApplicationNotStoping = false;

                    IEnumerator enumerate = stThreadContexts.Values.GetEnumerator();

                    while (enumerate.MoveNext())
                    {
                        entries.Add(enumerate.Current);
                    }
                }
                for (int i = 0; i < entries.Count; i++)
                {
                    try
                    {
                        object[] threadEntry = (object[])entries[i];

                        StaleSerwer.connectionType conT = (StaleSerwer.connectionType)threadEntry[0];

                        if (conT != StaleSerwer.connectionType.externalConnection)
                        {
                            continue;
                        }

                        // The socket is closed before Abort so that a worker blocked in a socket
                        // read is released.
                        if (((FGThreadContext)threadEntry[2]).mTcpClient.Connected)
                        {
                            ((FGThreadContext)threadEntry[2]).mTcpClient.Client.Close();
                            ((FGThreadContext)threadEntry[2]).mTcpClient.Close();
                        }

                        ((Thread)threadEntry[1]).Abort();
                        ((Thread)threadEntry[1]).Join();
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorMsg(Logger.Tags.SORB_EX, "StopSimpleORB", ex, null);
                    }
                }
            }
            finally
            {
                Monitor.Exit(rs);
            }
        }
    }

    /// <summary>
    /// Shared running flag; the instance is also the monitor that doAccept and StopSimpleORB lock
    /// to order acceptance against shutdown.
    /// </summary>
    public class RunningSerwer
    {
        private bool isRunning;

        public bool IsRunning
        {
            set { isRunning = value; }
            get { return isRunning; }
        }
        public RunningSerwer()
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Per-connection state read by the watchdog; Worker.work changes iAmWorking and
    /// startWorkingTime while holding the connection's entry array.
    /// </summary>
    public class FGThreadContext
    {
        public SimpleORB mORB;
        public TcpClient mTcpClient;
        /// <summary>
        /// True from the moment a command has been decoded until the worker is about to read the
        /// next one; the watchdog chooses its busy or idle limits from it.
        /// </summary>
        public bool iAmWorking = false;
        /// <summary>
        /// At first it equals the stThreadContexts key, but Worker.work overwrites it for each
        /// command, so later it no longer matches the key; use the key passed to the thread to find
        /// the entry.
        /// </summary>
        public DateTime startWorkingTime;
    }

    /// <summary>
    /// The connection handler started by doAccept, one thread per client.
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// Source of thread names, starting at 1; the names appear in the W(n) log prefixes, and
        /// method threads copy their worker's name.
        /// </summary>
        private static int numerWatku = 1;
        private static object numerWatkuLock = new object();

        /// <summary>
        /// Looks up its context by the key, wraps the socket in an FGSocketStream shared by a
        /// Deserializer and a Serializer, then loops: read a command, mark itself working, dispatch
        /// on the command's exact type, write a reply and flush. The loop ends on EndSession, on
        /// any exception, or on abort. The finally disposes the stream, releases the licence if the
        /// client logged in, removes the table entries, deletes the device database if this
        /// connection still owns it, and closes the client unless the application is stopping.
        /// </summary>
        public static void work(object contextKey)
        {
            lock (numerWatkuLock)
            {
                // Thread.Name can be set only once, which is why this is done on the freshly
                // started worker thread.
                Thread.CurrentThread.Name = numerWatku.ToString();
                numerWatku++;
            }

            //identyfikator PDA
            String id = "";
            Boolean isLogged = false;
            // MD5 string of the user's decoded password, used as the stream's encryption key after
            // login.
            String pass = "";

            FGSocketStream stream = null;
            TcpClient client = null;
            try
            {
                // The entry is sure to exist here because doAccept adds it before starting this
                // thread.
                FGThreadContext ctx = (FGThreadContext)((object[])SimpleORB.stThreadContexts[(DateTime)contextKey])[2];

                Logger.ErrorMsg(Logger.Tags.THREAD_NEW, String.Format("W({0}), StartWorkingTime={1} - Start", Thread.CurrentThread.Name, ctx.startWorkingTime.ToString("h:mm:ss")), null, null);

                stream = new FGSocketStream();
                stream.setTcpClient(ctx.mTcpClient);//info o podlaczonym kliencie tcp 

                client = ctx.mTcpClient;
                Deserializer dezerializer = new Deserializer();
                dezerializer.setStream(stream);

                Serializer serializer = new Serializer(stream);

                bool stayInLoop = true;//czy zostajemy w glownej petli
                // One-shot flag, so that AllowEncryptDecrypt is called only once, after the first
                // round trip in which login succeeded.
                bool isEncrypt = true;
                while (stayInLoop)
                {
                    // Locking the entry array, which the watchdog also locks, lets the watchdog
                    // see this flag change atomically with respect to its checks.
                    lock (SimpleORB.stThreadContexts[(DateTime)contextKey])
                    {
                        ctx.iAmWorking = false;
                    }
                    //dezerializuje obiekt
                    Object command = dezerializer.readObject();
                    dezerializer.endDataStructure();


                    //od tego momentu wykonczuje dezerializacje
                    Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - -->", Thread.CurrentThread.Name, id), null, null);
                    lock (SimpleORB.stThreadContexts[(DateTime)contextKey])
                    {
                        // Resetting the time for each command makes the busy limits measure only
                        // the current command.
                        ctx.startWorkingTime = DateTime.Now;
                        ctx.iAmWorking = true; //ustawiam informacje ze pracuje
                    }
                    Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - (t) : {2}", Thread.CurrentThread.Name, id, ctx.startWorkingTime), null, null);

                    // Dispatch compares exact types, so a subclass would not match; a command of
                    // any other type gets no reply, only the flush below.
                    if (command.GetType() == Type.GetType("org.fg.sORB.CreateObject"))
                    {
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [CREATEOBJECT]", Thread.CurrentThread.Name), null, null);
                        CreateObject co = (CreateObject)command;

                        // Only one fixed assembly-qualified class name is accepted; any other name
                        // is answered as though the class could not be found.
                        bool classAllowed = co.mClassname.CompareTo("MobilnySubiektSerwer.RemoteObject, Server, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null") == 0;
                        if (!classAllowed)
                        {
                            Logger.ErrorMsg(Logger.Tags.OTHER, "Nie pozwolono na utworzenie objektu innego niz RemoteObject.", null, null);
                        }
                        
                        Type classType = classAllowed ? Type.GetType(co.mClassname) : null;
                        if (classType == null)
                        {
                            Logger.ErrorMsg(Logger.Tags.OTHER, "could not find class " + co.mClassname, null, id);
                            FGException fgException = new FGException("could not find class " + co.mClassname);
                            serializer.writeObject(fgException);
                        }
                        else
                        {
                            // Needs a public parameterless constructor; GetConstructor returns
                            // null when there is none.
                            ConstructorInfo constructor = classType.GetConstructor(new Type[] { });
                            Object remoteObject = constructor.Invoke(new Object[] { });

                            long objectIndex = ctx.mORB.getObjectID();

                            RemoteObject remObj = new RemoteObject();
                            remObj.mImplementor = remoteObject;
                            // The creator holds the first reference; ChangeRefCount commands
                            // adjust it, and the object is dropped when it reaches zero.
                            remObj.mRefCount = 1;

                            ctx.mORB.listObject(remObj, objectIndex);

                            IOR ior = new IOR();
                            // mHostname and mPort are static members of IOR, while mObjectindex is
                            // the only per-instance value sent back.
                            IOR.mHostname = "";
                            IOR.mPort = 0;
                            ior.mObjectindex = objectIndex;

                            serializer.writeObject(ior);
                            serializer.endDataStructure();
                        }
                    }
                    else if (command.GetType() == Type.GetType("org.fg.sORB.Invoke"))
                    {
                        Invoke iv = (Invoke)command;
                        Object objectInstance = null;
                        try
                        {
                            objectInstance = ctx.mORB.getObject(iv.mObjectIOR.mObjectindex);
                        }
                        catch (Exception e)
                        {
                            throw;
                        }

                        if (objectInstance == null)
                        {
                            Logger.ErrorMsg(Logger.Tags.OTHER, "object Index invalid", null, id);
                            FGSerializeable retVal = new FGException("object Index invalid");

                            serializer.writeObject(retVal);
                        }
                        else
                        {
                            Type type = objectInstance.GetType();
                            // Looks up public methods by name only; an overloaded name makes
                            // GetMethod throw AmbiguousMatchException, which ends the session
                            // through the general catch.
                            MethodInfo method = type.GetMethod(iv.mMethodname);

                            if (method == null)
                            {
                                Logger.ErrorMsg(Logger.Tags.OTHER, "method not existent for this object", null, id);
                                FGSerializeable retVal = new FGException("method not existent for this object");

                                serializer.writeObject(retVal);
                            }
                            else
                            {
                                // Before login only loguj, ProduktVersion and Ping may be called;
                                // any other name leaves the worker with no reply, and the finally
                                // tears down the connection.
                                if (!isLogged)
                                {
                                    if (method.Name.CompareTo("loguj") != 0 && method.Name.CompareTo("ProduktVersion") != 0 && method.Name.CompareTo("Ping") != 0)
                                    {
                                        Logger.ErrorMsg(Logger.Tags.OTHER, String.Format("W({0}) - nastąpiła próba wywołania funkcji wymagającej zalogowania: {2}", Thread.CurrentThread.Name, id, method.Name), null, null);
                                        return;
                                    }
                                }
                                Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [{1}()] - start", Thread.CurrentThread.Name, method.Name), null, null);
                                FGSerializeable ret = null;
                                // The method runs on its own STA thread so that this worker can
                                // wait with a timeout; the lambda stores the result in ret and
                                // signals methodDone.
                                AutoResetEvent methodDone = new AutoResetEvent(false);
                                Thread methodThread = new Thread(() =>
                                {
                                    FGSerializeable wynik;
                                    try
                                    {
                                        // The method receives the single argument iv.mArgument; a
                                        // return value that is not FGSerializeable fails the cast
                                        // inside this try and turns into an Error.
                                        wynik = (FGSerializeable)method.Invoke(objectInstance, new Object[] { iv.mArgument });
                                    }
                                    catch (Exception e) //blad metody wraca do PDA; przerwanie (Abort) nie dochodzi do przypisania ret
                                    {
                                        // Reflection wraps the method's own exception in
                                        // TargetInvocationException, so the inner exception is
                                        // reported when present.
                                        wynik = new Error(e.InnerException ?? e);
                                    }
                                    ret = wynik;
                                    methodDone.Set();
                                });
                                methodThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                methodThread.Name = Thread.CurrentThread.Name;
                                methodThread.Start();

                                // TimeoutSerwera is in seconds, so a value of 30 waits 30000 ms;
                                // on timeout the method thread is aborted and the client gets a
                                // fixed error message instead of a result.
                                if (!methodDone.WaitOne(Global.Parametry.TimeoutSerwera * 1000)) //timeout
                                {
                                    try
                                    {
                                        methodThread.Abort();
                                    }
                                    catch
                                    {
                                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [{1}()] - nie udało się zatrzymać", Thread.CurrentThread.Name, method.Name), null, null);
                                    }
                                    Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [{1}()] - upłynął czas", Thread.CurrentThread.Name, method.Name), null, null);
                                    ret = new Error("Operacja na serwerze została przerwana. Jeżeli była to operacja zapisu/modyfikacji danych, przed jej ponowieniem należy się upewnić, czy zmiany nie zostały zapisane na serwerze.\n\nSzczegóły błędu zostały zapisane w logu serwera.");
                                }

                                if (ret is Error)
                                    Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [{1}()] - error: {2}", Thread.CurrentThread.Name, method.Name, ((Error)ret).Msg), null, null);
                                Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [{1}()] - end", Thread.CurrentThread.Name, method.Name), null, null);

                                // A login is recognised by the types of the request and the
                                // response, not by the method name. The device id comes from the
                                // request, and the user's stored password is decoded and hashed
                                // into pass; if none is stored, pass keeps its earlier value.
                                if (iv.mArgument is LoginRequest && ret is LoginResponse)
                                {
                                    isLogged = true;
                                    id = ((LoginRequest)iv.mArgument).Id_pda;
                                    ConnectionAPI conAPI = new ConnectionAPI();
                                    UzytkownicyAPI uzytkownicyApi = new UzytkownicyAPI(conAPI);
                                    string pwdScramble = uzytkownicyApi.usersPass(id, Global.Parametry.Podmiot);
                                    if (pwdScramble != null)
                                    {
                                        IScrambler scrambler = new CoScramblerClass();
                                        string pwdDescr = scrambler.Decode(pwdScramble, 16);
                                        pass = AlgMD5.EncryptAndGetString(pwdDescr);
                                    }
                                    lock (Common.Synchronization.concurrencyFlag)
                                    {
                                        // Overwrites any earlier mapping for this id, so an older
                                        // connection for the same device no longer owns the
                                        // database and will not delete it in its cleanup.
                                        SimpleORB.listaIdPda[id] = contextKey;
                                        Logger.ErrorMsg(Logger.Tags.PDA, String.Format("W({0}) - Skojarzono z PDA: {1}", Thread.CurrentThread.Name, id), null, null);
                                    }
                                }

                                serializer.writeObject(ret);
                            }
                        }
                    }
                    else if (command.GetType() == Type.GetType("org.fg.sORB.ChangeRefCount"))
                    {
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [CHANGEREFCOUNT]", Thread.CurrentThread.Name), null, null);
                        ChangeRefCount cr = (ChangeRefCount)command;
                        ctx.mORB.updateReferenceCountFor(cr.mIOR.mObjectindex, cr.mRefDelta);

                        SuccessResponse succRes = new SuccessResponse();
                        serializer.writeObject(succRes);
                    }
                    else if (command.GetType() == Type.GetType("org.fg.sORB.EndSession"))
                    {
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - [ENDSESSION]", Thread.CurrentThread.Name), null, null);
                        stayInLoop = false;
                    }

                    // Runs after every command, including EndSession and unknown types, so any
                    // written reply is sent before the next read.
                    serializer.flush();
                    Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - <--", Thread.CurrentThread.Name, id), null, null);

                    //ustawiam szyfrowanie dopiero po wykonaniu logowania co by user mogł sie zalogować
                    if (isEncrypt && isLogged) 
                    {
                        // The login reply was flushed unencrypted just above; from the next
                        // command on, the stream is told to use pass as its key.
                        isEncrypt = false;
                        stream.AllowEncryptDecrypt(pass);
                    }
                }
            }
            catch (SocketException se) //wyjatek gdy brakuje polaczenia
            {
                Logger.ErrorMsg(Logger.Tags.THREAD_EX, String.Format("W({0}) - SocketException", Thread.CurrentThread.Name, id), se, null);
            }
            catch (ThreadAbortException) //wyjatek gdy wywolamy Abort()
            {
                //...nic nie robimy - watek sie zamknie sam
            }
            catch (Exception e) //ogolny wyjatek
            {
                Logger.ErrorMsg(Logger.Tags.THREAD_EX, String.Format("W({0}) - Exception", Thread.CurrentThread.Name, id), e, null);
            }
            finally
            {
                Logger.ErrorMsg(Logger.Tags.THREAD_FINALLY, String.Format("W({0}) - Finally", Thread.CurrentThread.Name, id), null, null);

                try
                {
                    stream.Dispose();

                    if (isLogged)
                    {
                        // The licence is released only for connections that logged in, once per
                        // connection.
                        serwer.Licencja.ReleaseLicense();
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - Zwolniono licencję", Thread.CurrentThread.Name, id), null, null);
                    }
                    else
                    {
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - Nie trzeba zwalniać licencji - był niezalogowany", Thread.CurrentThread.Name, id), null, null);
                    }

                    // The flag is cleared by StopSimpleORB; in that case shutdown closes the
                    // client itself, so only this branch closes it.
                    if (Common.Synchronization.concurrencyFlag.ApplicationNotStoping)
                    {
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - ApplicationNotStopping", Thread.CurrentThread.Name, id), null, null);
                        lock (Common.Synchronization.concurrencyFlag)
                        {
                            if (SimpleORB.stThreadContexts.ContainsKey(contextKey))
                            {
                                // Removes the entry under the original key, not under
                                // ctx.startWorkingTime, which may have changed since.
                                SimpleORB.stThreadContexts.Remove(contextKey);
                            }
                            //usuwam database, jesli sesja urzadzenia jest nadal tego polaczenia
                            if (contextKey.Equals(SimpleORB.listaIdPda[id]))
                            {
                                DataBaseProvider.deleteDataBase(id);
                                SimpleORB.listaIdPda.Remove(id);
                            }
                            Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - Usunięto z tablicy stThreadContext, database i listaIdPda", Thread.CurrentThread.Name, id), null, null);
                        }


                        // The socket and the client are closed separately, each in its own try, so
                        // a failure in the first does not skip the second.
                        if (client != null)
                        {
                            try
                            {
                                client.Client.Close();
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorMsg(Logger.Tags.THREAD_FINALLY_EXCEPTION, String.Format("W({0}) - Worker: finally 1", Thread.CurrentThread.Name, id), ex, id);
                            }

                            try
                            {
                                client.Close();
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorMsg(Logger.Tags.THREAD_FINALLY_EXCEPTION, String.Format("W({0}) - Worker: finally 2", Thread.CurrentThread.Name, id), ex, id);
                            }
                        }
                    }
                    else
                    {
                        Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - ApplicationStopping", Thread.CurrentThread.Name, id), null, null);
                        // Runs during shutdown, after StopSimpleORB has released concurrencyFlag,
                        // so it can be taken here while that method waits in Join.
                        lock (Common.Synchronization.concurrencyFlag)
                        {
                            SimpleORB.stThreadContexts.Remove(contextKey);
                            //usuwam database, jesli sesja urzadzenia jest nadal tego polaczenia
                            if (contextKey.Equals(SimpleORB.listaIdPda[id]))
                            {
                                DataBaseProvider.deleteDataBase(id);
                                SimpleORB.listaIdPda.Remove(id);
                            }
                            Logger.ErrorMsg(Logger.Tags.BRAK, String.Format("W({0}) - Usunięto z tablicy stThreadContext, database i listaIdPda", Thread.CurrentThread.Name, id), null, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the cleanup, for example from disposing the stream or
                    // deleting the database, is logged, and the thread then ends normally.
                    Logger.ErrorMsg(Logger.Tags.THREAD_FINALLY_EXCEPTION, String.Format("W({0}) - Worker: finally 3", Thread.CurrentThread.Name, id), ex, id);
                }

                Logger.ErrorMsg(Logger.Tags.THERAD_STOP, String.Format("W({0})", Thread.CurrentThread.Name, id), null, null);
            }
        }
    }
}
