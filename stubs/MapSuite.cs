// Stand-in for the map engine (ThinkGeo.MapSuite.Core): the tool only creates an empty in-memory layer.
namespace ThinkGeo.MapSuite.Core
{
    public class InMemoryFeatureLayer
    {
    }
}
