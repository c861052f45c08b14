// Stand-in for the university web server: the ComplaintsClaims area's operations (see /work/shared/spec).
using Newtonsoft.Json.Linq;

namespace Server;

public static class ComplaintsClaimsApi
{
    public static void Map()
    {
    }
}
