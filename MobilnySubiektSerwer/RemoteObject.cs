/*
 * Exposes server commands to mobile devices: each public method carries an FGCommandAttribute name
 * and takes and returns an FGSerializeable. Most handlers cast the argument to Request and ask
 * DataBaseProvider for a per-device API object keyed by the request's Id_pda and Tics. They call
 * one method on it with arguments unboxed from the request by position, then wrap the result in a
 * Response or turn an exception into an Error. loguj authenticates a device, registers its entry
 * through DataBaseProvider.addNewDataBase and, unless StaleMobilnySubiekt.WersjaDlaInsertu is set,
 * takes a licence. The static MobilnySerwer.userIdPdaAndCecha map is rewritten by loguj when a
 * device id changes and read through GetCechaID; it supplies the feature id that several searches
 * receive from the server rather than from the client.
 */
using System;
using System.Collections;
using System.Data;

using org.fg;
using org.fg.sORB;
using System.Runtime.InteropServices;
using SubiektGTDatabase;
using serwer.test;
using DbManLib;

using serwer;
using libraryForClientAndServer;
using System.Threading;
using SerwerWspolneNamespace;
using static SerwerWspolneNamespace.Kryptografia;
using Obiekty;
using Kontrahenci;
using Towary;
using Sprzedaz;
using APIUzytkownikow;

namespace MobilnySubiektSerwer
{
	/// <summary>
	/// Holds no instance fields, so handlers share nothing through the object; shared state lives
	/// in static members such as MobilnySerwer.userIdPdaAndCecha and GlobalConnections.users.
	/// Errors are built two ways: new Error(e) passes the exception object, while new
	/// Error(e.Message) passes only its text, and handlers differ in which one they use.
	/// </summary>
	public class RemoteObject
	{


        /// <summary>
        /// Reads the feature id stored for a device in the shared map. A null or DBNull value gives
        /// -1, which callers forward unchanged to the APIs and to the client. Any other value is
        /// unboxed with (int), so an entry boxed as another numeric type would throw
        /// InvalidCastException instead of returning -1.
        /// </summary>
        private int GetCechaID(string id_pda)
        {
            object result = MobilnySerwer.userIdPdaAndCecha[id_pda];
            if (result == null || result is DBNull)
            {
                return -1;
            }
            else
                return (int)result;
        }

