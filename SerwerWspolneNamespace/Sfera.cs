using System;
using System.Runtime.InteropServices;
using System.Xml;
using libraryForClientAndServer.serwer;

namespace SerwerWspolneNamespace
{
    /// <summary>
    /// Plik konfiguracji serwera: element Konfiguracja z polami polaczenia czytanymi przez GT.Wczytaj
    /// (Serwer, Uzytkownik, UzytkownikHaslo, Baza, Autentykacja) i pozostalymi ustawieniami Parameters.
    /// Hasla sa zapisane zakodowane (Encrypt.encryptRC4); pole null nie jest zapisywane.
    /// </summary>
    public static class Sfera
    {
        public static void saveToXML(string file, Parameters p)
        {
            // A new document is built each time and doc.Save overwrites the whole file, so
            // elements that are not written here are lost.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Konfiguracja");
            doc.AppendChild(root);
            Dodaj(root, "Serwer", p.SerwerSQL);
            Dodaj(root, "Uzytkownik", p.LoginSQL);
            // HasloSQL is encoded without the null check that RolaHaslo and MailPassword get.
            Dodaj(root, "UzytkownikHaslo", Encrypt.encryptRC4(p.HasloSQL));
            Dodaj(root, "Baza", p.Podmiot);
            Dodaj(root, "Autentykacja", p.Autentykacja.ToString());
            Dodaj(root, "Adres", p.Adres);
            // XmlConvert writes numbers and booleans culture-independently ("true"/"false"), which
            // matches XmlConvert.ToInt32 and ToBoolean in readAdditionalInformation.
            Dodaj(root, "Port", XmlConvert.ToString(p.Port));
            Dodaj(root, "TimeoutSerwera", XmlConvert.ToString(p.TimeoutSerwera));
            Dodaj(root, "SferaCiagleAktywna", XmlConvert.ToString(p.SferaCiagleAktywna));
            Dodaj(root, "SqlCommandTimeout", XmlConvert.ToString(p.SqlCommandTimeout));
            Dodaj(root, "Rola", p.Rola);
            Dodaj(root, "RolaHaslo", p.RolaHaslo == null ? null : Encrypt.encryptRC4(p.RolaHaslo));
            Dodaj(root, "MailSmtpHost", p.MailSmtpHost);
            Dodaj(root, "MailPort", XmlConvert.ToString(p.MailPort));
            Dodaj(root, "MailSSL", XmlConvert.ToString(p.MailSSL));
            Dodaj(root, "MailUser", p.MailUser);
            Dodaj(root, "MailPassword", p.MailPassword == null ? null : Encrypt.encryptRC4(p.MailPassword));
            Dodaj(root, "MailFrom", p.MailFrom);
            Dodaj(root, "MailEnabled", XmlConvert.ToString(p.MailEnabled));
            doc.Save(file);
        }

        /// <summary>
        /// Wczytuje do p ustawienia spoza GT: EncryptedPwdSQL (zakodowane haslo SQL), nasluch, sesje i poczte.
        /// Brakujacy element zostawia pole bez zmian.
        /// </summary>
        public static void readAdditionalInformation(string file, Parameters p)
        {
            XmlDocument doc = new XmlDocument();
            // Load throws if the file is missing or is not well-formed XML, and p is then left
            // untouched.
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            string s;
            // The SQL password stays encoded in EncryptedPwdSQL. RolaHaslo and MailPassword are
            // decoded while reading.
            if ((s = Czytaj(root, "UzytkownikHaslo")) != null) p.EncryptedPwdSQL = s;
            if ((s = Czytaj(root, "Adres")) != null) p.Adres = s;
            // A malformed number throws FormatException, and fields assigned before it keep their
            // new values.
            if ((s = Czytaj(root, "Port")) != null) p.Port = XmlConvert.ToInt32(s);
            if ((s = Czytaj(root, "TimeoutSerwera")) != null) p.TimeoutSerwera = XmlConvert.ToInt32(s);
            if ((s = Czytaj(root, "SferaCiagleAktywna")) != null) p.SferaCiagleAktywna = XmlConvert.ToBoolean(s);
            if ((s = Czytaj(root, "SqlCommandTimeout")) != null) p.SqlCommandTimeout = XmlConvert.ToInt32(s);
            if ((s = Czytaj(root, "Rola")) != null) p.Rola = s;
            if ((s = Czytaj(root, "RolaHaslo")) != null) p.RolaHaslo = Tools.decryptRC4(s);
            if ((s = Czytaj(root, "MailSmtpHost")) != null) p.MailSmtpHost = s;
            if ((s = Czytaj(root, "MailPort")) != null) p.MailPort = XmlConvert.ToInt32(s);
            if ((s = Czytaj(root, "MailSSL")) != null) p.MailSSL = XmlConvert.ToBoolean(s);
            if ((s = Czytaj(root, "MailUser")) != null) p.MailUser = s;
            if ((s = Czytaj(root, "MailPassword")) != null) p.MailPassword = Tools.decryptRC4(s);
            if ((s = Czytaj(root, "MailFrom")) != null) p.MailFrom = s;
            if ((s = Czytaj(root, "MailEnabled")) != null) p.MailEnabled = XmlConvert.ToBoolean(s);
        }

        /// <summary>Czytelny opis bledu systemu handlowego; symbol to dokument, ktorego blad dotyczy.</summary>
        public static string TlumaczCOMException(COMException e, string symbol = null)
        {
            // ErrorCode is printed as 8 hex digits, so a negative HRESULT such as -2147467259
            // shows as 0x80004005.
            string opis = String.Format("Błąd systemu handlowego (0x{0:X8}): {1}", e.ErrorCode, e.Message);
            // A null or empty symbol adds no document suffix.
            if (!String.IsNullOrEmpty(symbol))
                opis += " Dokument: " + symbol + ".";
            return opis;
        }

        private static void Dodaj(XmlElement root, string nazwa, string wartosc)
        {
            // Only null is skipped. An empty string is written as an empty element and reads back
            // as "", not as missing.
            if (wartosc == null)
                return;
            XmlElement el = root.OwnerDocument.CreateElement(nazwa);
            el.InnerText = wartosc;
            root.AppendChild(el);
        }

        private static string Czytaj(XmlElement root, string nazwa)
        {
            // The indexer returns the first child element with this name, or null when there is
            // none.
            XmlElement el = root[nazwa];
            return el == null ? null : el.InnerText;
        }
    }
}
