using System;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Net;
using System.Threading;
using libraryForClientAndServer;
using System.IO;
using org.fg.sORB;

namespace poczta
{
	//klasa przechowująca informacje o nie wysłanych dokumentach e-mailem, 
	//oraz zawierająca metody służace do wysłania maili w wątku w oddzielnym wątku po starcie programu
	public class DokumentyEmail
	{
		//----------------------------------------------------------Metody i pola statyczne podawane do struktury FM_Funkcje----------------------------

		static object clientLock = new object();//zablokowany obiekt steruje wykonaniem metod wywoływanych od strony klienta (urządzenia mobilnego)
		static object serverLock = new object();//zablokwany obiekt sterujacy wykonaniem metod wywoływanych od strony watku obsługującego wysyłanie maili

		//statyczna inicjalizacja inicjalizuje dostęp do bazy danych, watek monitorujacy, tball,
		static SubiektGTDatabase.ConnectionAPI capi = null;

		//statyczna metoda służy do inicjalizacji globalnych statycznych pol klasy, i uruchomienia
		//watku wysylajacego maile, metoda wywolywana tylko projeckcie SimpleORB
		public static void Initialize()
		{
			//inicjalizuje dostęp do bazy danych
			capi = new SubiektGTDatabase.ConnectionAPI();
			//tworze tablice
			CreateTables();

			//inicjalizuję nazwe firmy z bazy danych
			object wynik = capi.RunSqlQueryScalar("SELECT adr_NazwaPelna FROM adr__Ewid WHERE (adr_TypAdresu = 8)", Global.Parametry.Podmiot);
			// When no company row exists, the signature line of every message is left empty.
			if (wynik == null)
				nazwaFirmy = "";
			else
				nazwaFirmy = (string)wynik;
			//---

			//ustawiam parametry połączenia

			smtpc = new SmtpClient();
			// The sending thread starts only when SkonfigurowanaPoczta passes, so a queue built
			// while mail is off waits in the table.
			if (SkonfigurowanaPoczta())
			{
				smtpc.Host = Global.Parametry.MailSmtpHost;
				smtpc.Port = Global.Parametry.MailPort;
				smtpc.EnableSsl = Global.Parametry.MailSSL;
				smtpc.DeliveryMethod = SmtpDeliveryMethod.Network;

				if (Global.Parametry.MailUser == null)
					smtpc.Credentials = CredentialCache.DefaultNetworkCredentials;
				else
					smtpc.Credentials = new NetworkCredential(Global.Parametry.MailUser, Global.Parametry.MailPassword);

				//inicjalizuje wątek odpowiedzialny za wysyłanie email
				sendThread = new Thread(SendThreadFunction);
				// A background thread does not keep the process alive at shutdown.
				sendThread.IsBackground = true;
				sendThread.Start();
			}
		}

		public static void ApplyNewSettings(SerwerWspolneNamespace.Parameters parametry)
		{
			Global.Parametry.MailSmtpHost = parametry.MailSmtpHost;
			Global.Parametry.MailPort = parametry.MailPort;
			Global.Parametry.MailSSL = parametry.MailSSL;
			Global.Parametry.MailUser = parametry.MailUser;
			Global.Parametry.MailPassword = parametry.MailPassword;
			Global.Parametry.MailFrom = parametry.MailFrom;
			Global.Parametry.MailEnabled = parametry.MailEnabled;
			//zapisuję ustawienia do pliku
			SerwerWspolneNamespace.Sfera.saveToXML(SerwerWspolneNamespace.StaleMobilnySubiekt.MobilnySubiektStartUpFile, Global.Parametry);

			// Join on a thread that was never started throws ThreadStateException, so an unstarted
			// thread is left alone.
			if (sendThread != null && sendThread.ThreadState != ThreadState.Unstarted)
			{
				sendThread.Abort();
				sendThread.Join();
			}

			// smtpc is created in Initialize, so Initialize must run before ApplyNewSettings.
			smtpc.Host = Global.Parametry.MailSmtpHost;
			smtpc.Port = Global.Parametry.MailPort;
			smtpc.EnableSsl = Global.Parametry.MailSSL;
			smtpc.DeliveryMethod = SmtpDeliveryMethod.Network;
			if (Global.Parametry.MailUser == null)
				smtpc.Credentials = CredentialCache.DefaultNetworkCredentials;
			else
				smtpc.Credentials = new NetworkCredential(Global.Parametry.MailUser, Global.Parametry.MailPassword);

			//inicjalizuje wątek odpowiedzialny za wysyłanie email, gdy poczta jest włączona i skonfigurowana
			if (SkonfigurowanaPoczta())
			{
				sendThread = new Thread(SendThreadFunction);
				sendThread.IsBackground = true;
				sendThread.Start();
			}
		}

