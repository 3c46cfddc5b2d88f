// Stand-in for the ERP's scrambler and licence manager (COM, namespace DbManLib), used because
// the real ones cannot run here. The scrambler is a fixed reversible encoding that
// the seed data uses; the licence manager refuses every database.
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace DbManLib
{
    public interface IScrambler
    {
        string Encode(string s, int key);
        string Decode(string s, int key);
    }

    /// <summary>
    /// The UTF-16 char at index i becomes (c XOR ((key + i) &amp; 0xFFFF)) written as four upper-case
    /// hex digits; Decode reverses it and rejects text that is not such groups. Null counts as "".
    /// </summary>
    public class CoScramblerClass : IScrambler
    {
        public string Encode(string s, int key)
        {
            StringBuilder wynik = new StringBuilder();
            for (int i = 0; s != null && i < s.Length; i++)
                wynik.Append((s[i] ^ ((key + i) & 0xFFFF)).ToString("X4"));
            return wynik.ToString();
        }

        public string Decode(string s, int key)
        {
            s = s ?? "";
            if (s.Length % 4 != 0)
                throw ZlyTekst(s);
            StringBuilder wynik = new StringBuilder();
            for (int i = 0; i < s.Length / 4; i++)
            {
                int c;
                if (!int.TryParse(s.Substring(i * 4, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out c))
                    throw ZlyTekst(s);
                wynik.Append((char)(c ^ ((key + i) & 0xFFFF)));
            }
            return wynik.ToString();
        }

        private static COMException ZlyTekst(string s)
        {
            return new COMException("Niepoprawny tekst zakodowany: " + s, InsERT.Hresult.EInvalidArg);
        }
    }

    public struct LicInfo
    {
        public int lProgID;
        public int lHostLimit;
        public string bstrRightsVer;
    }

    public enum ErpSubjectState
    {
        esDemo = 0,
        esNew = 1,
        esRegistered = 2
    }

    public interface ILicManager
    {
        void GetLicInfo(ADODB.Connection conn, string baza, ref LicInfo info);
        void GetLicInfoExt(ADODB.Connection conn, string baza, int prodId, out int demo, out int expired, out int registered, out int valid);
        ErpSubjectState GetErpState(ADODB.Connection conn, string baza);
        void GetErpHostLimits(ADODB.Connection conn, string baza, int rodzaj, ref int prodId, out int limit);
    }

    /// <summary>
    /// A licence server that knows no licence. GetLicInfo fills in no hosts and rights "0.000.00"
    /// and then throws; the other calls report an expired, unregistered, new subject with no
    /// hosts. Nothing (setting, file, date, argument) changes these answers.
    /// </summary>
    public class CoLicManagerClass : ILicManager
    {
        public void GetLicInfo(ADODB.Connection conn, string baza, ref LicInfo info)
        {
            info.lHostLimit = 0;
            info.bstrRightsVer = "0.000.00";
            throw new COMException("Brak licencji dla bazy: " + baza, InsERT.Hresult.EFail);
        }

        public void GetLicInfoExt(ADODB.Connection conn, string baza, int prodId, out int demo, out int expired, out int registered, out int valid)
        {
            demo = 0;
            expired = 1;
            registered = 0;
            valid = 0;
        }

        public ErpSubjectState GetErpState(ADODB.Connection conn, string baza)
        {
            return ErpSubjectState.esNew;
        }

        public void GetErpHostLimits(ADODB.Connection conn, string baza, int rodzaj, ref int prodId, out int limit)
        {
            limit = 0;
        }
    }
}
