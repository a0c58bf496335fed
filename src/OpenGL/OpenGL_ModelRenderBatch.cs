/*
 * Collects model vertices in a list, then uploads them into a new vertex buffer and a matching
 * index buffer whose entries are 0, 1, 2 and so on, so index i draws vertex i. Bake may run again;
 * each time it releases the previous buffer first and adds the new byte total to the GPU memory
 * tally. Bind must come before any Draw or UpdateVertices, because those go straight to the baked
 * buffer. The Draw overloads without a mode draw quads.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    /// <summary>
    /// A model batch over a VBO: vertices are gathered with AddVertice, then baked into a vertex
    /// buffer with an identity index buffer, so an index range is the same vertex range. Every
    /// caller lays its models out as quads of 4 vertices, so Quads is the default mode.
    /// </summary>
    public class OpenGL_ModelRenderBatch : IModelRenderBatch
    {
        /// <summary>
        /// Null until the first Bake and again after Dispose; every member that uses it needs a
        /// Bake first.
        /// </summary>
        private VBO vbo;
        /// <summary>
        /// The gathered vertices stay here after baking. Bake(bool) copies them out, so vertices
        /// added after a bake have no effect until the next bake.
        /// </summary>
        private List<VertexPositionTexcoordNormalScale> vertices = new List<VertexPositionTexcoordNormalScale>();

        public ModelRenderBatchSettings Settings { get; set; }

        public int VerticeCount
        {
            get { return vertices.Count; }
        }

        public List<VertexPositionTexcoordNormalScale> Vertices
        {
            get { return vertices; }
        }

        public void AddVertice(VertexPositionTexcoordNormalScale vertice)
        {
            vertices.Add(vertice);
        }

        /// <summary>
        /// Replaces the baked vertex data; Bind must have been called first.
        /// </summary>
        public void UpdateVertices(VertexPositionTexcoordNormalScale[] vertices, int length)
        {
            vbo.UpdateVertices(vertices, length);
        }

        public void Bake(bool isDynamic)
        {
            Bake(isDynamic, vertices.ToArray());
        }

        public void Bake(bool isDynamic, VertexPositionTexcoordNormalScale[] vertices)
        {
            if (vbo != null)
            {
                vbo.Dispose();
            }

            vbo = new VBO();
            vbo.VerticeStride = VertexPositionTexcoordNormalScale.Size;
            vbo.NumElements = vertices.Length;

            // Identity indices: 8 vertices give the element buffer 0..7, so Draw(4, 4) draws
            // vertices 4..7, the second quad.
            ushort[] indices = new ushort[vertices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = (ushort)i;
            }

            GL.GenBuffers(1, out vbo.VboID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo.VboID);
            // The dynamic hint is chosen when the caller means to replace the data later through
            // UpdateVertices.
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length * VertexPositionTexcoordNormalScale.Size), vertices, isDynamic ? BufferUsageHint.DynamicDraw : BufferUsageHint.StaticDraw);

            GL.GenBuffers(1, out vbo.EboID);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, vbo.EboID);
            GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(indices.Length * sizeof(ushort)), indices, BufferUsageHint.StaticDraw);

            // Kept on the VBO and reported to GraphicsManager as the same amount. For example, 8
            // vertices give 8 × Size bytes of vertices plus 16 bytes of indices.
            vbo.totalSizeInBytes = vertices.Length * VertexPositionTexcoordNormalScale.Size + indices.Length * sizeof(ushort);
            GraphicsManager.ChangeGPUVBOMemoryUsed(vbo.totalSizeInBytes);
            if (PrivateConfig.DebugLogGPUVBOEvents)
            {
                Log.Write("Allocating " + vbo.totalSizeInBytes.ToStringInvariant() + " bytes of VBO memory.");
            }
        }

        public void Bind()
        {
            // The vertex array client state is switched on before the buffer sets its pointers.
            GL_StateMachine.VertexArray = true;
            vbo.BindVertexTexcoordNormalScale();
        }

        public void Draw()
        {
            vbo.Draw(BeginModeEnum.Quads);
        }

        public void Draw(BeginModeEnum beginMode)
        {
            vbo.Draw(beginMode);
        }

        public void Draw(int startIndex, int count)
        {
            vbo.Draw(startIndex, count, BeginModeEnum.Quads);
        }

        public void Draw(int startIndex, int count, BeginModeEnum beginMode)
        {
            vbo.Draw(startIndex, count, beginMode);
        }

        public void Dispose()
        {
            if (vbo != null)
            {
                vbo.Dispose();
                vbo = null;
            }
        }
    }
}