		public static void Stop()
		{
			// MailEnabled is saved as false so the thread is not started again on the next launch.
			Global.Parametry.MailEnabled = false;
			SerwerWspolneNamespace.Sfera.saveToXML(SerwerWspolneNamespace.StaleMobilnySubiekt.MobilnySubiektStartUpFile, Global.Parametry);
			if (sendThread != null)
			{
				sendThread.Abort();
				sendThread.Join();
			}
		}

		public static void Zakoncz()
		{
			try
			{
				// Only requests the abort and does not wait for the thread to end.
				if (sendThread != null)
					sendThread.Abort();
			}
			catch (Exception ex)
			{
				Logger.ErrorMsg(Logger.Tags.OTHER, "DokumentyEmail.Zakoncz", ex);
			}
		}


		//metoda wykonywana od strony klienta
		public static DataTable GetPocztaForGrid()
		{
			// Rows marked toDelete are hidden from the grid while they wait for physical deletion.
			return capi.RunSqlQuery("select ID, userID AS 'Użytkownik', khNazwa AS 'Kontrahent', kh_EMail AS 'Adres e-mail', dokNumer AS 'Dokument', magazyn AS Magazyn, data AS 'Data dodania', error from dok_Email where toDelete=0", Global.Parametry.Podmiot);
		}

		//metoda wykonywana od strony klienta
		public static void ResetujBlad(int id)
		{
			// serverLock is also held by PrzygotujEmail, so a row cannot change while it is being
			// read into a message.
			lock (serverLock)
			{
				StringBuilder sb = new StringBuilder("update dok_Email set error=null where ID=");
				sb.Append(id);
				capi.RunSQL(sb.ToString(), Global.Parametry.Podmiot);
			}
		}

		//metoda wykonywana od strony klienta
		public static void ResetujWszystkieBledy()
		{
			lock (serverLock)
			{
				capi.RunSQL("UPDATE dok_Email SET error=null", Global.Parametry.Podmiot);
			}
		}

		//metoda wykonywana od strony klienta
		public static void WyslijDokument(int dok_Id, string khNazwa, string eMail, string dokNumer, string mag_Nazwa, string dataWystawienia, string path, string userID)
		{
			// clientLock is also held by GetIDs, so an insert and the query for pending IDs never
			// overlap.
			lock (clientLock)
			{

				// Użycie StringBuilder jest rekomendowane ze względu na większą wydajność operacji na stringach
				StringBuilder sb = new StringBuilder("INSERT INTO dok_Email(dokId, khNazwa, kh_EMail, dokNumer, magazyn, data, dataWystawienia, path, userID) VALUES (");
				sb.Append(dok_Id);
				sb.Append(",'");
				sb.Append(EscapeSql(khNazwa));
				sb.Append("','");
				sb.Append(EscapeSql(eMail));
				sb.Append("','");
				sb.Append(EscapeSql(dokNumer));
				sb.Append("','");
				sb.Append(EscapeSql(mag_Nazwa));
				sb.Append("',@data,'");
				sb.Append(EscapeSql(dataWystawienia));
				sb.Append("','");
				sb.Append(EscapeSql(path));
				sb.Append("','");
				sb.Append(EscapeSql(userID));
				sb.Append("')");
				//data dodania jako parametr, aby format daty kultury serwera nie trafiał do zapytania
				capi.RunSQL(sb.ToString(), Global.Parametry.Podmiot, new SqlParameter("@data", DateTime.Now));
			}
		}

		//metoda wykonywana od strony klienta
		public static void ZmienAdres(int id, string nowyAdres)
		{
			lock (serverLock)
			{
				StringBuilder sb = new StringBuilder("update dok_Email set kh_EMail='");
				sb.Append(EscapeSql(nowyAdres));
				sb.Append("', error=null where ID=");
				sb.Append(id);
				capi.RunSQL(sb.ToString(), Global.Parametry.Podmiot);
			}
		}

		//metoda wykonywana od strony klienta
		public static void UsunEmail(int id)
		{
			lock (serverLock)
			{
				// Soft delete. The send thread removes the row physically the next time it picks
				// it up.
				capi.RunSQL("UPDATE dok_Email SET toDelete=1 WHERE ID=" + id, Global.Parametry.Podmiot);
			}
		}

		//metoda wykonywana od strony klienta
		public static void UsunWszystko()
		{
			lock (serverLock)
			{
				capi.RunSQL("UPDATE dok_Email SET toDelete=1", Global.Parametry.Podmiot);
			}
		}

