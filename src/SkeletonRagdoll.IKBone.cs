/*
 * Describes one 2D inverse-kinematics bone by its start point, its length and a world angle in
 * radians, converted from degrees on construction.
 */
using AdvanceMath;

namespace TE
{
    public class IKBone
    {
        public Vector2D startPosition;
        public float length;
        internal float radianAngle;

        public float minAngle = -1f;
        public float maxAngle = 1f;

        public IKBone(Vector2D startPosition, float length, float degreeAngle)
        {
            this.startPosition = startPosition;
            this.length = length;
            this.radianAngle = Matf.ToRadians(degreeAngle);
        }

        public float WorldRadianAngle
        {
            get { return radianAngle; }
        }

        /// <summary>
        /// Returns the bone's end as an offset from startPosition, not as a world point: (length,
        /// 0) rotated by the angle, so angle 0 points along +x.
        /// </summary>
        public Vector2D endPosition
        {
            get
            {
                Vector2D vTemp = new Vector2D(length, 0);
                vTemp.Rotate(WorldRadianAngle);
                return vTemp;
            }
        }

        /// <summary>
        /// Same offset, but rotated from (0, length), so angle 0 points along +y.
        /// </summary>
        public Vector2D EndPositionFixed
        {
            get
            {
                Vector2D vTemp = new Vector2D(0, length);
                vTemp.Rotate(WorldRadianAngle);
                return vTemp;
            }
        }

        public override string ToString()
        {
            return startPosition + "  LEN: " + length + "  ANG: " + radianAngle;
        }
    }
}
