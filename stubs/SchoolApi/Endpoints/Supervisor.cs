// Part of the SchoolApi stand-in (the school's API server).
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class SupervisorEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
    }
}
