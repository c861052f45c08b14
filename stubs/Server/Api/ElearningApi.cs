// Stand-in for the university web server: the e-learning area's operations (classes, homes, course content).
using Newtonsoft.Json.Linq;

namespace Server;

public static class ElearningApi
{
    // ContentUpload.aspx takes every upload of the e-learning pages; its query's "type" picks the handler
    // (course content here; coursework and test files in CourseworkApi).
    public static readonly Dictionary<string, Handler> Uploads = new(StringComparer.OrdinalIgnoreCase);

    public static void Map()
    {
        Routes.On("ContentUpload.aspx", null, r =>
            Uploads.TryGetValue(r.Q("type") ?? "", out var h) ? h(r) : "Error! Unknown upload type.");
    }
}
