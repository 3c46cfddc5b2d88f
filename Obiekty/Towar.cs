/*
 * Holds one product: identity, text fields, a unit conversion factor, stock quantities, a
 * Hashtable of price levels, a VAT id, barcodes and sync timestamps. GetCena turns a stored price
 * level into a net or gross price for the product's unit by multiplying by JednostkaPrzelicznik
 * and rounding to two decimals, and upToDate compares the stored timestamp with a given one.
 * RodzajeEnum gives the product kinds that Pozycja checks when it sets VAT for packaging.
 */
using System;
using System.Collections;

namespace Obiekty
{
    public class Towar
    {
        #region Fields

        /// <summary>
        /// id is a public field; Pozycja reads it directly as towar.id.
        /// </summary>
        public int id;

        private string symbol;
        private string nazwa;
        private int rodzaj;
        private string opis;
        private string jednostka;
        /// <summary>
        /// jednostkaPrzelicznik defaults to 0, so GetCena returns 0 until it is set.
        /// </summary>
        private decimal jednostkaPrzelicznik;
        private int grupa;
        private int rabatDomyslny;
        private decimal iloscDostepna;
        private decimal iloscZarezerwowana;

        /// <summary>
        /// GetCena and Pozycja.getCena look ceny up with boxed int keys and cast each value to
        /// Cena, so entries stored under another key type are not found.
        /// </summary>
        private Hashtable ceny;
        private int sprzedazVatId;
        private ArrayList cechy;
        private int asortymentPowiazany;
        private string uwagi;
        /// <summary>
        /// Two timestamps are kept, but upToDate checks only UpdateTimeStamp, not
        /// UpdateTimeStampStan.
        /// </summary>
        private long updateTimeStamp;
        private long updateTimeStampStan;
        private string kodKreskowy;
        private ArrayList kodyKreskowe;
        private bool zablokowany;
        private string pkwiu;
        private int zdjecieId;
        private bool mobilny;
        private FlagaWlasna flagaWlasna;

        #endregion

        #region Properties

        public FlagaWlasna FlagaWlasna
        {
            get { return flagaWlasna; }
            set { flagaWlasna = value; }
        }

        public bool Mobilny
        {
            get { return mobilny; }
            set { mobilny = value; }
        }

        public int ZdjecieId
        {
            get { return zdjecieId; }
            set { zdjecieId = value; }
        }

        public string PKWiU
        {
            get { return pkwiu; }
            set { pkwiu = value; }
        }

        public bool Zablokowany
        {
            get { return zablokowany; }
            set { zablokowany = value; }
        }

        public decimal JednostkaPrzelicznik
        {
            get { return jednostkaPrzelicznik; }
            set { jednostkaPrzelicznik = value; }
        }

        public string KodKreskowy
        {
            get { return kodKreskowy; }
            set { kodKreskowy = value; }
        }

        public ArrayList KodyKreskowe
        {
            get { return kodyKreskowe; }
            set { kodyKreskowe = value; }
        }

        public long UpdateTimeStamp
        {
            get { return updateTimeStamp; }
            set { updateTimeStamp = value; }
        }

        public long UpdateTimeStampStan
        {
            get { return updateTimeStampStan; }
            set { updateTimeStampStan = value; }
        }

        /// <summary>
        /// Exact equality, so any difference, older or newer, returns false.
        /// </summary>
        public bool upToDate(long serverTimeStamp)
        {
            return (UpdateTimeStamp == serverTimeStamp);
        }

        public int AsortymentPowiazany
        {
            get { return asortymentPowiazany; }
            set { asortymentPowiazany = value; }
        }

        public string Uwagi
        {
            get { return uwagi; }
            set { uwagi = value; }
        }

        public Hashtable Ceny
        {
            get { return ceny; }
            set { ceny = value; }
        }

        public decimal IloscDostepna
        {
            get { return iloscDostepna; }
            set { iloscDostepna = value; }
        }

        public decimal IloscZarezerwowana
        {
            get { return iloscZarezerwowana; }
            set { iloscZarezerwowana = value; }
        }

        public int RabatDomyslny
        {
            get { return rabatDomyslny; }
            set { rabatDomyslny = value; }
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

        public int Rodzaj
        {
            get { return rodzaj; }
            set { rodzaj = value; }
        }

        public string Opis
        {
            get { return opis; }
            set { opis = value; }
        }

        public string Jednostka
        {
            get { return jednostka; }
            set { jednostka = value; }
        }

        public int Grupa
        {
            get { return grupa; }
            set { grupa = value; }
        }

        public int SprzedazVatId
        {
            get { return sprzedazVatId; }
            set { sprzedazVatId = value; }
        }

        public ArrayList Cechy
        {
            get { return cechy; }
            set { cechy = value; }
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// Values are distinct powers of two, but Rodzaj is compared with == against a single
        /// member; Pozycja treats only Rodzaj 4 as Opakowanie, so a combined value such as 5
        /// matches none.
        /// </summary>
        public enum RodzajeEnum
        {
            Towar = 1,
            Usługa = 2,
            Opakowanie = 4,
            Komplet = 8

        } ;

        #endregion

        #region Constructors

        public Towar()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Throws ArgumentException when poziom is not a key of ceny, and a null ceny throws
        /// NullReferenceException first. true selects netto, which is the opposite of the zVat flag
        /// in Pozycja.getCena. The stored price is multiplied by jednostkaPrzelicznik and rounded
        /// by Math.Round to 2 places, with midpoints going to the even digit. Example: netto 2.50
        /// with przelicznik 3 gives 7.50; 1.005 with przelicznik 1 gives 1.00.
        /// </summary>
        public decimal GetCena(bool netto, int poziom)
        {
            decimal cena;
            if (!ceny.ContainsKey(poziom))
                throw new ArgumentException();

            if (netto)
                cena = ((Cena) ceny[poziom]).netto*jednostkaPrzelicznik;
            else
                cena = ((Cena) ceny[poziom]).brutto*jednostkaPrzelicznik;

            return Math.Round(cena, 2);
        }

        #endregion
    } ;
}
