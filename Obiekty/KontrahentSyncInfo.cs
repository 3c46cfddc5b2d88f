/*
 * Describes one contractor change: the change id, its kind as an int, its sequence number, an
 * optional Kontrahent and an error text. ToString renders these for display, casting the kind to
 * RodzajZmianyEnum so its name is printed.
 */
namespace Obiekty
{
    public class KontrahentSyncInfo
    {
        #region Nested Types

        /// <summary>
        /// Values 0, 1 and 3 each have two names, and 2 has none. For an aliased value the name
        /// printed may be either alias, and an undefined value such as 2 prints as the number.
        /// </summary>
        public enum RodzajZmianyEnum
        {
            nowyLubZmieniony = 0,
            usuniety = 1,
            koniecZmian = 3,
            dod = nowyLubZmieniony,
            usu = usuniety,
            nieok = koniecZmian
        }

        #endregion

        private string blad;

        private int id;

        private Kontrahent kontrahent;

        private int nrZmiany;

        private int typZmiany;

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

        public Kontrahent Kontrahent
        {
            get { return kontrahent; }
            set { kontrahent = value; }
        }

        public KontrahentSyncInfo()
        {
        }

        /// <summary>
        /// Arguments are stored as given; rodzajZmiany is kept as an int and may hold values
        /// outside RodzajZmianyEnum.
        /// </summary>
        public KontrahentSyncInfo(int id, int rodzajZmiany, Kontrahent kh, int nrZmiany)
        {
            this.id = id;
            this.nrZmiany = nrZmiany;
            typZmiany = rodzajZmiany;
            kontrahent = kh;
        }

        /// <summary>
        /// With no Kontrahent attached, only the change kind and number are printed.
        /// </summary>
        public override string ToString()
        {
            if (kontrahent != null)
            {
                return
                    string.Format("Kontrahent Id:{0}, Symbol:{1}, Typ zmiany:{2}, Nr zmiany:{3}", kontrahent.id,
                                  kontrahent.Symbol, (RodzajZmianyEnum) typZmiany, nrZmiany);
            }
            else
                return string.Format("Typ zmiany:{0}, Nr zmiany:{1}", (RodzajZmianyEnum) typZmiany, nrZmiany);
        }
    }
}
