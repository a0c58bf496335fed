/*
 * Declares the rendering backend. It loads textures and derives atlas sub-textures from them,
 * builds shader textures, shape buffers and model batches, and draws lines, triangles, quads,
 * circles and 3D primitives. It also exposes PushMatrix and PopMatrix with RotateZ and Translate
 * for transforms, and a scissor rectangle that can be set and disabled. Most primitives come in 2D
 * and 3D forms, with float and vector overloads and a single-colour or multi-colour variant.
 */
using AdvanceMath;

namespace TE
{
    public interface IGraphicsCore
    {
        /// <summary>
        /// The settings argument is passed by ref, so the implementation may read and write it; the
        /// caller must pass a variable, not a property.
        /// </summary>
        ITexture LoadTexture(string fullFilename, ref TextureSettings settings);
        /// <summary>
        /// Builds a texture for one atlas image on top of a texture already obtained, for example
        /// from LoadTexture, instead of reading a file.
        /// </summary>
        ITexture CreateReferenceTexture(TextureAtlasInfoSingleImage image, ITexture referencedTexture, ref TextureSettings settings);


        /// <summary>
        /// Groups a base texture with a normal map and a gloss map into one IShaderTexture.
        /// </summary>
        IShaderTexture CreateShaderTexture(ITexture texture, ITexture normalmap, ITexture glossmap);

        IShapeBuffer CreateDrawBuffer(int size, ShapeDrawMode mode);

        /// <summary>
        /// One overload lets the caller choose isDynamic; the parameterless one leaves that choice
        /// to the implementation.
        /// </summary>
        IModelRenderBatch CreateModelRenderBatch();
        IModelRenderBatch CreateModelRenderBatch(bool isDynamic);

        /// <summary>
        /// Both corners are measured from the top, upper-left first; DisableScissorTest ends the
        /// clipping.
        /// </summary>
        void SetAndEnableScissorTest(Vector2D upperLeftCornerPercentFromTop,
                                                      Vector2D lowerRightCornerPercentFromTop);

        void DisableScissorTest();

        /// <summary>
        /// Pair each PushMatrix with a PopMatrix, so that RotateZ and Translate calls made between
        /// them do not carry over into later drawing.
        /// </summary>
        void PushMatrix();
        void PopMatrix();

        /// <summary>
        /// RotateZ takes degrees, while the physics contracts work in radians.
        /// </summary>
        void RotateZ(float degrees);
        void Translate(Vector3D translation);


        /// <summary>
        /// Each line shape has a one-colour overload and one that adds color2, in float and vector
        /// forms. A width is passed on every call.
        /// </summary>
        void DrawLine(float x1, float y1,
                        float x2, float y2,
                        float width,
                        ColorF color);

        void DrawLine(float x1, float y1,
                        float x2, float y2,
                        float width,
                        ColorF color,
                        ColorF color2);

        void DrawLine(Vector2D point1, Vector2D point2, float width, ColorF color);
        void DrawLine(Vector2D point1, Vector2D point2, float width, ColorF color, ColorF color2);

        /// <summary>
        /// 3D lines add a z coordinate per end. DrawLine3DDashed exists only as a single-colour
        /// vector form.
        /// </summary>
        void DrawLine3D(float x1, float y1, float z1,
                        float x2, float y2, float z2,
                        float width,
                        ColorF color);

        void DrawLine3D(float x1, float y1, float z1,
                     float x2, float y2, float z2,
                     float width,
                     ColorF color,
                     ColorF color2);

        void DrawLine3D(Vector3D point1, Vector3D point2, float width, ColorF color);
        void DrawLine3D(Vector3D point1, Vector3D point2, float width, ColorF color, ColorF color2);
        void DrawLine3DDashed(Vector3D point1, Vector3D point2, float width, ColorF color);

        /// <summary>
        /// Takes 2D vertices with a Vector3D offset, so one outline array can be placed at a depth
        /// without rebuilding it.
        /// </summary>
        void DrawLineLoop(Vector2D[] vertices, Vector3D offset, float width, ColorF color);

