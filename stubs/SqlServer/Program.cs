// Stand-in for SQL Server used for tries and tests: a TDS listener on 127.0.0.1 that hands each
// batch to a local PostgreSQL, one PostgreSQL database per company database (Initial Catalog).
// At start it (re)builds the seed company from schema/ and keeps a template copy of it, from
// which a client's CREATE DATABASE makes fresh companies.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

sealed class Settings
{
    public int Port = 14330;
    public string Company = "FIRMA_TEST", Login = "sa", Password = "Haslo123!", DateStyle = "ISO,MDY";
    public string Postgres = "Host=127.0.0.1;Port=5432;Username=postgres;Password=standin";
    public string Schema = Path.Combine(AppContext.BaseDirectory, "schema");

    public static Settings Parse(string[] args)
    {
        var s = new Settings();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string v = args[i + 1];
            switch (args[i])
            {
                case "--port": s.Port = int.Parse(v); break;
                case "--company": s.Company = v; break;
                case "--login": s.Login = v; break;
                case "--password": s.Password = v; break;
                case "--postgres": s.Postgres = v; break;
                case "--datestyle": s.DateStyle = v.Replace(" ", ""); break;
                case "--schema": s.Schema = v; break;
                default: throw new ArgumentException($"unknown setting {args[i]}");
            }
        }
        return s;
    }
}

static class Program
{
    public const string Master = "postgres";
    static Settings cfg;

    static void Main(string[] args)
    {
        cfg = Settings.Parse(args);
        Build();
        var listener = new TcpListener(IPAddress.Loopback, cfg.Port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{cfg.Port}, company {cfg.Company}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Session.Serve(client, cfg)) { IsBackground = true }.Start();
        }
    }

    /// <summary>The PostgreSQL database of a company database.</summary>
    public static string Database(string catalog) => catalog.Equals("master", StringComparison.OrdinalIgnoreCase) ? Master : catalog.ToLowerInvariant();

    public static NpgsqlConnection Open(string database)
    {
        string zone = TimeZoneInfo.Local.Id;
        var b = new NpgsqlConnectionStringBuilder(cfg.Postgres)
        {
            Database = database,
            Pooling = false,
            Options = $"-c search_path=public,pg_catalog -c DateStyle={cfg.DateStyle}" + (zone.Contains('/') || zone == "UTC" ? " -c TimeZone=" + zone : ""),
        };
        var c = new NpgsqlConnection(b.ConnectionString);
        c.Open();
        return c;
    }

    static void Sql(NpgsqlConnection c, string sql) => new NpgsqlCommand(sql, c).ExecuteNonQuery();

    /// <summary>Builds the template from schema/ (compat.sql in PostgreSQL, erp.sql and seed.sql in T-SQL) and the seed company from it.</summary>
    static void Build()
    {
        string company = Translator.Quote(Database(cfg.Company));
        using (var admin = Open(Master))
        {
            // Each start drops the company database and everything written to it, where SQL Server
            // keeps databases across restarts; rows added in one run are gone in the next.
            Sql(admin, $"DROP DATABASE IF EXISTS {company} WITH (FORCE)");
            Sql(admin, $"DROP DATABASE IF EXISTS {Translator.Template} WITH (FORCE)");
            Sql(admin, $"CREATE DATABASE {Translator.Template} TEMPLATE template0 ENCODING 'UTF8' LOCALE 'C.UTF-8' LOCALE_PROVIDER icu ICU_LOCALE 'pl-PL'");
        }
        using (var db = Open(Translator.Template))
        {
            Sql(db, File.ReadAllText(Path.Combine(cfg.Schema, "compat.sql")));
            foreach (var file in new[] { "erp.sql", "seed.sql" })
                foreach (var batch in Regex.Split(File.ReadAllText(Path.Combine(cfg.Schema, file)), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(batch)) continue;
                    try { Executor.Run(db, Translator.Translate(batch), null, new Discard()); }
                    catch (Exception e) { throw new InvalidOperationException($"{file}: {e.Message}\n{batch.Trim()}", e); }
                }
        }
        using (var admin = Open(Master)) Sql(admin, $"CREATE DATABASE {company} TEMPLATE {Translator.Template}");
    }

    sealed class Discard : ISink
    {
        public void Result(NpgsqlDataReader reader, string[] names) { while (reader.Read()) { } }
        public void Count(int rows) { }
    }
}
