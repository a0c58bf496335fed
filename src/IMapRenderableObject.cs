/*
 * Object drawn on the map at RenderPosOnMap through DrawOnMap, with a description, map info and a
 * visibility flag.
 */
using AdvanceMath;

namespace TE
{
    public interface IMapRenderableObject
    {
        Vector2D RenderPosOnMap { get; set; }

        void DrawOnMap(ref MapRenderableObjectRenderData data);

        string Description { get; }

        MapRenderableObjectInfo Info { get; set; }

        bool ShouldBeVisibleOnMap { get; }
    }
}
