/*
 * Serializable server settings: the SQL connection to the subject database, the address and port
 * where handhelds connect, and mail delivery. One shared instance sits in Global.Parametry, and
 * Tools reads Podmiot and Adres from it.
 */
using System;

namespace SerwerWspolneNamespace
{
    /// <summary>Ustawienia serwera: polaczenie z baza podmiotu, nasluch dla PDA i poczta.</summary>
    [Serializable]
    public class Parameters
    {
        public string Podmiot;
        public string PodmiotGUID;
        public string SerwerSQL;
        public string LoginSQL;
        public string HasloSQL;
        public string EncryptedPwdSQL = "nie ustawione";
        public InsERT.AutentykacjaEnum Autentykacja = InsERT.AutentykacjaEnum.gtaAutentykacjaMieszana;
        public string Rola;
        public string RolaHaslo;
        public bool SferaCiagleAktywna;
        public int SqlCommandTimeout = 30;
        public int GTVersion1;
        public int GTVersion2;
        public int GTVersion3;

        /// <summary>
        /// Tools.isPortFree hands this to IPAddress.Parse, so it must be an address literal, not a
        /// host name.
        /// </summary>
        public string Adres = "0.0.0.0";
        public int Port;
        public int TimeoutSerwera = 120;

        public string MailSmtpHost;
        public int MailPort;
        public bool MailSSL;
        public string MailUser;
        public string MailPassword;
        public string MailFrom;
        public bool MailEnabled;

        /// <summary>Pierwszy krok Start: oznacza wartosci wczytywane z pliku konfiguracji jako jeszcze nie wczytane.</summary>
        public void StartParameters()
        {
            // Only these two fields are reset; every other field keeps its current value.
            EncryptedPwdSQL = "nie ustawione";
            Port = 0;
        }
    }
}
