/*
 * Groups the settings for one document kind: numeric type and subtype, title texts, issue place,
 * category, price level, net-price mode, value control and threshold. Every member is a plain
 * get/set with no validation. Several names match properties on Dokument.
 */
namespace Obiekty
{
    public class ParametryDokumentu
    {
        private int typ;
        private int podtyp;
        /// <summary>
        /// Nullable here, unlike the plain int KategoriaId and PoziomCenyId on Dokument, so null
        /// can stand apart from any id. Both start as null.
        /// </summary>
        private int? kategoriaId;
        private string tytul;
        private string podtytul;
        private string miejsceWystawienia;
        private int? poziomCenyId;
        private bool liczonyOdCenNetto;
        /// <summary>
        /// Prog and WartoscProgu are stored side by side. Nothing here checks the threshold amount
        /// against the threshold kind or its sign.
        /// </summary>
        private KontrolaWartosciEnum kontrolaWartosci;
        private RodzajProguEnum prog;
        private decimal wartoscProgu;
        /// <summary>
        /// Starts at 0, matching the default of Dokument.DefiniowalnyId.
        /// </summary>
        private int definiowalnyId;

        public int Typ
        {
            get { return typ; }
            set { typ = value; }
        }
        public int Podtyp
        {
            get { return podtyp; }
            set { podtyp = value; }
        }
        public int? KategoriaId
        {
            get { return kategoriaId; }
            set { kategoriaId = value; }
        }
        public string Tytul
        {
            get { return tytul; }
            set { tytul = value; }
        }
        public string Podtytul
        {
            get { return podtytul; }
            set { podtytul = value; }
        }
        public string MiejsceWystawienia
        {
            get { return miejsceWystawienia; }
            set { miejsceWystawienia = value; }
        }
        public int? PoziomCenyId
        {
            get { return poziomCenyId; }
            set { poziomCenyId = value; }
        }
        public bool LiczonyOdCenNetto
        {
            get { return liczonyOdCenNetto; }
            set { liczonyOdCenNetto = value; }
        }
        public KontrolaWartosciEnum KontrolaWartosci
        {
            get { return kontrolaWartosci; }
            set { kontrolaWartosci = value; }
        }
       
        public RodzajProguEnum Prog
        {
            get { return prog; }
            set { prog = value; }
        }
        public decimal WartoscProgu
        {
            get { return wartoscProgu; }
            set { wartoscProgu = value; }
        }

        public int DefiniowalnyId
        {
            get { return definiowalnyId; }
            set { definiowalnyId = value; }
        }
    }
}
