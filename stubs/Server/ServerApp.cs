// Stand-in for the university web server: starts Kestrel (HTTPS with the certificate made by stubs/setup.sh),
// loads the store and registers every area's operations.
using System.Security.Cryptography.X509Certificates;

namespace Server;

public static class ServerApp
{
    public static Store Store;
    public static bool Down; // tests: the server unreachable, every request's connection dropped

    public static WebApplication Start(string url = "https://127.0.0.1:443")
    {
        Store = new Store();
        Store.Reset();
        foreach (var map in new Action[] { AccountApi.Map, AdmissionsApi.Map, ElearningApi.Map, CourseworkApi.Map, SocialApi.Map,
                     AcademicsApi.Map, ExamsPassoutsApi.Map, ComplaintsClaimsApi.Map }) map();
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        b.WebHost.UseUrls(url);
        b.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h =>
            h.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile("/var/lib/ralvoria-stub/server.pfx", null)));
        var app = b.Build();
        app.MapMethods("{**path}", new[] { "GET", "POST" }, Routes.Handle);
        app.Start();
        return app;
    }
}
