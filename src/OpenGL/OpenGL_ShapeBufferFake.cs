/*
 * A shape buffer that keeps its vertices in ordinary arrays rather than in a GPU buffer.
 * AddVertice fills fixed arrays up to the size given at construction and mirrors each vertex into
 * verticesBlur at the same index. In blurriness mode, Draw rewrites each mirrored vertex color
 * from the vertex's depth relative to the focal plane, then calls DrawArrays inside a pushed
 * matrix. Clear resets the fill counter so the buffer fills again from index 0.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using AdvanceMath;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

namespace TE.OpenGL
{
    /// <summary>
    /// A faked (VBO-less) version of the shape buffer.
    /// </summary>
    public partial class OpenGL_ShapeBufferFake : IShapeBuffer
    {
        ITexture texture;
        ShapeDrawMode shapeDrawMode;
        BeginMode beginMode;

        VertexPositionColor[] vertices;
        VertexPositionColor[] verticesBlur;
        
        int size;
        int fillCounter;

        bool needsUpdate;
        bool hasTexture;
        bool hasNormals;


        public OpenGL_ShapeBufferFake(int size, ShapeDrawMode mode)
        {
            this.needsUpdate = true;

            this.size = size;
            vertices = new VertexPositionColor[size];
            verticesBlur = new VertexPositionColor[size];

            ShapeDrawMode = mode;

            this.beginMode = mode;

            // The buffer color starts as black.
            Color = ColorF.Black;
        }


        public ITexture Texture
        {
            get
            {
                return texture;
            }
            set
            {
                // hasTexture mirrors whether a texture is set, and null clears both fields.
                if (value == null)
                {
                    texture = null;
                    hasTexture = false;
                }
                else
                {
                    texture = value;
                    hasTexture = true;
                }
            }
        }


        public ShapeDrawMode ShapeDrawMode
        {
            get { return this.shapeDrawMode; }
            set
            {
                this.shapeDrawMode = value;
                this.beginMode = value;
            }
        }



        public void AddVertice(Vector3D vertexCoord, ColorF vertexColor)
        {
            // Overloads without texture coordinates pass u and v as 0.
            this.AddVertice(vertexCoord.X, vertexCoord.Y, vertexCoord.Z, 0, 0, vertexColor);
        }

        public void AddVertice(float x, float y, float z, ColorF vertexColor)
        {
            AddVertice(x, y, z, 0, 0, vertexColor);
        }



        public void AddVertice(Vector3D vertexCoord, Vector2D texCoord, ColorF vertexColor)
        {
            this.AddVertice(vertexCoord.X, vertexCoord.Y, vertexCoord.Z, texCoord.X, texCoord.Y, vertexColor);
        }



        public void AddVertice(float x, float y, float z, float u, float v, ColorF vertexColor)
        {
            // Once size vertices are stored, further adds log a warning and are dropped. With a
            // size of 4, the fifth add is ignored.
            if (this.fillCounter >= this.size)
            {
                Log.Write("Trying to add vertice to a full DrawBuffer. Ignoring.", DebugLevel.Warning);
                return;
            }
            vertices[this.fillCounter] = new VertexPositionColor(x, y, z, u, v, vertexColor);

            // Keeps the blur array aligned index for index with vertices, so Draw can rewrite blur
            // colors by the same index.
            verticesBlur[this.fillCounter] = vertices[this.fillCounter];

            this.fillCounter++;
        }


        /// <summary>
        /// This returns the whole array, including unfilled slots. VerticeCount gives the number of
        /// valid entries.
        /// </summary>
        public VertexPositionColor[] Vertices
        {
            get { return this.vertices; }
        }

        public ColorF Color
        {
            get;
            set;
        }

        public BatchLinkedShader Shaders
        {
            get;
            set;
        }

        public int VerticeCount
        {
            get { return this.fillCounter; }
        }

        public void Draw()
        {
            // An empty buffer returns before any GL call, including the matrix push.
            if (this.fillCounter == 0)
            {
                return;
            }


            // The push and pop keep the blur-mode scaling from affecting later drawing.
            GL.PushMatrix();

            if (GraphicsManager.RenderingMode == RenderMode.Blurriness)
            {
                GraphicsManager.Renderer.PostFxBlurMaskDisableShader();
                for (int i = 0; i < fillCounter; i++)
                {
                    // Blur is |focal plane Z + vertex z| / depth of field, capped at 1, then
                    // multiplied by 0.25. For example, a focal plane of 100, z of -50 and depth of
                    // field of 200 give 0.25 × 0.25 = 0.0625, which is about 16 as a byte.
                    byte v = Matf.ColorFloatToByte((Math.Min(1, Math.Abs((GraphicsManager.Renderer.PostFxBlurFocalPlaneZ + vertices[i].z) / GraphicsManager.Renderer.PostFxBlurDepthOfField))) * 0.25f);
                    // Packs an opaque alpha with v in bits 8–15 and bits 0–7.
                    verticesBlur[i].Color = 0xff000000 | (uint)v << 8 | v;
                }
                // Scales X and Y by 0.99 and Z to 0 for the blur-mode draw.
                GL.Scale(0.99f, 0.99f, 0f);
            }

            this.DrawArrays();

            if (GraphicsManager.RenderingMode == RenderMode.Blurriness)
            {
                GL.Scale(0.98f, 0.98f, 0f);
            }

            GL.PopMatrix();



        }

        public void Clear()
        {
            vertices.Initialize();

            // With the counter back at 0, VerticeCount reports 0 and Draw returns early until new
            // vertices are added, which then overwrite from index 0.
            fillCounter = 0;
            hasNormals = false;
        }

        public void Dispose()
        {
        }
    }
}
