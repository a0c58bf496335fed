/*
 * Snapshots a MapRoom for drawing on the world map. The room's outline array and its icon and
 * obstacle lists are shared by reference, not copied. A later ReadRoomLevel gives the room new
 * lists, and this object keeps the old ones. Only textures are gathered here.
 */
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// What the world map draws of one MapRoom: its outline, place and angle on the map, icons,
    /// obstacles and the textures those need.
    /// </summary>
    public class MapRoomRenderData
    {
        public string RoomKey;
        public Vector2D[] Poly;
        public Vector2D PositionOnMapCoordinates;
        public float AngleOnMapCoordinates;
        public List<IMapRenderableObject> RenderableObjects;
        public List<MapRoom.ObstaclePoly> Obstacles;
        public List<MapRoom.ExtraPoly> Extrapolys = new List<MapRoom.ExtraPoly>();
        public List<string> NeededTextureKeys = new List<string>();

        public MapRoomRenderData(MapRoom room)
        {
            RoomKey = room.RoomKey;
            // Null when the room level had no MapPoly or was never read.
            Poly = room.origPoly;
            PositionOnMapCoordinates = room.Position.ToVector2D();
            AngleOnMapCoordinates = room.ZAngle;
            RenderableObjects = room.renderableObjects;
            Obstacles = room.obstacles;

            // Only CustomEntityTextured icons with a texture add a key, each key once; three icons
            // with the same texture yield a single entry.
            foreach (IMapRenderableObject renderable in RenderableObjects)
            {
                CustomEntityTextured textured = renderable as CustomEntityTextured;
                if (textured != null && textured.Texture != null && !NeededTextureKeys.Contains(textured.Texture))
                {
                    NeededTextureKeys.Add(textured.Texture);
                }
            }
        }
    }
}
