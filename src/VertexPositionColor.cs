using System.Runtime.InteropServices;

namespace TE
{
	/// <summary>
	/// A shape buffer vertex: position, texcoord and a packed ARGB colour.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VertexPositionColor
	{
		public float x;
		public float y;
		public float z;
		public float u;
		public float v;
		public uint Color;

		public VertexPositionColor(float x, float y, float z, float u, float v, ColorF color)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.u = u;
			this.v = v;
			Color = (uint)Matf.ColorFloatToByte(color.A) << 24 | (uint)Matf.ColorFloatToByte(color.R) << 16 | (uint)Matf.ColorFloatToByte(color.G) << 8 | Matf.ColorFloatToByte(color.B);
		}
	}
}
