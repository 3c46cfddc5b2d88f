using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Obiekty;
using org.fg.sORB;
using SerwerWspolneNamespace;
using SubiektGTDatabase;

namespace Sprzedaz
{
    /// <summary>
    /// Dokumenty sprzedazy urzadzenia (jedna na sesje urzadzenia): wystawianie dokumentow i KP przez
    /// obiekty systemu handlowego, przegladanie, wydruki i wysylka e-mailem.
    /// </summary>
    public class DokumentyAPI
    {
        /// <summary>pw_Pole.pwp_TypObiektu pol wlasnych dokumentow.</summary>
        public const int TypObiektuPolaWlasne = 2;
        /// <summary>
        /// Stored in mdm_Rodzaj, and part of the primary key with the GUID, so one GUID can map to
        /// one document and one KP. Changing these values orphans the rows already stored.
        /// </summary>
        private const int RodzajDokument = 0;
        private const int RodzajKP = 1;
        /// <summary>
        /// Inlined into SQL text below as a number. It is not a parameter.
        /// </summary>
        private const int NaleznosciArchiwalne = (int)Kontrahenci.KontoRozrachunkoweTyp.NaleznosciArchiwalne;
        /// <summary>
        /// Table name and key column for the modification-time triggers and checks, which share
        /// this pair.
        /// </summary>
        private static readonly string[] TabelaDokumentow = { "dok__Dokument", "dok_Id" };

        private DatabaseAPI dba;
        /// <summary>Dokument przesylany w czesciach (RozpocznijDokument, DodajPozycje).</summary>
        private Dokument rozpoczety;
        /// <summary>
        /// Cached result of the last search for this session, read in portions by GetMoreDokument.
        /// </summary>
        private DataTable lastFindDokument;
        /// <summary>
        /// Holds the portion size from the last search, not a row count. Porcje and GetMoreDokument
        /// divide by it.
        /// </summary>
        private int lastFindDokumentRowCount;

        /// <summary>
        /// Zaklada tabele wystawionych dokumentow (po GUID) i wyzwalacze czasu zmian dokumentow;
        /// blad jest logowany, sesja powstaje i tak.
        /// </summary>
        public DokumentyAPI(DatabaseAPI db)
        {
            this.dba = db;
            try
            {
                // The primary key (mdm_GUID, mdm_Rodzaj) is what lets a repeated request find the
                // earlier result.
                if (!dba.ca.TableExists("ms_DokumentyMobilne", dba.podmiot))
                    dba.ca.RunSQL("CREATE TABLE ms_DokumentyMobilne (mdm_GUID varchar(40) NOT NULL, mdm_Rodzaj int NOT NULL, mdm_IdObiektu int NOT NULL,"
                        + " mdm_Uzytkownik int NOT NULL, mdm_Potwierdzony bit NOT NULL DEFAULT 0, CONSTRAINT PKms_DokumentyMobilne PRIMARY KEY (mdm_GUID, mdm_Rodzaj))", dba.podmiot);
                dba.createModtimeTriggers(TabelaDokumentow, null);
            }
            catch (Exception e)
            {
                // Errors are only logged, so a session can exist without the table, and later
                // calls will then fail on their queries.
                Logger.ErrorMsg(Logger.Tags.DOK_API_EX, "DokumentyAPI", e);
            }
        }

        #region Wystawianie

        /// <summary>
        /// Replaces any earlier unfinished document without error. Pozycje is created so that
        /// DodajPozycje can append to it.
        /// </summary>
        public void RozpocznijDokument(Dokument doc)
        {
            if (doc.Pozycje == null)
                doc.Pozycje = new ArrayList();
            rozpoczety = doc;
        }

        public void DodajPozycje(PaczkaPozycji paczka)
        {
            if (rozpoczety == null)
                throw new DokumentException("Nie rozpoczęto wystawiania dokumentu.");
            // A null paczka.Pozycje makes ArrayList.AddRange throw ArgumentNullException.
            rozpoczety.Pozycje.AddRange(paczka.Pozycje);
        }

        private static ArrayList Wynik(object id, string numer, object netto, object brutto)
        {
            // The object must be a boxed decimal. The invariant culture gives a dot and no
            // grouping, e.g. 1234.5 -> "1234.50".
            Func<object, string> kwota = k => ((decimal)k).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            return new ArrayList { id.ToString(), numer, kwota(netto), kwota(brutto) };
        }

