/*
 * Wraps one ArrayList of positions. It starts empty for each instance, but the setter may replace
 * it, including with null.
 */
using System.Collections;

namespace Obiekty
{
    public class PaczkaPozycji
    {
        public ArrayList Pozycje
        {
            get { return pozycje; }
            set { pozycje = value; }
        }
        ArrayList pozycje = new ArrayList();
    }
}
