// Stand-in for the university web server: the Coursework and class tests area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class CourseworkApi
{
    public static void Map()
    {
    }
}
