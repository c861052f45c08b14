// Stand-in for the university web server: the Social area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class SocialApi
{
    public static void Map()
    {
    }
}
