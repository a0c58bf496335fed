/*
 * Pairs a position with a normal in a sequentially laid-out struct, publishing each field's byte
 * offset and a stride from Marshal.SizeOf to describe arrays of these vertices.
 */
using System.Runtime.InteropServices;
using System;
using AdvanceMath;

namespace TE
{
	[StructLayout(LayoutKind.Sequential)]
	public struct VertexPositionNormal
	{
	    public Vector3D Position;
	    public Vector3D Normal;

		public VertexPositionNormal(Vector3D position, Vector3D normal)
		{
			Position = position;
			Normal = normal;
		}

	    public static readonly IntPtr PositionPointer = new IntPtr(0);
	    public static readonly IntPtr NormalPointer = new IntPtr(sizeof(float) * 3);
		public static readonly int Stride = Marshal.SizeOf(new VertexPositionNormal());
	}
}
