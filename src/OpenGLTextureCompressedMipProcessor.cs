using System;

namespace TE
{
	#if OPENTK
		using System.Drawing;
		using System.Drawing.Imaging;
	#elif MONODROID
		using Android.Graphics;
	#endif

	public partial class OpenGLTextureCompressedMipProcessor
	{
		#region OpenGL small helpers

		public readonly Func<System.Drawing.Color, System.Drawing.Color> DefaultNormalMapFilter;
		public readonly TextureFormat DefaultNormalMapCompression = TextureFormat.RgbaS3tcDxt5;
		public readonly TextureFormat DefaultDiffuseMapCompression = TextureFormat.RgbaS3tcDxt5;
		public readonly TextureFormat DefaultPreciseAlphaCompression;

		#endregion

		public OpenGLTextureCompressedMipProcessor()
		{
			DefaultNormalMapFilter = NormalMapFilterFunc;
			#if OPENTK
			#else
            throw new NotSupportedException("You must #define 'OPENTK'.");
			#endif

		}

		// Generate a precompressed mipmaps-object.
		public Mipmaps Generate(string filename, TextureFormat format)
		{
			using (var bitmap = new System.Drawing.Bitmap(filename))
			{
				var mipmaps = Generate(bitmap, format);
				return mipmaps;
			}
		}

        private System.Drawing.Color NormalMapFilterFunc(System.Drawing.Color input)
        {
            return System.Drawing.Color.FromArgb(input.R, 0, input.G, input.B);
        }
	}

}
