// Stand-in for the AdvanceMath library (no package registry serves it): the Vector3D struct,
// written from the engine's callers. Only the members that src/ uses are here.
using System;

namespace AdvanceMath
{
    /// <summary>
    /// A 3D vector with float components.
    /// </summary>
    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3D Zero = new Vector3D(0, 0, 0);

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Length of the vector. Setting it scales the vector to the new length, keeping its direction.
        /// </summary>
        public float Magnitude
        {
            get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
            set
            {
                float length = Magnitude;
                if (length > 0)
                {
                    float scale = value / length;
                    X *= scale;
                    Y *= scale;
                    Z *= scale;
                }
            }
        }

        public float MagnitudeSq
        {
            get { return X * X + Y * Y + Z * Z; }
        }

        /// <summary>
        /// The vector scaled to length 1 (the zero vector stays zero).
        /// </summary>
        public Vector3D Normalized
        {
            get
            {
                float length = Magnitude;
                return length > 0 ? new Vector3D(X / length, Y / length, Z / length) : Zero;
            }
        }

        public static void Normalize(ref Vector3D source)
        {
            source = source.Normalized;
        }

        /// <summary>
        /// Rotates this vector in place around the X axis by the given angle in degrees.
        /// </summary>
        public void RotateX(float degreeAngle)
        {
            double rad = degreeAngle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            float y = Y * cos - Z * sin;
            Z = Y * sin + Z * cos;
            Y = y;
        }

        /// <summary>
        /// Rotates this vector in place around the Y axis by the given angle in degrees.
        /// </summary>
        public void RotateY(float degreeAngle)
        {
            double rad = degreeAngle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            float x = X * cos + Z * sin;
            Z = -X * sin + Z * cos;
            X = x;
        }

        /// <summary>
        /// Rotates this vector in place around the Z axis by the given angle in degrees.
        /// </summary>
        public void RotateZ(float degreeAngle)
        {
            double rad = degreeAngle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            float x = X * cos - Y * sin;
            Y = X * sin + Y * cos;
            X = x;
        }

        public Vector2D ToVector2D()
        {
            return new Vector2D(X, Y);
        }

        public static float Dot(Vector3D left, Vector3D right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static void Cross(ref Vector3D left, ref Vector3D right, out Vector3D result)
        {
            result = new Vector3D(
                left.Y * right.Z - left.Z * right.Y,
                left.Z * right.X - left.X * right.Z,
                left.X * right.Y - left.Y * right.X);
        }

        public static Vector3D operator +(Vector3D left, Vector3D right)
        {
            return new Vector3D(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3D operator -(Vector3D left, Vector3D right)
        {
            return new Vector3D(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3D operator +(Vector3D left, Vector2D right)
        {
            return new Vector3D(left.X + right.X, left.Y + right.Y, left.Z);
        }

        public static Vector3D operator -(Vector3D left, Vector2D right)
        {
            return new Vector3D(left.X - right.X, left.Y - right.Y, left.Z);
        }

        public static Vector3D operator -(Vector3D source)
        {
            return new Vector3D(-source.X, -source.Y, -source.Z);
        }

        public static Vector3D operator *(Vector3D source, float scalar)
        {
            return new Vector3D(source.X * scalar, source.Y * scalar, source.Z * scalar);
        }

        public static Vector3D operator *(float scalar, Vector3D source)
        {
            return new Vector3D(source.X * scalar, source.Y * scalar, source.Z * scalar);
        }

        /// <summary>
        /// The dot product of two vectors.
        /// </summary>
        public static float operator *(Vector3D left, Vector3D right)
        {
            return Dot(left, right);
        }

        public static Vector3D operator /(Vector3D source, float scalar)
        {
            return new Vector3D(source.X / scalar, source.Y / scalar, source.Z / scalar);
        }

        public static bool operator ==(Vector3D left, Vector3D right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public static bool operator !=(Vector3D left, Vector3D right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3D && this == (Vector3D)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }
}
