/*
 * Entities enter and leave through AddEntity and RemoveEntity, Update recomputes visibility, and
 * the getters return the results; the draw, light and update lists come back as C5 sorted arrays.
 */
using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// Determines which entities, lights and light areas are visible and have to be drawn or updated
    /// </summary>
    public interface ICullingSystem
    {
        void AddEntity(Entity entity);
        void RemoveEntity(Entity entity);
        void Update();

        List<Entity> GetEntityList();
        C5.SortedArray<Entity> GetDrawList();
        C5.SortedArray<Light> GetLightList();
        List<LightAreaPolygon> GetLightAreaPolyList();
        C5.SortedArray<Entity> GetUpdateList();

        bool IsBoundingShapeVisible(IBoundingShape shape);
    }
}
