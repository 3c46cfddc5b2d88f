namespace libraryForClientAndServer
{
    /// <summary>
    /// Skrypty T-SQL kolejki zmian dla urzadzen mobilnych (ms_ZmianyDlaMobilnego), uruchamiane przez
    /// DataBase na poczatku kazdej sesji. Przy ponownym uruchomieniu pierwszy z nich (wyzwalacz juz
    /// istnieje) konczy sie bledem i reszta jest pomijana.
    /// Typ obiektu: 0 towar, 1 kontrahent, 2 zdjecie. Rodzaj zmiany: 0 nowy lub zmieniony, 1 usuniety,
    /// 2 zmiana stanu towaru. Kazdy uzytkownik mobilny (UzytkownicyMobilni) ma jeden wiersz na obiekt;
    /// kolejna zmiana obiektu podnosi jego mz_NrZmiany i oddaje wiersz do ponownego pobrania, wiec
    /// potwierdzenie starszego numeru go nie usuwa.
    /// </summary>
    public static class Resources
    {
        private const string TowarMobilny = "tw_SprzedazMobilna = 1 AND tw_Zablokowany = 0";
        private const string KontrahentMobilny = "kh_Jednorazowy = 0 AND (kh_Rodzaj = 0 OR kh_Rodzaj = 2) AND kh_Zablokowany = 0";
        private const string ZdjecieTowaruMobilnego = "zd_Glowne = 1 AND zd_IdTowar IN (SELECT tw_Id FROM tw__Towar WHERE " + TowarMobilny + ")";

        public static string TabelaSynchronizacji
        {
            get
            {
                return "CREATE TABLE ms_ZmianyDlaMobilnego (mz_Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, mz_IdObiektu int NOT NULL,"
                    + " mz_TypObiektu int NOT NULL, mz_NrZmiany int NOT NULL, mz_RodzajZmiany int NOT NULL, mz_Uzytkownik int NOT NULL,"
                    + " mz_Pobrany bit NOT NULL DEFAULT 0)";
            }
        }

        /// <summary>Flagi towarow (grupa flag 19) naleza do danych towaru.</summary>
        public static string TriggerTowaryFlagi
        {
            get
            {
                return Wyzwalacz("ms_TowaryFlagi", "fl_Wartosc", "INSERT, UPDATE, DELETE", 0, 0,
                    "SELECT tw_Id AS Id FROM tw__Towar WHERE " + TowarMobilny + " AND tw_Id IN (SELECT flw_IdObiektu FROM inserted WHERE flw_IdGrupyFlag = 19"
                    + " UNION SELECT flw_IdObiektu FROM deleted WHERE flw_IdGrupyFlag = 19)");
            }
        }

        public static string TriggerTowaryInsert
        {
            get { return Wyzwalacz("ms_TowaryInsert", "tw__Towar", "INSERT", 0, 0, "SELECT tw_Id AS Id FROM inserted WHERE " + TowarMobilny); }
        }

        /// <summary>Towar zmieniony; towar wycofany ze sprzedazy mobilnej lub zablokowany znika z urzadzen.</summary>
        public static string TriggerTowaryUpdate
        {
            get
            {
                return Wyzwalacz("ms_TowaryUpdate", "tw__Towar", "UPDATE", 0, 0, "SELECT tw_Id AS Id FROM inserted WHERE " + TowarMobilny)
                    + Zmiana(0, 1, "SELECT tw_Id AS Id FROM inserted WHERE NOT (" + TowarMobilny + ") AND tw_Id IN (SELECT tw_Id FROM deleted WHERE " + TowarMobilny + ")");
            }
        }

        public static string TriggerTowaryDelete
        {
            get { return Wyzwalacz("ms_TowaryDelete", "tw__Towar", "DELETE", 0, 1, "SELECT tw_Id AS Id FROM deleted WHERE " + TowarMobilny); }
        }

        /// <summary>Zmiana stanu: nowy wiersz ma rodzaj 2, wiersz juz czekajacy zachowuje swoj rodzaj.</summary>
        public static string TriggerTowaryStanUpdate
        {
            get
            {
                return "CREATE TRIGGER ms_TowaryStanUpdate ON tw_Stan FOR UPDATE AS "
                    + Zmiana(0, 2, "SELECT st_TowId AS Id FROM inserted WHERE st_TowId IN (SELECT tw_Id FROM tw__Towar WHERE " + TowarMobilny + ")", true);
            }
        }

        public static string TriggerKontrahenciInsert
        {
            get { return Wyzwalacz("ms_KontrahenciInsert", "kh__Kontrahent", "INSERT", 1, 0, "SELECT kh_Id AS Id FROM inserted WHERE " + KontrahentMobilny); }
        }

        /// <summary>Kontrahent zmieniony; zablokowany znika z urzadzen.</summary>
        public static string TriggerKontrahenciUpdate
        {
            get
            {
                return Wyzwalacz("ms_KontrahenciUpdate", "kh__Kontrahent", "UPDATE", 1, 0, "SELECT kh_Id AS Id FROM inserted WHERE " + KontrahentMobilny)
                    + Zmiana(1, 1, "SELECT kh_Id AS Id FROM inserted WHERE kh_Zablokowany = 1 AND kh_Id IN (SELECT kh_Id FROM deleted WHERE " + KontrahentMobilny + ")");
            }
        }

        public static string TriggerKontrahenciDelete
        {
            get { return Wyzwalacz("ms_KontrahenciDelete", "kh__Kontrahent", "DELETE", 1, 1, "SELECT kh_Id AS Id FROM deleted WHERE kh_Jednorazowy = 0"); }
        }

        /// <summary>
        /// Cechy naleza do danych kontrahenta. Wiersze kontrahentow spoza cechy uzytkownika usuwa
        /// LiczbaKontrahentowDoAktualizacji.
        /// </summary>
        public static string TriggerCechyKhInsert
        {
            get { return Wyzwalacz("ms_CechyKhInsert", "kh_CechaKh", "INSERT", 1, 0, "SELECT kh_Id AS Id FROM kh__Kontrahent WHERE " + KontrahentMobilny + " AND kh_Id IN (SELECT ck_IdKhnt FROM inserted)"); }
        }

        public static string TriggerCechyKhDelete
        {
            get { return Wyzwalacz("ms_CechyKhDelete", "kh_CechaKh", "DELETE", 1, 0, "SELECT kh_Id AS Id FROM kh__Kontrahent WHERE " + KontrahentMobilny + " AND kh_Id IN (SELECT ck_IdKhnt FROM deleted)"); }
        }

        /// <summary>Dotyczy glownych zdjec towarow mobilnych; co wyslac, ustala ZwrocZdjecieDoAktualizacji.</summary>
        public static string TriggerZdjeciaInsert
        {
            get { return Wyzwalacz("ms_ZdjeciaInsert", "tw_ZdjecieTw", "INSERT", 2, 0, "SELECT zd_IdTowar AS Id FROM inserted WHERE " + ZdjecieTowaruMobilnego); }
        }

        public static string TriggerZdjecieUpdate
        {
            get
            {
                return Wyzwalacz("ms_ZdjecieUpdate", "tw_ZdjecieTw", "UPDATE", 2, 0,
                    "SELECT zd_IdTowar AS Id FROM inserted WHERE " + ZdjecieTowaruMobilnego + " UNION SELECT zd_IdTowar FROM deleted WHERE " + ZdjecieTowaruMobilnego);
            }
        }

        public static string TriggerZdjeciaDelete
        {
            get { return Wyzwalacz("ms_ZdjeciaDelete", "tw_ZdjecieTw", "DELETE", 2, 1, "SELECT zd_IdTowar AS Id FROM deleted WHERE " + ZdjecieTowaruMobilnego); }
        }

        /// <summary>Usuniecie uzytkownika mobilnego usuwa jego kolejke zmian.</summary>
        public static string Czysciciel
        {
            get
            {
                return "CREATE TRIGGER ms_Czysciciel ON UzytkownicyMobilni FOR DELETE AS "
                    + "DELETE FROM ms_ZmianyDlaMobilnego WHERE mz_Uzytkownik IN (SELECT um_Ident FROM deleted)";
            }
        }

        /// <summary>
        /// Nazwy wymaganych pol wlasnych bez wartosci domyslnej dla obiektow typu @typObiektu
        /// (kolumna 0); @typObiektu zastepuje wywolujacy.
        /// </summary>
        public static string TestPolaWlasne
        {
            get
            {
                return "SELECT pwp_Nazwa FROM pw_Pole WHERE pwp_TypObiektu = @typObiektu AND pwp_Wymagane = 1 AND pwp_WartoscDomyslna IS NULL ORDER BY pwp_Nazwa";
            }
        }

        private static string Wyzwalacz(string nazwa, string tabela, string zdarzenia, int typ, int rodzaj, string obiekty)
        {
            return "CREATE TRIGGER " + nazwa + " ON " + tabela + " FOR " + zdarzenia + " AS " + Zmiana(typ, rodzaj, obiekty);
        }

        /// <summary>
        /// Zapisuje zmiane obiektow (zapytanie z kolumna Id) typu typ dla wszystkich uzytkownikow
        /// mobilnych: wiersz czekajacy dostaje kolejny numer zmiany, brakujacy jest dodawany.
        /// </summary>
        private static string Zmiana(int typ, int rodzaj, string obiekty, bool zachowajRodzajCzekajacego = false)
        {
            return "UPDATE ms_ZmianyDlaMobilnego SET mz_NrZmiany = mz_NrZmiany + 1, mz_Pobrany = 0"
                + (zachowajRodzajCzekajacego ? "" : ", mz_RodzajZmiany = " + rodzaj) + " WHERE mz_TypObiektu = " + typ + " AND mz_IdObiektu IN (" + obiekty + "); "
                + "INSERT INTO ms_ZmianyDlaMobilnego (mz_IdObiektu, mz_TypObiektu, mz_NrZmiany, mz_RodzajZmiany, mz_Uzytkownik) SELECT Z.Id, "
                + typ + ", 1, " + rodzaj + ", um_Ident FROM (" + obiekty + ") AS Z CROSS JOIN UzytkownicyMobilni"
                + " WHERE NOT EXISTS (SELECT mz_Id FROM ms_ZmianyDlaMobilnego WHERE mz_TypObiektu = " + typ
                + " AND mz_IdObiektu = Z.Id AND mz_Uzytkownik = um_Ident); ";
        }
    }
}
