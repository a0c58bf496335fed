/*
 * Collects vertices with a color, and optionally a texture coordinate, then draws them using its
 * texture, draw mode, color and shaders. Vertices and VerticeCount expose what has been added.
 * Dispose is declared directly because the interface does not extend IDisposable, so a using
 * statement cannot hold it.
 */
using AdvanceMath;

namespace TE
{
    public interface IShapeBuffer
    {
        ITexture Texture {
            get;
            set;
        }

        ShapeDrawMode ShapeDrawMode
        {
            get;
            set;
        }

        /// <summary>
        /// The four overloads differ only in whether the position comes as a Vector3D or three
        /// floats, and whether a texture coordinate is given.
        /// </summary>
        void AddVertice(Vector3D vertexCoord, ColorF vertexColor);
        void AddVertice(float x, float y, float z, ColorF vertexColor);
        void AddVertice(Vector3D vertexCoord, Vector2D texCoord, ColorF vertexColor);
        void AddVertice(float x, float y, float z, float u, float v, ColorF vertexColor);

        ColorF Color { get; set; }
        BatchLinkedShader Shaders { get; set; }
        VertexPositionColor[] Vertices { get; }
        int VerticeCount { get; }

        void Draw();
        void Clear();
        void Dispose();
    }
}
