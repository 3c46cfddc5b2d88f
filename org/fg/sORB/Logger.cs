/*
 * Writes tagged, timestamped error entries to the file named by StaleMobilnySubiekt.Error_file,
 * but only after WlaczLogowanie has been called. The static constructor deletes that file when the
 * class is first used, so each run starts with it removed. ErrorMsg builds each entry in one
 * shared StringBuilder and appends it under logLock, and after more than 50000 entries it switches
 * the file name to a numbered part file. ErrorMsg swallows failures while writing, so logging does
 * not throw to its caller.
 */
using System;
using System.Text;
using System.IO;
using SerwerWspolneNamespace;

namespace org.fg.sORB
{
    public class Logger
    {
        private const string TAB = "\t";
        /// <summary>
        /// Written after each entry to separate multi-line entries in the file.
        /// </summary>
        private const string SEPARATOR = "----------------------------------------";//40 znakow

        /// <summary>
        /// Guards the static constructor's file delete and every ErrorMsg call, since the
        /// StringBuilder, the counters and the file name are shared.
        /// </summary>
        public static Object logLock = new Object();
        public enum Tags
        {
            THREAD_NEW,
            THERAD_STOP,
            THREAD_FINALLY,
            THREAD_FINALLY_EXCEPTION,
            DBAPI_NEW,
            DBAPI_DELETE,
            DBAPI_EXCEPTION,
            DBAPI_ALREADYEXISTS,
            DBAPI_INFO,
            FGSS_EX,
            DOK_API_EX,
            SORB_EX,
            BRAK,
            CONTROL_THREAD_COUNT,
            CONTROL_THREAD_EX,
            ABORT,
            INTERRUPT,
            ORB_PROT_EX,
            ORB_CL_EX,
            OTHER,
            PDA,
            THREAD_EX,
            CONN_API_EX,
            INITIALIZE_EX,
            USTAWIENIA_EX,
            UZYTKOWNICYAPI_EX,
            REMOTE_OB_EX,
            LICENCJA_EX,
            CREATE_DB,
            SER_DESER,
            INFO,
            SEND,
            KONTROLER_KLIENT_SERWER,
            SFERA,
            BLAD_SESJI
        };

        public static string TagToString(Tags tag)
        {
            // Maps each tag to a short label of at most ten characters; BRAK, and any value
            // outside the enum, yields an empty string.
            switch (tag)
            {
                case Tags.CONN_API_EX:
                    return "CONAPI_EX";
                case Tags.SER_DESER:
                    return "SER_DES";
                case Tags.INITIALIZE_EX:
                    return "INIT_EX";
                case Tags.USTAWIENIA_EX:
                    return "UST_EX";
                case Tags.UZYTKOWNICYAPI_EX:
                    return "USERAPI_EX";
                case Tags.ABORT:
                    return "ABORT";
                case Tags.INTERRUPT:
                    return "INTERRUPT";
                case Tags.CONTROL_THREAD_COUNT:
                    return "T_COUNT";
                case Tags.CONTROL_THREAD_EX:
                    return "C_T_EX";
                case Tags.DBAPI_ALREADYEXISTS:
                    return "D_EXIS";
                case Tags.DBAPI_EXCEPTION:
                    return "D_EX";
                case Tags.DBAPI_NEW:
                    return "D_NEW";
                case Tags.LICENCJA_EX:
                    return "LIC_EX";
                case Tags.DBAPI_DELETE:
                    return "D_DEL";
                case Tags.DBAPI_INFO:
                    return "D_INFO";
                case Tags.THERAD_STOP:
                    return "[X]";
                case Tags.THREAD_FINALLY:
                    return "T_FINALLY";
                case Tags.THREAD_EX:
                    return "T_EX";
                case Tags.THREAD_FINALLY_EXCEPTION:
                    return "T_FIN_EX";
                case Tags.THREAD_NEW:
                    return "[*]";
                case Tags.FGSS_EX:
                    return "FGSS_EX";
                case Tags.DOK_API_EX:
                    return "DOK_API_EX";
                case Tags.SORB_EX:
                    return "SORB_EX";
                case Tags.ORB_PROT_EX:
                    return "ORB_PR_EX";
                case Tags.REMOTE_OB_EX:
                    return "REMOTE_EX";
                case Tags.ORB_CL_EX:
                    return "ORB_CL_EX";
                case Tags.OTHER:
                    return "OTHER";
                case Tags.PDA:
                    return "PDA";
                case Tags.CREATE_DB:
                    return "C_DB_EX";
                case Tags.INFO:
                    return "INFO";
                case Tags.SEND:
                    return "SEND";
                case Tags.KONTROLER_KLIENT_SERWER:
                    return "KONTROLER";
                case Tags.SFERA:
                    return "SFERA";
                case Tags.BLAD_SESJI:
                    return "SESJA_EX";
                case Tags.BRAK:
                    return "";
            }
            return "";
        }

