namespace TE {
	using System.Collections.Generic;

	
	/// <summary>
	/// Class for sorting RenderBufferNormalmapped objects.
	/// </summary>
	public class RenderBufferNormalmappedDrawSorter : IComparer<RenderBufferNormalmapped> {
		/// <summary>
		/// Instance of the <see cref="RenderBufferNormalmappedDrawSorter"/> object.
		/// </summary>
		public static RenderBufferNormalmappedDrawSorter Instance;
		
		
		/// <summary>
		/// Method for comparing two objects.
		/// </summary>
		/// <param name="a">First object.</param>
		/// <param name="b">Second object.</param>
		/// <returns>Result of the comparison.</returns>
		int IComparer<RenderBufferNormalmapped>.Compare(RenderBufferNormalmapped a, RenderBufferNormalmapped b) {
			if (object.ReferenceEquals(a, b)) {
				return 0;
			}

			if (b.model == null && a.model != null)
				return -1;

			if (a.model == null && b.model != null)
				return 1;

			IShaderTexture aTex = a.shaderTexture;
			IShaderTexture bTex = b.shaderTexture;
			TextureAtlasInfoSingleImage atlasInfoA = aTex.Texture.TextureAtlasInfo;
			TextureAtlasInfoSingleImage atlasInfoB = bTex.Texture.TextureAtlasInfo;


			if (atlasInfoA != null) {
				if (atlasInfoB != null) {
					int compResult = atlasInfoA.AtlasId.CompareTo(atlasInfoB.AtlasId);
					
					if (compResult == 0) {
						return -1;
					} else {
						return compResult;
					}
				} else {
					return -1;
				}
			}

			if (atlasInfoB != null) {
				return 1;
			}

			if (object.ReferenceEquals(aTex, bTex)) {
				return -1;
			}


			return 1;
		}

		
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public static void Init() {
			Instance = new RenderBufferNormalmappedDrawSorter();
		}

	}
}
