/*
 * Exposes a TextureAtlasInfo through the read-only Info property.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace TE
{
	public class TextureAtlas
	{
		private TextureAtlasInfo info;
		
		public TextureAtlasInfo Info
		{
			get { return info; }
		}

		public TextureAtlas()
		{
		}

	}
}
