/*
 * Plain record of where one image sits inside a texture atlas: its original size, visible top-left
 * corner, Top/Bottom/Left/Right bounds, atlas id and size, normal and gloss flags, and the render
 * batch.
 */
using AdvanceMath;

namespace TE
{
	public class TextureAtlasInfoSingleImage
	{
		public string ImageName;

		public int WidthOriginal;
		public int HeightOriginal;

		public int VisibleTopLeftX;
		public int VisibleTopLeftY;

		public double Top;
		public double Bottom;
		public double Left;
		public double Right;
		public int AtlasId;

		public bool HasNormal;
		public bool HasGloss;

		public IModelRenderBatch ModelRenderBatch;
		
		public int AtlasWidth;
		public int AtlasHeight;
		
	}

}