        /// <summary>
        /// Triangle overloads take either one colour for the shape or color1 to color3, one for
        /// each corner.
        /// </summary>
        void DrawTriangle(float x1, float y1,
                        float x2, float y2,
                        float x3, float y3,
                        ColorF color);

        void DrawTriangle(float x1, float y1,
                        float x2, float y2,
                        float x3, float y3,
                        ColorF color1,
                        ColorF color2,
                        ColorF color3);

        void DrawTriangle(Vector2D p1, Vector2D p2, Vector2D p3, ColorF color);
        void DrawTriangle(Vector2D p1, Vector2D p2, Vector2D p3, ColorF color1, ColorF color2, ColorF color3);

        void DrawTriangle3D(float x1, float y1, float z1,
                          float x2, float y2, float z2,
                          float x3, float y3, float z3,
                          ColorF color);

        void DrawTriangle3D(float x1, float y1, float z1,
                       float x2, float y2, float z2,
                       float x3, float y3, float z3,
                       ColorF color1,
                       ColorF color2,
                       ColorF color3);

        void DrawTriangle3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color);
        void DrawTriangle3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color1, ColorF color2, ColorF color3);

        /// <summary>
        /// Border overloads: 2D with or without an explicit width, and 3D without one.
        /// </summary>
        void DrawQuadBorder(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, ColorF color);
        void DrawQuadBorder(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, float width, ColorF color);
        void DrawQuadBorder(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color);

        /// <summary>
        /// Quads take four corners with either one colour or color1 to color4, one for each corner.
        /// </summary>
        void DrawQuad(float x1, float y1,
                        float x2, float y2,
                        float x3, float y3,
                        float x4, float y4,
                        ColorF color);

        void DrawQuad(float x1, float y1,
                      float x2, float y2,
                      float x3, float y3,
                      float x4, float y4,
                      ColorF color1,
                      ColorF color2,
                      ColorF color3,
                      ColorF color4);

        void DrawQuad(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, ColorF color);
        void DrawQuad(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, ColorF color1, ColorF color2, ColorF color3, ColorF color4);

        void DrawQuad3D(float x1, float y1, float z1,
                        float x2, float y2, float z2,
                        float x3, float y3, float z3,
                        float x4, float y4, float z4,
                        ColorF color);
        void DrawQuad3D(float x1, float y1, float z1,
                        float x2, float y2, float z2,
                        float x3, float y3, float z3,
                        float x4, float y4, float z4,
                        ColorF color1,
                        ColorF color2,
                        ColorF color3,
                        ColorF color4);

        void DrawQuad3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color);
        void DrawQuad3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color1, ColorF color2, ColorF color3, ColorF color4);


        /// <summary>
        /// Takes VertexPositionColor vertices together with a separate color argument.
        /// </summary>
        void DrawPoly3D(VertexPositionColor[] vertices, ColorF color);

        /// <summary>
        /// Draws a 2D vertex array as triangles in one colour, shifted by a 3D offset.
        /// </summary>
        void DrawTriangles2D(Vector2D[] vertices,
                            ColorF color,
                            Vector3D offset);

        void DrawTriangles2DTextured(Vector2D[] vertices,
                                        Vector2D[] texCoords,
                                        ColorF color,
                                        Vector3D verticeOffset,
                                        ITexture texture);

        /// <summary>
        /// Adds texcoordOffset, a Vector2D kept separate from the 3D vertex offset.
        /// </summary>
        void DrawTriangles2DTextured(Vector2D[] vertices,
                                Vector2D[] texCoords,
                                ColorF color,
                                Vector3D verticeOffset,
                                Vector2D texcoordOffset,
                                ITexture texture);

        /// <summary>
        /// DrawCircle and DrawCircleFilled take the same arguments: a 3D centre, a radius and a
        /// colour.
        /// </summary>
        void DrawCircle(Vector3D position, float radius, ColorF color);

        void DrawCircleFilled(Vector3D position, float radius, ColorF color);

        /// <summary>
        /// These 3D shape calls take no arguments, so the call itself carries no position, size or
        /// colour.
        /// </summary>
        void DrawSphere3D();
        void DrawCone3DFaster();
        void DrawDisk3DFaster();
        void DrawCylinder3DFaster();
    }
}
