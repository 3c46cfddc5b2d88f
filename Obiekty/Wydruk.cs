/*
 * Holds one printout as raw bytes, a type code and a number, with its text decoded only when
 * needed. Tekst_Get decodes Data as UTF-8 when no text is stored and keeps the result;
 * GetNazwaPliku derives a file name from Numer and the type.
 */
using System;
using System.Text;

namespace Obiekty
{
   public class Wydruk
    {
        #region Nested Types

        public enum TypWydruku
        {
            TEKSTOWY = 1,

            /// <summary>
            /// GRAFICZNY gets the implicit value 2.
            /// </summary>
            GRAFICZNY
        }

        #endregion

        private byte[] data;

        private int type;

        private string tekst;

        private String numer;

        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Decodes only when tekst is null or empty, and Data must then be non-null; if the decoded
        /// text is itself empty, it is decoded again on every call.
        /// </summary>
        public string Tekst_Get()
        {
            if (string.IsNullOrEmpty(tekst))
            {
                tekst = new UTF8Encoding().GetString(data, 0, data.Length);
            }
            return tekst;
        }

        public void Tekst_Set(string value)
        {
            tekst = value;
        }

        public string Numer
        {
            get { return numer; }
            set { numer = value; }
        }

        public Wydruk()
        {
            type = (int) TypWydruku.TEKSTOWY;
        }

        public Wydruk(string tekst, byte[] data, TypWydruku typ, string numer)
        {
            this.data = data;
            this.tekst = tekst;
            type = (int) typ;
            this.numer = numer;
        }

        /// <summary>
        /// Replaces every '/' in Numer with '_' and appends .txt for type 1 and .pdf for any other
        /// type, so "A/1" with TEKSTOWY gives "A_1.txt"; Numer must be non-null.
        /// </summary>
        public string GetNazwaPliku()
        {
            return numer.Replace('/', '_') + ((type == (int)TypWydruku.TEKSTOWY) ? ".txt" : ".pdf");
        }
    }
}
