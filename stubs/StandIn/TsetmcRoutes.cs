namespace BELVEMEX.StandIn;

public static class TsetmcRoutes
{
    public static void Map(WebApplication app)
    {
    }
}
