/*
 * A view onto a range of another render batch. Settings, vertex data, binding and disposal are
 * forwarded to the child. Drawing passes the child the start index and count that were stored when
 * the view was made. Adding vertices and baking are refused with a warning.
 */
namespace TE {
	using System.Collections.Generic;

	public class ModelRenderBatchVirtual : IModelRenderBatch {
		private IModelRenderBatch child;
		private int verticeStartIndex;
		private int verticeCount;


		public ModelRenderBatchVirtual(IModelRenderBatch childRenderBatch, int verticeStartIndex, int verticeCount) {
			child = childRenderBatch;
			this.verticeCount = verticeCount;
			this.verticeStartIndex = verticeStartIndex;
		}

		public ModelRenderBatchSettings Settings {
			get {
				return child.Settings;
			}
			set {
				child.Settings = value;
			}
		}

		public int VerticeCount {
			get {
				return child.VerticeCount;
			}
		}
		public List<VertexPositionTexcoordNormalScale> Vertices {
			get {
				return child.Vertices;
			}
		}

		public void AddVertice(VertexPositionTexcoordNormalScale vertice) {
			Log.Write("Can not add vertices to a virtual modelRenderBatch.", DebugLevel.Warning);
		}

		public void UpdateVertices(VertexPositionTexcoordNormalScale[] vertices, int length) {
			child.UpdateVertices(vertices, length);
		}

		/// <summary>
		/// Both Bake overloads only log a warning and leave the child unchanged.
		/// </summary>
		public void Bake(bool isDynamic) {
			Log.Write("Can not bake a virtual modelRenderBatch.", DebugLevel.Warning);
		}
		public void Bake(bool isDynamic, VertexPositionTexcoordNormalScale[] vertices) {
			Log.Write("Can not bake a virtual modelRenderBatch.", DebugLevel.Warning);
		}

		public void Bind() {
			child.Bind();
		}
		
		/// <summary>
		/// Draws only the stored range of the child. A view made with start 6 and count 3 draws
		/// child vertices 6 to 8.
		/// </summary>
		public void Draw() {
			child.Draw(verticeStartIndex, verticeCount);
		}

		public void Draw(BeginModeEnum beginMode) {
			child.Draw(verticeStartIndex, verticeCount, beginMode);
		}
		

		public void Draw(int startIndex, int count) {
			child.Draw(verticeStartIndex, verticeCount);
		}

		public void Draw(int startIndex, int count, BeginModeEnum beginMode) {
			child.Draw(verticeStartIndex, verticeCount, beginMode);
		}

		/// <summary>
		/// Disposes the child batch itself, not just this view.
		/// </summary>
		public void Dispose() {
			child.Dispose();
		}
	}

}
