using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SerwerWspolneNamespace;

namespace SerwerWspolne
{
    /// <summary>Stan konfiguracji serwera.</summary>
    public enum KonfiguracjaEnum
    {
        /// <summary>
        /// KONFIGURACJA_BRAK is first, so it has value 0 and is the default of the enum. Reordering
        /// the members changes the numeric values.
        /// </summary>
        KONFIGURACJA_BRAK,
        KONFIGURACJA_OK,
        KONFIGURACJA_ZLA
    }

    /// <summary>Cecha kontrahenta z bazy podmiotu.</summary>
    [Serializable]
    public class CechaKontrahenta
    {
        /// <summary>
        /// Binary serialization stores the private fields, so renaming id or nazwa changes the
        /// serialized form on both sides.
        /// </summary>
        private int id;
        private string nazwa;

        public int Id { get { return id; } set { id = value; } }

        public string Nazwa { get { return nazwa; } set { nazwa = value; } }
    }

    /// <summary>Wywolania serwera dostepne dla okna zarzadzania.</summary>
    public interface IMobilnySubiektSerwer
    {
        String ZwrocBladUruchomienia();
        void Zatrzymaj();
        void Konfiguruj(Parameters ustawienia);
        KonfiguracjaEnum ZwrocStanKonfiguracji();
        Parameters ZwrocParametry();
        String ZwrocBlad();
        void Odlacz(String idPda);
        DataTable Uzytkownicy_ZwrocListe();
        ArrayList Uzytkownicy_ZwrocUstawieniaNumeracji(int userId);
        List<String> Uzytkownicy_GetAktywni();
        /// <summary>
        /// The user is identified by identyfikator, and numeracja and widoczneCenyId are passed as
        /// untyped lists.
        /// </summary>
        void Uzytkownicy_Modyfikuj(int identyfikator, CechaKontrahenta cecha, String id_pda, ArrayList widoczneCenyId, ArrayList numeracja, bool offlineOk, bool podgladInnychOk, int blokada);
        void Uzytkownicy_Usun(int identyfikator);
        DataTable Maile_GetPocztaForGrid();
        void Maile_Stop();
        void Maile_AplikujZmiany(Parameters parametry);
        void Maile_ResetujBlad(int id);
        void Maile_ResetujWszystkieBledy();
        void Maile_ZmienAdres(int id, string adres);
        void Maile_UsunEmail(int id);
        void Maile_UsunWszystkie();
        List<CechaKontrahenta> Kontrahenci_ZwrocCechy();
        void Ceny_SetWybraneEnabled(Boolean enabled);
        Boolean Ceny_GetWybraneEnabled();
        ArrayList Ceny_GetDomyslnie();
        DataTable Ceny_GetCenyUzytkownika(int userId);
        Dictionary<int, String> Ceny_GetIDy();
        Dictionary<String, int> Ceny_GetNazwy();
        void Ceny_SetDomyslne(Dictionary<int, Boolean> widocznosc);
        DataTable Ceny_GetWszyscy();
        /// <summary>
        /// Ceny_GetWybrani and Ceny_SetWybrani take the same set of user ids.
        /// </summary>
        DataTable Ceny_GetWybrani(int[] ids);
        void Ceny_SetWszyscy(Dictionary<int, bool> widocznosc);
        void Ceny_SetWybrani(int[] ids, Dictionary<int, bool> widocznosc);
        bool Licencje_JestWolna(bool isModyfication);
        bool Licencje_SprawdzCzyJest(Parameters parametry);
    }
}
