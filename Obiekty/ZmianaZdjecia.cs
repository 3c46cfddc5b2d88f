/*
 * Describes one ZmianaZdjecia record: the ids of the change, the product and the record itself, a
 * sequence number, an int kind code exposed as ZmianaZdjeciaEnum, a byte array Zdejcie and an
 * error text. All of these are plain stored values, and ToString prints only the product and
 * change ids.
 */
namespace Obiekty
{
    public class ZmianaZdjecia
    {
        #region Properties

        public string Blad
        {
            get { return blad; }
            set { blad = value; }
        }

        public int IdZmiany
        {
            get { return idZmiany; }
            set { idZmiany = value; }
        }

        public int NumerZmiany
        {
            get { return numerZmiany; }
            set { numerZmiany = value; }
        }

        public int IdTowaru
        {
            get { return idTowaru; }
            set { idTowaru = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Despite its name this property is a plain int; no enum type is applied and any value is
        /// accepted.
        /// </summary>
        public  int ZmianaZdjeciaEnum
        {
            get { return zmiana; }
            set { zmiana = value; }
        }

        public byte[] Zdejcie
        {
            get { return zdjecie; }
            set { zdjecie = value; }
        }

        #endregion

        #region Fields

        private int id;
        private int idTowaru;
        private int idZmiany;
        private int numerZmiany;
        private int zmiana;
        private byte[] zdjecie;
        private string blad;

        #endregion

        #region Constructors

        #endregion

        #region Methods

        /// <summary>
        /// Example: IdTowaru 7 and IdZmiany 3 give "Towar id:7, zmiana id:3".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Towar id:{0}, zmiana id:{1}", idTowaru, idZmiany);
        }

        #endregion
    }
}