        /// <summary>
        /// Wystawia doc albo, dla null, dokument rozpoczety przez RozpocznijDokument. Zwraca
        /// [dok_Id, numer pelny, wartosc netto, wartosc brutto] jako tekst (lista przez ORB niesie jeden
        /// typ elementow). Dokument o znanym juz GUID nie jest zapisywany drugi raz: wynik pochodzi z zapisanego.
        /// </summary>
        public ArrayList WystawDokument(Dokument doc)
        {
            if (doc == null)
            {
                doc = rozpoczety;
                // Cleared before any check, so a failed issue does not leave the started document
                // for a later call.
                rozpoczety = null;
                if (doc == null)
                    throw new DokumentException("Nie rozpoczęto wystawiania dokumentu.");
            }
            // A repeated request after a lost reply returns the saved document instead of a
            // duplicate. This runs before the item check, so even an empty retry gets the saved
            // result.
            object zapisany = ZapisanyObiekt(doc.GUID, RodzajDokument);
            if (zapisany != null)
            {
                // Rows[0] throws if the document was deleted after its GUID was recorded.
                DataRow r = Zapytanie(dba, "SELECT dok_Id, dok_NrPelny, dok_WartNetto, dok_WartBrutto FROM dok__Dokument WHERE dok_Id = @id", P("@id", zapisany)).Rows[0];
                return Wynik(r[0], (string)r[1], r[2], r[3]);
            }
            if (doc.Pozycje == null || doc.Pozycje.Count == 0)
                throw new DokumentException("Dokument nie zawiera pozycji.");

            // Every OdpalSfere is paired with SferaStop in the finally below, including the
            // unsupported-application throw.
            dba.OdpalSfere();
            try
            {
                InsERT.SuDokument sd;
                switch (StaleMobilnySubiekt.Aplikacja)
                {
                    case AplikacjaEnum.Handel:
                        sd = (InsERT.SuDokument)dba.SuDokumenty.Dodaj(doc.TypDokumentu);
                        break;
                    case AplikacjaEnum.Gastronomia:
                        sd = dba.SuDokumentyManager.DodajDokument(doc.TypDokumentu);
                        break;
                    default:
                        throw new DokumentException("Nieobsługiwana aplikacja.");
                }
                try
                {
                    sd.Podtyp = doc.PodtypDokumentu;
                    if (doc.KontrahentId > 0)
                        sd.KontrahentId = doc.KontrahentId;
                    if (doc.OdbiorcaId > 0)
                        sd.OdbiorcaId = doc.OdbiorcaId;
                    // A warehouse of 0 or less falls back to the session warehouse.
                    sd.MagazynId = doc.magazynId > 0 ? doc.magazynId : dba.magazynId;
                    // Numer nadany na urzadzeniu (GenerujNumer); -1 = kolejny wolny.
                    if (doc.Numer > 0)
                        sd.Numer = doc.Numer;
                    sd.Rozszerzenie = doc.Rozszerzenie ?? "";
                    sd.DataWystawienia = doc.DataWystawienia;
                    sd.DataSprzedazy = doc.DataSprzedazy;
                    // A withdrawn status is not passed on, so the object keeps its own default
                    // status.
                    if (doc.StatusDokumentu != (int)StatusDokumentuEnum.Wycofany)
                        sd.Status = doc.StatusDokumentu;
                    sd.Tytul = doc.Tytul;
                    sd.Podtytul = doc.Podtytul;
                    sd.MiejsceWystawienia = doc.MiejsceWystawienia;
                    sd.Uwagi = doc.Uwagi;
                    if (doc.KategoriaId > 0)
                        sd.KategoriaId = doc.KategoriaId;
                    if (doc.PoziomCenyId > 0)
                        sd.PoziomCenyId = doc.PoziomCenyId;
                    sd.LiczonyOdCenNetto = doc.LiczonyOdCenNetto;
                    sd.PlatnoscGotowkaKwota = doc.PlatnoscGotowkaKwota;
                    sd.PlatnoscKredytKwota = doc.PlatnoscKredytKwota;
                    sd.PlatnoscKredytTermin = doc.PlatnoscKredytTerminRealizacji;
                    sd.Odebral = doc.FSRSZKWZOdebralPZWystawil;
                    // Always the server operator, whatever the device sent. Wystaw(KP) uses
                    // kp.Wystawil when it is given.
                    sd.Wystawil = dba.nazwaOperatora;
                    sd.OperatorId = dba.userIdentId;
                    foreach (Pozycja p in doc.Pozycje)
                    {
                        InsERT.SuPozycja poz = (InsERT.SuPozycja)sd.Pozycje.Dodaj(p.TowarId);
                        poz.IloscJm = p.Ilosc;
                        // An empty unit keeps the product's default unit. In the same way, VatId 0
                        // keeps the default rate.
                        if (!string.IsNullOrEmpty(p.Jm))
                            poz.Jm = p.Jm;
                        poz.RabatProcent = p.Rabat;
                        poz.CenaNettoPrzedRabatem = p.CenaNettoPrzedRabatem;
                        poz.CenaBruttoPrzedRabatem = p.CenaBruttoPrzedRabatem;
                        if (p.VatId > 0)
                            poz.VatId = p.VatId;
                    }
                    sd.Zapisz();

                    // Identyfikator is read only after Zapisz.
                    int id = (int)sd.Identyfikator;
                    // The GUID is recorded only after the flag and fields are written. If they
                    // throw, the document stays saved but unrecorded, and a retry issues it again.
                    ZapiszFlageIPola(doc, id);
                    Zapamietaj(doc.GUID, RodzajDokument, id);
                    return Wynik(id, sd.NumerPelny, sd.WartoscNetto, sd.WartoscBrutto);
                }
                finally
                {
                    // Closed even when Zapisz throws.
                    sd.Zamknij();
                }
            }
            finally
            {
                dba.SferaStop();
            }
        }

