/*
 * Plain record for a flag: id, icon number, text, a default marker, a comment, and the object type
 * stored as a bare int.
 */
namespace Obiekty
{
    public class FlagaWlasna
    {
        private int id;
        private int ikona;
        private string tekst;
        private bool domyslna;
        private string komentarz;
        private int typObiektu;

        /// <summary>
        /// These codes differ from Dokument's TypDokumentu numbering; for example, FS is 4 here and
        /// 2 in Dokument. The two must not be mixed.
        /// </summary>
        public enum TypObiektuEnum
        {
             FS = 4, PA = 6, ZK = 8, WZ = 12, PZ = 13, TW = 19,
        }


        public int TypObiektu
        {
            get { return typObiektu; }
            set { typObiektu = value; }
        }
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        public int Ikona
        {
            get { return ikona; }
            set { ikona = value; }
        }
        public string Tekst
        {
            get { return tekst; }
            set { tekst = value; }
        }
        public bool Domyslna
        {
            get { return domyslna; }
            set { domyslna = value; }
        }
        public string Komentarz
        {
            get { return komentarz; }
            set { komentarz = value; }
        }
        public FlagaWlasna()
        {
        }
    }
}
