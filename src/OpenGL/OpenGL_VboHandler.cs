/*
 * Builds two static GPU buffers on construction, which needs a current GL context. The first is a
 * four-vertex quad with interleaved position and texcoord, 5 floats per vertex. The second is a
 * sphere of 24 × 16 × 6 = 2304 position-only vertices. Each shape has a pair of calls:
 * SetClienstateFor… enables the matching arrays and points them into that shape's buffer, then
 * Render… draws it. The set call must come first, and again after the other shape's set call. The
 * sizes of both arrays are added to the GPU memory tally.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    /// <summary>
    /// Two shared buffer objects: a unit quad centred on the origin (x and y from -0.5 to 0.5, with
    /// texcoords 0..1 from the top left) and a unit sphere (radius 1) as triangles whose normals are
    /// their positions. The renderer sets a buffer's client state once, then renders it many times.
    /// </summary>
    public class OpenGL_VboHandler
    {
        /// <summary>
        /// 24 slices around and 16 stacks from pole to pole give 24 × 16 × 2 = 768 triangles.
        /// </summary>
        private const int SphereSlices = 24;
        private const int SphereStacks = 16;

        private int quadVboHandle;
        private int sphereVboHandle;
        /// <summary>
        /// Number of three-float vertices in the sphere buffer, handed to DrawArrays.
        /// </summary>
        private int sphereVertexCount;

        public OpenGL_VboHandler()
        {
            // Each row is x, y, z, u, v. The 5-float stride and the texcoord offset in
            // SetClienstateForQuadVBO depend on this layout.
            float[] quad =
            {
                -0.5f, -0.5f, 0f, 0f, 0f,
                0.5f, -0.5f, 0f, 1f, 0f,
                0.5f, 0.5f, 0f, 1f, 1f,
                -0.5f, 0.5f, 0f, 0f, 1f
            };
            GL.GenBuffers(1, out quadVboHandle);
            GL.BindBuffer(BufferTarget.ArrayBuffer, quadVboHandle);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(quad.Length * sizeof(float)), quad, BufferUsageHint.StaticDraw);

            float[] sphere = CreateSphereTriangles();
            sphereVertexCount = sphere.Length / 3;
            GL.GenBuffers(1, out sphereVboHandle);
            GL.BindBuffer(BufferTarget.ArrayBuffer, sphereVboHandle);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(sphere.Length * sizeof(float)), sphere, BufferUsageHint.StaticDraw);

            // Unbinds so that later client-memory vertex pointers are not read through this
            // buffer.
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GraphicsManager.ChangeGPUVBOMemoryUsed((quad.Length + sphere.Length) * sizeof(float));
        }

        public void SetClienstateForQuadVBO()
        {
            GL_StateMachine.VertexArray = true;
            GL_StateMachine.TexCoordArray = true;
            // Normals are off because the quad buffer holds none; otherwise a normal pointer left
            // over from the sphere would be read.
            GL_StateMachine.NormalArray = false;

            GL.BindBuffer(BufferTarget.ArrayBuffer, quadVboHandle);
            GL.VertexPointer(3, VertexPointerType.Float, 5 * sizeof(float), IntPtr.Zero);
            // Texcoords start 12 bytes into each 20-byte vertex, after x, y and z.
            GL.TexCoordPointer(2, TexCoordPointerType.Float, 5 * sizeof(float), (IntPtr)(3 * sizeof(float)));
        }

        public void RenderQuadVBO()
        {
            GL.DrawArrays(PrimitiveType.Quads, 0, 4);
        }

        public void SetClienstateForSphereVBO()
        {
            GL_StateMachine.VertexArray = true;
            GL_StateMachine.TexCoordArray = false;
            GL_StateMachine.NormalArray = true;

            GL.BindBuffer(BufferTarget.ArrayBuffer, sphereVboHandle);
            GL.VertexPointer(3, VertexPointerType.Float, 3 * sizeof(float), IntPtr.Zero);
            // The same offset and stride serve as normals, because on a unit sphere centred at the
            // origin each position is already its unit normal.
            GL.NormalPointer(NormalPointerType.Float, 3 * sizeof(float), IntPtr.Zero);
        }

        public void RenderSphereVBO()
        {
            GL.DrawArrays(PrimitiveType.Triangles, 0, sphereVertexCount);
        }

        /// <summary>
        /// Stacks run from the -z pole to the +z pole; each quad of the grid becomes two
        /// counter-clockwise triangles seen from outside.
        /// </summary>
        private static float[] CreateSphereTriangles()
        {
            List<float> triangles = new List<float>();
            for (int stack = 0; stack < SphereStacks; stack++)
            {
                for (int slice = 0; slice < SphereSlices; slice++)
                {
                    AddSpherePoint(triangles, stack, slice);
                    // On the last slice, slice + 1 reaches 24, which gives an azimuth of 2π, the
                    // same point as slice 0, so the seam closes.
                    AddSpherePoint(triangles, stack, slice + 1);
                    AddSpherePoint(triangles, stack + 1, slice + 1);

                    AddSpherePoint(triangles, stack, slice);
                    AddSpherePoint(triangles, stack + 1, slice + 1);
                    AddSpherePoint(triangles, stack + 1, slice);
                }
            }
            return triangles.ToArray();
        }

        private static void AddSpherePoint(List<float> triangles, int stack, int slice)
        {
            // polar runs from 0 to π. Stack 0 gives z = -1, the -z pole, and stack 16 gives z = 1.
            // Stack 8 gives π/2, so z ≈ 0, a point on the equator.
            double polar = Math.PI * stack / SphereStacks;
            double azimuth = 2.0 * Math.PI * slice / SphereSlices;
            triangles.Add((float)(Math.Sin(polar) * Math.Cos(azimuth)));
            triangles.Add((float)(Math.Sin(polar) * Math.Sin(azimuth)));
            triangles.Add((float)-Math.Cos(polar));
        }
    }
}