        /// <summary>Flaga i ustawione pola wlasne zapisanego dokumentu.</summary>
        private void ZapiszFlageIPola(Dokument doc, int id)
        {
            // flw_IdGrupyFlag receives the flag's TypObiektu. A flag with Id 0 or less writes
            // nothing.
            if (doc.FlagaWlasna != null && doc.FlagaWlasna.Id > 0)
                Zapytanie(dba, "INSERT INTO fl_Wartosc (flw_IdGrupyFlag, flw_IdFlagi, flw_IdObiektu, flw_Komentarz, flw_CzasOstatniejZmiany) VALUES (@grupa, @flaga, @id, @komentarz, @czas)",
                    P("@grupa", doc.FlagaWlasna.TypObiektu), P("@flaga", doc.FlagaWlasna.Id), P("@id", id), P("@komentarz", doc.FlagaWlasna.Komentarz ?? ""), P("@czas", DateTime.Now));
            if (doc.PolaWlasne == null)
                return;
            foreach (PoleWlasne pole in doc.PolaWlasne)
            {
                object wartosc = pole.ZwrocWartosc();
                // A field without a value gets no row.
                if (wartosc == null)
                    continue;
                PoleWlasne.TypPolaWlasnego typ = pole.TypEnum();
                // Exactly one of the four value columns gets the value, chosen by field type. The
                // other three get DBNull.
                Zapytanie(dba, "INSERT INTO pw_Wartosc (pww_IdPola, pww_IdObiektu, pww_Tekst, pww_Data, pww_Liczba, pww_Kwota) VALUES (@pole, @id, @tekst, @data, @liczba, @kwota)",
                    P("@pole", pole.Id), P("@id", id),
                    new SqlParameter("@tekst", SqlDbType.VarChar, 255) { Value = typ == PoleWlasne.TypPolaWlasnego.Teskt ? wartosc : DBNull.Value },
                    new SqlParameter("@data", SqlDbType.DateTime) { Value = typ == PoleWlasne.TypPolaWlasnego.Data ? wartosc : DBNull.Value },
                    new SqlParameter("@liczba", SqlDbType.Int) { Value = typ == PoleWlasne.TypPolaWlasnego.Liczba ? wartosc : DBNull.Value },
                    new SqlParameter("@kwota", SqlDbType.Money) { Value = typ == PoleWlasne.TypPolaWlasnego.Kwota ? wartosc : DBNull.Value });
            }
        }

        /// <summary>
        /// Wystawia KP w kasie operatora; wskazana naleznosc jest splacana do wysokosci kwoty
        /// (Rozliczenia: id naleznosci -> splacona kwota). KP o znanym GUID nie jest zapisywany drugi raz.
        /// </summary>
        public KPResult Wystaw(KP kp)
        {
            // The same idempotence as WystawDokument, keyed by GUID with RodzajKP.
            object zapisany = ZapisanyObiekt(kp.GUID, RodzajKP);
            if (zapisany != null)
            {
                DataRow r = Zapytanie(dba, "SELECT dks_Id, dks_NrPelny, dks_Tytulem, dks_Kwota, ISNULL(dks_IdNaleznosci, 0) AS Naleznosc, dks_Rozliczono FROM dks__Dokument WHERE dks_Id = @id",
                    P("@id", zapisany)).Rows[0];
                KPResult poprzedni = new KPResult { Id = (int)r[0], NumerPelny = (string)r[1], Tytulem = (string)r[2], Wartosc = (decimal)r[3], Rozliczenia = new Hashtable() };
                // ISNULL maps a missing receivable to 0, which produces no settlement entry.
                if ((int)r[4] > 0)
                    poprzedni.Rozliczenia.Add(r[4], r[5]);
                return poprzedni;
            }
            // An explicit title wins. Otherwise the receivable number produces e.g. "Zapłata za FS
            // 12". With neither, kp.Tytulem is kept as is.
            string tytulem = !string.IsNullOrEmpty(kp.Tytulem) || string.IsNullOrEmpty(kp.NumerNaleznosci) ? kp.Tytulem : "Zapłata za " + kp.NumerNaleznosci;

            dba.OdpalSfere();
            try
            {
                // Checked after OdpalSfere, so SferaStop still runs on this throw.
                if (dba.FinManager == null)
                    throw new DokumentException("Brak dostępu do modułu finansów systemu handlowego.");
                InsERT.DokumentKasowy dk = dba.FinManager.DodajKP(dba.idKasy);
                try
                {
                    dk.KontrahentId = kp.KontrahentId;
                    // DateTime.MinValue means no date was sent, so today is used.
                    dk.DataWystawienia = kp.Data == DateTime.MinValue ? DateTime.Today : kp.Data;
                    dk.Kwota = kp.WartoscPoczatkowaWaluta;
                    dk.Tytulem = tytulem;
                    dk.Opis = kp.Opis;
                    dk.Wplacil = kp.Wplacil;
                    dk.Wystawil = string.IsNullOrEmpty(kp.Wystawil) ? dba.nazwaOperatora : kp.Wystawil;
                    if (kp.KategoriaId > 0)
                        dk.KategoriaId = kp.KategoriaId;
                    if (kp.IdNaleznosci > 0)
                        dk.NaleznoscId = kp.IdNaleznosci;
                    dk.Zapisz();

                    // Wartosc echoes the requested amount, while the settlement uses
                    // KwotaRozliczona, which can be lower.
                    KPResult wynik = new KPResult { Id = (int)dk.Identyfikator, NumerPelny = dk.NumerPelny, Tytulem = tytulem, Wartosc = kp.WartoscPoczatkowaWaluta, Rozliczenia = new Hashtable() };
                    if (kp.IdNaleznosci > 0)
                        wynik.Rozliczenia.Add(kp.IdNaleznosci, dk.KwotaRozliczona);
                    Zapamietaj(kp.GUID, RodzajKP, wynik.Id);
                    return wynik;
                }
                finally
                {
                    dk.Zamknij();
                }
            }
            finally
            {
                dba.SferaStop();
            }
        }