		//metoda wykonywana od strony klienta
		public static bool SkonfigurowanaPoczta()
		{
			// Every check must pass. An empty sender, port 0, or an empty host or user keeps the
			// sending thread off.
			if (!Global.Parametry.MailEnabled)
				return false;
			if (Global.Parametry.MailFrom == null || Global.Parametry.MailFrom.Length == 0)
				return false;
			if (Global.Parametry.MailPort == 0)
				return false;
			if (Global.Parametry.MailSmtpHost == null || Global.Parametry.MailSmtpHost.Length == 0)
				return false;
			if (Global.Parametry.MailUser == null || Global.Parametry.MailUser.Length == 0)
				return false;

			return true;
		}

		//podwaja apostrofy w wartościach wklejanych do zapytań SQL
		private static string EscapeSql(string value)
		{
			if (value == null)
				return null;
			return value.Replace("'", "''");
		}

		//----------------------------------------------------------Metody i pola wywoływane w watku ----------------------------


		static SmtpClient smtpc;
		/// <summary>
		/// One message at a time, owned by the send thread and disposed after each attempt.
		/// </summary>
		static MailMessage msg;
		static Thread sendThread;

		/// <summary>
		/// Written only by PrzygotujEmail and read by the send loop. -1 marks a row to skip.
		/// </summary>
		static int currentID = 0;
		static string nazwaFirmy;

