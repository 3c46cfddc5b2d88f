/*
 * Holds one custom field whose value type is chosen by the int TypInt. Ustaw stores a value only
 * when its runtime type matches that kind, and ZwrocWartosc returns the stored value boxed, or
 * null. The Ustawione flag ties the two together.
 */
using System;

namespace Obiekty
{
    public class PoleWlasne
    {
        public enum TypPolaWlasnego
        {
            /// <summary>
            /// The numbers are not in declaration order: Data is 1, Liczba 2, Teskt 3 and Kwota 4.
            /// TypInt stores these raw numbers.
            /// </summary>
            Teskt = 3, Data = 1, Kwota = 4, Liczba = 2
        }
        int id;
        string wartoscTekst = string.Empty;
        DateTime wartoscCzas = DateTime.Today;
        int typInt;
        string nazwa;
        bool wymagane;
        int wartoscLiczba;
        decimal wartoscKwota;
        string pole;
        /// <summary>
        /// True only after a matching Ustaw call or a direct set through the Ustawione property.
        /// The property bypasses the type check.
        /// </summary>
        bool ustawione;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        
        public bool Ustawione
        {
            get { return ustawione; }
            set { ustawione = value; }
        }

        public int TypInt
        {
            get { return typInt; }
            set { typInt = value; }
        }
        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }
        public bool Wymagane
        {
            get { return wymagane; }
            set { wymagane = value; }
        }
        public string WartoscTekst
        {
            get { return wartoscTekst; }
            set { wartoscTekst = value; }
        }
        public DateTime WartoscCzas
        {
            get { return wartoscCzas; }
            set { wartoscCzas = value; }
        }
        public int WartoscLiczba
        {
            get { return wartoscLiczba; }
            set { wartoscLiczba = value; }
        }
        public decimal WartoscKwota
        {
            get { return wartoscKwota; }
            set { wartoscKwota = value; }
        }
        public string Pole
        {
            get { return pole; }
            set { pole = value; }
        }


        /// <summary>
        /// A cast, not a check: a TypInt outside 1 to 4 yields an unnamed enum value without an
        /// exception. ZwrocWartosc then returns null, and Ustaw never sets the flag.
        /// </summary>
        public TypPolaWlasnego TypEnum()
        {
            return (TypPolaWlasnego)typInt;
        }
        /// <summary>
        /// Example: a Kwota field after Ustaw(12.5m) returns the boxed decimal 12.5. Before any
        /// matching Ustaw, it returns null.
        /// </summary>
        public object ZwrocWartosc()
        {
            if (ustawione == false)
                return null;

            if (TypEnum() == TypPolaWlasnego.Data)
                return WartoscCzas;
            if (TypEnum() == TypPolaWlasnego.Kwota)
                return WartoscKwota;
            if (TypEnum() == TypPolaWlasnego.Liczba)
                return WartoscLiczba;
            if (TypEnum() == TypPolaWlasnego.Teskt)
                return WartoscTekst;

            return null;
        }
        public void Ustaw(object wartosc)
        {
            // Cleared first, so a value of the wrong type, or null, leaves the field unset. The
            // previously stored value stays in its backing field. Example: Ustaw(5) on a Kwota
            // field fails the "is decimal" test for the boxed int.
            ustawione = false;

            if (TypEnum() == TypPolaWlasnego.Data)
            {
                if (wartosc is DateTime)
                {
                    wartoscCzas = (DateTime)wartosc;
                    ustawione = true;
                }
            }
            else if (TypEnum() == TypPolaWlasnego.Kwota)
            {
                if (wartosc is decimal)
                {
                    wartoscKwota = (decimal)wartosc;
                    ustawione = true;
                }
            }
            else if (TypEnum() == TypPolaWlasnego.Liczba)
            {
                if (wartosc is int)
                {
                    wartoscLiczba = (int)wartosc;
                    ustawione = true;
                }
            }
            else if (TypEnum() == TypPolaWlasnego.Teskt)
            {
                if (wartosc is string)
                {
                    wartoscTekst = wartosc.ToString();
                    ustawione = true;
                }
            }

        }

 
    }
}