        public bool PotwierdzWystawienieDokumentu(string guid)
        {
            return Potwierdz(guid, RodzajDokument);
        }

        public bool PotwierdzWystawienieKP(string guid)
        {
            return Potwierdz(guid, RodzajKP);
        }

        /// <summary>Oznacza wystawienie jako potwierdzone przez urzadzenie; false, gdy GUID nieznany.</summary>
        private bool Potwierdz(string guid, int rodzaj)
        {
            SqlConnection conn;
            SqlCommand comm;
            dba.ca.AcquireConnectionAndCommand(dba.podmiot, out conn, out comm);
            try
            {
                comm.CommandText = "UPDATE ms_DokumentyMobilne SET mdm_Potwierdzony = 1 WHERE mdm_GUID = @guid AND mdm_Rodzaj = @rodzaj";
                // A null GUID becomes "", which matches no row and gives false.
                comm.Parameters.AddWithValue("@guid", guid ?? "");
                comm.Parameters.AddWithValue("@rodzaj", rodzaj);
                // The count is of matched rows, so an already confirmed GUID still gives true.
                return comm.ExecuteNonQuery() > 0;
            }
            finally
            {
                dba.ca.ReleaseConnectionAndCommand(ref conn, ref comm);
            }
        }

        private object ZapisanyObiekt(string guid, int rodzaj)
        {
            // Without a GUID nothing is looked up or recorded (see Zapamietaj), so every such
            // request is issued anew.
            if (string.IsNullOrEmpty(guid))
                return null;
            DataTable t = Zapytanie(dba, "SELECT mdm_IdObiektu FROM ms_DokumentyMobilne WHERE mdm_GUID = @guid AND mdm_Rodzaj = @rodzaj", P("@guid", guid), P("@rodzaj", rodzaj));
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }

        private void Zapamietaj(string guid, int rodzaj, int id)
        {
            if (!string.IsNullOrEmpty(guid))
                Zapytanie(dba, "INSERT INTO ms_DokumentyMobilne (mdm_GUID, mdm_Rodzaj, mdm_IdObiektu, mdm_Uzytkownik) VALUES (@guid, @rodzaj, @id, @uzytkownik)",
                    P("@guid", guid), P("@rodzaj", rodzaj), P("@id", id), P("@uzytkownik", dba.userIdentId));
        }

        #endregion

        #region Przegladanie

        /// <summary>
        /// Ends with WHERE 1=1 so every filter can be appended as " AND ...". Pozostalo is 0 when
        /// there are no archival receivables. The aliases Numer, Data and Id are used by ORDER BY.
        /// </summary>
        private static readonly string Naglowki = "SELECT d.dok_Id AS Id, d.dok_NrPelny AS Numer, d.dok_DataWyst AS Data, ISNULL(a.adr_Nazwa, '') AS Kontrahent,"
            + " d.dok_WartNetto AS WartoscNetto, d.dok_WartBrutto AS WartoscBrutto, d.dok_Typ AS Typ, d.dok_Podtyp AS Podtyp, d.dok_Status AS Status,"
            + " ISNULL((SELECT SUM(nzf_Wartosc) FROM nz__Finanse WHERE nzf_IdDokumentu = d.dok_Id AND nzf_Typ = " + NaleznosciArchiwalne + "), 0) AS Pozostalo"
            + " FROM dok__Dokument d LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = d.dok_PlatnikId AND a.adr_TypAdresu = 1 WHERE 1=1";

        private static readonly string Nierozliczone = " AND d.dok_Id IN (SELECT nzf_IdDokumentu FROM nz__Finanse WHERE nzf_Typ = " + NaleznosciArchiwalne + " AND nzf_Wartosc <> 0)";

        /// <summary>
        /// Szuka dokumentow wystawionych od..do (daty wlacznie); typ to DokumentEnum, a -1 przy typie,
        /// kontrahencie i statusie to dowolny. Jak inne Find*: zwraca [liczba wierszy, liczba porcji],
        /// a wiersze podaje GetMoreDokument.
        /// </summary>
        public ArrayList FindDokument(DateTime od, DateTime doDnia, int typ, int kontrahentId, int rozmiarPorcji, bool tylkoWlasne,
                                      int orderBy, bool malejaco, bool tylkoNierozliczone, int status)
        {
            StringBuilder sb = new StringBuilder(Naglowki);
            // @do is midnight after doDnia, used with "<". With od equal to doDnia, that whole day
            // is included.
            List<SqlParameter> p = new List<SqlParameter> { P("@od", od.Date), P("@do", doDnia.Date.AddDays(1)) };
            sb.Append(" AND d.dok_DataWyst >= @od AND d.dok_DataWyst < @do");
            if (typ > -1)
            {
                sb.Append(" AND d.dok_Typ = @typ AND d.dok_Podtyp = @podtyp");
                // One DokumentEnum value maps to a type and subtype pair, and both must match.
                p.Add(P("@typ", Dokument.GetTyp((DokumentEnum)typ)));
                p.Add(P("@podtyp", Dokument.GetPodtyp((DokumentEnum)typ)));
            }
            if (kontrahentId > -1)
            {
                sb.Append(" AND d.dok_PlatnikId = @kh");
                p.Add(P("@kh", kontrahentId));
            }
            if (status > -1)
            {
                sb.Append(" AND d.dok_Status = @status");
                p.Add(P("@status", status));
            }
            FiltrWlasneNierozliczone(sb, p, tylkoWlasne, tylkoNierozliczone);
            string kierunek = malejaco ? " DESC" : "";
            // Id breaks ties, so equal dates or numbers keep a fixed order across portions.
            // orderBy 1 sorts by number, any other value by date.
            sb.Append(orderBy == 1 ? " ORDER BY Numer" + kierunek + ", Id" + kierunek : " ORDER BY Data" + kierunek + ", Id" + kierunek);

            // ZapamietajWynik stores the portion size before Porcje divides by it. A new search
            // discards the previous cache.
            int liczba = ZapamietajWynik(Zapytanie(dba, sb.ToString(), p.ToArray()), rozmiarPorcji);
            return new ArrayList { liczba, Porcje(liczba) };
        }

