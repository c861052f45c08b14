// Stand-in for the university web server: the Admissions area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class AdmissionsApi
{
    public static void Map()
    {
    }
}
