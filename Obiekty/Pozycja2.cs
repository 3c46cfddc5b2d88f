/*
 * A minimal line holding a Towar2, a quantity and a single price; it has no net/gross split, VAT
 * or discount, and derives no value from another.
 */
namespace Obiekty
{
    public class Pozycja2
    {
        #region Properties

        public Towar2 Towar
        {
            get { return towar; }
            set { towar = value; }
        }

        public decimal Ilosc
        {
            get { return ilosc; }
            set { ilosc = value; }
        }

        public decimal Cena
        {
            get { return cena; }
            set { cena = value; }
        }

        #endregion

        #region Fields

        //towar
        private Towar2 towar;
        private decimal ilosc;
        private decimal cena;

        #endregion

        #region Constructors

        public Pozycja2()
        {
        }

        #endregion
    }
}