        /// <summary>Zaweza wyszukiwanie do dokumentow uzytkownika i/lub nierozliczonych.</summary>
        private void FiltrWlasneNierozliczone(StringBuilder sb, List<SqlParameter> p, bool tylkoWlasne, bool tylkoNierozliczone)
        {
            if (tylkoWlasne)
            {
                sb.Append(" AND d.dok_PersonelId = @uz");
                p.Add(P("@uz", dba.userIdentId));
            }
            if (tylkoNierozliczone)
                sb.Append(Nierozliczone);
        }

        /// <summary>
        /// Naglowki dokumentow do pobrania przez urzadzenie: wystawione od odDaty, bez tych z
        /// posiadane (kolumna 0: dok_Id), dla kontrahentow z kontrahenci (kolumna 0: kh_Id; pusta =
        /// wszyscy) i z cecha uzytkownika (-1 = dowolna). Zwraca liczbe porcji dla GetMoreDokument.
        /// </summary>
        public int GetNaglowkiDokumentow(DataTable posiadane, DateTime odDaty, DataTable kontrahenci, bool tylkoWlasne, bool tylkoNierozliczone,
                                         int rozmiarPorcji, int cechaId)
        {
            StringBuilder sb = new StringBuilder(Naglowki);
            List<SqlParameter> p = new List<SqlParameter> { P("@od", odDaty.Date) };
            sb.Append(" AND d.dok_DataWyst >= @od");
            if (posiadane != null && posiadane.Rows.Count > 0)
                sb.Append(" AND d.dok_Id NOT IN (").Append(Lista(p, "@d", posiadane)).Append(')');
            if (kontrahenci != null && kontrahenci.Rows.Count > 0)
                sb.Append(" AND d.dok_PlatnikId IN (").Append(Lista(p, "@k", kontrahenci)).Append(')');
            if (cechaId > -1)
            {
                sb.Append(" AND d.dok_PlatnikId IN (SELECT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha = @cecha)");
                p.Add(P("@cecha", cechaId));
            }
            FiltrWlasneNierozliczone(sb, p, tylkoWlasne, tylkoNierozliczone);
            sb.Append(" ORDER BY Data DESC, Id DESC");
            return Porcje(ZapamietajWynik(Zapytanie(dba, sb.ToString(), p.ToArray()), rozmiarPorcji));
        }

