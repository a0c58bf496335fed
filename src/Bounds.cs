namespace TE
{
    /// <summary>
    /// An axis-aligned 2D area (Y grows downwards, so Top is the smallest Y). A class, so that helpers
    /// such as PolygonMath.ExpandBounds can grow it through a reference.
    /// </summary>
    public class Bounds
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        /// <summary>
        /// Makes the bounds empty (inside out) so that the first point added by expanding sets every side.
        /// </summary>
        public void SetComponentsToMinimumValues()
        {
            Left = float.MaxValue;
            Top = float.MaxValue;
            Right = float.MinValue;
            Bottom = float.MinValue;
        }
    }
}
