/*
 * Models a document as mostly plain get/set state: header text, buyer details, dates, payment
 * amounts, a list of positions and a list of custom fields. The stored pair
 * TypDokumentu/PodtypDokumentu is what defines the document kind: GetDokEnum decodes it into
 * DokumentEnum, SetDokTyp encodes it, and the long-name, short-name and mnemonic methods all read
 * the kind through GetDokEnum. GenerujNumer builds Symbol from that kind plus a Numeracja.
 * PrepareDokument and RecoverDocument work as a pair: the first stores the Towar returned by each
 * position's PreparePozycja in a side list, and the second writes them back by index. They must
 * run in that order, with Pozycje left unchanged between them.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Obiekty
{
    public class Dokument
    {

        #region Properties
        private string rozszerzenie;
        private string guid;
        /// <summary>
        /// Unlike the other fields, this one is public and has no property wrapper.
        /// </summary>
        public int magazynId;
        private string fSRSZKWZOdebralPZWystawil;
        private int kategoriaId;
        private bool liczonyOdCenNetto;
        private string miejsceWystawienia;
        private string numerOryginalu;
        private decimal platnoscGotowkaKwota;
        private decimal platnoscKredytKwota;
        private string podtytul;
        private int poziomCenyId;
        /// <summary>
        /// The constructor does not create this list, so it stays null until Pozycje is assigned.
        /// PrepareDokument, RecoverDocument and SaOpakowania read its Count and cast its elements
        /// to Pozycja, so they need it set first.
        /// </summary>
        private ArrayList pozycje;
        private int statusDokumentu;

        private string symbol;
        private int typDokumentu;
        private int podtypDokumentu;
        private string tytul;
        private string uwagi;

        /// <summary>
        /// Starts at -1, the same value GenerujNumer writes when it is given no Numeracja. Dok_Id,
        /// KontrahentId, OdbiorcaId and Realizowany also start at -1 rather than 0.
        /// </summary>
        private int numer = -1;
        private int dok_Id = -1;
        /// <summary>
        /// DateTime.Today is evaluated when the object is constructed, so these dates hold that day
        /// at midnight until they are set.
        /// </summary>
        DateTime dataWystawienia = DateTime.Today;
        DateTime dataSprzedazy = DateTime.Today;
        private int kontrahentId = -1;
        private string symbolKh;
        private string nazwaPelnaKontrahenta;
        private string adresKontrahenta;
        private string kodMiejscowosciKontrahenta;
        private string miastoKontrahenta;
        private string nip;
        private string email;
      
        DateTime platnoscKredytTerminRealizacji = DateTime.Today;
        private int odbiorcaId = -1;
        private long timestamp;
        private decimal pozostaloDoZaplaty;
        /// <summary>
        /// Independent of odbiorcaId: UstawOdbiorce does not change OdbiorcaId, and setting
        /// OdbiorcaId does not change this reference.
        /// </summary>
        private Kontrahent odbiorca;
        /// <summary>
        /// Null until UstawJakoTymczasowydla is called. Nothing in this class sets it back to null.
        /// </summary>
        private int? tymczasowyDla;
        private string skrot;
        private ArrayList polaWlasne;
        private int definiowalnyId = 0;
        private FlagaWlasna flagaWlasna;
        private string pesel;
        private int realizowany = -1;
        private decimal wartoscNetto;
        private decimal wartoscBrutto;
        #endregion
        /// <summary>
        /// Side list that PrepareDokument fills and RecoverDocument empties. Index i holds the
        /// Towar saved for Pozycje[i]. It is null before the first PrepareDokument call.
        /// </summary>
        List<Towar> towary;

        #region Interface
        public decimal WartoscNetto
        {
            get { return wartoscNetto; }
            set { wartoscNetto = value; }
        }
        public decimal WartoscBrutto
        {
            get { return wartoscBrutto; }
            set { wartoscBrutto = value; }
        }
        public int Realizowany
        {
            get { return realizowany; }
            set { realizowany = value; }
        }
        public FlagaWlasna FlagaWlasna
        {
            get { return flagaWlasna; }
            set { flagaWlasna = value; }
        }
        public ArrayList PolaWlasne
        {
            get { return polaWlasne; }
            set { polaWlasne = value; }
        }
        public void UstawJakoTymczasowydla(int id)
        {
            tymczasowyDla = id;
        }
        public int? JestTymczasowyDla()
        {
            return tymczasowyDla;
        }
        public void UstawOdbiorce(Kontrahent kontrahent)
        {
            odbiorca = kontrahent;
        }
        public Kontrahent ZwrocOdbiorce()
        {
            return odbiorca;
        }
        public string Skrot
        {
            get { return skrot; }
            set { skrot = value; }
        }
        public int Numer
        {
            get { return numer; }
            set { numer = value; }
        }
        public string Rozszerzenie
        {
            get { return rozszerzenie; }
            set { rozszerzenie = value; }
        }
        public int OdbiorcaId
        {
            get { return odbiorcaId; }
            set { odbiorcaId = value; }
        }
        public long Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }
        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        public string SymbolKh
        {
            get { return symbolKh; }
            set { symbolKh = value; }
        }
        public string NIP
        {
            get { return nip; }
            set { nip = value; }
        }
        public string PESEL
        {
            get { return pesel; }
            set { pesel = value; }
        }
        public string AdresKontrahenta
        {
            get { return adresKontrahenta; }
            set { adresKontrahenta = value; }
        }
        public string KodMiejscowosciKontrahenta
        {
            get { return kodMiejscowosciKontrahenta; }
            set { kodMiejscowosciKontrahenta = value; }
        }
        public string MiastoKontrahenta
        {
            get { return miastoKontrahenta; }
            set { miastoKontrahenta = value; }
        }
        public string NazwaPelnaKontrahenta
        {
            get { return nazwaPelnaKontrahenta; }
            set { nazwaPelnaKontrahenta = value; }
        }
        public DateTime DataWystawienia
        {
            get { return dataWystawienia; }
            set { dataWystawienia = value; }
        }
        public DateTime DataSprzedazy
        {
            get { return dataSprzedazy; }
            set { dataSprzedazy = value; }
        }
        public string FSRSZKWZOdebralPZWystawil
        {
            get { return fSRSZKWZOdebralPZWystawil; }
            set { fSRSZKWZOdebralPZWystawil = value; }
        }
        public int KategoriaId
        {
            get { return kategoriaId; }
            set { kategoriaId = value; }
        }
        public int KontrahentId
        {
            get { return kontrahentId; }
            set { kontrahentId = value; }
        }
        public bool LiczonyOdCenNetto
        {
            get { return liczonyOdCenNetto; }
            set { liczonyOdCenNetto = value; }
        }
        public string MiejsceWystawienia
        {
            get { return miejsceWystawienia; }
            set { miejsceWystawienia = value; }
        }
        public int Dok_Id
        {
            get { return dok_Id; }
            set { dok_Id = value; }
        }
        public string NumerOryginalu
        {
            get { return numerOryginalu; }
            set { numerOryginalu = value; }
        }
        public decimal PozostaloDoZaplaty
        {
            get { return pozostaloDoZaplaty; }
            set { pozostaloDoZaplaty = value; }
        }
        public decimal PlatnoscKredytKwota
        {
            get { return platnoscKredytKwota; }
            set { platnoscKredytKwota = value; }
        }
        public decimal PlatnoscGotowkaKwota
        {
            get { return platnoscGotowkaKwota; }
            set { platnoscGotowkaKwota = value; }
        }
        public DateTime PlatnoscKredytTerminRealizacji
        {
            get { return platnoscKredytTerminRealizacji; }
            set { platnoscKredytTerminRealizacji = value; }
        }
        public string Podtytul
        {
            get { return podtytul; }
            set { podtytul = value; }
        }
        public int PoziomCenyId
        {
            get { return poziomCenyId; }
            set { poziomCenyId = value; }
        }
        public ArrayList Pozycje
        {
            get { return pozycje; }
            set { pozycje = value; }
        }
        public int StatusDokumentu
        {
            get { return statusDokumentu; }
            set { statusDokumentu = value; }
        }
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }
        public int TypDokumentu
        {
            get { return typDokumentu; }
            set { typDokumentu = value; }
        }
        public int PodtypDokumentu
        {
            get { return podtypDokumentu; }
            set { podtypDokumentu = value; }
        }
        public string Tytul
        {
            get { return tytul; }
            set { tytul = value; }
        }
        public string Uwagi
        {
            get { return uwagi; }
            set { uwagi = value; }
        }
        public int DefiniowalnyId
        {
            get { return definiowalnyId; }
            set { definiowalnyId = value; }
        }

        #endregion

        /// <summary>
        /// Replaces towary with a new list on every call and passes the document's PoziomCenyId to
        /// each position. A second call without a RecoverDocument in between discards the Towar
        /// objects saved by the first call.
        /// </summary>
        public void PrepareDokument()
        {
            towary = new List<Towar>();
            for (int i=0; i<this.Pozycje.Count; i++)
                towary.Add(((Pozycja)this.Pozycje[i]).PreparePozycja(this.PoziomCenyId));
        }
        /// <summary>
        /// Writes towary[i] into Pozycje[i].Towar. This needs a prior PrepareDokument, otherwise
        /// towary is null. If Pozycje has gained entries since then, indexing towary throws
        /// ArgumentOutOfRangeException. If entries were reordered, Towar objects go back to the
        /// wrong positions.
        /// </summary>
        public void RecoverDocument()
        {
            for (int i = 0; i < this.Pozycje.Count; i++)
                ((Pozycja)this.Pozycje[i]).Towar = towary[i];
            // Emptying the list means that a second RecoverDocument call throws on the first
            // index, unless Pozycje is empty.
            towary.Clear();
        }

        public Dokument()
        {
            // Only the custom-field list is created here. Pozycje remains null.
            polaWlasne = new ArrayList();
        }

        #region Statuses

        /// <summary>
        /// Matches exactly, case-sensitively, one of five names, including "Wywołany" written with
        /// ł. Any other text, null included, falls through to a plain Exception.
        /// </summary>
        public static int String2Status(string nazwa)
        {
            switch (nazwa)
            {
                case "Wycofany": return (int)StatusDokumentuEnum.Wycofany;
                case "Wywołany": return (int)StatusDokumentuEnum.Wywolany;
                case "Bez rezerwacji": return (int)StatusDokumentuEnum.BezRezerwacji;
                case "Zarezerwowany": return (int)StatusDokumentuEnum.Zarezerwowany;
                case "Zrealizowany":  return (int)StatusDokumentuEnum.Zrealizowany;
            }
            throw new Exception("String2Status - wrong status name");
        }
        /// <summary>
        /// This is the inverse of String2Status: for each of the five names,
        /// Status2String(String2Status(name)) returns that same name. Codes outside the enum throw.
        /// </summary>
        public static string Status2String(int status)
        {
            switch (status)
            {
                case (int)StatusDokumentuEnum.BezRezerwacji: return "Bez rezerwacji";
                case (int)StatusDokumentuEnum.Wycofany: return "Wycofany";
                case (int)StatusDokumentuEnum.Wywolany: return "Wywołany";
                case (int)StatusDokumentuEnum.Zarezerwowany: return "Zarezerwowany";
                case (int)StatusDokumentuEnum.Zrealizowany: return "Zrealizowany";
                default:
                    throw new Exception("Status2String - wrong status");
            }
        }
        #endregion

        #region Trasformation
        /// <summary>
        /// Covers twelve kinds, including the FSz and ZKzal variants. KP and Undefined reach the
        /// default and throw, although GetDokEnum already throws for type codes 17 and -1.
        /// </summary>
        public string TypDokumentuToString()
        {
            switch (this.GetDokEnum())
            {
                case DokumentEnum.FS: return "Faktura sprzedaży";
                case DokumentEnum.PZ: return "Przyjęcie zewnętrzne";
                case DokumentEnum.RS: return "Rachunek sprzedaży";
                case DokumentEnum.WZ: return "Wydanie zewnętrzne";
                case DokumentEnum.ZK: return "Zamówienie od klienta";
                case DokumentEnum.PA: return "Paragon";
                case DokumentEnum.PAi: return "Paragon imienny";
                case DokumentEnum.FSz : return "Faktura zbiorcza";
                case DokumentEnum.FSzal: return "Faktura zal.";
                case DokumentEnum.FSzc: return "Faktura zal. cz.";
                case DokumentEnum.FSzk: return "Faktura zal. k.";
                case DokumentEnum.ZKzal: return "Zamówienie zal.";

                default:
                    throw new Exception("TypDokumentuToString");
            }
        }
        /// <summary>
        /// Handles only the seven base kinds. FSz, FSzal, FSzc, FSzk and ZKzal throw here, even
        /// though TypDokumentuToString accepts them.
        /// </summary>
        public string TypDokumentuToShortString()
        {
            switch (this.GetDokEnum())
            {
                case DokumentEnum.FS: return "FS";
                case DokumentEnum.PZ: return "PZ";
                case DokumentEnum.RS: return "RS";
                case DokumentEnum.WZ: return "WZ";
                case DokumentEnum.ZK: return "ZK";
                case DokumentEnum.PA: return "PA";
                case DokumentEnum.PAi: return "PAi";
                default:
                    throw new Exception("TypDokumentuToString");
            }
        }

        /// <summary>
        /// A non-empty skrot overrides the kind; for example, skrot "FV" returns "FV". With skrot
        /// empty and type 21, subtype 2, the result is "PA", because PAi shares PA's mnemonic.
        /// </summary>
        public string TypDokumentuToMnemonik()
        {
            if (string.IsNullOrEmpty(this.skrot))
            {
                switch (this.GetDokEnum())
                {
                    case DokumentEnum.FS: return "FS";
                    case DokumentEnum.PZ: return "PZ";
                    case DokumentEnum.RS: return "RS";
                    case DokumentEnum.WZ: return "WZ";
                    case DokumentEnum.ZK: return "ZK";
                    case DokumentEnum.PA: return "PA";
                    case DokumentEnum.PAi: return "PA";
                    default:
                        throw new Exception("TypDokumentuToString");
                }
            }
            else
                return this.skrot;
        }

        /// <summary>
        /// Example: PAi gives type 21 and subtype 2. Only FS, PZ, RS, WZ, ZK, PA and PAi come back
        /// unchanged through GetDokEnum. FSz and the other FS variants get type -1 from GetTyp, and
        /// GetDokEnum then throws; KP gets 17, which GetDokEnum also rejects.
        /// </summary>
        public void SetDokTyp(DokumentEnum dokEnum)
        {
            typDokumentu = GetTyp(dokEnum);
            podtypDokumentu = GetPodtyp(dokEnum);
        }
        /// <summary>
        /// The subtype matters only for types 2, 16 and 21. Types 10, 4 and 11 ignore it. Types 17
        /// and -1 throw here, unlike in the static GetDokEnum(int, int).
        /// </summary>
        public DokumentEnum GetDokEnum()
        {
            int typ = typDokumentu;

            // Example: type 2 with subtype 3 decodes to FSzal. Subtype 1 under type 2 throws.
            if (typ == 2)
            {
                switch (podtypDokumentu)
                {
                    case 0: return DokumentEnum.FS;
                    case 2: return DokumentEnum.FSz;
                    case 3: return DokumentEnum.FSzal;
                    case 4: return DokumentEnum.FSzc;
                    case 5: return DokumentEnum.FSzk;
                    default:
                        throw new Exception("TypDokumentuToString");
                }
            }
            if (typ == 10)
                return DokumentEnum.PZ;
            if (typ == 4)
                return DokumentEnum.RS;
            if (typ == 11)
                return DokumentEnum.WZ;
            if (typ == 16)
            {
                switch (podtypDokumentu)
                {
                    case 0: return DokumentEnum.ZK;
                    case 1: return DokumentEnum.ZKzal;
                    default:
                        throw new Exception("TypDokumentuToString");
                }
            }
            if (typ == 21)
            {
                switch (podtypDokumentu)
                {
                    case 0: return DokumentEnum.PA;
                    case 2: return DokumentEnum.PAi;
                    default:
                        throw new Exception("TypDokumentuToString");
                }
            }

            throw new Exception("TypDokumentuToString");
        }
        /// <summary>
        /// Returns true at the first position whose TwRodzaj equals the Opakowanie code, and false
        /// for an empty list. Pozycje must be assigned beforehand.
        /// </summary>
        public bool SaOpakowania()
        {
            if (pozycje.Count == 0) return false;

            foreach (Pozycja pozycja in pozycje)
            {
                if (pozycja.TwRodzaj == (int) Towar.RodzajeEnum.Opakowanie) return true;
            }
            return false;
        }

        /// <summary>
        /// Only PAi gets a non-zero subtype. Every other kind gets 0, including the FS variants
        /// that GetDokEnum decodes from subtypes 2 to 5.
        /// </summary>
        public static int GetPodtyp(DokumentEnum dokEnum)
        {
            switch (dokEnum)
            {
                case (DokumentEnum.PAi): return 2;
            }

            return 0;
        }
        /// <summary>
        /// PA and PAi share type 21 and are told apart only by GetPodtyp. Undefined and every kind
        /// not listed return -1.
        /// </summary>
        public static int GetTyp(DokumentEnum dokEnum)
        {
            switch (dokEnum)
            {
                case DokumentEnum.FS : return 2;
                case DokumentEnum.KP: return 17;
                case DokumentEnum.PA: 
                case DokumentEnum.PAi: return 21;
                case DokumentEnum.PZ: return 10;
                case DokumentEnum.RS: return 4;
                case DokumentEnum.WZ: return 11;
                case DokumentEnum.ZK: return 16;
                case DokumentEnum.Undefined: return -1;
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Reads the subtype only for type 21, so type 2 always gives FS and type 16 always gives
        /// ZK, whatever the subtype. Unlike the instance GetDokEnum, it maps -1 to Undefined and 17
        /// to KP.
        /// </summary>
        public static DokumentEnum GetDokEnum(int typ, int podtyp)
        {
            switch (typ)
            {
                case -1: return DokumentEnum.Undefined;
                case 2: return DokumentEnum.FS;
                case 4: return DokumentEnum.RS;
                case 10: return DokumentEnum.PZ;
                case 11: return DokumentEnum.WZ;
                case 16: return DokumentEnum.ZK;
                case 17: return DokumentEnum.KP;
                case 21:
                    {
                        if (podtyp == 0) return DokumentEnum.PA;
                        else if (podtyp == 2) return DokumentEnum.PAi;                        
                        throw new Exception("TypDokumentuToString");
                    }
                default:
                    throw new Exception("TypDokumentuToString"); 
            }
        }
        /// <summary>
        /// Static overload limited to seven kinds. GenerujNumer calls it when it has no Numeracja,
        /// so a document of any other kind throws there.
        /// </summary>
        public static string TypDokumentuToString(DokumentEnum dokEnum)
        {
            switch (dokEnum)
            {
                case DokumentEnum.FS: return "Faktura sprzedaży";
                case DokumentEnum.PZ: return "Przyjęcie zewnętrzne";
                case DokumentEnum.RS: return "Rachunek sprzedaży";
                case DokumentEnum.WZ: return "Wydanie zewnętrzne";
                case DokumentEnum.ZK: return "Zamówienie od klienta";
                case DokumentEnum.PA: return "Paragon";
                case DokumentEnum.PAi: return "Paragon imienny";
                default:
                    throw new Exception("TypDokumentuToString");
            }
        }
        #endregion

        #region order number generator
        /// <summary>
        /// Sets numer and symbol, and sets rozszerzenie only when a Numeracja is given.
        /// </summary>
        public void GenerujNumer(Numeracja nr)
        {
            // Without numbering, Symbol gets the long kind name, for example "Faktura sprzedaży",
            // and numer goes back to -1. rozszerzenie keeps whatever value it already had.
            if (nr == null)
            {
                this.symbol = TypDokumentuToString(this.GetDokEnum());
                this.numer = -1;
            }
            else
            {
                this.numer = nr.Numer;
                this.rozszerzenie = nr.Rozszerzenie;
                // Builds the mnemonic, a space, the number, then optional "/extension",
                // "/warehouse part", "/MM" and "/year" parts. Example: FS, number 15, extension
                // "A", LamPrzezMagazyn "M1", month 3 flag on, year flag off gives "FS 15/A/M1/03".
                // Month and year come from today's date, not from DataWystawienia.
                this.symbol = string.Format("{0} {1}{2}{3}{4}{5}",
                    this.TypDokumentuToMnemonik(),
                    this.numer,
                    string.IsNullOrEmpty(nr.Rozszerzenie)
                    ? string.Empty : '/' + nr.Rozszerzenie,
                    string.IsNullOrEmpty(nr.LamPrzezMagazyn)
                    ? string.Empty : '/' + nr.LamPrzezMagazyn,
                    nr.LamPrzezMiesiac
                    ? '/' + DateTime.Today.Month.ToString("D2")
                    : string.Empty,
                    nr.LamPrzezRok
                    ? '/' + DateTime.Today.Year.ToString()
                    : string.Empty
                    );
            }
        }
        #endregion
        
    }
}
