/*
 * Defines two contractor records. Kontrahent is a mutable set of contact, address, tax-id,
 * pricing, credit-limit and balance fields, with GetAdres composing a one-line street address and
 * upToDate comparing its stored timestamp with a given one. Kontrahent2 keeps only Id, Symbol and
 * Nazwa. Neither class validates values; every setter stores what it is given.
 */
namespace Obiekty
{
    using System.Collections;

    public class Kontrahent
    {
        #region Fields

        /// <summary>
        /// id is a public field rather than a property; other classes, such as
        /// KontrahentSyncInfo.ToString, read it directly as kontrahent.id.
        /// </summary>
        public int id;

        /// <summary>
        /// The text fields from symbol to kodPocztowy, plus nip and regon, start as empty strings,
        /// so they are not null unless a caller assigns null; www, email, uwagi, pesel and the
        /// employee name fields start as null.
        /// </summary>
        private string symbol = "";
        private string nazwa = "";
        private string pelnaNazwa = "";
        private string ulica = "";
        private string nrDomu = "";
        private string nrLokalu = "";
        private string miejscowosc = "";
        private string kodPocztowy = "";
        /// <summary>
        /// wojewodztwo and panstwo start at -1 instead of the int default 0, as do the discount,
        /// price-level, contact-kind and group ids below.
        /// </summary>
        private int wojewodztwo = -1;
        private int panstwo = -1;
        /// <summary>
        /// telefony and cechy are untyped ArrayLists left null until assigned; nothing here
        /// restricts what element type they hold.
        /// </summary>
        private ArrayList telefony;
        private string nip = "";
        private string regon = "";
        private int rabatPrzySprzedazyId = -1;
        private int poziomCenPrzySprzedazyId = -1;
        private string www;
        private string email;
        private int rodzajKontaktu = -1;
        private int grupa = -1;
        private bool kredytKupiecki;
        /// <summary>
        /// Credit-limit values are only stored; no method in this class compares the balance fields
        /// against them.
        /// </summary>
        private int kredytMaksLiczbaDokumentow;
        private decimal kredytMaksWartoscDokumentu;
        private decimal kredytMaksWartoscpoznionegoKredytu;
        private decimal kredytMaksWartosc;
        private int kredytMaksLiczbaDniSpoznienia;
        private string uwagi;
        private string pracownikImie;
        private string pracownikNazwisko;
        /// <summary>
        /// nowyPracownik defaults to false and is independent of whether the employee name fields
        /// are set.
        /// </summary>
        private bool nowyPracownik = false;
        private decimal sumaNaleznosci;
        private decimal sumaZobowiazan;
        private decimal splatyNaleznosci;
        private decimal splatyZobowiazan;
        private int liczbaKredytowanychDokumentow;
        private ArrayList cechy;
        private bool zablokowany;
        private int termin;
        private decimal procentGotowka;
        private string pesel;
        /// <summary>
        /// updateTimeStamp is a plain long compared by upToDate; this class never changes it by
        /// itself.
        /// </summary>
        private long updateTimeStamp;

        #endregion

        #region Properties

        public string PESEL
        {
            get { return pesel; }
            set { pesel = value; }
        }

        public bool NowyPracownik
        {
            get { return nowyPracownik; }
            set { nowyPracownik = value; }
        }

        /// <summary>
        /// ProcentGotowka and Termin have no range check; zero or negative values are kept as
        /// given.
        /// </summary>
        public decimal ProcentGotowka
        {
            get { return procentGotowka; }
            set { procentGotowka = value; }
        }

        public int Termin
        {
            get { return termin; }
            set { termin = value; }
        }


        /// <summary>
        /// Builds "ul. " + Ulica + a space + NrDomu, then appends "/" + NrLokalu only when NrLokalu
        /// is non-null and non-empty. Example: Ulica "Polna", NrDomu "5", NrLokalu "3" gives "ul.
        /// Polna 5/3"; with NrLokalu empty it gives "ul. Polna 5". A null Ulica or NrDomu is
        /// formatted as an empty string, and the "ul. " prefix is added even when Ulica is empty.
        /// </summary>
        public string GetAdres()
        {
            return string.Format("ul. {0} {1}{2}", Ulica, NrDomu,
                                 (NrLokalu != null && (NrLokalu.Length > 0)) ? ("/" + NrLokalu) : "");
        }

        public bool Zablokowany
        {
            get { return zablokowany; }
            set { zablokowany = value; }
        }

        public ArrayList Cechy
        {
            get { return cechy; }
            set { cechy = value; }
        }

        public int Grupa
        {
            get { return grupa; }
            set { grupa = value; }
        }

        public string PodstawowyPracownikImie
        {
            get { return pracownikImie; }
            set { pracownikImie = value; }
        }

        public string PodstawowyPracownikNazwisko
        {
            get { return pracownikNazwisko; }
            set { pracownikNazwisko = value; }
        }

