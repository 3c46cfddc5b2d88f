/*
 * Lightweight document record holding an id, a full number string, a Kontrahent2 and a Pozycja2
 * array. All four members are plain get/set, and the array stays null until it is assigned.
 */
namespace Obiekty
{
    public class Dokument2
    {
        private int id;
        private string numerPelny;
        private Kontrahent2 kontrahent;
        private Pozycja2[] pozycje;

        public string NumerPelny
        {
            get { return numerPelny; }
            set { numerPelny = value; }
        }
        public Kontrahent2 Kontrahent
        {
            get { return kontrahent; }
            set { kontrahent = value; }
        }
        public Pozycja2[] Pozycje
        {
            get { return pozycje; }
            set { pozycje = value; }
        }
        public int Id
        {
            get { return id; }
            set { id = value; }
        }


    }
}
