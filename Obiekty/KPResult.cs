/*
 * Carries the values of a KP result: its full number, id, Tytulem, an amount and a Hashtable named
 * Rozliczenia with untyped keys and values. KP.UzupelnijDane reads only NumerPelny, Id and
 * Tytulem; Wartosc and Rozliczenia are plain stored values.
 */
using System.Collections;

namespace Obiekty
{
    public class KPResult
    {
        #region Properties

        public decimal Wartosc
        {
            get { return wartosc; }
            set { wartosc = value; }
        }

        public Hashtable Rozliczenia
        {
            get { return rozliczenia; }
            set { rozliczenia = value; }
        }

        public string NumerPelny
        {
            get { return numerPelny; }
            set { numerPelny = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Tytulem
        {
            get { return tytulem; }
            set { tytulem = value; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Rozliczenia is null until set, so callers must check it before enumerating.
        /// </summary>
        private Hashtable rozliczenia;
        private string numerPelny;
        private int id;
        private string tytulem;
        private decimal wartosc;

        #endregion

        #region Constructors

        #endregion
    } ;
}