        public int RodzajKontaktu
        {
            get { return rodzajKontaktu; }
            set { rodzajKontaktu = value; }
        }

        public long UpdateTimeStamp
        {
            get { return updateTimeStamp; }
            set { updateTimeStamp = value; }
        }


        /// <summary>
        /// Exact equality test: a server timestamp that is either older or newer than
        /// UpdateTimeStamp returns false, so the result tells only whether the two differ, not
        /// which is newer.
        /// </summary>
        public bool upToDate(long serverTimeStamp)
        {
            return (UpdateTimeStamp == serverTimeStamp);
        }

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        public string PelnaNazwa
        {
            get { return pelnaNazwa; }
            set { pelnaNazwa = value; }
        }

        public string Ulica
        {
            get { return ulica; }
            set { ulica = value; }
        }

        public string NrDomu
        {
            get { return nrDomu; }
            set { nrDomu = value; }
        }

        public string NrLokalu
        {
            get { return nrLokalu; }
            set { nrLokalu = value; }
        }

        public string Miejscowosc
        {
            get { return miejscowosc; }
            set { miejscowosc = value; }
        }

        public string KodPocztowy
        {
            get { return kodPocztowy; }
            set { kodPocztowy = value; }
        }

        public int Wojewodztwo
        {
            get { return wojewodztwo; }
            set { wojewodztwo = value; }
        }

        public int Panstwo
        {
            get { return panstwo; }
            set { panstwo = value; }
        }

        public ArrayList Telefony
        {
            get { return telefony; }
            set { telefony = value; }
        }

        public string NIP
        {
            get { return nip; }
            set { nip = value; }
        }

        public string REGON
        {
            get { return regon; }
            set { regon = value; }
        }

        public int RabatPrzySprzedazyId
        {
            get { return rabatPrzySprzedazyId; }
            set { rabatPrzySprzedazyId = value; }
        }

        public int PoziomCenPrzySprzedazyId
        {
            get { return poziomCenPrzySprzedazyId; }
            set { poziomCenPrzySprzedazyId = value; }
        }

        public string WWW
        {
            get { return www; }
            set { www = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public bool KredytKupiecki
        {
            get { return kredytKupiecki; }
            set { kredytKupiecki = value; }
        }

        public int KredytMaksLiczbaDokumentow
        {
            get { return kredytMaksLiczbaDokumentow; }
            set { kredytMaksLiczbaDokumentow = value; }
        }

        public decimal KredytMaksWartoscDokumentu
        {
            get { return kredytMaksWartoscDokumentu; }
            set { kredytMaksWartoscDokumentu = value; }
        }


        /// <summary>
        /// The property name and its backing field are spelled differently (Spoznionego and
        /// poznionego) but read and write the same value.
        /// </summary>
        public decimal KredytMaksWartoscSpoznionegoKredytu
        {
            get { return kredytMaksWartoscpoznionegoKredytu; }
            set { kredytMaksWartoscpoznionegoKredytu = value; }
        }

        public decimal KredytMaksWartosc
        {
            get { return kredytMaksWartosc; }
            set { kredytMaksWartosc = value; }
        }

        public int KredytMaksLiczbaDniSpoznienia
        {
            get { return kredytMaksLiczbaDniSpoznienia; }
            set { kredytMaksLiczbaDniSpoznienia = value; }
        }

        public string Uwagi
        {
            get { return uwagi; }
            set { uwagi = value; }
        }

        public decimal SumaNaleznosci
        {
            get { return sumaNaleznosci; }
            set { sumaNaleznosci = value; }
        }

        public decimal SumaZobowiazan
        {
            get { return sumaZobowiazan; }
            set { sumaZobowiazan = value; }
        }

        public decimal SplatyNaleznosci
        {
            get { return splatyNaleznosci; }
            set { splatyNaleznosci = value; }
        }

        public decimal SplatyZobowiazan
        {
            get { return splatyZobowiazan; }
            set { splatyZobowiazan = value; }
        }

        public int LiczbaKredytowanychDokumentow
        {
            get { return liczbaKredytowanychDokumentow; }
            set { liczbaKredytowanychDokumentow = value; }
        }

        #endregion

        /// <summary>
        /// Sets sumaNaleznosci and liczbaKredytowanychDokumentow to 0, the same values those fields
        /// hold by default; all other fields keep their initializers.
        /// </summary>
        public Kontrahent()
        {
            sumaNaleznosci = 0;
            liczbaKredytowanychDokumentow = 0;
        }
    }


    /// <summary>
    /// Kontrahent2 carries only an id, a symbol and a name; its strings start empty, and it shares
    /// no code or base type with Kontrahent.
    /// </summary>
    public class Kontrahent2
    {
        #region Properties

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        #endregion

        #region Fields

        private int id;
        private string symbol = "";
        private string nazwa = "";

        #endregion
    }
}
