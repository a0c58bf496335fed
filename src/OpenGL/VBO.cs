/*
 * Wraps an OpenGL vertex buffer and its element buffer of 16-bit indices for one mesh, together
 * with the fixed-function pointer setup that drawing needs. A caller binds once with the Bind
 * method matching the uploaded vertex layout, may refill vertices through UpdateVertices, then
 * calls any Draw overload repeatedly. Dispose deletes the GPU buffers and lowers GraphicsManager's
 * VBO memory total by totalSizeInBytes.
 */
using System;
using OpenTK;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    public class VBO : IDisposable
    {
        public int VboID;
        public int EboID;
        public int TboID;

        public int NumElements;

        public int VerticeStride;
        public IntPtr VboHandle;

        bool disposed;
        /// <summary>
        /// Dispose subtracts this byte count from GraphicsManager's VBO memory total.
        /// </summary>
        internal long totalSizeInBytes;

        // Call me once
        public void BindVertexTexcoordNormal()
        {
            GL_StateMachine.TexCoordArray = true;
            GL_StateMachine.NormalArray = true;

            // Setup vertex pointers in VBO
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, EboID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, VboID);

            // Layout: the position is 3 floats at the VboHandle offset, the texcoord 2 floats at
            // byte 12, and the normal 3 floats at byte 20. Packed tightly, that is a 32-byte
            // vertex.
            GL.VertexPointer(3, VertexPointerType.Float, VerticeStride, VboHandle); //Float 3
            GL.TexCoordPointer(2, TexCoordPointerType.Float, VerticeStride, (IntPtr)12); // + 3 * 4 bytes float
            GL.NormalPointer(NormalPointerType.Float, VerticeStride, (IntPtr)(12 + 8)); // + 3 * 4 bytes float + 2 * 4 bytes float
        }

        // Call me once
        public void BindVertexTexcoordNormalScale()
        {
            GL_StateMachine.TexCoordArray = true;
            GL_StateMachine.NormalArray = true;

            // Setup vertex pointers in VBO
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, EboID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, VboID);

            GL.VertexPointer(3, VertexPointerType.Float, VerticeStride, VboHandle);

            // The texcoord here has 3 floats, so the normal moves from byte 20 to byte 24. Packed
            // tightly, this vertex is 36 bytes.
            GL.TexCoordPointer(3, TexCoordPointerType.Float, VerticeStride, (IntPtr)12); // + 3 * 4 bytes float
            GL.NormalPointer(NormalPointerType.Float, VerticeStride, (IntPtr)(12 + 12)); // + 3 * 4 bytes float + 3 * 4 bytes float
        }

        public void UpdateVertices(VertexPositionTexcoordNormalScale[] vertices, int length)
        {
            // The byte size is length times the vertex Size. If Size were 36, 100 vertices would
            // need 3600 bytes.
            IntPtr vboSize = new IntPtr(length * VertexPositionTexcoordNormalScale.Size);

            // BufferData acts on the buffer currently bound to ArrayBuffer, so this VBO must be
            // bound first. Allocating with a null pointer first orphans the old storage, so the
            // driver need not wait for draws still using it.
            GL.BufferData(BufferTarget.ArrayBuffer, vboSize, IntPtr.Zero, BufferUsageHint.DynamicDraw);

            GL.BufferData<VertexPositionTexcoordNormalScale>(BufferTarget.ArrayBuffer, vboSize, vertices, BufferUsageHint.DynamicDraw);
        }

        // Repeatable
        public void Draw()
        {
            // Draws all NumElements indices as triangles from the bound element buffer. Indices
            // are read as 16-bit values, so none can exceed 65535.
            GL.DrawElements(BeginMode.Triangles, NumElements, DrawElementsType.UnsignedShort, IntPtr.Zero);
        }

        // Repeatable
        public void Draw(BeginModeEnum beginMode)
        {
            GL.DrawElements((BeginMode)beginMode, NumElements, DrawElementsType.UnsignedShort, IntPtr.Zero);
        }

        // Repeatable
        public void Draw(int startIndex, int count)
        {
            // The last argument is a byte offset into the element buffer at two bytes per ushort
            // index: startIndex 6 starts 12 bytes in.
            GL.DrawRangeElements(BeginMode.Triangles, startIndex, startIndex + count, count, DrawElementsType.UnsignedShort, (IntPtr)(startIndex * sizeof(ushort)));
        }

        // Repeatable
        public void Draw(int startIndex, int count, BeginModeEnum beginMode)
        {
            GL.DrawRangeElements((BeginMode)beginMode, startIndex, startIndex + count, count, DrawElementsType.UnsignedShort, (IntPtr)(startIndex * sizeof(ushort)));
        }

        public void Dispose()
        {
            // The disposed flag makes repeated calls do nothing. The element buffer and the memory
            // total are handled only when a vertex buffer ID exists. Deleting buffers needs the GL
            // context current on this thread; an exception is logged as a warning, and the object
            // is still marked disposed.
            if (!disposed)
            {
                try
                {
                    if (VboID != 0)
                    {
                        GL.DeleteBuffers(1, ref VboID);
                        VboID = 0;
                        if (EboID != 0)
                        {
                            GL.DeleteBuffers(1, ref EboID);
                            EboID = 0;
                        }

                        GraphicsManager.ChangeGPUVBOMemoryUsed(-totalSizeInBytes);
                        if (PrivateConfig.DebugLogGPUVBOEvents)
                        {
                            Log.Write("Freeing " + totalSizeInBytes.ToStringInvariant() + " bytes of VBO memory.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write("Error disposing VBO.", e, DebugLevel.Warning);
                }

                disposed = true;
            }
        }
    }
}
