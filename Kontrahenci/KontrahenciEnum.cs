namespace Kontrahenci
{
    /// <summary>Rodzaj zapisu rozrachunku (nz__Finanse.nzf_Typ); dane podmiotu maja naleznosci 39, zobowiazania 40 i zaplaty 41.</summary>
    public enum KontoRozrachunkoweTyp
    {
        Naleznosci = 33,
        Zobowiazania = 34,
        NaleznosciVAT = 35,
        ZobowiazaniaVAT = 36,
        NaleznosciArchiwalne = 39,
        ZobowiazaniaArchiwalne = 40,
        Zaplata = 41,
        Rozchod = 42
    }

    /// <summary>Rodzaj kwoty rozrachunku (nz__Finanse.nzf_TypObiektu).</summary>
    public enum TypObiektuRozrachunkowego
    {
        Netto = 1
    }

    /// <summary>Prefiks symbolu nowego kontrahenta.</summary>
    public enum KontrahenciPrefiksy
    {
        None = 0
    }

    public static class SubiektEnum
    {
        /// <summary>Rodzaj kontrahenta (kh__Kontrahent.kh_Rodzaj); handlowi maja 0.</summary>
        public enum KhRodzaj
        {
            Handlowy = 0
        }
    }

    /// <summary>Typ obiektu, do ktorego przypiete sa pola wlasne (pw_Pole.pwp_TypObiektu).</summary>
    public enum eTypeBindings
    {
        ObiektKontrahent = 1
    }
}