        /// <summary>
        /// Returns only the device's feature id, the same value loguj places in
        /// LoginResponse.CechaKh, so a client can read it again without logging in; -1 comes back
        /// when nothing usable is stored.
        /// </summary>
        [FGCommandAttribute("GetCechaKh")]
        public FGSerializeable GetCechaKh(FGSerializeable argument)
        {
            try
            {
                Request req = (Request)argument;

                int cechaID = GetCechaID(req.Id_pda);

                Response res = new Response();
                res.addArgument(cechaID);
                return res;
            }
            catch (Exception e)
            {
                // The catch casts argument again because req is scoped to the try block; the
                // device id is passed to the logger separately from the message.
                Logger.ErrorMsg(Logger.Tags.INFO, "GetCechaKh", e, ((Request)argument).Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Adds the Kontrahent object sent at position 0 and returns the int that AddKontrahent
        /// yields. Failures come back as an Error built from the message text only.
        /// </summary>
        [FGCommandAttribute("addKontrahent")]
        public FGSerializeable addKontrahent(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;

                // The API object is looked up by the same device id that loguj passes to
                // addNewDataBase, together with the Tics value carried by the request.
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);
                int kontrahentNowy = api.AddKontrahent((Kontrahent)req[0]);

                Response res = new Response();
                res.addArgument(kontrahentNowy);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "addKontrahent: ", e, ((Request)argument).Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Authenticates a device and answers with a LoginResponse or with an Error whose ErrorId
        /// gives the reason: 3 no user or no stored password, 4 hash mismatch, 5 no free user, 6
        /// Status false, 1 IdMagazynu null, 12 IdKasy null, 11 SprawdzCenyUzytkownika false, 8 no
        /// licence, 7 any exception. The IdMagazynu, IdKasy and price checks run in that order, so
        /// a user lacking both IdMagazynu and IdKasy gets 1.
        /// </summary>
        [FGCommandAttribute("Loguj")]
        public FGSerializeable loguj(FGSerializeable argument)
        {
            // haslo and zakodowaneHaslo are filled only in the known-user branch and handed to
            // addNewDataBase there; the WersjaDlaInsertu branch passes fixed strings instead.
            string haslo = "";
            string zakodowaneHaslo = "";

            LoginRequest req;
            FGSerializeable result;
            // errResult starts as null and is created inside the try; the catch builds a fresh one
            // because the exception may occur before that line runs.
            Error errResult = null;
            try 
            {
                req = (LoginRequest)argument;
                result = new LoginResponse();
                errResult = new Error();

                // userApi is used only for usersPass in the known-user branch; the
                // WersjaDlaInsertu branch creates its own UzytkownicyAPI.
                UzytkownicyAPI userApi = new UzytkownicyAPI(new ConnectionAPI());

                // First lookup by the device's current id; every user query and change in this
                // method is scoped to the same Podmiot value.
                DataTable user = GlobalConnections.users.loguj(req.Id_pda, libraryForClientAndServer.Global.Parametry.Podmiot);

                // tempId_pda is the id passed to GetCechaID when the response is filled. It equals
                // req.Id_pda, so it reads the map entry that the migration below writes.
                string tempId_pda = req.Id_pda;

                // Fallback for a device whose id changed: a user found under Id_pda_old is moved
                // to the new id, after which the rest of the method treats it as a known user.
                if (user.Rows.Count == 0)
                {
                    // The empty result table is disposed before the variable is replaced by the
                    // second lookup.
                    user.Dispose();
                    user = GlobalConnections.users.loguj(req.Id_pda_old, libraryForClientAndServer.Global.Parametry.Podmiot);

                    if (user.Rows.Count > 0)
                    {
                        // changeID rewrites the stored device id for that user's Id. The user
                        // table still holds the row read under the old id, and its Status,
                        // IdMagazynu, IdKasy and other columns are what the later checks read.
                        GlobalConnections.users.changeID((int)user.Rows[0]["Id"], req.Id_pda, libraryForClientAndServer.Global.Parametry.Podmiot);

                        // cechaid starts at -1, so a missing or null old entry carries over as -1,
                        // matching GetCechaID's default. Example: old id mapped to 5 gives the new
                        // id 5 and drops the old key; old id absent gives the new id -1.
                        int cechaid = -1;
                        //Pobieranie starej cechy
                        if (MobilnySerwer.userIdPdaAndCecha.ContainsKey(req.Id_pda_old))
                        {
                            object value = MobilnySerwer.userIdPdaAndCecha[req.Id_pda_old];
                            if (value != null && !(value is DBNull))
                                cechaid = (int)value;
                            // The old key is removed so only the new device id keeps the feature
                            // id; the new key is then overwritten or added.
                            MobilnySerwer.userIdPdaAndCecha.Remove(req.Id_pda_old);
                        }
                        //Kojarznie nowego pda z cecha
                        if (MobilnySerwer.userIdPdaAndCecha.ContainsKey(req.Id_pda))
                            MobilnySerwer.userIdPdaAndCecha[req.Id_pda] = cechaid;
                        else
                            MobilnySerwer.userIdPdaAndCecha.Add(req.Id_pda, cechaid);
                    }
                }

                // No user under either id. Only the WersjaDlaInsertu setting lets the method
                // create one; otherwise the answer is 3.
                if (user.Rows.Count == 0)
                {
                    if (StaleMobilnySubiekt.WersjaDlaInsertu)
                    {
                        UzytkownicyAPI userAPI = new UzytkownicyAPI(new ConnectionAPI());

                        // users lists all users of the Podmiot and mobileUsers those already bound
                        // to a device; both are compared by their Id column.
                        DataTable users = userAPI.listaUzytkownikowPodmiotuIdent(libraryForClientAndServer.Global.Parametry.Podmiot);
                        DataTable mobileUsers = userAPI.listaUzytkownikowMobilnychPodmiotu(libraryForClientAndServer.Global.Parametry.Podmiot);


                        // Removes from users each row whose Id matches a mobile user, leaving
                        // users not yet bound to a device. The break lets each mobile Id remove at
                        // most one row. Example: users 1, 2, 3 and mobile user 2 leave 1 and 3,
                        // and row 0 with Id 1 is the one bound below.
                        for (int i = 0; i < mobileUsers.Rows.Count; i++)
                        {
                            for (int j = 0; j < users.Rows.Count; j++)
                            {
                                if (((int)mobileUsers.Rows[i]["Id"]).CompareTo(((int)users.Rows[j]["Id"])) == 0)
                                {
                                    users.Rows.Remove(users.Rows[j]);
                                    break;
                                }
                            }
                        }


                        // With no free user left the answer is 5, and nothing is created.
                        if (users.Rows.Count >= 1)
                        {
                            // Here the client's Sha1Pass must equal the AlgSHA1 hash of the fixed
                            // string in the call rather than a stored password. string.CompareTo
                            // is culture-sensitive and case-sensitive, so the hash text must match
                            // exactly.
                            if (req.Sha1Pass.CompareTo(SerwerWspolneNamespace.Kryptografia.AlgSHA1.EncryptAndGetString("demo")) == 0)
                            {
                                // The default price list for the Podmiot is fetched and passed to
                                // addMobileUser for the new binding.
                                ArrayList ceny = userAPI.GetCenyDomyslnie(libraryForClientAndServer.Global.Parametry.Podmiot);

                                // Binds the first free user to this device under the given name
                                // text and the default prices; the remaining arguments are
                                // literals.
                                userAPI.addMobileUser((int)users.Rows[0]["Id"], libraryForClientAndServer.Global.Parametry.Podmiot
                                    , "(dowolna)"
                                    , req.Id_pda, ceny,null,false,true,0);
                                // Re-reads the user under the new device id so the same columns as
                                // in the known-user path are available for the checks and the
                                // response.
                                user = GlobalConnections.users.loguj(req.Id_pda, libraryForClientAndServer.Global.Parametry.Podmiot);
                                // The same tick value is stored with the database entry and
                                // returned to the device as Time.
                                long time = DateTime.Now.Ticks;
                                // The database entry is created with fixed strings for both
                                // password arguments, and before the checks below, so an error
                                // code returned after this point leaves the mobile user and the
                                // entry in place.
                                DataBaseProvider.addNewDataBase(libraryForClientAndServer.Global.Parametry.Podmiot, (string)user.Rows[0]["Imie"], (string)user.Rows[0]["Nazwisko"], (int)user.Rows[0]["Id"], req.Id_pda, "demo", "demo", time);
                                if (user.Rows[0]["IdMagazynu"] == null || user.Rows[0]["IdMagazynu"] is DBNull)
                                {
                                    errResult.ErrorId = 1;
                                    return errResult;
                                }
                                else if (user.Rows[0]["IdKasy"] == null || user.Rows[0]["IdKasy"] is DBNull)
                                {
                                    errResult.ErrorId = 12;
                                    return errResult;
                                }
                                else if (!GlobalConnections.users.SprawdzCenyUzytkownika((int)users.Rows[0]["Id"], libraryForClientAndServer.Global.Parametry.Podmiot))
                                {
                                    errResult.ErrorId = 11;
                                    return errResult;
                                }
                                else
                                {
                                    ((LoginResponse)result).Rola = "";
                                    ((LoginResponse)result).Time = time;
                                    ((LoginResponse)result).GUID = libraryForClientAndServer.Global.Parametry.PodmiotGUID;
                                    ((LoginResponse)result).IdMagazynu = (int)user.Rows[0]["IdMagazynu"];
                                    ((LoginResponse)result).EmailOK = poczta.DokumentyEmail.SkonfigurowanaPoczta();
                                    ((LoginResponse)result).CechaKh = GetCechaID(tempId_pda);
                                    ((LoginResponse)result).Blokada = (int)user.Rows[0]["blokada"];
                                }

                            }
                            else
                            {
                                errResult.ErrorId = 4;  //zle haslo
                                return errResult;
                            }
                        }
                        else
                        {
                            errResult.ErrorId = 5;      //sprobuj pozniej
                            return errResult;
                        }
                    }
                    else
                    {
                        errResult.ErrorId = 3;  //uzytkownik nie istnieje
                        return errResult;
                    }
                }
                else
                {
                    // usersPass returns the stored scrambled password. A null value ends the login
                    // with 3 even though a user row was found.
                    zakodowaneHaslo = userApi.usersPass(req.Id_pda, libraryForClientAndServer.Global.Parametry.Podmiot);
                    if (zakodowaneHaslo != null)
                    {
                        // The stored value is decoded, hashed with AlgSHA1 and compared with the
                        // client's Sha1Pass. The plain text in haslo is kept for addNewDataBase.
                        IScrambler scrambler = new CoScramblerClass();
                        haslo = scrambler.Decode(zakodowaneHaslo, 16);
                        string pass_from_user = SerwerWspolneNamespace.Kryptografia.AlgSHA1.EncryptAndGetString(haslo);
                        if (req.Sha1Pass.CompareTo(pass_from_user) != 0)
                        {
                            errResult.ErrorId = 4;  //zle haslo
                            return errResult;
                        }
                    }
                    else
                    {
                        errResult.ErrorId = 3;  //uzytkownik nie istnieje
                        return errResult;
                    }

                    // Status is unboxed as bool; a DBNull there throws and ends in the catch with
                    // ErrorId 7.
                    bool status = (bool)user.Rows[0]["Status"];
                    if (!status)
                    {
                        errResult.ErrorId = 6;  //uzytkownik nie aktywny
                        return errResult;
                    }

                    // time is taken before the checks, but in this branch it is used only if all
                    // of them pass.
                    long time = DateTime.Now.Ticks;
                    if (user.Rows[0]["IdMagazynu"] == null || user.Rows[0]["IdMagazynu"] is DBNull)
                    {
                        errResult.ErrorId = 1;  //uzytkownik nie ma przypisanego magazynu
                        return errResult;
                    }
                    else if (user.Rows[0]["IdKasy"] == null || user.Rows[0]["IdKasy"] is DBNull)
                    {
                        errResult.ErrorId = 12;  //uzytkownik nie ma przypisanej kasy
                        return errResult;
                    }
                    else if (!GlobalConnections.users.SprawdzCenyUzytkownika((int)user.Rows[0]["Id"], libraryForClientAndServer.Global.Parametry.Podmiot))
                    {
                        errResult.ErrorId = 11;
                        return errResult;
                    }
                    else
                    {
                        // In this branch the database entry is created only after every check
                        // passes. It receives both the scrambled value and the decoded password.
                        DataBaseProvider.addNewDataBase(libraryForClientAndServer.Global.Parametry.Podmiot, (string)user.Rows[0]["Imie"], (string)user.Rows[0]["Nazwisko"], (int)user.Rows[0]["Id"], req.Id_pda, zakodowaneHaslo, haslo, time);

                        ((LoginResponse)result).Rola = string.Empty;
                        ((LoginResponse)result).Time = time;
                        ((LoginResponse)result).GUID = libraryForClientAndServer.Global.Parametry.PodmiotGUID;
                        ((LoginResponse)result).IdMagazynu = (int)user.Rows[0]["IdMagazynu"];
                        ((LoginResponse)result).EmailOK = poczta.DokumentyEmail.SkonfigurowanaPoczta();
                        ((LoginResponse)result).CechaKh = GetCechaID(tempId_pda);
                        ((LoginResponse)result).Blokada = (int)user.Rows[0]["blokada"];
                    }
                }
                // The licence step is reached only by successful logins, because every error path
                // returned earlier, and it is skipped when WersjaDlaInsertu is set. When
                // UseOneLicense fails, the database entry just added is deleted and ErrorId 8
                // replaces the LoginResponse.
                if (!StaleMobilnySubiekt.WersjaDlaInsertu)
                {
                    if (!serwer.Licencja.UseOneLicense())
                    {
                        DataBaseProvider.deleteDataBase(req.Id_pda);
                        errResult.ErrorId = 8;
                        result = errResult;
                    }
                }
                
                return result;
            }
            catch (Exception e) 
            {
                // The device id is read by casting argument again, since req is assigned inside
                // the try.
                Logger.ErrorMsg(Logger.Tags.INFO, "PDA: " + ((LoginRequest)argument).Id_pda + " " + "Wyjatek podczas logowania.", e);
                errResult = new Error();
                // Only a COMException gets a translated Msg, built by Sfera.TlumaczCOMException
                // with null as its second argument. Every exception, COM or not, ends with ErrorId
                // 7.
                if (e is COMException)
                    errResult.Msg = Sfera.TlumaczCOMException(e as COMException, null);
                errResult.ErrorId = 7;
                return errResult;
            }
        }

        /// <summary>
        /// Runs KontrahenciAPI.FindKontrahent with strings from positions 0–3 and ints from 4–6,
        /// then the device's feature id from GetCechaID, then req[7]. The client never sends the
        /// feature id; the server inserts it before the last argument, so API parameter positions
        /// differ from request positions after 6.
        /// </summary>
        [FGCommandAttribute("FindKontrahent")]
        public FGSerializeable FindKontrahent(FGSerializeable argument)
        {
            // The cast sits outside the try so the catch can log the request values; an argument
            // of another type therefore throws out of this method instead of returning an Error.
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {

                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                ArrayList packed = api.FindKontrahent((string)req[0], (string)req[1],
                             (string)req[2], (string)req[3], (int)req[4], (int)req[5], (int)req[6], GetCechaID(req.Id_pda), (int)req[7]);

                // The first two entries of the returned list are logged with the SEND tag and no
                // exception. A list shorter than two entries throws here, and the search then ends
                // as an Error.
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("Porcje: {0}, {1}", packed[0], packed[1]), null);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                // The catch formats every request position again for the log and calls GetCechaID
                // a second time.
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("FindKh: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", req[0],
                    req[1], req[2], req[3], req[4], req[5], req[6], GetCechaID(req.Id_pda), req[7]), e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Shorter search: a string, an int, the server-side feature id, then the int from position
        /// 2, so request position 2 becomes the fourth API argument.
        /// </summary>
        [FGCommandAttribute("FindKontrahentInsTYNKT")]
        public FGSerializeable FindKontrahentInsTYNKT(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);
                
                ArrayList packed = api.FindKontrahentInsTYNKT((string)req[0], (int)req[1], GetCechaID(req.Id_pda), (int)req[2]);
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("Porcje: {0}, {1}", packed[0], packed[1]), null);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                // Logs the same three request values and the feature id in the order the API
                // received them.
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("FindKhIns: {0}, {1}, {2}, {3}", req[0], req[1], GetCechaID(req.Id_pda), req[2]), e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the PrzeterminowanePlatnosci object built for the int id in position 0; the
        /// position must hold a boxed int, because unboxing with (int) accepts no other numeric
        /// type.
        /// </summary>
        [FGCommandAttribute("ZwrocInformacjeOPrzeterminowanychPlatnosciach")]
        public FGSerializeable ZwrocInformacjeOPrzeterminowanychPlatnosciach(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {

                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                PrzeterminowanePlatnosci packed = api.ZwrocInformacjeOPrzeterminowanychPlatnosciach((int)req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("ZwrocInformacjeOPrzeterminowanychPlatnosciach: {0}", (int)req[0]), e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Takes an int and a bool and returns the DataTable from GetMoreKontrahent; failures come
        /// back with the message text only.
        /// </summary>
        [FGCommandAttribute("getMoreKontrahent")]
        public FGSerializeable getMoreKontrahent(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {

                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                DataTable packed = api.GetMoreKontrahent((int)req[0], (bool)req[1]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "getMoreKontrahent: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Passes the Kontrahent from position 0 and the int from position 2; position 1 is not
        /// read. The reply is always true, and any failure arrives as an Error instead.
        /// </summary>
        [FGCommandAttribute("updateKontrahent")]
        public FGSerializeable UpdateKontrahent(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {

                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);


                api.UpdateKontrahent((Kontrahent)req[0], (int)req[2]);
                Response res = new Response();
                res.addArgument(true);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "UpdateKontrahent ", e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Returns the DataTable from SumyZobowiazanINaleznosci for the int id in position 0.
        /// </summary>
        [FGCommandAttribute("sumyZINKontrahenta")]
        public FGSerializeable SumyZINKontrahenta(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);


                DataTable packed = api.SumyZobowiazanINaleznosci((int)req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "SumyZINKontrahenta: " + req[0], e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the Kontrahent object for the int id in position 0.
        /// </summary>
        [FGCommandAttribute("ViewKontrahentDetails")]
        public FGSerializeable ViewKontrahentDetails(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                Kontrahent res_data = api.ViewKontrahentDetails((int)req[0]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ViewKontrahentDetails: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Passes four ints from positions 0–3 in order to TowaryAPI.ZwrocZmianeZdjecia and returns
        /// the ZmianaZdjecia object; the log records only position 0.
        /// </summary>
        [FGCommandAttribute("ZwrocZmianeZdjecia")]
        public FGSerializeable ZwrocZmianeZdjecia(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);

                ZmianaZdjecia res_data = api.ZwrocZmianeZdjecia((int)req[0], (int)req[1], (int)req[2], (int)req[3]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocZmianeZdjecia: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Returns the Towar object for the int id in position 0.
        /// </summary>
        [FGCommandAttribute("ViewTowarDetails")]
        public FGSerializeable ViewTowarDetails(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);


                Towar res_data = api.ViewTowarDetails((int)req[0]);
                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ViewTowarDetails: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Resolves the string in position 0 to an int through TowaryAPI.GetID and returns that
        /// int.
        /// </summary>
        [FGCommandAttribute("ZwrocIdTowaru")]
        public FGSerializeable ZwrocIdTowaru(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                int res_data = api.GetID((string)req[0]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocIdTowaru: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Passes position 0 to ViewKompletDetails uncast, as an object, and returns the DataTable.
        /// </summary>
        [FGCommandAttribute("viewKompletDetails")]
        public FGSerializeable ViewKompletDetails(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                DataTable packed = api.ViewKompletDetails(req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ViewKompletDetails: " + req[0], e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Passes nine request values in order to TowaryAPI.FindTowar. The catch logs only
        /// positions 0–6, so values 7 and 8 are absent from that log line.
        /// </summary>
        [FGCommandAttribute("FindTowar")]
        public FGSerializeable FindTowar(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                ArrayList packed = api.FindTowar((string)req[0], (int)req[1], (int)req[2], (string)req[3], (int)req[4], (bool)req[5], (int)req[6], (int)req[7], (bool)req[8]);
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("Porcje: {0},{1}", packed[0], packed[1]), null);

                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("FindTowar: {0},{1},{2},{3},{4},{5},{6}",
                    req[0],req[1], req[2], req[3], req[4], req[5], req[6]), e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the int from TowaryAPI.StanyTowarow; apart from the device id and Tics nothing
        /// in the request is read, and the catch writes no log.
        /// </summary>
        [FGCommandAttribute("StanyTowarow")]
        public FGSerializeable StanyTowarow(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);

                int idStanow = api.StanyTowarow();

                Response response = new Response();
                response.addArgument(idStanow);
                return response;

            }
            catch (Exception e)
            {
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the DataTable from GetMoreStany for the int in position 0.
        /// </summary>
        [FGCommandAttribute("GetMoreStany")]
        public FGSerializeable GetMoreStany(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);

                DataTable tab = api.GetMoreStany((int)req[0]);

                Response response = new Response();
                response.addArgument(tab);
                return response;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "GetMoreStany: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Passes a string, an int, a bool, two ints and a bool in that order; the SEND log of the
        /// first two result entries works as in FindTowar.
        /// </summary>
        [FGCommandAttribute("findTowarInsTYNKT")]
        public FGSerializeable FindTowarInsTYNKT(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);

                ArrayList packed = api.FindTowarInsTYNKT((string)req[0], (int)req[1], (bool)req[2], (int)req[3], (int)req[4], (bool)req[5]);
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("Porcje: {0},{1}", packed[0], packed[1]), null);

                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("FindTowarInstynkt: {0},{1},{2},{3}", req[0],
                    req[1], req[2], req[3]), e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the DataTable from GetMoreTowar for the int in position 0.
        /// </summary>
        [FGCommandAttribute("getMoreTowar")]
        public FGSerializeable getMoreTowar(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {

                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);

                DataTable packed = api.GetMoreTowar((int)req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "getMoreTowar: " + req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Issues the KP object from position 0 and returns the KPResult. The catch logs the
        /// current thread's name with the SEND tag rather than the device id.
        /// </summary>
        [FGCommandAttribute("WystawKP")]
        public FGSerializeable wystawKP(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);


                KPResult res_data = api.Wystaw((KP)req[0]);
                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("W({0}) - wystawKp", System.Threading.Thread.CurrentThread.Name), e);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Confirms by the string in position 0 and returns the bool from PotwierdzWystawienieKP.
        /// </summary>
        [FGCommandAttribute("PotwierdzKP")]
        public FGSerializeable PotwierdzKP(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);
                bool res_data = api.PotwierdzWystawienieKP((string)req[0]);
                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "PotwierdzKP: " + req[0], e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Hands the Dokument from position 0 to RozpocznijDokument. Success is an empty Response,
        /// so the client learns of failure only through an Error.
        /// </summary>
        [FGCommandAttribute("PrzeslijDokument")]
        public FGSerializeable PrzeslijDokument(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);
                api.RozpocznijDokument((Dokument)req[0]);

                return new Response();
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "PrzeslijDokument: " + req[0], e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Hands one PaczkaPozycji from position 0 to the API; like PrzeslijDokument it answers
        /// with an empty Response.
        /// </summary>
        [FGCommandAttribute("DodajPozycje")]
        public FGSerializeable DodajPozycje(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);
                api.DodajPozycje((PaczkaPozycji)req[0]);

                return new Response();
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "DodajPozycje: " + req[0], e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Reads no document from the request and passes null to WystawDokument, so whatever the
        /// API issues comes from state it already holds for this device, such as what
        /// PrzeslijDokument and DodajPozycje gave it.
        /// </summary>
        [FGCommandAttribute("ZakonczWystawianieDokummentu")]
        public FGSerializeable ZakonczWystawianieDokummentu(FGSerializeable argument)
        {
            // doc is never assigned in this method, so a COMException is always translated with an
            // empty symbol.
            Dokument doc = null;
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                ArrayList buffer = api.WystawDokument(null);

                Response res = new Response();
                res.addArgument(buffer);
                return res;
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZakonczWystawianieDokummentu ", ce, ((Request)argument).Id_pda);
                return new Error(Sfera.TlumaczCOMException(ce, doc == null ? string.Empty : doc.Symbol));
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "WystawDokument ", e, ((Request)argument).Id_pda);
                return new Error(e.Message);
            }
        }

        [FGCommandAttribute("WystawDokument")]
        public FGSerializeable WystawDokument(FGSerializeable argument)
        {
            // doc is declared before the try so the COMException handler can pass its Symbol to
            // the translation; an exception before the assignment gives an empty symbol instead.
            Dokument doc = null;
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                doc = (Dokument)req[0];

                // The whole Dokument comes in position 0 of one request, and the returned
                // ArrayList is sent back unchanged.
                ArrayList buffer = api.WystawDokument(doc);

                Response res = new Response();
                res.addArgument(buffer);
                return res;
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // COM failures get a translated message built from the document symbol; other
                // exceptions return only their message text.
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("W({0}) - wystawDokument", System.Threading.Thread.CurrentThread.Name), ce);
                return new Error(Sfera.TlumaczCOMException(ce, doc == null ? string.Empty : doc.Symbol));
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("W({0}) - wystawDokument", System.Threading.Thread.CurrentThread.Name), e);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Reports whether mail is configured, using the same SkonfigurowanaPoczta call as loguj.
        /// The request is cast only inside the catch, to log the device id.
        /// </summary>
        [FGCommandAttribute("emailOK")]
        public FGSerializeable emailOK(FGSerializeable argument)
        {
            try
            {
                Response res = new Response();
                res.addArgument(poczta.DokumentyEmail.SkonfigurowanaPoczta());
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "emailOK ", e, ((Request)argument).Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Passes an int, a string and a bool to WyslijDokument and answers with an empty Response
        /// on success.
        /// </summary>
        [FGCommandAttribute("wyslijEmail")]
        public FGSerializeable wyslijEmail(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                api.WyslijDokument((int)req[0], (string)req[1], (bool)req[2]);
                return new Response();
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("wyslijEmail: {0}, {1}, {2}", (int)req[0], (string)req[1], (bool)req[2]), e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Returns the Wydruk for an int, a byte and a bool. Position 1 must arrive boxed as byte,
        /// because (byte) unboxing fails for a boxed int.
        /// </summary>
        [FGCommandAttribute("printDokument")]
        public FGSerializeable printDokument(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                Wydruk res_data = api.GetFile((int)req[0], (byte)req[1], (bool)req[2]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("printDokument: {0},{1},{2}", (int)req[0], (byte)req[1], (bool)req[2]), e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Same as printDokument but passes an ArrayList from position 0 to GetFiles.
        /// </summary>
        [FGCommandAttribute("printDokuments")]
        public FGSerializeable printDokuments(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                Wydruk res_data = api.GetFiles((ArrayList)req[0], (byte)req[1], (bool)req[2]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "printDokuments ", e, ((Request)argument).Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Passes the Hashtable from position 0 and returns the ArrayList. No log is written on
        /// failure.
        /// </summary>
        [FGCommandAttribute("getDocToSynchronize")]
        public FGSerializeable GetDocToSynchronize(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);
                ArrayList packed = api.GetDocToSynchronize((Hashtable)req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                return new Error(e);
            }
        }

        /// <summary>
        /// Passes the Hashtable from position 0 and returns the Hashtable from
        /// GetDocKwotyPozostale; failures are not logged.
        /// </summary>
        [FGCommandAttribute("getDocKwotyPozostale")]
        public FGSerializeable GetDocKwotyPozostale(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);
                Hashtable packed = api.GetDocKwotyPozostale((Hashtable)req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                return new Error(e);
            }
        }

        /// <summary>
        /// Confirms by the string in position 0 and returns the bool from
        /// PotwierdzWystawienieDokumentu.
        /// </summary>
        [FGCommandAttribute("PotwierdzDokument")]
        public FGSerializeable PotwierdzDokument(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);
                bool res_data = api.PotwierdzWystawienieDokumentu((string)req[0]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "PotwierdzDokument: " + (string)req[0], e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Passes two DateTime values and eight further values in order to FindDokument; the catch
        /// logs positions 0–8, leaving out position 9.
        /// </summary>
        [FGCommandAttribute("findDokument")]
        public FGSerializeable findDokument(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                ArrayList packed = api.FindDokument((DateTime)req[0],
                                (DateTime)req[1], (int)req[2], (int)req[3], (int)req[4], (bool)req[5], (int)req[6], (bool)req[7], (bool)req[8], (int)req[9]);

                // As in the other searches, the first two list entries are logged under the SEND
                // tag, and a shorter list throws.
                Logger.ErrorMsg(Logger.Tags.SEND, string.Format("Porcje: {0},{1}", packed[0], packed[1]), null);

                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("findDokument: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", (DateTime)req[0],
                                (DateTime)req[1], (int)req[2], (int)req[3], (int)req[4], (bool)req[5], (int)req[6], (bool)req[7], (bool)req[8]), e, req.Id_pda);
                return new Error(e);
            }
        }

          /// <summary>
          /// Passes two DataTables, a DateTime, two bools and an int from the request, followed by
          /// the server-side feature id, and returns an int.
          /// </summary>
          [FGCommandAttribute("GetNaglowkiDokumentow")]
        public FGSerializeable GetNaglowkiDokumentow(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                int packed = api.GetNaglowkiDokumentow((DataTable)req[0],
                       (DateTime)req[1], (DataTable)req[2], (bool)req[3], (bool)req[4], (int)req[5],GetCechaID(req.Id_pda));
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                // The DataTables are formatted with their ToString output in this log line, not
                // their contents.
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("GetNaglowkiDok: {0},{1},{2},{3},{4},{5},{6}", (DataTable)req[0],
                       (DateTime)req[1], (DataTable)req[2], (bool)req[3], (bool)req[4], (int)req[5],GetCechaID(req.Id_pda)), e, ((Request)argument).Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the Dokument for the int id in position 0.
        /// </summary>
        [FGCommandAttribute("viewDokumentDetails")]
        public FGSerializeable viewDokumentDetails(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                Dokument packed = api.ViewDokumentDetails((int)req[0]);

                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "viewDokDet: " + (int)req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Returns the DataTable from GetMoreDokument for the int in position 0.
        /// </summary>
        [FGCommandAttribute("getMoreDokument")]
        public FGSerializeable getMoreDokument(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {

                DokumentyAPI api = DataBaseProvider.getDokumentyAPI(req.Id_pda, req.Tics);

                DataTable packed = api.GetMoreDokument((int)req[0]);
                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "GetMoreDok: " + (int)req[0], e, req.Id_pda);
                return new Error(e.Message);
            }
        }

        /// <summary>
        /// Uses the GT_TablesForClient object for the device and returns the DataTable for the int
        /// in position 0.
        /// </summary>
        [FGCommandAttribute("Get_Table")]
        public FGSerializeable GetTable(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                GT_TablesForClient api = DataBaseProvider.getGT_Tables(req.Id_pda, req.Tics);
                DataTable tab = api.GetTable((int)req[0]);
                Response res = new Response();
                res.addArgument(tab);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "GetTable: " + (int)req[0], e, req.Id_pda);
                return new Error(e);
            }
        }


        /// <summary>
        /// Passes the long in position 0 to CheckSlownikModtime and returns its byte array. The
        /// value must arrive boxed as long, because an int would fail to unbox.
        /// </summary>
        [FGCommandAttribute("CheckTableModtimes")]
        public FGSerializeable CheckTableModtimes(FGSerializeable argument)
        {

            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;

                GT_TablesForClient api = DataBaseProvider.getGT_Tables(req.Id_pda, req.Tics);
                byte[] tables = api.CheckSlownikModtime((long)req[0]);

                Response res = new Response();

                res.addArgument(tables);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "checkTableModtimes", e, ((Request)argument).Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Answers every call with a new empty DataTable; the request's content is not read.
        /// </summary>
        [FGCommandAttribute("GetPodmiotData")]
        public FGSerializeable GetPodmiotData(FGSerializeable argument)
        {

            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                Response res = new Response();
                res.addArgument(new DataTable());
                return res;
            }
            catch (Exception e)
            {
                return new Error(e);
            }
        }

        /// <summary>
        /// Echoes position 0 of the request back in the Response, with no database access.
        /// </summary>
        [FGCommandAttribute("testConnection")]
        public FGSerializeable testConnection(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;
                Response res = new Response();
                res.addArgument(req[0]);
                return res;
            }
            catch (Exception e)
            {
                return new Error(e);
            }
        }
        /// <summary>
        /// Compares the client's ProductVersion with a minimum of major 1, minor 7 and answers with
        /// the server's own fixed version. This handler has no try, so a parse failure throws to
        /// the caller instead of returning an Error.
        /// </summary>
        [FGCommandAttribute("ProduktVersion")]
        public FGSerializeable ProduktVersion(FGSerializeable argument)
        {
            APPVersion req = (APPVersion)argument;
            APPVersion res = new APPVersion();
            // The version text is split on dots, and missing minor or patch parts default to 0.
            // int.Parse throws on a non-numeric part such as "1.x".
            string[] tabWersji = req.ProductVersion.Split('.');
            int wersjaGlowna = int.Parse(tabWersji[0]);
            int wersjaPodrzedna = tabWersji.Length > 1 ? int.Parse(tabWersji[1]) : 0;
            int wersjaPoprawki = tabWersji.Length > 2 ? int.Parse(tabWersji[2]) : 0;
            // Major above 1 is allowed, below 1 refused. For major 1, any minor of 7 or more is
            // allowed. Examples: "2.0" allowed, "0.9" refused, "1.6.9" refused, "1.7" allowed.
            if (wersjaGlowna > 1)
                res.ServerAllowConnection = true;
            else if (wersjaGlowna < 1)
                res.ServerAllowConnection = false;
            else
                if (wersjaPodrzedna > 7)
                    res.ServerAllowConnection = true;
                else if (wersjaPodrzedna < 7)
                    res.ServerAllowConnection = false;
                else
                    res.ServerAllowConnection = true;
                    

            // The reply always carries this version string, whatever the client sent.
            res.ProductVersion = "1.7.0.0";
            // NavireoSerwer reflects the server's configured application, while NavireoKlient
            // echoes the client's own flag.
            res.NavireoSerwer = StaleMobilnySubiekt.Aplikacja == AplikacjaEnum.Navireo;
            res.NavireoKlient = req.NavireoKlient;
            return res;
        }

        /// <summary>
        /// Logs the first argument when one is present and returns the int from
        /// DataBaseProvider.GetUserInfo for the device id and Tics.
        /// </summary>
        [FGCommandAttribute("PING")]
        public FGSerializeable Ping(FGSerializeable argument)
        {
            try
            {
                serwer.test.Request req = (serwer.test.Request)argument;

                if (req.getCount() > 0)
                    Logger.ErrorMsg(Logger.Tags.SEND, "Ping arg: " + req[0].ToString(), null);
                int res_data = DataBaseProvider.GetUserInfo(req.Id_pda, req.Tics);
                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "Ping", e, ((Request)argument).Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the int from LiczbaTowarowDoAktualizacji; the request supplies only the device
        /// id and Tics.
        /// </summary>
        [FGCommandAttribute("LiczbaTowarowDoAktualizacji")]
        public FGSerializeable LiczbaTowarowDoAktualizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                int res_data = api.LiczbaTowarowDoAktualizacji();
                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "LiczbaTowarowDoaktualizacji", e, req.Id_pda);
                return new Error(e);
            }
        }


        /// <summary>
        /// Returns the int from LiczbaZdjecDoAktualizacji; the request supplies only the device id
        /// and Tics.
        /// </summary>
        [FGCommandAttribute("LiczbaZdjecDoAktualizacji")]
        public FGSerializeable LiczbaZdjecDoAktualizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                int res_data = api.LiczbaZdjecDoAktualizacji();
                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "LiczbaZdjecDoAktualizacji", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the next TowarSyncInfo by calling ZwrocTowarDoAktualizacji with null. When the
        /// request carries arguments, it first acknowledges a previous item, so a client can
        /// confirm one item and fetch the next in a single call.
        /// </summary>
        [FGCommandAttribute("ZwrocTowarDoAktualizacji")]
        public FGSerializeable ZwrocTowarDoAktualizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                // Any argument turns on the acknowledgement, which then reads both position 0 and
                // position 1 as ints; a request with exactly one argument throws and ends as an
                // Error.
                if (req.getCount() > 0)
                    api.PotwierdzAktualizacje((int)req[0], (int)req[1]);

                TowarSyncInfo res_data = api.ZwrocTowarDoAktualizacji(null);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocTowarDoAktualizacji", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Calls ZwrocZdjecieDoAktualizacji with null followed by the two ints from positions 0 and
        /// 1, and returns the ZmianaZdjecia object.
        /// </summary>
        [FGCommandAttribute("ZwrocZdjecieDoAktualizacji")]
        public FGSerializeable ZwrocZdjecieDoAktualizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);

                ZmianaZdjecia zmiana = api.ZwrocZdjecieDoAktualizacji(null, (int)req[0], (int)req[1]);

                Response res = new Response();
                res.addArgument(zmiana);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocZdjecieDoAktualizacji", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Calls the same ZwrocTowarDoAktualizacji as the sync loop, but with the int from position
        /// 0 instead of null.
        /// </summary>
        [FGCommandAttribute("SprawdzCzyBylaZmianaTw")]
        public FGSerializeable SprawdzCzyBylaZmianaTw(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);


                TowarSyncInfo res_data = api.ZwrocTowarDoAktualizacji((int)req[0]);

                Response res = new Response();
                res.addArgument(res_data);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "SprawdzCzyBylaZmianaTw", e, req.Id_pda);
                return new Error(e);
            }

        }

        /// <summary>
        /// Returns the bool from OznaczWszystkieTowaryDoSynchronizacji; no request values beyond
        /// the device id and Tics are read.
        /// </summary>
        [FGCommandAttribute("OznaczWszystkieTowaryDoSynchronizacji")]
        public FGSerializeable OznaczWszystkieTowaryDoSynchronizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                bool res_data = api.OznaczWszystkieTowaryDoSynchronizacji();

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "OznaczWszystkieTowaryDoSynchronizacji", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the bool from OznaczWszystkieZdjeciaDoSynchronizacji; no request values beyond
        /// the device id and Tics are read.
        /// </summary>
        [FGCommandAttribute("OznaczWszystkieZdjeciaDoSynchronizacji")]
        public FGSerializeable OznaczWszystkieZdjeciaDoSynchronizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                bool res_data = api.OznaczWszystkieZdjeciaDoSynchronizacji();

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "OznaczWszystkieZdjeciaDoSynchronizacji", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Standalone form of the acknowledgement that ZwrocTowarDoAktualizacji can do first: two
        /// ints from positions 0 and 1, bool result.
        /// </summary>
        [FGCommandAttribute("PotwierdzAktualizacje")]
        public FGSerializeable PotwierdzAktualizacje(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                bool res_data = api.PotwierdzAktualizacje((int)req[0], (int)req[1]);

                Response res = new Response();
                res.addArgument(res_data);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("PotwierdzAktualizacjeTowaru: {0},{1}", req[0], req[1]), e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the ArrayList from ZwrocIdyTowarow.
        /// </summary>
        [FGCommandAttribute("ZwrocIdyTowarow")]
        public FGSerializeable ZwrocIdyTowarow(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                ArrayList packed = api.ZwrocIdyTowarow();
                Response res = new Response();
                res.addArgument(packed);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocIdyTowarow", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the ArrayList from ZwrocPorcjeIdow for the int in position 0.
        /// </summary>
        [FGCommandAttribute("ZwrocPorcjeIdowTowarow")]
        public FGSerializeable ZwrocPorcjeIdowTowarow(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                TowaryAPI api = DataBaseProvider.getTowaryAPI(req.Id_pda, req.Tics);
                ArrayList packed = api.ZwrocPorcjeIdow((int)req[0]);

                Response res = new Response();
                res.addArgument(packed);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocPorcjeIdowTowarow", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the ArrayList from ZwrocIdyKontrahentow.
        /// </summary>
        [FGCommandAttribute("ZwrocIdyKontrahentow")]
        public FGSerializeable ZwrocIdyKontrahentow(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);
                ArrayList packed = api.ZwrocIdyKontrahentow();

                Response res = new Response();
                res.addArgument(packed);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocIdyKontrahentow", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the ArrayList from ZwrocPorcjeIdowKontrahentow for the int in position 0.
        /// </summary>
        [FGCommandAttribute("ZwrocPorcjeIdowKontrahentow")]
        public FGSerializeable ZwrocPorcjeIdowKontrahentow(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                ArrayList packed = api.ZwrocPorcjeIdowKontrahentow((int)req[0]);

                Response res = new Response();
                res.addArgument(packed);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocPorcjeIdowKontrahentow", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Returns the int from LiczbaKontrahentowDoAktualizacji.
        /// </summary>
        [FGCommandAttribute("LiczbaKontrahentowDoAktualizacji")]
        public FGSerializeable LiczbaKontrahentowDoAktualizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);
                int res_data = api.LiczbaKontrahentowDoAktualizacji();

                Response res = new Response();
                res.addArgument(res_data);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "LiczbaKontrahentowDoAktualizacji", e, req.Id_pda);
                return new Error(e);
            }
        }

        /// <summary>
        /// Mirrors ZwrocTowarDoAktualizacji for KontrahenciAPI: an optional acknowledgement of
        /// positions 0 and 1, then the next KontrahentSyncInfo fetched with null.
        /// </summary>
        [FGCommandAttribute("ZwrocKontrahentaDoAktualizacji")]
        public FGSerializeable ZwrocKontrahentaDoAktualizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                // As in the Towar version, any argument turns on the acknowledgement, and both
                // positions 0 and 1 must be present as ints.
                if (req.getCount() > 0)
                    api.PotwierdzAktualizacjeKontrahenta((int)req[0], (int)req[1]);

                KontrahentSyncInfo res_data = api.ZwrocKontrahentaDoAktualizacji(null);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "ZwrocKontrahentaDoAktualizacji", e, req.Id_pda);
                return new Error(e);
            }
        }


        /// <summary>
        /// Calls ZwrocKontrahentaDoAktualizacji with the int from position 0 instead of null and
        /// returns the KontrahentSyncInfo.
        /// </summary>
        [FGCommandAttribute("SprawdzCzyBylaZmiana")]
        public FGSerializeable SprawdzCzyBylaZmiana(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                KontrahentSyncInfo res_data = api.ZwrocKontrahentaDoAktualizacji((int)req[0]);

                Response res = new Response();
                res.addArgument(res_data);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "SprawdzCzyBylaZmiana", e, req.Id_pda);
                return new Error(e);
            }
        }


        /// <summary>
        /// Returns the bool from OznaczWszystkichKontrahentowDoSynchronizacji; no request values
        /// beyond the device id and Tics are read.
        /// </summary>
        [FGCommandAttribute("OznaczWszystkichKontrahentowDoSynchronizacji")]
        public FGSerializeable OznaczWszystkichKontrahentowDoSynchronizacji(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                bool res_data = api.OznaczWszystkichKontrahentowDoSynchronizacji();

                Response res = new Response();
                res.addArgument(res_data);

                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, "OznaczWszystkichKontrahentowDoSynchronizacji", e, req.Id_pda);
                return new Error(e);
            }

        }

        /// <summary>
        /// Standalone acknowledgement for KontrahenciAPI with two ints from positions 0 and 1. The
        /// bool result is returned, and both values are logged on failure.
        /// </summary>
        [FGCommandAttribute("PotwierdzAktualizacjeKontrahenta")]
        public FGSerializeable PotwierdzAktualizacjeKontrahenta(FGSerializeable argument)
        {
            serwer.test.Request req = (serwer.test.Request)argument;
            try
            {
                KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI(req.Id_pda, req.Tics);

                bool res_data = api.PotwierdzAktualizacjeKontrahenta((int)req[0], (int)req[1]);

                Response res = new Response();
                res.addArgument(res_data);
                return res;
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.INFO, string.Format("PotwierdzAktualizacjeKontrahenta: {0},{1}", req[0], req[1]), e, req.Id_pda);
                return new Error(e);
            }
        }
    }
}
