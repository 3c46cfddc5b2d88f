// Stand-in for the ERP's COM automation objects (namespace InsERT), used because the real ones
// cannot run here. It opens sessions against the company database through SqlClient and writes
// the customers saved through it to the same tables the project's own queries read
// (kh__Kontrahent, adr__Ewid, tel__Ewid, kh_Pracownik, kh_CechaKh), with parameterized SQL.
// Documents and cash receipts are in InsERT.Dokumenty.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace InsERT
{
    public class GTClass : GT
    {
        private string operatorNazwa;
        private string operatorHaslo;

        public ProduktEnum Produkt { get; set; }
        public AutentykacjaEnum Autentykacja { get; set; }
        public string Serwer { get; set; }
        public string Uzytkownik { get; set; }
        public string UzytkownikHaslo { get; set; }
        public string Baza { get; set; }

        public string Operator
        {
            set { this.operatorNazwa = value; }
        }

        public string OperatorHaslo
        {
            set { this.operatorHaslo = value; }
        }

        /// <summary>
        /// Reads Serwer, Uzytkownik, UzytkownikHaslo (kept scrambled), Baza and Autentykacja (an
        /// AutentykacjaEnum member name) from the children of the root element Konfiguracja.
        /// </summary>
        public void Wczytaj(string plik)
        {
            XmlDocument dokument = new XmlDocument();
            try
            {
                dokument.Load(plik);
            }
            catch (Exception e)
            {
                throw new COMException("Nie można wczytać pliku konfiguracji: " + plik + ". " + e.Message, Hresult.EFail);
            }
            XmlElement korzen = dokument.DocumentElement;
            if (korzen == null || korzen.Name != "Konfiguracja")
                throw new COMException("Plik " + plik + " nie zawiera konfiguracji.", Hresult.EFail);
            Func<string, string> pole = nazwa => korzen[nazwa] == null ? null : korzen[nazwa].InnerText;
            this.Serwer = pole("Serwer");
            this.Uzytkownik = pole("Uzytkownik");
            this.UzytkownikHaslo = pole("UzytkownikHaslo");
            this.Baza = pole("Baza");
            AutentykacjaEnum autentykacja;
            if (Enum.TryParse(pole("Autentykacja"), out autentykacja))
                this.Autentykacja = autentykacja;
        }

        /// <summary>
        /// Connects as Uzytkownik with UzytkownikHaslo unscrambled, then checks Operator and
        /// OperatorHaslo against pd_Uzytkownik; throws a COMException when either fails.
        /// </summary>
        public object Uruchom(int tryb, int opcje)
        {
            // Uruchom ignores tryb and opcje and starts no program. In Sfera, the real GT.Uruchom
            // uses them to choose how the operator is matched and how Subiekt is started.
            Sesja sesja = new Sesja(this.Serwer, this.Baza, this.Uzytkownik, new DbManLib.CoScramblerClass().Decode(this.UzytkownikHaslo, 16));
            string szukany = (this.operatorNazwa ?? "").Trim();
            bool znany = false;
            foreach (object[] uz in sesja.Wiersze("SELECT uz_Nazwisko, uz_Imie, uz_Haslo FROM pd_Uzytkownik"))
                if (string.Equals((Convert.ToString(uz[0]).Trim() + " " + Convert.ToString(uz[1]).Trim()).Trim(), szukany, StringComparison.OrdinalIgnoreCase))
                {
                    znany = true;
                    if (Sesja.ZgodneHasla(uz[2], this.operatorHaslo))
                        return sesja;
                }
            throw new COMException(znany ? "Niepoprawne hasło operatora." : "Operator " + szukany + " nie istnieje.", Hresult.EFail);
        }
    }

    /// <summary>Logs in and then acts as the Subiekt session it opened.</summary>
    public class NavireoClass : Navireo, Subiekt
    {
        private Sesja sesja;

        public void Zaloguj(string serwer, AutentykacjaEnum autentykacjaSql, string login, string haslo, string baza,
            string rola, string rolaHaslo, AutentykacjaEnum autentykacjaOperatora, object operatorId, string operatorHaslo)
        {
            Sesja nowa = new Sesja(serwer, baza, login, haslo);
            object[] uz = nowa.Wiersze("SELECT uz_Haslo FROM pd_Uzytkownik WHERE uz_Id = @p0", Convert.ToInt32(operatorId)).FirstOrDefault();
            if (uz == null)
                throw new COMException("Operator " + operatorId + " nie istnieje.", Hresult.EFail);
            if (!Sesja.ZgodneHasla(uz[0], new DbManLib.CoScramblerClass().Encode(operatorHaslo, 16)))
                throw new COMException("Niepoprawne hasło operatora.", Hresult.EFail);
            this.sesja = nowa;
        }

        private Sesja Otwarta
        {
            get { return this.sesja ?? throw new COMException("Brak zalogowania.", Hresult.EFail); }
        }

        public Kontrahenci Kontrahenci { get { return this.Otwarta.Kontrahenci; } }
        public SuDokumenty Dokumenty { get { return this.Otwarta.Dokumenty; } }
        public KontrahenciManager KontrahenciManager { get { return this.Otwarta.KontrahenciManager; } }
        public SuDokumentyManager SuDokumentyManager { get { return this.Otwarta.SuDokumentyManager; } }
        public FinManager FinManager { get { return this.Otwarta.FinManager; } }
        public DanePodmiotu DanePodmiotu { get { return this.Otwarta.DanePodmiotu; } }

        public void Zakoncz()
        {
            this.Otwarta.Zakoncz();
        }
    }

    /// <summary>An open session: the connection string plus the objects handed out.</summary>
    internal sealed class Sesja : Subiekt
    {
        private readonly string polaczenie;
        private readonly Kartoteka kartoteka;
        private readonly Dokumenty dokumenty;
        private readonly Finanse finanse;
        private readonly Pusty pusty = new Pusty();
        private bool zakonczona;

        /// <summary>Opens and closes one connection, so a wrong server, database or login throws here.</summary>
        internal Sesja(string serwer, string baza, string login, string haslo)
        {
            this.polaczenie = new SqlConnectionStringBuilder { DataSource = serwer ?? "", InitialCatalog = baza ?? "", UserID = login ?? "", Password = haslo ?? "" }.ConnectionString;
            this.kartoteka = new Kartoteka(this);
            this.dokumenty = new Dokumenty(this);
            this.finanse = new Finanse(this);
            try
            {
                using (SqlConnection c = new SqlConnection(this.polaczenie))
                    c.Open();
            }
            catch (SqlException e)
            {
                throw new COMException("Brak połączenia z bazą " + baza + " na serwerze " + serwer + ": " + e.Message, Hresult.EFail);
            }
        }

        public Kontrahenci Kontrahenci { get { return this.kartoteka; } }
        public SuDokumenty Dokumenty { get { return this.dokumenty; } }
        public KontrahenciManager KontrahenciManager { get { return this.kartoteka; } }
        public SuDokumentyManager SuDokumentyManager { get { return this.dokumenty; } }
        public FinManager FinManager { get { return this.finanse; } }
        public DanePodmiotu DanePodmiotu { get { return this.pusty; } }

        public void Zakoncz()
        {
            this.zakonczona = true;
        }

        /// <summary>Both passwords are scrambled with key 16; hex digits compare case-insensitively.</summary>
        internal static bool ZgodneHasla(object zapisane, string podane)
        {
            return string.Equals(zapisane as string ?? "", podane ?? "", StringComparison.OrdinalIgnoreCase);
        }

        internal SqlConnection Polacz()
        {
            if (this.zakonczona)
                throw new COMException("Sesja została zakończona.", Hresult.EFail);
            SqlConnection c = new SqlConnection(this.polaczenie);
            c.Open();
            return c;
        }

        internal List<object[]> Wiersze(string sql, params object[] wartosci)
        {
            using (SqlConnection c = this.Polacz())
                return Sql.Wiersze(c, sql, wartosci);
        }
    }

    /// <summary>Company data object: nothing in it is called yet.</summary>
    internal sealed class Pusty : DanePodmiotu
    {
    }

    /// <summary>The customer register, under both of its names.</summary>
    internal sealed class Kartoteka : Kontrahenci, KontrahenciManager
    {
        private readonly Sesja sesja;

        internal Kartoteka(Sesja sesja)
        {
            this.sesja = sesja;
        }

        public bool Istnieje(string symbol)
        {
            return this.sesja.Wiersze("SELECT kh_Id FROM kh__Kontrahent WHERE kh_Symbol = @p0", symbol ?? "").Count > 0;
        }

        public object Dodaj(int prefiks)
        {
            return new KontrahentObiekt(this.sesja, 0);
        }

        public Kontrahent DodajKontrahenta()
        {
            return new KontrahentObiekt(this.sesja, 0);
        }

        public object Wczytaj(string symbol)
        {
            object[] kh = this.sesja.Wiersze("SELECT kh_Id FROM kh__Kontrahent WHERE kh_Symbol = @p0", symbol ?? "").FirstOrDefault();
            if (kh == null)
                throw new COMException("Kontrahent " + symbol + " nie istnieje.", Hresult.EFail);
            return new KontrahentObiekt(this.sesja, (int)kh[0]);
        }
    }

    /// <summary>
    /// A customer being edited. Setters only record column values; Zapisz writes the recorded
    /// columns (an existing customer keeps the others) and the changes of the collections.
    /// </summary>
    internal sealed class KontrahentObiekt : Kontrahent
    {
        private readonly Sesja sesja;
        private readonly Dictionary<string, object> kh = new Dictionary<string, object>();
        private readonly Dictionary<string, object> adr = new Dictionary<string, object>();
        private readonly Telefony telefony = new Telefony();
        private readonly Pracownicy pracownicy = new Pracownicy();
        private readonly Cechy cechy = new Cechy();
        private int id;
        private int adresId;
        private bool zamkniety;

        internal KontrahentObiekt(Sesja sesja, int id)
        {
            this.sesja = sesja;
            this.id = id;
            if (id == 0)
                return;
            using (SqlConnection c = sesja.Polacz())
            {
                object[] adres = Sql.Wiersze(c, "SELECT adr_Id FROM adr__Ewid WHERE adr_IdObiektu = @p0 AND adr_TypAdresu = 1", id).FirstOrDefault();
                this.adresId = adres == null ? 0 : (int)adres[0];
                foreach (object[] tel in Sql.Wiersze(c, "SELECT tel_Id FROM tel__Ewid WHERE tel_IdAdresu = @p0 ORDER BY tel_Id", this.adresId))
                    this.telefony.Obecne.Add(new Telefon(this.telefony, (int)tel[0]));
                foreach (object[] ck in Sql.Wiersze(c, "SELECT ck_IdCecha FROM kh_CechaKh WHERE ck_IdKhnt = @p0", id))
                    this.cechy.Obecne.Add(new Cecha(this.cechy, (int)ck[0], true));
            }
        }

        public string Symbol { set { this.kh["kh_Symbol"] = value ?? ""; } }
        public string Nazwa { set { this.adr["adr_Nazwa"] = value ?? ""; } }
        public string NazwaPelna { set { this.adr["adr_NazwaPelna"] = value ?? ""; } }
        public string Ulica { set { this.adr["adr_Ulica"] = value ?? ""; } }
        public string NrDomu { set { this.adr["adr_NrDomu"] = value ?? ""; } }
        public string NrLokalu { set { this.adr["adr_NrLokalu"] = value ?? ""; } }
        public string Miejscowosc { set { this.adr["adr_Miejscowosc"] = value ?? ""; } }
        public string KodPocztowy { set { this.adr["adr_Kod"] = value ?? ""; } }
        public object Wojewodztwo { set { this.adr["adr_IdWojewodztwo"] = Slownik(value); } }
        public object Panstwo { set { this.adr["adr_IdPanstwo"] = Slownik(value); } }
        public string NIP { set { this.adr["adr_NIP"] = value ?? ""; } }
        public string WlascicielPesel { set { this.kh["kh_PESEL"] = value ?? ""; } }
        public string REGON { set { this.kh["kh_REGON"] = value ?? ""; } }
        public object RabatPrzySprzedazyId { set { this.kh["kh_IdRabat"] = Slownik(value); } }
        public object PoziomCenPrzySprzedazyId { set { this.kh["kh_Cena"] = Slownik(value); } }
        public string Email { set { this.kh["kh_EMail"] = value ?? ""; } }
        public string WWW { set { this.kh["kh_WWW"] = value ?? ""; } }
        public bool KredytKupiecki { set { this.kh["kh_PlatOdroczone"] = value; } }
        public decimal KredytMaksWartosc { set { this.kh["kh_MaxWartKred"] = value; } }
        public int KredytMaksLiczbaDniSpoznienia { set { this.kh["kh_MaxDniSp"] = value; } }
        public string Uwagi { set { this.kh["kh_Uwagi"] = value ?? ""; } }
        public int Typ { set { this.kh["kh_Rodzaj"] = value; } }
        public object CrmRodzajKontaktu { set { this.kh["kh_PrefKontakt"] = value is string ? value : Slownik(value); } }
        public object GrupaId { set { this.kh["kh_IdGrupa"] = Slownik(value); } }

        public KhTelefony Telefony { get { return this.telefony; } }
        public KhPracownicy Pracownicy { get { return this.pracownicy; } }
        public KhCechy Cechy { get { return this.cechy; } }
        public object Identyfikator { get { return this.id; } }

        /// <summary>A dictionary id: an int (or a value convertible to one), null for "none".</summary>
        private static object Slownik(object wartosc)
        {
            if (wartosc == null || wartosc is SlownikEnum && (int)(SlownikEnum)wartosc == int.MinValue)
                return null;
            return Convert.ToInt32(wartosc);
        }

        public void Zapisz()
        {
            if (this.zamkniety)
                throw new COMException("Obiekt kontrahenta został zamknięty.", Hresult.EFail);
            object symbol;
            bool maSymbol = this.kh.TryGetValue("kh_Symbol", out symbol);
            if (this.id == 0 && (!maSymbol || ((string)symbol).Trim().Length == 0))
                throw new COMException("Symbol kontrahenta jest wymagany.", Hresult.EFail);
            try
            {
                using (SqlConnection c = this.sesja.Polacz())
                {
                    if (maSymbol && Sql.Wiersze(c, "SELECT kh_Id FROM kh__Kontrahent WHERE kh_Symbol = @p0 AND kh_Id <> @p1", symbol, this.id).Count > 0)
                        throw new COMException("Kontrahent o symbolu " + symbol + " już istnieje.", Hresult.EFail);
                    this.ZapiszWiersze(c);
                }
            }
            catch (SqlException e)
            {
                throw new COMException("Nie udało się zapisać kontrahenta: " + e.Message, Hresult.EFail);
            }
        }

        /// <summary>
        /// New rows get their IDENTITY ids read back by their owner (the highest id for it), as the
        /// owner is changed through this object only. The search words in xkh_Ewid (symbol, the
        /// words of the name, NIP) are rebuilt from the saved row.
        /// </summary>
        private void ZapiszWiersze(SqlConnection c)
        {
            if (this.id == 0)
            {
                Sql.Wstaw(c, "kh__Kontrahent", this.kh);
                this.id = Sql.Liczba(c, "SELECT MAX(kh_Id) FROM kh__Kontrahent WHERE kh_Symbol = @p0", this.kh["kh_Symbol"]);
            }
            else
                Sql.Zmien(c, "kh__Kontrahent", this.kh, "kh_Id", this.id);
            if (this.adresId == 0)
            {
                this.adr["adr_IdObiektu"] = this.id;
                this.adr["adr_TypAdresu"] = 1;
                Sql.Wstaw(c, "adr__Ewid", this.adr);
                this.adresId = Sql.Liczba(c, "SELECT MAX(adr_Id) FROM adr__Ewid WHERE adr_IdObiektu = @p0 AND adr_TypAdresu = 1", this.id);
            }
            else
                Sql.Zmien(c, "adr__Ewid", this.adr, "adr_Id", this.adresId);
            this.kh.Clear();
            this.adr.Clear();

            foreach (int usuniety in this.telefony.Usuniete)
                Sql.Wykonaj(c, "DELETE FROM tel__Ewid WHERE tel_Id = @p0", usuniety);
            this.telefony.Usuniete.Clear();
            foreach (Telefon telefon in this.telefony.Obecne)
            {
                if (telefon.Id == 0)
                {
                    telefon.Kolumny["tel_IdAdresu"] = this.adresId;
                    Sql.Wstaw(c, "tel__Ewid", telefon.Kolumny);
                    telefon.Id = Sql.Liczba(c, "SELECT MAX(tel_Id) FROM tel__Ewid WHERE tel_IdAdresu = @p0", this.adresId);
                }
                else
                    Sql.Zmien(c, "tel__Ewid", telefon.Kolumny, "tel_Id", telefon.Id);
                telefon.Kolumny.Clear();
            }

            foreach (Pracownik pracownik in this.pracownicy.Nowi)
            {
                if (pracownik.Podstawowy)
                    Sql.Wykonaj(c, "UPDATE kh_Pracownik SET pk_Podstaw = @p0 WHERE pk_IdKh = @p1", false, this.id);
                Sql.Wstaw(c, "kh_Pracownik", new Dictionary<string, object> { { "pk_IdKh", this.id },
                    { "pk_Imie", pracownik.Imie ?? "" }, { "pk_Nazwisko", pracownik.Nazwisko ?? "" }, { "pk_Podstaw", pracownik.Podstawowy } });
            }
            this.pracownicy.Nowi.Clear();

            foreach (int usunieta in this.cechy.Usuniete)
                Sql.Wykonaj(c, "DELETE FROM kh_CechaKh WHERE ck_IdKhnt = @p0 AND ck_IdCecha = @p1", this.id, usunieta);
            this.cechy.Usuniete.Clear();
            foreach (Cecha cecha in this.cechy.Obecne.Where(x => !x.Zapisana))
            {
                Sql.Wykonaj(c, "INSERT INTO kh_CechaKh (ck_IdKhnt, ck_IdCecha) VALUES (@p0, @p1)", this.id, cecha.IdCechy);
                cecha.Zapisana = true;
            }

            object[] opis = Sql.Wiersze(c, "SELECT kh_Symbol, adr_Nazwa, adr_NIP FROM kh__Kontrahent INNER JOIN adr__Ewid ON adr_Id = @p1 WHERE kh_Id = @p0", this.id, this.adresId)[0];
            Sql.Wykonaj(c, "DELETE FROM xkh_Ewid WHERE khx_IdSource = @p0", this.id);
            IEnumerable<string> slowa = new[] { opis[0] as string, opis[2] as string }.Concat((opis[1] as string ?? "").Split(' '));
            foreach (string slowo in slowa.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct())
                Sql.Wykonaj(c, "INSERT INTO xkh_Ewid (khx_IdSource, khx_Entry) VALUES (@p0, @p1)", this.id, slowo.Length > 50 ? slowo.Substring(0, 50) : slowo);
        }

        public void Zamknij()
        {
            this.zamkniety = true;
        }
    }

    internal sealed class Telefony : KhTelefony
    {
        internal readonly List<Telefon> Obecne = new List<Telefon>();
        internal readonly List<int> Usuniete = new List<int>();

        public int Liczba { get { return this.Obecne.Count; } }

        public object get_Element(int indeks)
        {
            if (indeks < 1 || indeks > this.Obecne.Count)
                throw new COMException("Brak elementu " + indeks + ".", Hresult.EInvalidArg);
            return this.Obecne[indeks - 1];
        }

        public object Dodaj(string numer)
        {
            Telefon telefon = new Telefon(this, 0);
            telefon.Numer = numer;
            this.Obecne.Add(telefon);
            return telefon;
        }
    }

    /// <summary>A tel__Ewid row; Kolumny holds the values set since it was loaded or added.</summary>
    internal sealed class Telefon : KhTelefon
    {
        private readonly Telefony lista;
        internal readonly Dictionary<string, object> Kolumny = new Dictionary<string, object>();
        internal int Id;

        internal Telefon(Telefony lista, int id)
        {
            this.lista = lista;
            this.Id = id;
        }

        public string Nazwa { set { this.Kolumny["tel_Nazwa"] = value ?? ""; } }
        public string Numer { set { this.Kolumny["tel_Numer"] = value ?? ""; } }
        public bool Rodzaj { set { this.Kolumny["tel_Faks"] = value; } }
        public TelefonTypEnum Typ { set { this.Kolumny["tel_Rodzaj"] = (int)value; } }
        public bool Podstawowy { set { this.Kolumny["tel_Podstawowy"] = value; } }

        public void Usun()
        {
            if (this.lista.Obecne.Remove(this) && this.Id != 0)
                this.lista.Usuniete.Add(this.Id);
        }
    }

    internal sealed class Pracownicy : KhPracownicy
    {
        internal readonly List<Pracownik> Nowi = new List<Pracownik>();

        public object Dodaj(string nazwisko)
        {
            Pracownik pracownik = new Pracownik { Nazwisko = nazwisko };
            this.Nowi.Add(pracownik);
            return pracownik;
        }
    }

    internal sealed class Pracownik : KhPracownik
    {
        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        public bool Podstawowy { get; set; }
    }

    internal sealed class Cechy : KhCechy
    {
        internal readonly List<Cecha> Obecne = new List<Cecha>();
        internal readonly List<int> Usuniete = new List<int>();

        public int Liczba { get { return this.Obecne.Count; } }

        public object Dodaj(int idCechy)
        {
            Cecha cecha = this.Obecne.FirstOrDefault(c => c.IdCechy == idCechy);
            if (cecha == null)
                this.Obecne.Add(cecha = new Cecha(this, idCechy, false));
            return cecha;
        }

        /// <summary>Walks a copy, so Usun may be called while enumerating.</summary>
        public IEnumerator GetEnumerator()
        {
            return this.Obecne.ToArray().GetEnumerator();
        }
    }

    /// <summary>A kh_CechaKh row; Zapisana tells whether it is in the database already.</summary>
    internal sealed class Cecha : KhCecha
    {
        private readonly Cechy lista;
        internal readonly int IdCechy;
        internal bool Zapisana;

        internal Cecha(Cechy lista, int idCechy, bool zapisana)
        {
            this.lista = lista;
            this.IdCechy = idCechy;
            this.Zapisana = zapisana;
        }

        public void Usun()
        {
            if (this.lista.Obecne.Remove(this) && this.Zapisana)
                this.lista.Usuniete.Add(this.IdCechy);
        }
    }

    /// <summary>The HRESULTs the stand-ins of this assembly report.</summary>
    internal static class Hresult
    {
        public const int EFail = unchecked((int)0x80004005);
        public const int EInvalidArg = unchecked((int)0x80070057);
    }

    /// <summary>Parameterized SQL: values go in as @p0, @p1, ...</summary>
    internal static class Sql
    {
        internal static SqlCommand Polecenie(SqlConnection c, string sql, object[] wartosci)
        {
            SqlCommand polecenie = new SqlCommand(sql, c);
            for (int i = 0; i < wartosci.Length; i++)
                polecenie.Parameters.AddWithValue("@p" + i, wartosci[i]);
            return polecenie;
        }

        internal static List<object[]> Wiersze(SqlConnection c, string sql, params object[] wartosci)
        {
            List<object[]> wynik = new List<object[]>();
            using (SqlCommand polecenie = Polecenie(c, sql, wartosci))
            using (SqlDataReader czytnik = polecenie.ExecuteReader())
                while (czytnik.Read())
                {
                    object[] wiersz = new object[czytnik.FieldCount];
                    czytnik.GetValues(wiersz);
                    wynik.Add(wiersz);
                }
            return wynik;
        }

        internal static int Wykonaj(SqlConnection c, string sql, params object[] wartosci)
        {
            using (SqlCommand polecenie = Polecenie(c, sql, wartosci))
                return polecenie.ExecuteNonQuery();
        }

        internal static int Liczba(SqlConnection c, string sql, params object[] wartosci)
        {
            using (SqlCommand polecenie = Polecenie(c, sql, wartosci))
                return Convert.ToInt32(polecenie.ExecuteScalar());
        }

        /// <summary>A null column value is written as the literal NULL, so it takes the column's type.</summary>
        internal static void Wstaw(SqlConnection c, string tabela, IDictionary<string, object> kolumny)
        {
            List<object> wartosci = new List<object>();
            string lista = string.Join(", ", kolumny.Keys);
            string wiersz = string.Join(", ", kolumny.Values.Select(w => Parametr(wartosci, w)));
            Wykonaj(c, "INSERT INTO " + tabela + " (" + lista + ") VALUES (" + wiersz + ")", wartosci.ToArray());
        }

        internal static void Zmien(SqlConnection c, string tabela, IDictionary<string, object> kolumny, string kolumnaId, int id)
        {
            if (kolumny.Count == 0)
                return;
            List<object> wartosci = new List<object>();
            string zmiany = string.Join(", ", kolumny.Select(k => k.Key + " = " + Parametr(wartosci, k.Value)));
            Wykonaj(c, "UPDATE " + tabela + " SET " + zmiany + " WHERE " + kolumnaId + " = " + Parametr(wartosci, id), wartosci.ToArray());
        }

        private static string Parametr(List<object> wartosci, object wartosc)
        {
            if (wartosc == null)
                return "NULL";
            wartosci.Add(wartosc);
            return "@p" + (wartosci.Count - 1);
        }
    }
}
