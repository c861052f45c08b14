// Stand-in for the university web server: its database and file store, kept in memory.
// Tables of JObject rows, seeded from data/*.json ({"table": [rows]}; files merge), files seeded from
// data/files/<folder>/<name> and served back at GET /<folder>/<name>. Reset() restores the seed.
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server;

public class Store
{
    readonly Dictionary<string, List<JObject>> tables = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, byte[]> files = new(StringComparer.OrdinalIgnoreCase);
    int seq;
    static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
    static readonly int AcadStart = DateTime.Today.Month < 7 ? DateTime.Today.Year - 1 : DateTime.Today.Year;
    // Seed files write the current academic year and semester (as the app's pickers default to them) as
    // $ACAD ("2026/2027"), $PREVACAD (the year before) and $SEM ("1": Jul-Dec, "2": Jan-May, "3": June).
    public static readonly string Acad = AcadStart + "/" + (AcadStart + 1), PrevAcad = (AcadStart - 1) + "/" + AcadStart,
        Sem = DateTime.Today.Month >= 7 ? "1" : DateTime.Today.Month <= 5 ? "2" : "3";

    public List<JObject> T(string table) =>
        tables.TryGetValue(table, out var rows) ? rows : tables[table] = new List<JObject>();

    public JObject Add(string table, JObject row)
    {
        if (row["id"] == null) row["id"] = NextId();
        T(table).Add(row);
        return row;
    }

    public int NextId() => Interlocked.Increment(ref seq);

    public void Reset()
    {
        lock (this)
        {
            tables.Clear(); files.Clear(); seq = 1000;
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            foreach (var f in Directory.GetFiles(Data, "*.json").OrderBy(f => f))
                foreach (var t in JsonConvert.DeserializeObject<JObject>(File.ReadAllText(f).Replace("$PREVACAD", PrevAcad).Replace("$ACAD", Acad).Replace("$SEM", Sem), settings).Properties())
                    foreach (JObject row in t.Value)
                    {
                        T(t.Name).Add(row);
                        if (row["id"]?.Type == JTokenType.Integer) seq = Math.Max(seq, (int)row["id"]);
                    }
            var seeded = Path.Combine(Data, "files");
            if (Directory.Exists(seeded))
                foreach (var f in Directory.GetFiles(seeded, "*", SearchOption.AllDirectories))
                    files[Path.GetRelativePath(seeded, f).Replace('\\', '/')] = File.ReadAllBytes(f);
        }
    }

    // Keeps an uploaded file under a URL-safe name "{id}_{sanitised name}" (returned), served at GET /{folder}/{name}.
    public string SaveFile(string folder, string originalName, byte[] data)
    {
        var name = NextId() + "_" + Regex.Replace(Path.GetFileName(originalName ?? "file"), "[^A-Za-z0-9._-]", "_");
        files[folder.Trim('/') + "/" + name] = data;
        return name;
    }

    public byte[] GetFile(string path) => files.TryGetValue(path.Trim('/'), out var d) ? d : null;

    public bool DeleteFile(string folder, string name) => files.Remove(folder.Trim('/') + "/" + name);

    // E-mails and SMS the server would send are recorded in table "outbox", not sent, and shown on the console.
    public JObject Outbox(string kind, string to, string subject, string message)
    {
        Console.WriteLine($"[{kind} to {to}] {subject}: {message}");
        return Add("outbox", new JObject
        {
            ["kind"] = kind, ["to"] = to, ["subject"] = subject, ["message"] = message,
            ["time"] = DateTime.Now.ToString("s")
        });
    }
}
