using System;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Float math helpers: angle conversion, clamping, interpolation and the shared random generator.
    /// </summary>
    public static class Matf
    {
        public const float PiOver2 = (float)(Math.PI / 2.0);

        /// <summary>
        /// Multiplier that turns a colour byte (0..255) into a float component (0..1).
        /// </summary>
        public const float ColorbyteToFloatMultiplier = 1f / 255f;

        /// <summary>
        /// The random generator shared by the engine.
        /// </summary>
        public static readonly Randomizer Random = new Randomizer();

        public static float ToRadians(this float degrees)
        {
            return degrees * (float)(Math.PI / 180.0);
        }

        public static float ToDegrees(float radians)
        {
            return radians * (float)(180.0 / Math.PI);
        }

        public static float Sin(float radians)
        {
            return (float)Math.Sin(radians);
        }

        public static float Cos(float radians)
        {
            return (float)Math.Cos(radians);
        }

        public static float ClampToRange(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static int ClampToRange(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static float ClampToZeroOneRange(float value)
        {
            return ClampToRange(value, 0f, 1f);
        }

        /// <summary>
        /// Where value lies between min and max: 0 at min, 1 at max (not clamped).
        /// </summary>
        public static float MinMaxNormalize(float value, float min, float max)
        {
            return (value - min) / (max - min);
        }

        public static float Min(float[] values)
        {
            float min = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                }
            }
            return min;
        }

        public static float Max(float[] values)
        {
            float max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                {
                    max = values[i];
                }
            }
            return max;
        }

        /// <summary>
        /// The smallest power of two that is at least value.
        /// </summary>
        public static int NextPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }
            return result;
        }

        /// <summary>
        /// A float component (0..1) as a colour byte (0..255); values outside 0..1 are clamped.
        /// </summary>
        public static byte ColorFloatToByte(float value)
        {
            return (byte)Math.Round(ClampToZeroOneRange(value) * 255f);
        }

        public static float LinearInterpolate(float from, float to, float t)
        {
            return from + (to - from) * t;
        }

        public static Vector2D LinearInterpolate(Vector2D from, Vector2D to, float t)
        {
            return from + (to - from) * t;
        }

        public static Vector3D LinearInterpolate(Vector3D from, Vector3D to, float t)
        {
            return from + (to - from) * t;
        }

        public static ColorF LinearInterpolate(ColorF from, ColorF to, float t)
        {
            return new ColorF(LinearInterpolate(from.R, to.R, t), LinearInterpolate(from.G, to.G, t),
                LinearInterpolate(from.B, to.B, t), LinearInterpolate(from.A, to.A, t));
        }

        /// <summary>
        /// Eases t (0..1) with half a cosine wave: slow at both ends, 0 at 0 and 1 at 1.
        /// </summary>
        public static float CosineSmooth(float t)
        {
            return (1f - (float)Math.Cos(t * Math.PI)) * 0.5f;
        }

        /// <summary>
        /// CosineSmooth applied twice, for a flatter start and end.
        /// </summary>
        public static float SuperCosineSmooth(float t)
        {
            return CosineSmooth(CosineSmooth(t));
        }

        public static float CosineInterpolate(float from, float to, float t)
        {
            return LinearInterpolate(from, to, CosineSmooth(t));
        }

        public static Vector2D CosineInterpolate(Vector2D from, Vector2D to, float t)
        {
            return LinearInterpolate(from, to, CosineSmooth(t));
        }

        public static Vector3D CosineInterpolate(Vector3D from, Vector3D to, float t)
        {
            return LinearInterpolate(from, to, CosineSmooth(t));
        }

        /// <summary>
        /// Moves current part of the way towards target: the share deltaTime * speed of the remaining
        /// difference (at most all of it), so the value eases in without overshooting.
        /// </summary>
        public static float InterpolateTowardsValue(float current, float target, float deltaTime, float speed)
        {
            return LinearInterpolate(current, target, ClampToZeroOneRange(deltaTime * speed));
        }

        public static Vector3D InterpolateTowardsValue(Vector3D current, Vector3D target, float deltaTime, float speed)
        {
            return LinearInterpolate(current, target, ClampToZeroOneRange(deltaTime * speed));
        }

        /// <summary>
        /// Moves current towards target by a fixed step of deltaTime * speed, stopping at target.
        /// </summary>
        public static float AdjustTowardsValue(float current, float target, float deltaTime, float speed)
        {
            float step = deltaTime * speed;
            if (current < target)
            {
                return Math.Min(current + step, target);
            }
            return Math.Max(current - step, target);
        }

        /// <summary>
        /// Rotates point in place around the origin by the given angle in radians.
        /// </summary>
        public static void RotatePoint(ref Vector2D point, float radianAngle)
        {
            point = Vector2D.Rotate(radianAngle, point);
        }

        /// <summary>
        /// Tells on which side of the line from lineStart to lineEnd the point is: true when the turn
        /// lineStart, lineEnd, point is positive (cross product above zero).
        /// </summary>
        public static bool WhichSideOfLineAPointIs(Vector2D lineStart, Vector2D lineEnd, Vector2D point)
        {
            return (lineEnd.X - lineStart.X) * (point.Y - lineStart.Y) - (lineEnd.Y - lineStart.Y) * (point.X - lineStart.X) > 0;
        }
    }
}
