/*
 * A reduced product record with only Id, Symbol and Nazwa, plain stored values that start as 0 and
 * null; Pozycja2 holds one of these.
 */
namespace Obiekty
{
    public class Towar2
    {
        #region Properties

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        #endregion

        #region Fields

        private int id;
        private string symbol;
        private string nazwa;

        #endregion

        #region Constructors

        #endregion
    } ;
}
