namespace BELVEMEX.StandIn;

public static class LensSessionRoutes
{
    public static void Map(WebApplication app)
    {
    }
}
