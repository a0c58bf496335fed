using System.Runtime.InteropServices;
using AdvanceMath;

namespace TE
{
	/// <summary>
	/// The vertex of the model batches' VBOs: position, texcoord (u, v and the x scale) and normal
	/// (x, y and the y scale), three floats each, as VBO.BindVertexTexcoordNormalScale points at them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VertexPositionTexcoordNormalScale
	{
		public Vector3D Position;
		public Vector3D UVAndScaleX;
		public Vector3D NormalXYAndScaleY;

		public static readonly int Size = Marshal.SizeOf(typeof(VertexPositionTexcoordNormalScale));

		public VertexPositionTexcoordNormalScale(Vector3D position, Vector3D uvAndScaleX, Vector3D normalXYAndScaleY)
		{
			Position = position;
			UVAndScaleX = uvAndScaleX;
			NormalXYAndScaleY = normalXYAndScaleY;
		}
	}
}
