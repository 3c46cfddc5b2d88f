using System.Collections;
using System.Data;
using System.Net;
using System.Net.Sockets;
using org.fg;
using Obiekty;
using serwer.test;
using Xunit;

public class SerializacjaTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RequestPrzechodziPrzezStrumienIWracaTakiSam(bool szyfrowanie)
    {
        // Port 0 lets the system pick a free port. The listener stops after its single accept
        // because only one connection is needed.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = listener.AcceptTcpClient();
        listener.Stop();
        var sendStream = new FGSocketStream(client);
        var receiveStream = new FGSocketStream(server);
        if (szyfrowanie)
        {
            // Both ends have to enable encryption with the same key, or the reading end cannot
            // decode the stream.
            string key = SerwerWspolneNamespace.Kryptografia.AlgMD5.EncryptAndGetString("haslo");
            sendStream.AllowEncryptDecrypt(key);
            receiveStream.AllowEncryptDecrypt(key);
        }

        var kh = new Kontrahent { Symbol = "KH1", Nazwa = "Firma", KredytMaksWartosc = 1234.56m };
        kh.Telefony = new ArrayList { new Telefon(true, 1, "600100200", "kom", true), new Telefon(false, 2, "221234567", "fax", false) };
        var table = new DataTable("T");
        table.Columns.Add("Id", typeof(int));
        table.Columns.Add("Nazwa", typeof(string));
        table.Columns.Add("Cena", typeof(decimal));
        table.Rows.Add(1, "Łódź", 9.99m);
        table.Rows.Add(2, "Kraków", -0.0001m);
        // A row of nulls does not come back as DBNull but as 0, "" and 0m.
        table.Rows.Add(null, null, null);
        var request = new Request { Id_pda = "PDA1", Tics = 42 };
        request.addArgument(kh);
        request.addArgument(table);
        // This has the same 29 digits as decimal.MaxValue, with scale 3, so it checks that full
        // precision and the scale both survive.
        request.addArgument(79228162514264337593543950.335m);
        request.addArgument(null);

        var ser = new Serializer(sendStream);
        ser.writeObject(request);
        // The data structure is closed and the stream flushed before the other end starts reading.
        ser.endDataStructure();
        ser.flush();
        var back = (Request)new Deserializer(receiveStream).readObject();

        Assert.Equal("PDA1", back.Id_pda);
        Assert.Equal(42, back.Tics);
        Assert.Equal(4, back.getCount());
        var kh2 = (Kontrahent)back[0];
        Assert.Equal("KH1", kh2.Symbol);
        Assert.Equal(1234.56m, kh2.KredytMaksWartosc);
        Assert.Equal(kh.Telefony.ToArray(), kh2.Telefony.ToArray());
        Assert.Null(kh2.Cechy);
        var table2 = (DataTable)back[1];
        Assert.Equal("T", table2.TableName);
        Assert.Equal(3, table2.Rows.Count);
        Assert.Equal("Kraków", table2.Rows[1]["Nazwa"]);
        Assert.Equal(-0.0001m, table2.Rows[1]["Cena"]);
        Assert.Equal(new object[] { 0, "", 0m }, table2.Rows[2].ItemArray);
        Assert.Equal(79228162514264337593543950.335m, back[2]);
        Assert.Null(back[3]);
        client.Close();
        server.Close();
    }

    [Fact]
    public void RijndaelOdszyfrowujeTylkoPodanaDlugoscBufora()
    {
        var aes = new SerwerWspolneNamespace.Kryptografia.AlgRijndael();
        // The ciphertext sits at the start of a 100-byte buffer. Decrypt has to use only the
        // length it is given and ignore the trailing zeros.
        byte[] szyfr = aes.Encrypt("klucz", new byte[] { 1, 2, 3 }, 3);
        byte[] bufor = new byte[100];
        szyfr.CopyTo(bufor, 0);
        Assert.Equal(new byte[] { 1, 2, 3 }, aes.Decrypt("klucz", bufor, szyfr.Length));
    }
}
