/*
 * Double-buffered vertex store for a GL vertex buffer object. Update code writes into
 * EditableVertices while the render side uploads the other array. Synchronize swaps the two arrays
 * and uploads when CommitModifications has flagged changes. It then sets needsToSyncArrays so the
 * next PreUpdateSync copies the uploaded data back into the new update array, which keeps edits
 * cumulative across frames. InitOnGPUThread must run before Bind, Draw or an uploading
 * Synchronize, because it creates the buffer handle. Resize grows only the update array at once;
 * the other array is resized after the next swap.
 */
using System;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
	internal class OpenGL_DynamicGeometryBuffer<T>
		where T : struct, IVertexFormat
	{
		private T[] updateVertices;
		private T[] renderVertices;

		private bool needsUpdate;
		private bool needsToSyncArrays;
		private bool needsResize;

		private int size;
		private int renderRenderedSize;
		private int updateRenderedSize;
		private int vboID = -1;

		private bool initialized;
		private VertexFormatSettings format;

		internal OpenGL_DynamicGeometryBuffer(int size)
		{
			this.size = size;

			// The rendered count starts at full capacity, so a fresh buffer draws every vertex
			// unless RenderedSize is lowered.
			updateRenderedSize = size;

			updateVertices = new T[size];
			renderVertices = new T[size];

			this.format = new T().GetSettings();

			// Flags the first Synchronize to upload the initial (default) vertices.
			CommitModifications();
		}

		public ITexture Texture { get; set; }

		public int Size
		{
			// Reports the render array's length, so after Resize it keeps the old size until the
			// next Synchronize swaps the arrays.
			get { return renderVertices.Length; }
		}

		public int RenderedSize
		{
			get { return updateRenderedSize; }
			set { updateRenderedSize = value; }
		}

		public T[] EditableVertices
		{
			get { return updateVertices; }
		}

		public int VBOGLHandle
		{
			get { return vboID; }
		}

		public void CommitModifications()
		{
			needsUpdate = true;
		}

		public void Resize(int newSize)
		{
			Array.Resize(ref updateVertices, newSize);
			size = newSize;
			needsResize = true;
		}

		internal void InitOnGPUThread()
		{
			if (!initialized)
			{
				GL.GenBuffers(1, out vboID);
				initialized = true;
			}
		}

		internal void PreUpdateSync()
		{ 
			if (needsToSyncArrays)
			{
				// Copies `size` elements; after a Resize both arrays have reached that length by
				// the time this runs, because Synchronize resized the second one.
				Array.Copy(renderVertices, updateVertices, size);
				needsToSyncArrays = false;
			}
		}
	
		internal void Synchronize()
		{
			var temp = renderVertices;
			renderVertices = updateVertices;
			updateVertices = temp;

			renderRenderedSize = updateRenderedSize;

			if (needsResize)
			{
				// After the swap, updateVertices is the former render array, still at the old
				// length; this brings it to the new size.
				Array.Resize(ref updateVertices, size);
				needsResize = false;
			}
			if (needsUpdate)
			{
				GL_StateMachine.VertexArray = format.HasPosition;
				GL_StateMachine.ColorArray = format.HasColor;
				GL_StateMachine.TexCoordArray = format.HasTexcoord;
				GL_StateMachine.NormalArray = format.HasNormal;

				BufferData(renderVertices, renderRenderedSize);

				// The update side now holds the older array, so its contents must be refreshed
				// from the uploaded data before the next edits.
				needsToSyncArrays = true;
				needsUpdate = false;
			}
		}

		internal void Bind()
		{
			GL_StateMachine.VertexArray = format.HasPosition;
			GL_StateMachine.ColorArray = format.HasColor;
			GL_StateMachine.TexCoordArray = format.HasTexcoord;
			GL_StateMachine.NormalArray = format.HasNormal;

			int stride = format.Stride;

			GL.BindBuffer(BufferTarget.ArrayBuffer, vboID);

			if (format.HasPosition)
			{
				GL.VertexPointer(format.PositionSize, VertexPointerType.Float, stride, format.PositionOffset);
			}

			if (format.HasColor)
			{
				GL.ColorPointer(format.ColorSize, ColorPointerType.UnsignedByte, stride, format.ColorOffset);
			}

			if (format.HasTexcoord)
			{
				GL.TexCoordPointer(format.TexcoordSize, TexCoordPointerType.Float, stride, format.TexcoordOffset);
			}

			if (format.HasNormal)
			{
				GL.NormalPointer(NormalPointerType.Float, stride, format.NormalOffset);
			}

		}

		internal void Draw(ShapeDrawMode mode, int start, int length)
		{
			
			// Clamps to the last synchronized rendered count; for example, length 1000 with 600
			// rendered vertices draws 600.
			GL.DrawArrays(mode, start, Math.Min(length, this.renderRenderedSize));
		}

		private void BufferData(T[] vertices, int length)
		{ 
			int stride = format.Stride;

			GL.BindBuffer(BufferTarget.ArrayBuffer, vboID);
			// The first call allocates storage of length × stride bytes with no data, for example
			// 600 × 24 = 14400 bytes, and the second fills it from the array.
			GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(length * stride), IntPtr.Zero, BufferUsageHint.DynamicDraw);
			GL.BufferData<T>(BufferTarget.ArrayBuffer, (IntPtr)(length * stride), vertices, BufferUsageHint.DynamicDraw);
			
		}

		public void Dispose()
		{
			// A vboID of -1 means no GL buffer exists; resetting it makes a second Dispose do
			// nothing.
			if (vboID > -1)
			{
				GL.DeleteBuffers(1, ref vboID);
				vboID = -1;
				GC.SuppressFinalize(this);
			}
		}
	}
}
