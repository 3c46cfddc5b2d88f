/*
 * Holds one document line: quantity, discount, net and gross price before discount, VAT data and
 * copies of the product's text fields. A line is built around a Towar; getCena reads a price level
 * from it, and PreparePozycja then copies the product fields into the line and detaches the Towar,
 * so price lookups must happen before that call. Both the constructor and PreparePozycja set VAT
 * id 5 for packaging products (Opakowanie), whatever VAT id is given.
 */
namespace Obiekty
{
    public class Pozycja
    {
        #region Fields

        //towar
        private Towar towar;

        //pozycja
        private decimal ilosc;
        private decimal rabat;
        private decimal cenaNettoPrzedRabatem;
        private decimal cenaBruttoPrzedRabatem;

        private string jm;

        private int towarId;
        private string twNazwa;
        private string twOpis;
        private decimal vatProcent;
        private string twSymbol;
        private int vatId;
        private string vatNazwa;
        private string twPkwiu;
        private int twRodzaj;
        /// <summary>
        /// tymczasoweId is null until UstawTymczasoweId sets it and is reached only through the two
        /// methods, not a property.
        /// </summary>
        private int? tymczasoweId = null;

        #endregion

        #region Properties

        public Towar Towar
        {
            get { return towar; }
            set { towar = value; }
        }

        public string VATNazwa
        {
            get { return vatNazwa; }
            set { vatNazwa = value; }
        }

        public int? ZwrocTymczasoweId()
        {
            return tymczasoweId;
        }

        public void UstawTymczasoweId(int? id)
        {
            tymczasoweId = id;
        }

        public string TwPkwiu
        {
            get { return twPkwiu; }
            set { twPkwiu = value; }
        }

        public string TwSymbol
        {
            get { return twSymbol; }
            set { twSymbol = value; }
        }

        public decimal VatProcent
        {
            get { return vatProcent; }
            set { vatProcent = value; }
        }

        public string TwOpis
        {
            get { return twOpis; }
            set { twOpis = value; }
        }

        public string TwNazwa
        {
            get { return twNazwa; }
            set { twNazwa = value; }
        }

        public string Jm
        {
            get { return jm; }
            set { jm = value; }
        }

        public decimal Ilosc
        {
            get { return ilosc; }
            set { ilosc = value; }
        }

        public decimal Rabat
        {
            get { return rabat; }
            set { rabat = value; }
        }

        public int TowarId
        {
            get { return towarId; }
            set { towarId = value; }
        }

        public int TwRodzaj
        {
            get { return twRodzaj; }
            set { twRodzaj = value; }
        }

        public int VatId
        {
            get { return vatId; }
            set { vatId = value; }
        }

        public decimal CenaNettoPrzedRabatem
        {
            get { return cenaNettoPrzedRabatem; }
            set { cenaNettoPrzedRabatem = value; }
        }


        public decimal CenaBruttoPrzedRabatem
        {
            get { return cenaBruttoPrzedRabatem; }
            set { cenaBruttoPrzedRabatem = value; }
        }

        #endregion

        #region Constructors

        public Pozycja()
        {
        }

        /// <summary>
        /// towar must be non-null, since towar.id is read at once. Packaging lines replace
        /// procentVAT and vatId with 0 and 5; all other kinds use the given values. Name,
        /// description, unit and symbol stay unset until PreparePozycja.
        /// </summary>
        public Pozycja(Towar towar, decimal rabat, decimal ilosc, decimal procentVAT, decimal cenaNettoPrzedRabatem,
                       decimal cenaBruttoPrzedRabatem, int vatId, string pkwiu, int twRodzaj)
        {
            this.towar = towar;
            this.rabat = rabat;
            this.ilosc = ilosc;
            towarId = towar.id;
            this.twRodzaj = twRodzaj;
            if (twRodzaj == (int) Towar.RodzajeEnum.Opakowanie)
            {
                vatProcent = 0;
                this.vatId = 5; //vat zwolniony
            }
            else
            {
                vatProcent = procentVAT;
                this.vatId = vatId;
            }
            this.cenaNettoPrzedRabatem = cenaNettoPrzedRabatem;
            this.cenaBruttoPrzedRabatem = cenaBruttoPrzedRabatem;
            twPkwiu = pkwiu;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the raw brutto or netto stored under poziomCeny in towar.Ceny, with no unit
        /// conversion or rounding, unlike Towar.GetCena. Once PreparePozycja has set towar to null
        /// this throws, and a missing level fails on the cast or field access rather than with
        /// ArgumentException.
        /// </summary>
        public decimal getCena(bool zVat, int poziomCeny)
        {
            if (zVat)
                return ((Cena) towar.Ceny[poziomCeny]).brutto;
            else
                return ((Cena) towar.Ceny[poziomCeny]).netto;
        }

        /// <summary>
        /// funkcja przepisuje dane towaru do pozycji, odlacza towar i go zwraca
        /// </summary>
        /// <param name="poziomCeny"></param>
        /// <returns></returns>
        public Towar PreparePozycja(int poziomCeny)
        {
            towarId = towar.id;
            twNazwa = towar.Nazwa;
            twOpis = towar.Opis;
            jm = towar.Jednostka;
            twSymbol = towar.Symbol;
            twPkwiu = towar.PKWiU;
            twRodzaj = towar.Rodzaj;
            // Unlike the constructor, this leaves vatProcent unchanged; only vatId is set, to 5
            // for packaging and otherwise from SprzedazVatId.
            if (twRodzaj == (int) Towar.RodzajeEnum.Opakowanie)
                vatId = 5;
            else
                vatId = towar.SprzedazVatId;

            Towar odlaczonyTowar = towar;

            // Clearing the reference detaches the Towar from the line; the caller gets the same
            // instance back, and getCena can no longer be used on this line.
            towar = null;

            return odlaczonyTowar;
        }

        #endregion
    }
}
