// Stand-in for SQL Server used for tries and tests: runs a translated batch on PostgreSQL and hands
// each result, with the column names SQL Server would give it, to a sink.
using System.Collections.Concurrent;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

interface ISink
{
    void Result(NpgsqlDataReader reader, string[] names);
    void Count(int rows);
}

static class Executor
{
    // database|scope -> lower-case name -> spelling
    static readonly ConcurrentDictionary<string, Dictionary<string, string>> spellings = new();

    public static void Run(NpgsqlConnection pg, Plan plan, IList<(object Value, NpgsqlDbType Type)> args, ISink sink)
    {
        using var tx = plan.Transaction ? pg.BeginTransaction() : null;
        foreach (var step in plan.Steps)
        {
            if (!step.Hidden)   // load the spellings now: no second command can run while a reader is open
            {
                Map(pg, "");
                if (step.Scope != null) Map(pg, step.Scope);
            }
            using var cmd = new NpgsqlCommand(step.Sql, pg, tx);
            foreach (var (value, type) in step.Hidden ? [] : args ?? [])
                cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value, NpgsqlDbType = type });
            if (step.Hidden)
            {
                cmd.ExecuteNonQuery();
                if (step.Sql.StartsWith("SELECT mssql_name(", StringComparison.Ordinal)) Forget(pg.Database);
            }
            else if (step.Cursors)
            {
                var portals = new List<string>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) portals.Add(r.GetString(0));
                foreach (var portal in portals)
                {
                    using var fetch = new NpgsqlCommand($"FETCH ALL FROM \"{portal}\"", pg, tx);
                    using var r = fetch.ExecuteReader();
                    int k = int.Parse(portal.Split('_')[1]);
                    sink.Result(r, Names(pg, r, step.CursorNames?[k], step.Scope));
                }
            }
            else
            {
                using var r = cmd.ExecuteReader();
                if (r.FieldCount > 0) sink.Result(r, Names(pg, r, step.Names, null));
                else
                {
                    r.Close();   // the count is known once the command is complete
                    sink.Count(r.RecordsAffected);
                }
            }
        }
        tx?.Commit();
    }

    /// <summary>The names from the query text where they line up with the result, else the stored spellings.</summary>
    static string[] Names(NpgsqlConnection pg, NpgsqlDataReader r, string[] query, string scope)
    {
        var names = new string[r.FieldCount];
        int star = query == null ? -1 : Array.IndexOf(query, null);
        bool fits = query != null && (star < 0 ? query.Length == names.Length : query.Count(q => q == null) == 1 && query.Length - 1 <= names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            if (fits && (star < 0 || i < star)) names[i] = query[i];
            else if (fits && i >= star + names.Length - query.Length + 1) names[i] = query[i - names.Length + query.Length];
            else names[i] = Spell(pg, scope, r.GetName(i));
        }
        return names;
    }

    static string Spell(NpgsqlConnection pg, string scope, string name)
    {
        if (name == "?column?") return "";
        foreach (var s in scope == null ? new[] { "" } : new[] { scope, "" })
            if (Map(pg, s).TryGetValue(name, out var spelled)) return spelled;
        return name;
    }

    static Dictionary<string, string> Map(NpgsqlConnection pg, string scope) => spellings.GetOrAdd(pg.Database + "|" + scope, _ =>
    {
        var map = new Dictionary<string, string>();
        if (pg.Database == Program.Master) return map;   // no stand-in catalog there
        using var cmd = new NpgsqlCommand("SELECT lname, name FROM mssql_names WHERE scope = $1", pg) { Parameters = { new() { Value = scope } } };
        using var r = cmd.ExecuteReader();
        while (r.Read()) map[r.GetString(0)] = r.GetString(1);
        return map;
    });

    static void Forget(string database)
    {
        foreach (var key in spellings.Keys.Where(k => k.StartsWith(database + "|", StringComparison.Ordinal))) spellings.TryRemove(key, out _);
    }
}
