// Stand-in for the AdvanceMath library (no package registry serves it): the Vector4D struct,
// written from the engine's callers. Only the members that src/ uses are here.
namespace AdvanceMath
{
    /// <summary>
    /// A 4D vector with float components.
    /// </summary>
    public struct Vector4D
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4D(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4D operator *(Vector4D source, float scalar)
        {
            return new Vector4D(source.X * scalar, source.Y * scalar, source.Z * scalar, source.W * scalar);
        }

        public static Vector4D operator *(float scalar, Vector4D source)
        {
            return source * scalar;
        }
    }
}
