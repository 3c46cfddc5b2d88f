/*
 * Holds the data of a KP record: contractor details kept as text, amount, category, payer and
 * issuer, plus the number, id and Tytulem taken from a KPResult. UzupelnijDane copies those three
 * values from a KPResult onto the object, and ZwrocNrSystemowyCzysty derives a form of NrSystemowy
 * with separator characters removed. Nothing here validates values; every setter stores what it is
 * given.
 */
using System;

namespace Obiekty
{
    public class KP
    {
        #region Fields

        private string guid;
        private DateTime data;
        private int kategoriaId;
        private int kontrahentId;
        private string nazwaPelnaKontrahenta;
        private string opis;
        private string tytulem;
        /// <summary>
        /// Amount kept as decimal; this class does no rounding or currency conversion.
        /// </summary>
        private decimal wartoscPoczatkowaWaluta;
        private string wplacil;
        private string wystawil;
        /// <summary>
        /// IdNaleznosci and NumerNaleznosci are set separately; nothing here keeps them consistent
        /// with each other.
        /// </summary>
        private int idNaleznosci;
        private string numerNaleznosci;
        private string adresKh;
        private string nipKh;
        private string miastoKodKh;
        private string peselKh;
        private string nrSystemowy;
        /// <summary>
        /// Id stays -1 and NumerKP stays empty until UzupelnijDane copies them from a KPResult.
        /// </summary>
        private int id = -1;
        private string numerKP = string.Empty;

        #endregion

        #region Properties

        public string PeselKh
        {
            get { return peselKh; }
            set { peselKh = value; }
        }

        public string AdresKh
        {
            get { return adresKh; }
            set { adresKh = value; }
        }

        public string NipKh
        {
            get { return nipKh; }
            set { nipKh = value; }
        }

        public string MiastoKodKh
        {
            get { return miastoKodKh; }
            set { miastoKodKh = value; }
        }

        public string NrSystemowy
        {
            get { return nrSystemowy; }
            set { nrSystemowy = value; }
        }

        /// <summary>
        /// Strips every '[', ']', ':', '-' and '/' from NrSystemowy and keeps all other characters;
        /// for example "[A-1/2:3]" becomes "A123". NrSystemowy must be set first, since calling
        /// Replace on a null string throws NullReferenceException.
        /// </summary>
        public string ZwrocNrSystemowyCzysty()
        {
            return nrSystemowy.Replace("[", "").Replace("]", "").Replace(":", "").Replace("-", "").Replace("/", "");
        }

        public string NumerKP
        {
            get { return numerKP; }
            set { numerKP = value; }
        }

        public string NumerNaleznosci
        {
            get { return numerNaleznosci; }
            set { numerNaleznosci = value; }
        }

        public string NazwaPelnaKontrahenta
        {
            get { return nazwaPelnaKontrahenta; }
            set { nazwaPelnaKontrahenta = value; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public int IdNaleznosci
        {
            get { return idNaleznosci; }
            set { idNaleznosci = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime Data
        {
            get { return data; }
            set { data = value; }
        }

        public int KategoriaId
        {
            get { return kategoriaId; }
            set { kategoriaId = value; }
        }

        public int KontrahentId
        {
            get { return kontrahentId; }
            set { kontrahentId = value; }
        }

        public string Opis
        {
            get { return opis; }
            set { opis = value; }
        }

        public string Tytulem
        {
            get { return tytulem; }
            set { tytulem = value; }
        }

        public decimal WartoscPoczatkowaWaluta
        {
            get { return wartoscPoczatkowaWaluta; }
            set { wartoscPoczatkowaWaluta = value; }
        }

        public string Wplacil
        {
            get { return wplacil; }
            set { wplacil = value; }
        }

        public string Wystawil
        {
            get { return wystawil; }
            set { wystawil = value; }
        }

        #endregion

        #region Nested Types

        #endregion

        #region Constructors

        #endregion

        #region Methods

        /// <summary>
        /// Overwrites NumerKP, Id and Tytulem with NumerPelny, Id and Tytulem of res and leaves
        /// every other field, including GUID and the amount, unchanged; a null res throws
        /// NullReferenceException before any field is changed.
        /// </summary>
        public void UzupelnijDane(KPResult res)
        {
            NumerKP = res.NumerPelny;
            Id = res.Id;
            Tytulem = res.Tytulem;
        }

        #endregion
    } ;
}
