using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A light struct form of OBRect2D for particles: an oriented rectangle with a position, depth,
    /// size, center offset, scale and an angle in degrees.
    /// </summary>
    public struct OBRect2DStruct
    {
        public Vector2D Position2D;
        public float ZPosition;
        public float Width;
        public float Height;
        private float centerXOffset;
        public float CenterYOffset;
        public float XScale;
        public float YScale;

        /// <summary>
        /// Angle in degrees.
        /// </summary>
        public float Angle;

        /// <param name="x">x position of the center.</param>
        /// <param name="y">y position of the center.</param>
        /// <param name="width">width of the rectangle.</param>
        /// <param name="height">height of the rectangle.</param>
        /// <param name="centerXOffset">x-offset of the center from the left edge.</param>
        /// <param name="centerYOffset">y-offset of the center from the top edge.</param>
        /// <param name="depth">z-position.</param>
        /// <param name="degreeAngle">angle in degrees.</param>
        public OBRect2DStruct(float x, float y, float width, float height, float centerXOffset, float centerYOffset, float depth, float degreeAngle)
        {
            Position2D = new Vector2D(x, y);
            ZPosition = depth;
            Width = width;
            Height = height;
            this.centerXOffset = centerXOffset;
            CenterYOffset = centerYOffset;
            XScale = 1f;
            YScale = 1f;
            Angle = degreeAngle;
        }

        public Vector3D Position
        {
            get { return Position2D.ToVector3D(ZPosition); }
            set
            {
                Position2D = value.ToVector2D();
                ZPosition = value.Z;
            }
        }

        /// <summary>
        /// The scaled corners, rotated around the position.
        /// </summary>
        public void GetCorners(out Vector2D upperLeft, out Vector2D upperRight, out Vector2D lowerLeft, out Vector2D lowerRight)
        {
            float rad = Matf.ToRadians(Angle);
            float sin = Matf.Sin(rad);
            float cos = Matf.Cos(rad);
            float left = -centerXOffset * XScale;
            float top = -CenterYOffset * YScale;
            float right = left + Width * XScale;
            float bottom = top + Height * YScale;
            upperLeft = RotatedCorner(left, top, sin, cos);
            upperRight = RotatedCorner(right, top, sin, cos);
            lowerLeft = RotatedCorner(left, bottom, sin, cos);
            lowerRight = RotatedCorner(right, bottom, sin, cos);
        }

        private Vector2D RotatedCorner(float dx, float dy, float sin, float cos)
        {
            return new Vector2D(Position2D.X + dx * cos - dy * sin, Position2D.Y + dy * cos + dx * sin);
        }
    }
}
