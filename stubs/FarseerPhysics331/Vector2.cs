/*
 * Stand-in for the modified Farseer Physics 3.3.1 (namespace FarseerPhysics331), which no package
 * registry serves. This file: its Vector2, holding only what the engine calls. The simulation runs in
 * the served Aether.Physics2D package; the implicit conversions to and from Aether's Vector2 are how
 * the stand-in hands values on to it.
 */
using System;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;

namespace FarseerPhysics331
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero
        {
            get { return new Vector2(); }
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator *(Vector2 a, float s)
        {
            return new Vector2(a.X * s, a.Y * s);
        }

        public static explicit operator AdvanceMath.Vector2D(Vector2 v)
        {
            return new AdvanceMath.Vector2D(v.X, v.Y);
        }

        public static explicit operator Vector2(AdvanceMath.Vector2D v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static implicit operator AVector2(Vector2 v)
        {
            return new AVector2(v.X, v.Y);
        }

        public static implicit operator Vector2(AVector2 v)
        {
            return new Vector2(v.X, v.Y);
        }
    }
}