        /// <summary>Parametry @prefix0.. z kolumny 0 tabeli, rozdzielone przecinkami.</summary>
        private static string Lista(List<SqlParameter> p, string prefix, DataTable t)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < t.Rows.Count; i++)
            {
                sb.Append(i == 0 ? "" : ", ").Append(prefix).Append(i);
                // Column 0 must be convertible to int. DBNull makes Convert.ToInt32 throw.
                p.Add(P(prefix + i, Convert.ToInt32(t.Rows[i][0])));
            }
            return sb.ToString();
        }

        private int ZapamietajWynik(DataTable wynik, int rozmiarPorcji)
        {
            if (lastFindDokument != null) lastFindDokument.Dispose();
            lastFindDokument = wynik;
            lastFindDokumentRowCount = rozmiarPorcji;
            return wynik.Rows.Count;
        }

        private int Porcje(int liczba)
        {
            // Ceiling division: 45 rows in portions of 20 give 3, 40 give 2, and 0 rows give 0. A
            // portion size of 0 throws DivideByZeroException.
            return liczba % lastFindDokumentRowCount == 0 ? liczba / lastFindDokumentRowCount : liczba / lastFindDokumentRowCount + 1;
        }

        /// <summary>Porcja numerPorcji (od 0) ostatniego FindDokument albo GetNaglowkiDokumentow.</summary>
        public DataTable GetMoreDokument(int numerPorcji)
        {
            if (lastFindDokument == null)
                throw new Exception("Nie można pobrać kolejnej porcji wyników, należy powtórzyć wyszukiwanie.");
            // Clone copies only the schema.
            DataTable output = lastFindDokument.Clone();
            int from = lastFindDokumentRowCount * numerPorcji;
            // Portion n covers rows n*size to n*size+size-1. A portion past the end returns an
            // empty table.
            for (int i = from; i < from + lastFindDokumentRowCount && i < lastFindDokument.Rows.Count; i++)
                output.Rows.Add(lastFindDokument.Rows[i].ItemArray);
            return output;
        }

        /// <summary>Naglowek, pozycje, flaga i pola wlasne zapisanego dokumentu; Timestamp = czas ostatniej zmiany (0 = bez zmian).</summary>
        public Dokument ViewDokumentDetails(int id)
        {
            DataTable t = Zapytanie(dba, "SELECT d.*, k.kh_Symbol, k.kh_EMail, k.kh_PESEL, a.adr_NazwaPelna, a.adr_Ulica, a.adr_NrDomu, a.adr_NrLokalu, a.adr_Kod, a.adr_Miejscowosc, a.adr_NIP,"
                + " (SELECT SUM(nzf_Wartosc) FROM nz__Finanse WHERE nzf_IdDokumentu = d.dok_Id AND nzf_Typ = " + NaleznosciArchiwalne + ") AS Pozostalo"
                + " FROM dok__Dokument d LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = d.dok_PlatnikId AND a.adr_TypAdresu = 1"
                + " WHERE d.dok_Id = @id", P("@id", id));
            if (t.Rows.Count == 0)
                throw new DokumentException("Nie ma dokumentu o identyfikatorze " + id + ".");
            DataRow r = t.Rows[0];
            Dokument doc = new Dokument();
            doc.Dok_Id = id;
            doc.TypDokumentu = (int)r["dok_Typ"];
            doc.PodtypDokumentu = (int)r["dok_Podtyp"];
            doc.Numer = (int)r["dok_Nr"];
            doc.Rozszerzenie = (string)r["dok_NrRoz"];
            doc.Symbol = (string)r["dok_NrPelny"];
            // A NULL payer or recipient becomes -1, and a NULL category or price level becomes 0.
            doc.KontrahentId = Liczba(r["dok_PlatnikId"], -1);
            doc.OdbiorcaId = Liczba(r["dok_OdbiorcaId"], -1);
            doc.magazynId = (int)r["dok_MagId"];
            doc.DataWystawienia = (DateTime)r["dok_DataWyst"];
            doc.DataSprzedazy = (DateTime)r["dok_DataSprzedazy"];
            doc.StatusDokumentu = (int)r["dok_Status"];
            doc.Tytul = (string)r["dok_Tytul"];
            doc.Podtytul = (string)r["dok_Podtytul"];
            doc.MiejsceWystawienia = (string)r["dok_MscWyst"];
            doc.Uwagi = (string)r["dok_Uwagi"];
            doc.KategoriaId = Liczba(r["dok_KatId"], 0);
            doc.PoziomCenyId = Liczba(r["dok_CenyPoziom"], 0);
            doc.LiczonyOdCenNetto = (bool)r["dok_CenyLiczonaOdNetto"];
            doc.PlatnoscGotowkaKwota = (decimal)r["dok_PlatGotowka"];
            doc.PlatnoscKredytKwota = (decimal)r["dok_PlatKredyt"];
            if (!(r["dok_PlatTermin"] is DBNull))
                doc.PlatnoscKredytTerminRealizacji = (DateTime)r["dok_PlatTermin"];
            doc.WartoscNetto = (decimal)r["dok_WartNetto"];
            doc.WartoscBrutto = (decimal)r["dok_WartBrutto"];
            // SUM over no rows is NULL here (without ISNULL), which becomes 0.
            doc.PozostaloDoZaplaty = r["Pozostalo"] is DBNull ? 0 : (decimal)r["Pozostalo"];
            doc.FSRSZKWZOdebralPZWystawil = (string)r["dok_Odebral"];
            doc.SymbolKh = r["kh_Symbol"] as string;
            doc.Email = r["kh_EMail"] as string;
            doc.PESEL = r["kh_PESEL"] as string;
            doc.NazwaPelnaKontrahenta = r["adr_NazwaPelna"] as string;
            // The result looks like "Długa 5/3". An empty flat number adds no slash, Trim drops
            // the space when the house number is empty, and a NULL street gives null.
            doc.AdresKontrahenta = r["adr_Ulica"] is DBNull ? null : ((string)r["adr_Ulica"] + " " + r["adr_NrDomu"] + (((string)r["adr_NrLokalu"]).Length > 0 ? "/" + r["adr_NrLokalu"] : "")).Trim();
            doc.KodMiejscowosciKontrahenta = r["adr_Kod"] as string;
            doc.MiastoKontrahenta = r["adr_Miejscowosc"] as string;
            doc.NIP = r["adr_NIP"] as string;
            doc.Timestamp = dba.checkObjectModtime(TabelaDokumentow, new int[] { id });

            doc.Pozycje = new ArrayList();
            // The inner join with tw__Towar drops items whose product no longer exists. Items come
            // in ob_Lp order.
            foreach (DataRow p in Zapytanie(dba, "SELECT p.ob_TowId, p.ob_Ilosc, p.ob_Jm, p.ob_Rabat, p.ob_CenaNetto, p.ob_CenaBrutto, ISNULL(p.ob_VatId, 0) AS VatId, p.ob_VatProc,"
                + " t.tw_Symbol, t.tw_Nazwa, t.tw_Opis, t.tw_PKWiU, t.tw_Rodzaj, v.vat_Nazwa FROM dok_Pozycja p INNER JOIN tw__Towar t ON t.tw_Id = p.ob_TowId"
                + " LEFT JOIN sl_StawkaVAT v ON v.vat_Id = p.ob_VatId WHERE p.ob_DokHanId = @id ORDER BY p.ob_Lp", P("@id", id)).Rows)
                doc.Pozycje.Add(new Pozycja
                {
                    TowarId = (int)p[0], Ilosc = (decimal)p[1], Jm = (string)p[2], Rabat = (decimal)p[3], CenaNettoPrzedRabatem = (decimal)p[4],
                    CenaBruttoPrzedRabatem = (decimal)p[5], VatId = (int)p[6], VatProcent = (decimal)p[7], TwSymbol = (string)p[8], TwNazwa = (string)p[9],
                    TwOpis = (string)p[10], TwPkwiu = (string)p[11], TwRodzaj = (int)p[12], VATNazwa = p[13] as string
                });

            // Product flags are excluded, and only the first remaining row is used.
            DataTable flaga = Zapytanie(dba, "SELECT flw_IdFlagi, flw_IdGrupyFlag, flg_Numer, flg_Text, flw_Komentarz FROM fl_Wartosc INNER JOIN fl__Flagi ON flg_Id = flw_IdFlagi"
                + " WHERE flw_IdObiektu = @id AND flw_IdGrupyFlag <> @towary", P("@id", id), P("@towary", (int)FlagaWlasna.TypObiektuEnum.TW));
            if (flaga.Rows.Count > 0)
                doc.FlagaWlasna = new FlagaWlasna { Id = (int)flaga.Rows[0][0], TypObiektu = (int)flaga.Rows[0][1], Ikona = (int)flaga.Rows[0][2], Tekst = (string)flaga.Rows[0][3], Komentarz = (string)flaga.Rows[0][4] };

            foreach (DataRow p in Zapytanie(dba, "SELECT pwp_Id, pwp_Nazwa, pwp_Typ, pwp_Wymagane, pwp_Pole, pww_Tekst, pww_Data, pww_Liczba, pww_Kwota FROM pw_Wartosc"
                + " INNER JOIN pw_Pole ON pwp_Id = pww_IdPola WHERE pww_IdObiektu = @id AND pwp_TypObiektu = @typ", P("@id", id), P("@typ", TypObiektuPolaWlasne)).Rows)
            {
                PoleWlasne pole = new PoleWlasne { Id = (int)p[0], Nazwa = (string)p[1], TypInt = (int)p[2], Wymagane = (bool)p[3], Pole = (string)p[4] };
                // Columns 5–8 are pww_Tekst, pww_Data, pww_Liczba and pww_Kwota. Each non-null one
                // is passed to Ustaw.
                for (int i = 5; i <= 8; i++)
                    if (!(p[i] is DBNull))
                        pole.Ustaw(p[i]);
                doc.PolaWlasne.Add(pole);
            }
            return doc;
        }

        /// <summary>Z dokumentow urzadzenia (dok_Id -> jego Timestamp) te zmienione albo usuniete pozniej.</summary>
        public ArrayList GetDocToSynchronize(Hashtable dokumenty)
        {
            ArrayList zmienione = new ArrayList();
            // Runs one modification-time check per document. Only a later time than the device's
            // counts as changed.
            foreach (DictionaryEntry d in dokumenty)
                if (dba.checkObjectModtime(TabelaDokumentow, new int[] { Convert.ToInt32(d.Key) }) > Convert.ToInt64(d.Value))
                    zmienione.Add(Convert.ToInt32(d.Key));
            return zmienione;
        }

        /// <summary>Kwoty pozostale do zaplaty (naleznosci) dokumentow z kluczy: dok_Id -> kwota, 0 gdy brak.</summary>
        public Hashtable GetDocKwotyPozostale(Hashtable dokumenty)
        {
            Hashtable wynik = new Hashtable();
            // Returning early avoids building an empty "IN ()", which is invalid SQL.
            if (dokumenty.Count == 0)
                return wynik;
            DataTable idy = new DataTable();
            idy.Columns.Add("Id", typeof(int));
            foreach (object id in dokumenty.Keys)
            {
                idy.Rows.Add(Convert.ToInt32(id));
                // Documents without receivables keep 0.
                wynik[Convert.ToInt32(id)] = 0m;
            }
            List<SqlParameter> p = new List<SqlParameter> { P("@typ", NaleznosciArchiwalne) };
            // Here NaleznosciArchiwalne is a parameter, while the shared SQL above inlines it.
            string sql = "SELECT nzf_IdDokumentu, SUM(nzf_Wartosc) FROM nz__Finanse WHERE nzf_Typ = @typ AND nzf_IdDokumentu IN (" + Lista(p, "@d", idy) + ") GROUP BY nzf_IdDokumentu";
            foreach (DataRow r in Zapytanie(dba, sql, p.ToArray()).Rows)
                wynik[(int)r[0]] = (decimal)r[1];
            return wynik;
        }

        #endregion

        #region Wydruki i e-mail

        public Wydruk GetFile(int dokId, byte typWydruku, bool kopia)
        {
            return GetFiles(new ArrayList { dokId }, typWydruku, kopia);
        }

        /// <summary>Drukuje dokumenty (po kolei, do jednego pliku) przez system handlowy; typWydruku to Wydruk.TypWydruku.</summary>
        public Wydruk GetFiles(ArrayList dokumenty, byte typWydruku, bool kopia)
        {
            string sciezka;
            // Any type other than GRAFICZNY is printed as text.
            Wydruk wydruk = Drukuj(dokumenty, typWydruku == (byte)Wydruk.TypWydruku.GRAFICZNY ? Wydruk.TypWydruku.GRAFICZNY : Wydruk.TypWydruku.TEKSTOWY, kopia, out sciezka);
            wydruk.Data = File.ReadAllBytes(sciezka);
            // The file is deleted only after a successful read. If the read throws, the file
            // stays.
            File.Delete(sciezka);
            return wydruk;
        }

        /// <summary>
        /// Plik wydruku w katalogu tymczasowym serwera, w podkatalogu pierwszego dokumentu; Numer
        /// wydruku to numer dokumentu (dla kilku: numery po przecinku).
        /// </summary>
        private Wydruk Drukuj(ArrayList dokumenty, Wydruk.TypWydruku typ, bool kopia, out string sciezka)
        {
            if (dokumenty == null || dokumenty.Count == 0)
                throw new DokumentException("Nie wskazano dokumentów do wydruku.");
            List<string> numery = new List<string>();
            foreach (object id in dokumenty)
            {
                DataTable t = Zapytanie(dba, "SELECT dok_NrPelny FROM dok__Dokument WHERE dok_Id = @id", P("@id", Convert.ToInt32(id)));
                if (t.Rows.Count == 0)
                    throw new DokumentException("Nie ma dokumentu o identyfikatorze " + id + ".");
                numery.Add((string)t.Rows[0][0]);
            }
            Wydruk wydruk = new Wydruk(null, null, typ, string.Join(", ", numery));
            // The subdirectory is named after the first document id and is shared by every print
            // that starts with it.
            string katalog = Path.Combine(Path.GetTempPath(), "MobilnySerwer", "Wydruki", Convert.ToString(dokumenty[0]));
            Directory.CreateDirectory(katalog);
            sciezka = Path.Combine(katalog, wydruk.GetNazwaPliku());
            InsERT.FormatWydrukuEnum format = typ == Wydruk.TypWydruku.GRAFICZNY ? InsERT.FormatWydrukuEnum.gtaFormatPdf : InsERT.FormatWydrukuEnum.gtaFormatTekst;

            dba.OdpalSfere();
            try
            {
                object[] idy = dokumenty.ToArray();
                switch (StaleMobilnySubiekt.Aplikacja)
                {
                    case AplikacjaEnum.Handel:
                        dba.SuDokumenty.DrukujDoPliku(idy, sciezka, format, kopia);
                        break;
                    case AplikacjaEnum.Gastronomia:
                        dba.SuDokumentyManager.DrukujDoPliku(idy, sciezka, format, kopia);
                        break;
                }
            }
            finally
            {
                dba.SferaStop();
            }
            return wydruk;
        }

        /// <summary>Drukuje dokument do pliku (PDF albo tekst) i dodaje go do kolejki e-mail; wysyla go watek poczty.</summary>
        public void WyslijDokument(int dokId, string eMail, bool pdf)
        {
            if (string.IsNullOrEmpty(eMail))
                throw new DokumentException("Nie podano adresu e-mail.");
            DataTable t = Zapytanie(dba, "SELECT ISNULL(a.adr_Nazwa, '') AS Kontrahent, ISNULL(m.mag_Nazwa, '') AS Magazyn, d.dok_DataWyst FROM dok__Dokument d"
                + " LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = d.dok_PlatnikId AND a.adr_TypAdresu = 1 LEFT JOIN sl_Magazyn m ON m.mag_Id = d.dok_MagId WHERE d.dok_Id = @id", P("@id", dokId));
            if (t.Rows.Count == 0)
                throw new DokumentException("Nie ma dokumentu o identyfikatorze " + dokId + ".");
            string sciezka;
            Wydruk wydruk = Drukuj(new ArrayList { dokId }, pdf ? Wydruk.TypWydruku.GRAFICZNY : Wydruk.TypWydruku.TEKSTOWY, false, out sciezka);
            string kontrahent = (string)t.Rows[0][0];
            // The contractor name is cut to 51 characters. The file is not deleted here, because
            // the mail thread reads it from sciezka.
            poczta.DokumentyEmail.WyslijDokument(dokId, kontrahent.Length > 51 ? kontrahent.Substring(0, 51) : kontrahent, eMail, wydruk.Numer,
                (string)t.Rows[0][1], ((DateTime)t.Rows[0][2]).ToString("yyyy-MM-dd"), sciezka, dba.userIdentId.ToString());
        }

        #endregion

        #region SQL

        internal static SqlParameter P(string nazwa, object wartosc)
        {
            // A null Value would mean the parameter is not sent at all, so null becomes DBNull.
            return new SqlParameter(nazwa, wartosc ?? DBNull.Value);
        }

        private static int Liczba(object wartosc, int brak)
        {
            return wartosc is DBNull ? brak : (int)wartosc;
        }

        /// <summary>Zapytanie z parametrami; wynik jako tabela (pusta dla polecen bez wyniku).</summary>
        internal static DataTable Zapytanie(DatabaseAPI dba, string sql, params SqlParameter[] parametry)
        {
            SqlConnection conn;
            SqlCommand comm;
            dba.ca.AcquireConnectionAndCommand(dba.podmiot, out conn, out comm);
            try
            {
                comm.CommandText = sql;
                comm.Parameters.AddRange(parametry);
                DataTable t = new DataTable();
                // ExecuteReader serves commands without a result set too, and Load then leaves the
                // table empty.
                using (SqlDataReader reader = comm.ExecuteReader())
                    t.Load(reader);
                return t;
            }
            finally
            {
                // Cleared before release because a SqlParameter can belong to only one collection.
                // A reused command would otherwise reject them.
                if (comm != null) comm.Parameters.Clear();
                dba.ca.ReleaseConnectionAndCommand(ref conn, ref comm);
            }
        }

        #endregion
    }
}
