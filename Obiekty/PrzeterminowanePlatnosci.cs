/*
 * Groups a document count, an amount total and a date. They are filled either by the
 * three-argument constructor or by the setters.
 */
using System;

namespace Obiekty
{
    public class PrzeterminowanePlatnosci
    {
        private int liczbaDokumentow;
        private decimal sumaNaleznosci;
        private DateTime najstarszyDokument;

        public DateTime NajstarszyDokument
        {
            get { return najstarszyDokument; }
            set { najstarszyDokument = value; }
        }
        public decimal SumaNaleznosci
        {
            get { return sumaNaleznosci; }
            set { sumaNaleznosci = value; }
        }
        public int LiczbaDokumentow
        {
            get { return liczbaDokumentow; }
            set { liczbaDokumentow = value; }
        }

        /// <summary>
        /// Leaves the count at 0, the total at 0 and the date at DateTime.MinValue.
        /// </summary>
        public PrzeterminowanePlatnosci()
        {
        }
        /// <summary>
        /// Assigns the arguments in order to the count, the total and the oldest date, without
        /// checks.
        /// </summary>
        public PrzeterminowanePlatnosci(int liczba, decimal suma, DateTime najstarszy)
        {
            this.liczbaDokumentow = liczba;
            this.sumaNaleznosci = suma;
            this.najstarszyDokument = najstarszy;
        }
    }
}
