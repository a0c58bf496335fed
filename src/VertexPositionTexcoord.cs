/*
 * A vertex made of a position and one texture coordinate pair.
 */
namespace TE {

	/// <summary>
	/// Pack = 1 with sequential layout keeps Position, u and v in declaration order with no
	/// padding.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	internal struct VertexPositionTexcoord {
		public AdvanceMath.Vector3D Position;
		public float u;
		public float v;

		public VertexPositionTexcoord(float x, float y, float z, float u, float v) {
			Position.X = x;
			Position.Y = y;
			Position.Z = z;

			this.u = u;
			this.v = v;
		}
	}

}
