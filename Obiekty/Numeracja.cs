/*
 * Holds numbering settings as five independent properties: a current Numer, a Rozszerzenie string,
 * the two bool flags LamPrzezMiesiac and LamPrzezRok, and LamPrzezMagazyn, which is a string
 * rather than a bool. No logic combines them here; the strings start null, the flags false and
 * Numer 0.
 */
namespace Obiekty
{
    public class Numeracja
    {
        #region Properties

        public bool LamPrzezMiesiac
        {
            get { return lamPrzezMiesiac; }
            set { lamPrzezMiesiac = value; }
        }

        public bool LamPrzezRok
        {
            get { return lamPrzezRok; }
            set { lamPrzezRok = value; }
        }


        public string LamPrzezMagazyn
        {
            get { return lamPrzezMagazyn; }
            set { lamPrzezMagazyn = value; }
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

        #endregion

        #region Fields

        private string rozszerzenie;
        private int numer;
        private bool lamPrzezMiesiac;
        private bool lamPrzezRok;
        private string lamPrzezMagazyn;

        #endregion

        #region Constructors

        #endregion
    }
}
