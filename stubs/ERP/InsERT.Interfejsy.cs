// Stand-in for the ERP's COM automation objects (namespace InsERT), used because the real ones
// cannot run here. This file declares the interfaces and enums the way a type library would;
// InsERT.Obiekty.cs implements them. Only the members the project calls are declared. A VARIANT
// is an object; a dictionary VARIANT takes an int id or unchecked((SlownikEnum)int.MinValue)
// for "none".
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace InsERT
{
    public enum ProduktEnum
    {
        gtaProduktSubiekt = 1
    }

    public enum AutentykacjaEnum
    {
        gtaAutentykacjaWindows = 0,
        gtaAutentykacjaMieszana = 1
    }

    public enum SlownikEnum
    {
    }

    public enum TelefonTypEnum
    {
        Prywatny = 1,
        Sluzbowy = 2,
        Inny = 3
    }

    [ComImport, Guid("2D0C8A84-51F4-43DC-B716-AF3839547F5B"), CoClass(typeof(GTClass))]
    public interface GT
    {
        ProduktEnum Produkt { set; }
        AutentykacjaEnum Autentykacja { get; set; }
        string Serwer { get; set; }
        string Uzytkownik { get; set; }
        /// <summary>The SQL password scrambled with key 16, as the configuration file holds it.</summary>
        string UzytkownikHaslo { get; set; }
        string Baza { get; set; }
        /// <summary>"Nazwisko Imie", or the surname alone for an operator without a first name.</summary>
        string Operator { set; }
        /// <summary>The operator's password scrambled with key 16.</summary>
        string OperatorHaslo { set; }
        /// <summary>Opens a session and returns it as a Subiekt.</summary>
        object Uruchom(int tryb, int opcje);
        /// <summary>Reads the connection fields from a configuration file.</summary>
        void Wczytaj(string plik);
    }

    [ComImport, Guid("E362DC6C-D574-412E-981A-F4BB8544BC0C"), CoClass(typeof(NavireoClass))]
    public interface Navireo
    {
        /// <summary>Both passwords are plain; the operator is given by uz_Id.</summary>
        void Zaloguj(string serwer, AutentykacjaEnum autentykacjaSql, string login, string haslo, string baza,
            string rola, string rolaHaslo, AutentykacjaEnum autentykacjaOperatora, object operatorId, string operatorHaslo);
    }

    public interface Subiekt
    {
        Kontrahenci Kontrahenci { get; }
        SuDokumenty Dokumenty { get; }
        KontrahenciManager KontrahenciManager { get; }
        SuDokumentyManager SuDokumentyManager { get; }
        FinManager FinManager { get; }
        DanePodmiotu DanePodmiotu { get; }
        void Zakoncz();
    }

    public interface Kontrahenci
    {
        bool Istnieje(string symbol);
        /// <summary>Returns a new, unsaved Kontrahent.</summary>
        object Dodaj(int prefiks);
        /// <summary>Returns the Kontrahent with this symbol.</summary>
        object Wczytaj(string symbol);
    }

    public interface KontrahenciManager
    {
        bool Istnieje(string symbol);
        Kontrahent DodajKontrahenta();
        object Wczytaj(string symbol);
    }

    public enum FormatWydrukuEnum
    {
        gtaFormatTekst = 1,
        gtaFormatPdf = 2
    }

    public interface SuDokumenty
    {
        /// <summary>Returns a new, unsaved SuDokument of this type (dok_Typ).</summary>
        object Dodaj(int typ);
        /// <summary>Prints the saved documents (dok_Id), one after another, to one file.</summary>
        void DrukujDoPliku(object[] idy, string plik, FormatWydrukuEnum format, bool kopia);
    }

    public interface SuDokumentyManager
    {
        SuDokument DodajDokument(int typ);
        void DrukujDoPliku(object[] idy, string plik, FormatWydrukuEnum format, bool kopia);
    }

    public interface FinManager
    {
        /// <summary>Returns a new, unsaved cash receipt (KP) of this cash desk.</summary>
        DokumentKasowy DodajKP(object kasaId);
    }

    /// <summary>A sales or warehouse document being issued. Ids are VARIANTs (int).</summary>
    public interface SuDokument
    {
        int Podtyp { set; }
        object KontrahentId { set; }
        object OdbiorcaId { set; }
        object MagazynId { set; }
        /// <summary>Unset: the next free number of the type, extension and year.</summary>
        int Numer { set; }
        string Rozszerzenie { set; }
        DateTime DataWystawienia { set; }
        DateTime DataSprzedazy { set; }
        int Status { set; }
        string Tytul { set; }
        string Podtytul { set; }
        string MiejsceWystawienia { set; }
        string Uwagi { set; }
        object KategoriaId { set; }
        object PoziomCenyId { set; }
        bool LiczonyOdCenNetto { set; }
        decimal PlatnoscGotowkaKwota { set; }
        decimal PlatnoscKredytKwota { set; }
        DateTime PlatnoscKredytTermin { set; }
        string Odebral { set; }
        string Wystawil { set; }
        object OperatorId { set; }
        SuPozycje Pozycje { get; }
        /// <summary>dok_Id once saved, 0 before.</summary>
        object Identyfikator { get; }
        string NumerPelny { get; }
        decimal WartoscNetto { get; }
        decimal WartoscBrutto { get; }
        void Zapisz();
        void Zamknij();
    }

    public interface SuPozycje
    {
        /// <summary>Adds a position of the product tw_Id; returns it as a SuPozycja.</summary>
        object Dodaj(object towarId);
    }

    public interface SuPozycja
    {
        decimal IloscJm { set; }
        string Jm { set; }
        decimal RabatProcent { set; }
        decimal CenaNettoPrzedRabatem { set; }
        decimal CenaBruttoPrzedRabatem { set; }
        /// <summary>Unset: the product's sales VAT rate.</summary>
        object VatId { set; }
    }

    /// <summary>A cash receipt being issued.</summary>
    public interface DokumentKasowy
    {
        object KontrahentId { set; }
        DateTime DataWystawienia { set; }
        decimal Kwota { set; }
        string Tytulem { set; }
        string Opis { set; }
        string Wplacil { set; }
        string Wystawil { set; }
        object KategoriaId { set; }
        /// <summary>The receivable (nzf_Id) the receipt pays.</summary>
        object NaleznoscId { set; }
        object Identyfikator { get; }
        string NumerPelny { get; }
        /// <summary>The part of the amount that paid the receivable, after Zapisz.</summary>
        decimal KwotaRozliczona { get; }
        void Zapisz();
        void Zamknij();
    }

    public interface DanePodmiotu
    {
    }

    public interface Kontrahent
    {
        string Symbol { set; }
        string Nazwa { set; }
        string NazwaPelna { set; }
        string Ulica { set; }
        string NrDomu { set; }
        string NrLokalu { set; }
        string Miejscowosc { set; }
        string KodPocztowy { set; }
        object Wojewodztwo { set; }
        object Panstwo { set; }
        string NIP { set; }
        string WlascicielPesel { set; }
        string REGON { set; }
        object RabatPrzySprzedazyId { set; }
        object PoziomCenPrzySprzedazyId { set; }
        string Email { set; }
        string WWW { set; }
        bool KredytKupiecki { set; }
        decimal KredytMaksWartosc { set; }
        int KredytMaksLiczbaDniSpoznienia { set; }
        string Uwagi { set; }
        int Typ { set; }
        /// <summary>The contact kind's name (string) or "none".</summary>
        object CrmRodzajKontaktu { set; }
        object GrupaId { set; }
        KhTelefony Telefony { get; }
        KhPracownicy Pracownicy { get; }
        KhCechy Cechy { get; }
        /// <summary>kh_Id (int) once the customer has been saved, 0 before.</summary>
        object Identyfikator { get; }
        void Zapisz();
        void Zamknij();
    }

    public interface KhTelefony
    {
        int Liczba { get; }
        /// <summary>The parameterized property Element; indices start at 1.</summary>
        object get_Element(int indeks);
        object Dodaj(string numer);
    }

    public interface KhTelefon
    {
        string Nazwa { set; }
        string Numer { set; }
        /// <summary>True for a fax.</summary>
        bool Rodzaj { set; }
        TelefonTypEnum Typ { set; }
        bool Podstawowy { set; }
        void Usun();
    }

    public interface KhPracownicy
    {
        object Dodaj(string nazwisko);
    }

    public interface KhPracownik
    {
        string Imie { set; }
        string Nazwisko { set; }
        bool Podstawowy { set; }
    }

    /// <summary>Enumerates KhCecha objects.</summary>
    public interface KhCechy : IEnumerable
    {
        int Liczba { get; }
        object Dodaj(int idCechy);
    }

    public interface KhCecha
    {
        void Usun();
    }
}
