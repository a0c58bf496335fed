/*
 * Builds a drawable entity from a fixed vertex list: every vertex gets the same color in one
 * polygon-mode draw buffer, which is then registered for forward drawing.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Represents a general Entity.
    /// </summary>
    public class PolygonEntity : Entity
    {
        public PolygonEntity(Vector3D[] vertices, ColorF color)
        {
            int length = vertices.Length;

            // The buffer is sized to the vertex count before the vertices are added.
            DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(length, ShapeDrawMode.Polygon);

            for (int i = 0; i < length; i++)
            {
                DrawBuffer.AddVertice(vertices[i], color);
            }

            ForwardDrawBufferList.Add(DrawBuffer);
        }
    }
}
