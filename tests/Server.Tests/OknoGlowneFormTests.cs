using System.IO;
using System.Reflection;
using System.Windows.Forms;
using InterfejsSerweraNamespace;
using SerwerWspolneNamespace;
using Xunit;

public class OknoGlowneFormTests : IClassFixture<BazaTestowa>
{
    private readonly BazaTestowa baza;

    public OknoGlowneFormTests(BazaTestowa baza) { this.baza = baza; }

    /// <summary>
    /// The window's controls are private instance fields and are reached by reflection. If a field
    /// is renamed, GetField returns null and the test fails with NullReferenceException.
    /// </summary>
    private static T Pole<T>(Form okno, string nazwa)
    {
        return (T)typeof(OknoGlowneForm).GetField(nazwa, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(okno);
    }

    [Fact]
    public void OknoPokazujeStanIZapisujeKonfiguracje()
    {
        StaleMobilnySubiekt.MobilnySubiektStartUpFile = Path.Combine(Path.GetTempPath(), "Okno" + baza.Podmiot + ".xml");
        using (var okno = new OknoGlowneForm(null))
        {
            okno.Show();
            Assert.Contains("KONFIGURACJA_BRAK", Pole<Label>(okno, "lStan").Text);

            Pole<TextBox>(okno, "tbSerwerSQL").Text = BazaTestowa.Serwer;
            Pole<TextBox>(okno, "tbLoginSQL").Text = BazaTestowa.Login;
            Pole<TextBox>(okno, "tbHasloSQL").Text = BazaTestowa.Haslo;
            Pole<TextBox>(okno, "tbPodmiot").Text = baza.Podmiot;
            Pole<TextBox>(okno, "tbAdres").Text = "127.0.0.1";
            Pole<NumericUpDown>(okno, "nudPort").Value = BazaTestowa.WolnyPort();
            // Zapisz writes the startup file and then shows both the state and the startup error
            // in lStan.
            Pole<Button>(okno, "bZapisz").PerformClick();

            Assert.True(File.Exists(StaleMobilnySubiekt.MobilnySubiektStartUpFile));
            string stan = Pole<Label>(okno, "lStan").Text;
            Assert.Contains("KONFIGURACJA_ZLA", stan);
            Assert.Contains("Niepoprawne uprawnienia", stan);
        }
    }
}
