/*
 * Holds buyer-related settings: automatic symbol generation, five Akcja reactions, the numeric
 * limits their names refer to, deferred-payment options and a cash percentage. Every member is a
 * plain get/set. Nothing here compares a limit with actual data or fires an action; the class only
 * carries the values.
 */
namespace Obiekty
{
    public class ParametryKontrahentow
    {

        private bool symbolAuto;
        /// <summary>
        /// All five Akcja fields start at BRAK, because BRAK is the enum's first member, value 0.
        /// Each is named for one of the limit fields below: document count, single document value,
        /// total value, days late and late amount.
        /// </summary>
        private Akcja akcja_PrzekroczenieMaksymalnejLiczbyKredytowanychDokuemntow;
        private Akcja akcja_PrzekroczenieMaksymalnejWarotsciKredytowanegoDokuemntu;
        private Akcja akcja_PrzekroczenieLacznejWarotsciKredytowanychDokuemntow;
        private Akcja akcja_PrzekroczenieMaksymalnejLiczbyDniSpoznienia;
        private Akcja akcja_PrzekroczenieMaksymalnejWartosciSpoznionychDokumentow;
        /// <summary>
        /// The limits start at 0 and accept any value, negatives included, because the setters do
        /// not check anything.
        /// </summary>
        private int maksymalnaLiczbaKredytowanychDokumentow;
        private decimal maksymalnaWartoscKredytowanegoDokumentu;
        private decimal maksymalnaWartoscKredytu;
        private int maksymalnaLiczbaDniSpoznienia;
        private decimal maksymalnaWartoscSpoznionegoKredytu;
        /// <summary>
        /// These two defaults are written out explicitly, but they equal what the runtime would
        /// give anyway: false and 0.
        /// </summary>
        bool zezwalajNaPlatnosciOdroczone = false;
        int domyslnyTerminPlatnosci = 0;
        /// <summary>
        /// Plain decimal with no range check. Nothing here fixes whether it holds a fraction or a
        /// whole percentage.
        /// </summary>
        decimal procentGotowka;

        /// <summary>
        /// Declared order gives BRAK 0, OSTRZEZENIE 1 and BLOKADA 2. Code that casts stored ints to
        /// Akcja depends on this order.
        /// </summary>
        public enum Akcja
        {
            BRAK, OSTRZEZENIE, BLOKADA
        }

        public bool SymbolAuto
        {
            get { return symbolAuto; }
            set { symbolAuto = value; }
        }
        public Akcja Akcja_PrzekroczenieMaksymalnejLiczbyKredytowanychDokuemntow
        {
            get { return akcja_PrzekroczenieMaksymalnejLiczbyKredytowanychDokuemntow; }
            set { akcja_PrzekroczenieMaksymalnejLiczbyKredytowanychDokuemntow = value; }
        }
        public Akcja Akcja_PrzekroczenieMaksymalnejWarotsciKredytowanegoDokuemntu
        {
            get { return akcja_PrzekroczenieMaksymalnejWarotsciKredytowanegoDokuemntu; }
            set { akcja_PrzekroczenieMaksymalnejWarotsciKredytowanegoDokuemntu = value; }
        }
        public Akcja Akcja_PrzekroczenieLacznejWarotsciKredytowanychDokuemntow
        {
            get { return akcja_PrzekroczenieLacznejWarotsciKredytowanychDokuemntow; }
            set { akcja_PrzekroczenieLacznejWarotsciKredytowanychDokuemntow = value; }
        }
        public Akcja Akcja_PrzekroczenieMaksymalnejLiczbyDniSpoznienia
        {
            get { return akcja_PrzekroczenieMaksymalnejLiczbyDniSpoznienia; }
            set { akcja_PrzekroczenieMaksymalnejLiczbyDniSpoznienia = value; }
        }
        public Akcja Akcja_PrzekroczenieMaksymalnejWartosciSpoznionychDokumentow
        {
            get { return akcja_PrzekroczenieMaksymalnejWartosciSpoznionychDokumentow; }
            set { akcja_PrzekroczenieMaksymalnejWartosciSpoznionychDokumentow = value; }
        }
        public int MaksymalnaLiczbaKredytowanychDokumentow
        {
            get { return maksymalnaLiczbaKredytowanychDokumentow; }
            set { maksymalnaLiczbaKredytowanychDokumentow = value; }
        }
        public decimal MaksymalnaWartoscKredytowanegoDokumentu
        {
            get { return maksymalnaWartoscKredytowanegoDokumentu; }
            set { maksymalnaWartoscKredytowanegoDokumentu = value; }
        }
        public decimal MaksymalnaWartoscKredytu
        {
            get { return maksymalnaWartoscKredytu; }
            set { maksymalnaWartoscKredytu = value; }
        }
        public int MaksymalnaLiczbaDniSpoznienia
        {
            get { return maksymalnaLiczbaDniSpoznienia; }
            set { maksymalnaLiczbaDniSpoznienia = value; }
        }
        public decimal MaksymalnaWartoscSpoznionegoKredytu
        {
            get { return maksymalnaWartoscSpoznionegoKredytu; }
            set { maksymalnaWartoscSpoznionegoKredytu = value; }
        }
        public bool ZezwalajNaPlatnosciOdroczone
        {
            get { return zezwalajNaPlatnosciOdroczone; }
            set { zezwalajNaPlatnosciOdroczone = value; }
        }
        public int DomyslnyTerminPlatnosci
        {
            get { return domyslnyTerminPlatnosci; }
            set { domyslnyTerminPlatnosci = value; }
        }
        public decimal ProcentGotowka
        {
            get { return procentGotowka; }
            set { procentGotowka = value; }
        }
    }
}
