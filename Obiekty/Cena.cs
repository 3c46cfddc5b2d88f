/*
 * Holds a net and gross price pair as public fields, set through the constructor or directly.
 */
namespace Obiekty
{
    public class Cena
    {
        public decimal netto;
        public decimal brutto;

        public Cena(decimal netto, decimal brutto)
        {
            this.netto = netto;
            this.brutto = brutto;
        }

        public Cena()
        {
        }


    }
}
