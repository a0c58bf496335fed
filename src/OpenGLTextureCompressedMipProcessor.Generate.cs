/*
 * Produces a full mip chain in the requested format by round-tripping through a temporary GL
 * texture. The bitmap is locked as 32-bit BGRA and uploaded with automatic mipmap generation. Each
 * level is then read back into Mipmaps, and the texture is deleted.
 */
using System;
using OpenTK.Graphics.OpenGL;
using TE.OpenGL;

namespace TE
{
	public partial class OpenGLTextureCompressedMipProcessor
	{
		/// <summary>
		/// Lets the GL driver do the work: the bitmap is uploaded with the target format and
		/// GL-generated mipmaps, then every level is read back, compressed levels as the driver
		/// compressed them. Needs a current GL context.
		/// </summary>
		public Mipmaps Generate(System.Drawing.Bitmap bitmap, TextureFormat format)
		{
			int width = bitmap.Width;
			int height = bitmap.Height;
			// Counts levels down to 1 pixel along the longer side: 256×64 gives 1 + floor(log2
			// 256) = 9 levels.
			int mipLevelCount = 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2));
			bool isCompressed = format != TextureFormat.Rgba && format != TextureFormat.Luminance;

			int textureHandle;
			GL.GenTextures(1, out textureHandle);
			GL_StateMachine.BindTexture(textureHandle);
			// Set before TexImage2D so that the upload itself fills the lower levels.
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, 1);

			var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			GL.TexImage2D(TextureTarget.Texture2D, 0, TE.OpenGL.OpenGL_Texture.GetInternalFormat(format), width, height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, bits.Scan0);
			bitmap.UnlockBits(bits);

			var mipmaps = new Mipmaps(format, mipLevelCount, width, height);
			for (int level = 0; level < mipLevelCount; level++)
			{
				byte[] data;
				if (isCompressed)
				{
					int size;
					// The driver reports each compressed level's size, which depends on the block
					// format.
					GL.GetTexLevelParameter(TextureTarget.Texture2D, level, GetTextureParameter.TextureCompressedImageSize, out size);
					data = new byte[size];
					GL.GetCompressedTexImage(TextureTarget.Texture2D, level, data);
				}
				else
				{
					// Halves per level with a floor of 1: for 256×64, level 7 is 2×1.
					int levelWidth = Math.Max(1, width >> level);
					int levelHeight = Math.Max(1, height >> level);
					bool luminance = format == TextureFormat.Luminance;
					data = new byte[levelWidth * levelHeight * (luminance ? 1 : 4)];
					// Rows are packed without padding, so a 3-pixel luminance row takes 3 bytes
					// and fits the array sized above.
					GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
					GL.GetTexImage(TextureTarget.Texture2D, level, luminance ? OpenTK.Graphics.OpenGL.PixelFormat.Luminance : OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, data);
				}
				mipmaps.SetData(level, data);
			}

			GL_StateMachine.BindTexture(0);
			GL.DeleteTextures(1, ref textureHandle);
			return mipmaps;
		}
	}
}
