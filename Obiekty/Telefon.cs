/*
 * Holds one phone entry and defines value equality over all five of its fields. The parameterless
 * constructor keeps the defaults: TelefonCzyFaks true, Rodzaj 1, empty strings and Domyslny false.
 */
namespace Obiekty
{
    public class Telefon
    {
        #region Properties
        public bool Domyslny
        {
            get { return domyslny; }
            set { domyslny = value; }
        }

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        public string Numer
        {
            get { return numer; }
            set { numer = value; }
        }

        public byte Rodzaj
        {
            get { return rodzaj; }
            set { rodzaj = value; }
        }

        public bool TelefonCzyFaks
        {
            get { return telefonCzyFaks; }
            set { telefonCzyFaks = value; }
        }
        #endregion
        
        #region Fields
        private bool telefonCzyFaks = true;
        private byte rodzaj = 1;
        private string numer = "";
        private string nazwa = "";
        private bool domyslny = false;
        #endregion
        
        #region Constructors
        public Telefon(bool telefonCzyFaks, byte rodzaj, string numer, string nazwa, bool domyslny)
        {
            this.telefonCzyFaks = telefonCzyFaks;
            this.rodzaj = rodzaj;
            // A null nazwa becomes an empty string, but numer is stored as given, so it can still
            // be null.
            this.nazwa = nazwa==null?"":nazwa;
            this.numer = numer;
            this.domyslny = domyslny;
        }

        public Telefon()
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Only objects of exactly the same runtime type can be equal. A null nazwa on this
        /// instance is first replaced with an empty string, so the call can change this object.
        /// Numer must be non-null here, since Numer.Equals is called on it; the comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) 
                return false;
            Telefon tel = (Telefon)obj;

            if (nazwa == null)
                nazwa = "";

            return ((TelefonCzyFaks == tel.TelefonCzyFaks) && 
                (Rodzaj == tel.Rodzaj) &&
                (Numer.Equals(tel.Numer)) &&
                (Nazwa.Equals(tel.Nazwa))&&
                (Domyslny == tel.Domyslny));
        }
        #endregion
    }
}