		//funkcja uruchamiana w oddzielnym watku wysyla maile
		private static void SendThreadFunction()
		{
			DataTable dt;
			int emailId;
			while (true)
			{
				dt = GetIDs();
				if (dt.Rows.Count == 0)
				{
					// Polls every 500 ms while the queue is empty.
					Thread.Sleep(500);
					continue;
				}
				foreach (DataRow dr in dt.Rows)
				{
					emailId = (int)dr[0];
					try
					{
						PrzygotujEmail(emailId);
						// PrzygotujEmail sets currentID to -1 when the row no longer exists or was
						// marked for deletion, so nothing is sent for it.
						if (currentID == -1)
							continue;
						smtpc.Send(msg);
						msg.Dispose();
						msg = null;
						// Sending only sets toDelete; the row still has no error, so GetIDs
						// returns it again and PrzygotujEmail deletes it on that pass.
						UsunEmail(emailId);
					}
					catch (Exception ex)
					{
						Logger.ErrorMsg(Logger.Tags.OTHER, "DokumentyEmail.SendFunctionThread", ex);
						if (msg != null)
							msg.Dispose();
						//stan wątku w tle zawiera też flagę Background, dlatego sprawdzam sam bit AbortRequested
						if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) == 0)
						{
							try
							{
								// Once a row has an error it drops out of GetIDs and is not
								// retried until ResetujBlad, ResetujWszystkieBledy or ZmienAdres
								// clears the error. The text is what the client grid shows in the
								// error column.
								ZapiszBlad(currentID, ex.Message);
							}
							catch (Exception)
							{
								//błąd bazy przy zapisie błędu jest już w logu i nie może zakończyć wątku wysyłki
							}
						}
						else
							throw;
					}
					// Short pause between consecutive messages.
					Thread.Sleep(10);

				} //foreach
				dt.Dispose();
			}//while
		}


		private static void ZapiszBlad(int id, string message)
		{
			lock (serverLock)
			{
				StringBuilder sb = new StringBuilder("update dok_Email set error='");
				// Apostrophes are doubled because the exception text goes into a quoted SQL
				// literal.
				sb.Append(message.Replace("'", "''"));
				sb.Append("' where ID=");
				sb.Append(id);
				capi.RunSQL(sb.ToString(), Global.Parametry.Podmiot);
			}
		}

		//przygotowuje emaila do wysłania
		private static void PrzygotujEmail(int id)
		{
			lock (serverLock)
			{
				DataTable dt = capi.RunSqlQuerySingleRow("select * from dok_Email where ID=" + id, Global.Parametry.Podmiot);
				if (dt.Rows.Count == 0)
				{
					currentID = -1;
					return;
				}
				// Indexes follow the CREATE TABLE column order: 0 is ID, 1 is dokId and 3 is
				// kh_EMail. Migrated columns are appended at the end, so these indexes still hold.
				currentID = (int)dt.Rows[0][0];
				if ((int)dt.Rows[0]["toDelete"] == 1)
				{
					capi.RunSQL("DELETE FROM dok_Email WHERE ID=" + currentID, Global.Parametry.Podmiot);
					currentID = -1;
					return;
				}
				int dok_Id = (int)dt.Rows[0][1];
				string dokNumer = (string)dt.Rows[0]["dokNumer"];
				string eMail = (string)dt.Rows[0][3];
				string dataWystawienia = (string)dt.Rows[0]["dataWystawienia"];
				string path = (string)dt.Rows[0]["path"];
				//sprawdzam czy mail jest dobry
				if (!Regex.IsMatch(eMail, @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
					throw new Exception("Niepoprawny format adresu e-mail.");
				if (path.Length == 0 || !File.Exists(path))
					throw new Exception("Brak pliku wydruku, należy ponowić żądanie wysłania wiadomości.");

				//przygotowywuje maila do wysłania
				msg = new MailMessage();
				msg.Attachments.Add(new Attachment(path));

				StringBuilder sb = new StringBuilder("WAŻNE: Niniejszy list został utworzony automatycznie przez system");
				if (SerwerWspolneNamespace.StaleMobilnySubiekt.Aplikacja == SerwerWspolneNamespace.AplikacjaEnum.Sfera)
					sb.Append(" \"mobilny Subiekt\" ");
				else
					sb.Append(" \"Navireo Sprzedaż mobilna\" ");
				sb.Append("i wysłany na adres e-mail podany przy zawieraniu transakcji handlowej.\n\nSzanowni Państwo,\n\nSerdecznie dziękujemy za dokonanie transakcji. Dokument ");
				sb.Append(dokNumer);
				sb.Append(", z dnia ");
				sb.Append(dataWystawienia);
				sb.Append(" jest dostępny w załączniku w formacie ");
				// Takes the last three characters of the path as the format name, e.g.
				// "C:\x\doc.pdf" gives "pdf".
				sb.Append(path.Substring(path.Length - 3));
				sb.Append(".\n\n--\nZ pozdrowieniami\n");
				sb.Append(nazwaFirmy);
				sb.Append("\n---------------\n");
				msg.Body = sb.ToString();
				msg.From = new MailAddress(Global.Parametry.MailFrom);
				msg.IsBodyHtml = false;
				msg.Priority = MailPriority.Normal;
				msg.Subject = "Potwierdzenie transakcji: " + dokNumer;
				msg.To.Add(new MailAddress(eMail));
			}
		}

		//pobiera tabelę z identyfikatorami i datami wysyłki nie wysłanych maili
		private static DataTable GetIDs()
		{
			lock (clientLock)
				return capi.RunSqlQuery("select ID from dok_Email WHERE error is null", Global.Parametry.Podmiot);
		}


		static void CreateTables()
		{
			try
			{
				if (!(capi.TableExists("dok_Email", Global.Parametry.Podmiot)))
					capi.RunSQL("CREATE TABLE dok_Email("
						+ "ID INT IDENTITY (1,1), dokId INT, khNazwa VARCHAR(51), kh_EMail VARCHAR(255), "
						+ "dokNumer VARCHAR(255), magazyn VARCHAR(100), data DATETIME, error ntext, "
						+ "dataWystawienia VARCHAR(12), toDelete INT DEFAULT 0, path VARCHAR(255) DEFAULT '', userID VARCHAR(3) DEFAULT '')", Global.Parametry.Podmiot);
				else // migracja bazy danych
				{
					DataTable dt = capi.RunSqlQuery("SELECT path, userID FROM dok_Email", Global.Parametry.Podmiot);
					// An empty column set means the SELECT of path and userID failed, which is
					// taken as the sign that those columns are missing.
					if (dt.Columns.Count == 0)
					{
						capi.RunSQL("ALTER TABLE dok_Email ADD path VARCHAR(255) DEFAULT ''", Global.Parametry.Podmiot);
						capi.RunSQL("ALTER TABLE dok_Email ADD userID VARCHAR(3) DEFAULT ''", Global.Parametry.Podmiot);
						DataTable wszystkieMaile = capi.RunSqlQuery("select * from dok_Email", Global.Parametry.Podmiot);
						int dokId;
						string dokNumer, path;
						foreach (DataRow dr in wszystkieMaile.Rows)
						{
							// Column 0 is ID. It is used both as the folder name and in the WHERE
							// clause, e.g. ID 5 and "FS 1/2" give "<temp>\InsERT mobilny
							// Subiekt\5\FS 1_2.pdf".
							dokId = (int)dr[0];
							dokNumer = (string)dr["dokNumer"];
							// '/' cannot appear in a file name, so it is replaced with '_'.
							path = System.IO.Path.GetTempPath() + @"InsERT mobilny Subiekt\" + dokId + @"\" + dokNumer.Replace('/', '_') + ".pdf";
							capi.RunSQL("UPDATE dok_Email SET path='" + EscapeSql(path) + "' WHERE ID=" + dokId, Global.Parametry.Podmiot);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.ErrorMsg(Logger.Tags.CREATE_DB, "DokumentyEmail", ex);
				throw;
			}
		}
	}
}
