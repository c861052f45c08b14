// Stand-in for the university web server: the request router every area registers its operations with.
//
// Rule. One catch-all endpoint takes every GET and POST on every host. Its route key is the URL path with runs
// of "/" collapsed to one, the leading "/" dropped and then a leading "api/" segment dropped (the campus bases
// https://erp{mc,kc,fc,ac}.campus.example/api/ and Version4api https://portal.campus.example/api/), compared
// case-insensitively, whatever the host:
//   .../api/stud_api.aspx?data=HomeData                    -> path "stud_api.aspx", op "HomeData"
//   .../api//MobileAnnouncements.aspx?role=Staff           -> path "MobileAnnouncements.aspx", op null
//   https://erpmc.campus.example/admissions/api.aspx (op=)  -> path "admissions/api.aspx", op from form or query
//   https://portal.campus.example/api/CompTicketsWebAPI/MobileGetMyTickets -> that path without "api/", op null
// op is the value of the first of the parameters dataFormat, data, op that is present (query first, then form).
// A GET whose key names a stored file (Store.SaveFile, data/files/) gets that file. Otherwise the handler
// registered for (path, op) answers, else the one registered for (path, null), which so takes every other
// op of that path; else 404. A handler returns string -> text/plain, IResult -> executed as is,
// null -> 404, anything else -> JSON by Newtonsoft (an empty list is exactly []). Handlers run one at a time.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;

namespace Server;

public delegate object Handler(Req r);

public class Req
{
    public HttpContext Ctx;
    public IFormCollection Form;
    public string Path, Op;
    public string Body { get; internal set; }
    public Store Store => ServerApp.Store;
    public IFormFile File => Form?.Files.Count > 0 ? Form.Files[0] : null;

    // Query or form value, URL-decoded; null if absent; name case-insensitive.
    public string Q(string name) =>
        Ctx.Request.Query.TryGetValue(name, out var v) ? v.ToString()
        : Form != null && Form.TryGetValue(name, out v) ? v.ToString() : null;

    // "Main Campus", "Kampala Campus", "Females Campus", "Arua Campus" from the host name (others: "Main Campus").
    public string Campus => Ctx.Request.Host.Host.ToLowerInvariant() switch
    {
        var h when h.StartsWith("erpkc.") => "Kampala Campus",
        var h when h.StartsWith("erpfc.") => "Females Campus",
        var h when h.StartsWith("erpac.") => "Arua Campus",
        _ => "Main Campus"
    };
}

public static class Routes
{
    static readonly Dictionary<string, Handler> map = new(StringComparer.OrdinalIgnoreCase);

    public static void On(string path, string op, Handler h) => map[path.Trim('/') + "|" + op] = h;

    internal static async Task Handle(HttpContext c)
    {
        if (ServerApp.Down) { c.Abort(); return; }
        var path = Regex.Replace(c.Request.Path.Value ?? "", "/+", "/").Trim('/');
        if (path.StartsWith("api/", StringComparison.OrdinalIgnoreCase)) path = path[4..];
        var r = new Req { Ctx = c, Path = path };
        if (c.Request.HasFormContentType) r.Form = await c.Request.ReadFormAsync();
        else if (HttpMethods.IsPost(c.Request.Method)) r.Body = await new StreamReader(c.Request.Body).ReadToEndAsync();
        r.Op = r.Q("dataFormat") ?? r.Q("data") ?? r.Q("op");
        object res;
        lock (ServerApp.Store)
        {
            var file = HttpMethods.IsGet(c.Request.Method) ? ServerApp.Store.GetFile(path) : null;
            if (file != null)
            {
                new FileExtensionContentTypeProvider().TryGetContentType(path, out var type);
                res = Results.File(file, type ?? "application/octet-stream");
            }
            else if (map.TryGetValue(path + "|" + r.Op, out var h) || map.TryGetValue(path + "|", out h))
            {
                try { res = h(r) ?? Results.NotFound(); }
                catch (Exception e) { Console.Error.WriteLine(e); res = Results.Text("Error! " + e.Message, statusCode: 500); }
            }
            else res = Results.NotFound();
        }
        if (res is IResult ir) { await ir.ExecuteAsync(c); return; }
        c.Response.ContentType = res is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
        await c.Response.WriteAsync(res as string ?? JsonConvert.SerializeObject(res));
    }
}
