namespace TE
{
	/// <summary>
	/// Where a streamed texture stands: loaded, loading, and what still references it.
	/// </summary>
	public class TextureStreamingState
	{
		public enum ReferenceStateEnum
		{
			Free,
			ReferencedBitmap,
			ReferencedGPU
		}

		public bool isLoaded;
		public bool isLoading;
		public ReferenceStateEnum ReferenceState;
	}
}
