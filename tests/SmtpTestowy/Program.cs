using System;
using System.IO;
using netDumbster.smtp;

// Odbiera poczte na 127.0.0.1:port i zapisuje kazda wiadomosc (surowe dane) do katalogu; konczy
// sie po zamknieciu standardowego wejscia.
int port = int.Parse(args[0]);
string katalog = args[1];
int licznik = 0;
using (SimpleSmtpServer serwer = SimpleSmtpServer.Start(port))
{
    serwer.MessageReceived += (s, e) =>
    {
        string plik = Path.Combine(katalog, ++licznik + ".eml");
        File.WriteAllText(plik + ".tmp", e.Message.Data);
        File.Move(plik + ".tmp", plik);
    };
    Console.WriteLine("GOTOWY");
    Console.In.ReadToEnd();
}
