using System;
using System.Drawing;
using System.Windows.Forms;
using InsERT;
using MobilnySubiektSerwer;
using SerwerWspolneNamespace;

namespace InterfejsSerweraNamespace
{
    /// <summary>
    /// Okno glowne: uruchamia serwer w tym procesie, pokazuje stan konfiguracji i blad uruchomienia
    /// oraz zapisuje ustawienia polaczenia i nasluchu przez Konfiguruj.
    /// </summary>
    public class OknoGlowneForm : Form
    {
        private readonly MobilnySerwer serwer;
        private readonly string argument;
        private readonly TableLayoutPanel uklad = new TableLayoutPanel();
        private readonly TextBox tbSerwerSQL = new TextBox();
        private readonly TextBox tbLoginSQL = new TextBox();
        private readonly TextBox tbHasloSQL = new TextBox();
        private readonly ComboBox cbAutentykacja = new ComboBox();
        private readonly TextBox tbPodmiot = new TextBox();
        private readonly TextBox tbAdres = new TextBox();
        private readonly NumericUpDown nudPort = new NumericUpDown();
        private readonly Label lStan = new Label();
        private readonly Button bZapisz = new Button();

        /// <param name="argument">Pierwszy argument wiersza polecen albo null.</param>
        public OknoGlowneForm(string argument)
        {
            this.argument = argument;
            Text = "Serwer sprzedaży mobilnej";
            Icon = global::serwer.Properties.Resources.mobilnySerwer_ok;
            ClientSize = new Size(460, 330);
            tbHasloSQL.UseSystemPasswordChar = true;
            cbAutentykacja.DropDownStyle = ComboBoxStyle.DropDownList;
            cbAutentykacja.Items.AddRange(new object[] { AutentykacjaEnum.gtaAutentykacjaMieszana, AutentykacjaEnum.gtaAutentykacjaWindows });
            // The minimum stays at the default 0. A stored port outside 0..65535 makes the Value
            // assignment throw ArgumentOutOfRangeException.
            nudPort.Maximum = 65535;
            lStan.AutoSize = true;
            // A width limit with zero height lets the status text wrap onto more lines.
            lStan.MaximumSize = new Size(440, 0);
            bZapisz.Text = "Zapisz i uruchom";
            bZapisz.AutoSize = true;
            bZapisz.Click += bZapisz_Click;

            uklad.Dock = DockStyle.Fill;
            uklad.ColumnCount = 2;
            Dodaj("Serwer SQL:", tbSerwerSQL);
            Dodaj("Login SQL:", tbLoginSQL);
            Dodaj("Hasło SQL:", tbHasloSQL);
            Dodaj("Uwierzytelnianie:", cbAutentykacja);
            Dodaj("Podmiot:", tbPodmiot);
            Dodaj("Adres nasłuchu:", tbAdres);
            Dodaj("Port:", nudPort);
            uklad.Controls.Add(bZapisz, 1, uklad.RowCount++);
            uklad.Controls.Add(lStan, 0, uklad.RowCount++);
            uklad.SetColumnSpan(lStan, 2);
            Controls.Add(uklad);
            // Closing the window stops the server running in this process. The lambda reads the
            // field when the event fires, after the constructor has set it.
            FormClosing += (s, e) => serwer.Zatrzymaj();

            // Bledy serwera trafiaja do logu (StaleMobilnySubiekt.Error_file), o ktorym mowia komunikaty dla PDA.
            org.fg.sORB.Logger.WlaczLogowanie();
            // Logging is switched on just above, before the server is built, so errors raised
            // while it starts are already logged.
            serwer = new MobilnySerwer(true);
            Parameters parametry = serwer.ZwrocParametry();
            tbSerwerSQL.Text = parametry.SerwerSQL;
            tbLoginSQL.Text = parametry.LoginSQL;
            tbHasloSQL.Text = parametry.HasloSQL;
            cbAutentykacja.SelectedItem = parametry.Autentykacja;
            tbPodmiot.Text = parametry.Podmiot;
            tbAdres.Text = parametry.Adres;
            nudPort.Value = parametry.Port;
            PokazStan(serwer.ZwrocBladUruchomienia());
        }

        private void Dodaj(string opis, Control pole)
        {
            pole.Dock = DockStyle.Fill;
            uklad.Controls.Add(new Label { Text = opis, AutoSize = true, Anchor = AnchorStyles.Left }, 0, uklad.RowCount);
            // Post-increment puts the label and the field on the same row, then opens the next
            // one.
            uklad.Controls.Add(pole, 1, uklad.RowCount++);
        }

        private void PokazStan(string blad)
        {
            lStan.Text = "Stan: " + serwer.ZwrocStanKonfiguracji() + (String.IsNullOrEmpty(blad) ? "" : Environment.NewLine + blad);
        }

        private void bZapisz_Click(object sender, EventArgs e)
        {
            // A fresh parameters object is filled from the form before it is handed to Konfiguruj.
            Parameters parametry = serwer.ZwrocParametry();
            parametry.SerwerSQL = tbSerwerSQL.Text;
            parametry.LoginSQL = tbLoginSQL.Text;
            parametry.HasloSQL = tbHasloSQL.Text;
            parametry.Autentykacja = (AutentykacjaEnum)cbAutentykacja.SelectedItem;
            parametry.Podmiot = tbPodmiot.Text;
            parametry.Adres = tbAdres.Text;
            parametry.Port = (int)nudPort.Value;
            string blad = null;
            try
            {
                // An error from Konfiguruj is shown under the state instead of escaping the click
                // handler. The state is refreshed either way.
                serwer.Konfiguruj(parametry);
            }
            catch (Exception ex)
            {
                blad = ex.Message;
            }
            PokazStan(blad);
        }
    }
}
