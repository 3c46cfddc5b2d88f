/*
 * Records one goods change for sync: an id, a change number, an int change kind and the goods
 * item, plus an error text in Blad. Values come either from the four-argument constructor or from
 * the settable properties after the empty one. ToString casts the stored int to RodzajZmianyEnum,
 * so a value outside zero to three prints as its bare number.
 */
namespace Obiekty
{
    /// <summary>
    /// Goods counterpart of KontrahentSyncInfo, adding change kind 2, zmianaIlosci.
    /// </summary>
    public class TowarSyncInfo
    {
        #region Nested Types

        /// <summary>
        /// Kept as int in TypZmiany. The values match KontrahentSyncInfo.RodzajZmianyEnum, where 2
        /// is unnamed and koniecZmian is 3 in both.
        /// </summary>
        public enum RodzajZmianyEnum
        {
            nowyLubZmieniony = 0,
            usuniety = 1,
            zmianaIlosci = 2,
            koniecZmian = 3,
            /// <summary>
            /// These longer names share the four values above, so they add no new change kinds and
            /// compare equal to their short counterparts.
            /// </summary>
            TowarZmieniony = nowyLubZmieniony,
            TowarIstniejacyUsuniety = usuniety,
            TowarIstniejacyAktualizacjaStanu = zmianaIlosci,
            BrakMoreTowarowDoAktualizacji = koniecZmian
        }

        #endregion

        #region Properties

        public string Blad
        {
            get { return blad; }
            set { blad = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int NrZmiany
        {
            get { return nrZmiany; }
            set { nrZmiany = value; }
        }

        public int TypZmiany
        {
            get { return typZmiany; }
            set { typZmiany = value; }
        }

        public Towar Towar
        {
            get { return towar; }
            set { towar = value; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Each property stores and returns these fields as they are, with no checks or conversion.
        /// </summary>
        private int typZmiany;
        private Towar towar;
        private int id;
        private int nrZmiany;
        private string blad;

        #endregion

        #region Constructors

        public TowarSyncInfo()
        {
        }

        public TowarSyncInfo(int id, int rodzajZmiany, Towar towar, int nrZmiany)
        {
            this.id = id;
            this.nrZmiany = nrZmiany;
            // rodzajZmiany is stored unchecked, so any int is accepted here.
            typZmiany = rodzajZmiany;
            this.towar = towar;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Towar may be null; only the change kind and number are printed then.
        /// </summary>
        public override string ToString()
        {
            if (towar != null)
            {
                // A null Nazwa prints as an empty string, since string.Format turns null arguments
                // into empty text.
                return
                    string.Format("Towar Id:{0}, Nazwa:{1}, Typ zmiany:{2}, Nr zmiany:{3}", towar.id, towar.Nazwa,
                                  (RodzajZmianyEnum) typZmiany, nrZmiany);
            }
            else
                return string.Format("Typ zmiany:{0}, Nr zmiany:{1}", (RodzajZmianyEnum) typZmiany, nrZmiany);
        }

        #endregion
    }
}
