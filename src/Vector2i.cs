/*
 * An int 2D vector with add, subtract and componentwise equality; Equals and GetHashCode agree
 * with ==, and ToPoint converts to System.Drawing.
 */
using System.Drawing;

namespace TE
{
    /// <summary>
    /// A 2D vector with int components (pixel sizes and screen positions).
    /// </summary>
    public struct Vector2i
    {
        public int X;
        public int Y;

        public Vector2i(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        /// <summary>
        /// Components add and subtract separately; (3, 4) - (1, 5) gives (2, -1).
        /// </summary>
        public static Vector2i operator +(Vector2i left, Vector2i right)
        {
            return new Vector2i(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2i operator -(Vector2i left, Vector2i right)
        {
            return new Vector2i(left.X - right.X, left.Y - right.Y);
        }

        public static bool operator ==(Vector2i left, Vector2i right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=(Vector2i left, Vector2i right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // A boxed value of another type, or null, is never equal.
            return obj is Vector2i && this == (Vector2i)obj;
        }

        public override int GetHashCode()
        {
            // Equal vectors give equal hashes; (1, 2) gives 1 ^ 794 = 795.
            return X ^ (Y * 397);
        }
    }
}
