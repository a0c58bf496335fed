/*
 * Two diagonal directions, with NorthEastToSouthWest as the default 0.
 */
namespace TE
{
    public enum ObstacleAreaRenderType
    {
        DiagonalNorthEastToSouthWest,
        DiagonalNorthWestToSouthEast
    }
}
