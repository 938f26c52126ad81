namespace BELVEMEX.StandIn;

public static class LensMarketRoutes
{
    public static void Map(WebApplication app)
    {
    }
}
