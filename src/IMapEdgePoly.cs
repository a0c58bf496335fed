/*
 * Exposes a settable DynamicValue that serves as a custom map visibility script.
 */
namespace TE
{
    public interface IMapEdgePoly
    {
        DynamicValue CustomMapVisibilityScript { get; set; }
    }
}
