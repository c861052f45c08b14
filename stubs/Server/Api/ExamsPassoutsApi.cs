// Stand-in for the university web server: the ExamsPassouts area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class ExamsPassoutsApi
{
    public static void Map()
    {
    }
}
