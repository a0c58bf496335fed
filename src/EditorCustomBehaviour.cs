/*
 * Plain public fields holding editor settings; the scaling speed multiplier starts at 1 and
 * MaxPolygonVertices at -1.
 */
namespace TE
{
    public class EditorCustomBehaviour
    {
        public bool MultiselectOnlyWhenCenterInRectangle;
        public bool CantBeScaled;
        public int ScalingToolScalingSpeedMultiplier = 1;
        public int MaxPolygonVertices = -1;
        public bool NeedsSnappingToGrid;
    }
}
