// Stand-in for the AdvanceMath library (no package registry serves it): the Vector2D struct,
// written from the engine's callers. Only the members that src/ uses are here.
using System;

namespace AdvanceMath
{
    /// <summary>
    /// A 2D vector with float components.
    /// </summary>
    public struct Vector2D
    {
        public float X;
        public float Y;

        public static readonly Vector2D Zero = new Vector2D(0, 0);

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Length of the vector. Setting it scales the vector to the new length, keeping its direction.
        /// </summary>
        public float Magnitude
        {
            get { return (float)Math.Sqrt(X * X + Y * Y); }
            set
            {
                float length = Magnitude;
                if (length > 0)
                {
                    float scale = value / length;
                    X *= scale;
                    Y *= scale;
                }
            }
        }

        public float MagnitudeSq
        {
            get { return X * X + Y * Y; }
        }

        /// <summary>
        /// Angle of the vector in radians, measured from the positive X axis. Setting it turns the
        /// vector to the new angle, keeping its length.
        /// </summary>
        public float Angle
        {
            get { return (float)Math.Atan2(Y, X); }
            set
            {
                float length = Magnitude;
                X = length * (float)Math.Cos(value);
                Y = length * (float)Math.Sin(value);
            }
        }

        /// <summary>
        /// The vector scaled to length 1 (the zero vector stays zero).
        /// </summary>
        public Vector2D Normalized
        {
            get
            {
                float length = Magnitude;
                return length > 0 ? new Vector2D(X / length, Y / length) : Zero;
            }
        }

        /// <summary>
        /// The vector turned a quarter turn: (Y, -X).
        /// </summary>
        public Vector2D RightHandNormal
        {
            get { return new Vector2D(Y, -X); }
        }

        /// <summary>
        /// Returns the vector rotated by the given angle in radians.
        /// </summary>
        public static Vector2D Rotate(float radianAngle, Vector2D source)
        {
            float cos = (float)Math.Cos(radianAngle);
            float sin = (float)Math.Sin(radianAngle);
            return new Vector2D(source.X * cos - source.Y * sin, source.X * sin + source.Y * cos);
        }

        /// <summary>
        /// Rotates this vector in place by the given angle in radians.
        /// </summary>
        public void Rotate(float radianAngle)
        {
            this = Rotate(radianAngle, this);
        }

        public Vector2D Rotated(float radianAngle)
        {
            return Rotate(radianAngle, this);
        }

        public Vector3D ToVector3D()
        {
            return new Vector3D(X, Y, 0);
        }

        public Vector3D ToVector3D(float z)
        {
            return new Vector3D(X, Y, z);
        }

        public static void Dot(ref Vector2D left, ref Vector2D right, ref float result)
        {
            result = left.X * right.X + left.Y * right.Y;
        }

        public static Vector2D operator +(Vector2D left, Vector2D right)
        {
            return new Vector2D(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2D operator -(Vector2D left, Vector2D right)
        {
            return new Vector2D(left.X - right.X, left.Y - right.Y);
        }

        public static Vector2D operator -(Vector2D source)
        {
            return new Vector2D(-source.X, -source.Y);
        }

        public static Vector2D operator *(Vector2D source, float scalar)
        {
            return new Vector2D(source.X * scalar, source.Y * scalar);
        }

        public static Vector2D operator *(float scalar, Vector2D source)
        {
            return new Vector2D(source.X * scalar, source.Y * scalar);
        }

        /// <summary>
        /// The dot product of two vectors.
        /// </summary>
        public static float operator *(Vector2D left, Vector2D right)
        {
            return left.X * right.X + left.Y * right.Y;
        }

        public static Vector2D operator /(Vector2D source, float scalar)
        {
            return new Vector2D(source.X / scalar, source.Y / scalar);
        }

        public static bool operator ==(Vector2D left, Vector2D right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=(Vector2D left, Vector2D right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2D && this == (Vector2D)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
    }
}
