namespace BELVEMEX.StandIn;

public static class LensKlineStream
{
    public static void Map(WebApplication app)
    {
    }
}
