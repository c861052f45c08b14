// Stand-in for the university web server: the Elearning area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class ElearningApi
{
    public static void Map()
    {
    }
}
