// Stand-in for the university web server: the Academics area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class AcademicsApi
{
    public static void Map()
    {
    }
}
