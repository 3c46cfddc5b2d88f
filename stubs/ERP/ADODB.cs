// Stand-in for ADODB (the OLE DB connection the licence manager is given), used because the real
// one cannot run here.
using System.Runtime.InteropServices;

namespace ADODB
{
    [ComImport, Guid("4E1E7A80-76DB-4BBF-B9C6-38D28191AA6D"), CoClass(typeof(ConnectionClass))]
    public interface Connection
    {
        void Open(string connectionString, string user, string password, int options);
        void Close();
    }

    /// <summary>Only remembers the connection string; it never connects anywhere.</summary>
    public class ConnectionClass : Connection
    {
        private string polaczenie;

        public void Open(string connectionString, string user, string password, int options)
        {
            if (this.polaczenie != null)
                throw new COMException("Połączenie jest już otwarte.", InsERT.Hresult.EFail);
            if (string.IsNullOrEmpty(connectionString))
                throw new COMException("Brak parametrów połączenia.", InsERT.Hresult.EFail);
            this.polaczenie = connectionString;
        }

        public void Close()
        {
            this.polaczenie = null;
        }
    }
}