        /// <summary>
        /// items counts the entries written to the current file; part is the number the next
        /// rollover file will get.
        /// </summary>
        private static int items = 0;
        private static int part = 1;

        private static StringBuilder sb;
        static Logger()
        {
            lock (logLock)
            {
                if (File.Exists(StaleMobilnySubiekt.Error_file)) 
                {
                    File.Delete(StaleMobilnySubiekt.Error_file);
                }
                sb = new StringBuilder();
            }
        }
        /// <summary>
        /// Off by default, so ErrorMsg returns at once until WlaczLogowanie sets it; nothing in
        /// this class turns it back off.
        /// </summary>
        private static bool wlaczony;
        /// <summary>
        /// Ustawienie na TRUE, powoduje zapisywanie błędów do pliku. Domyślnie FALSE.
        /// </summary>
        public static void WlaczLogowanie()
        {
            wlaczony = true;
        }

        public static void ErrorMsg(Tags tag, string additionalMessage, Exception e = null, string id_PDA = null)
        {
            lock (logLock)
            {
                if (!wlaczony) return;
                try
                {
                    // The builder is reused for every entry, so it is emptied first, which is why
                    // the whole method runs inside the lock.
                    sb.Remove(0, sb.Length);
                    // Padding to 12 keeps the timestamps in one column, since labels are at most
                    // ten characters.
                    sb.Append(TagToString(tag).PadRight(12));
                    // Custom format: day of month without a leading zero, then hour, minutes and
                    // seconds; the month and year are not written.
                    sb.Append(DateTime.Now.ToString("d H:mm.ss"));

                    if (id_PDA != null)
                    {
                        sb.Append(TAB); sb.Append(id_PDA);
                    }
                    if (additionalMessage != null)
                    {
                        sb.Append(TAB); sb.Append(additionalMessage);
                    }
                    // An exception adds its message and stack trace on their own tab-indented
                    // lines.
                    if (e != null)
                    {
                        sb.AppendLine(); sb.Append(TAB);
                        sb.AppendLine(e.Message);
                        sb.Append(TAB); sb.Append(e.StackTrace);
                    }
                    sb.AppendLine();
                    sb.AppendLine(SEPARATOR);

                    // The rollover check runs before the write: items reaches 50001 after that
                    // many writes, so the following call switches files and the count restarts.
                    if (items > 50000)
                    {
                        // For example "errors.txt" becomes "errors_part1.txt"; a name already
                        // holding "_part" is cut at the last "_part" and renumbered, so the next
                        // rollover gives "errors_part2.txt".
                        if (StaleMobilnySubiekt.Error_file.Contains("_part"))
                        {
                            StaleMobilnySubiekt.Error_file = StaleMobilnySubiekt.Error_file.Substring(0, StaleMobilnySubiekt.Error_file.LastIndexOf("_part"));
                            StaleMobilnySubiekt.Error_file = StaleMobilnySubiekt.Error_file + "_part" + part + ".txt";
                        }
                        else
                            StaleMobilnySubiekt.Error_file = StaleMobilnySubiekt.Error_file.Replace(".txt", "_part" + part + ".txt");
                        items = 0;
                        part++;
                    }
                    // Each call opens the file, appends the entry and closes it, creating the file
                    // if it is missing.
                    File.AppendAllText(StaleMobilnySubiekt.Error_file, sb.ToString(), Encoding.Default);
                    items++;
                }
                catch { }
            }
        }
    }
}
