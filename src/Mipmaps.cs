/*
 * Holds the byte buffer of each mip level of one texture, with its format and base size, and
 * stores it as a binary file. The file layout is: a format byte, then an Int32 level count, then
 * Int32 sizeX and sizeY, then for each level an Int32 length followed by that many bytes.
 * DeSerialize reads the same layout back through SetData. Both methods pass exceptions to
 * ex.Handle and close the stream in finally.
 */
using System.IO;

namespace TE
{
	/// <summary>
	/// Serializable Mipmaps.
	/// </summary>
	public class Mipmaps
	{
		public readonly TextureFormat format;
		public readonly int mipLevelCount;
		public readonly int sizeX;
		public readonly int sizeY;
		public readonly byte[][] data;

		public Mipmaps(TextureFormat format, int mipLevelCount, int sizeX, int sizeY)
		{
			this.format = format;
			this.mipLevelCount = mipLevelCount;
			this.sizeX = sizeX;
			this.sizeY = sizeY;
			// One slot per level, each null until SetData fills it.
			this.data = new byte[mipLevelCount][];
		}

		public void SetData(int mipLevel, byte[] data)
		{
			this.data[mipLevel] = data;
		}

		public void Serialize(string fullFilename)
		{
			FileStream fs = null;

			try
			{
				fs = new FileStream(fullFilename, FileMode.OpenOrCreate, FileAccess.Write);

				var writer = new BinaryWriter(fs);

				writer.Write((byte)this.format);
				writer.Write(this.mipLevelCount);

				writer.Write(this.sizeX);
				writer.Write(this.sizeY);

				// Each slot must have been set; a null slot throws on buffer.Length, and that
				// exception goes to ex.Handle.
				foreach (var buffer in this.data)
				{
					writer.Write(buffer.Length);
					writer.Write(buffer);
				}
			}
			catch (System.Exception ex)
			{
				ex.Handle();
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs.Dispose();
				}
			}
		}

		public static Mipmaps DeSerialize(string fullFilename)
		{
			FileStream fs = null;

			try
			{
				fs = new FileStream(fullFilename, FileMode.Open, FileAccess.Read);

				var reader = new BinaryReader(fs);

				TextureFormat format = (TextureFormat)reader.ReadByte();
				int mipLevelCount = reader.ReadInt32();

				int sizeX = reader.ReadInt32();
				int sizeY = reader.ReadInt32();

				var newMipmaps = new Mipmaps(format, mipLevelCount, sizeX, sizeY);

				for (int i = 0; i < mipLevelCount; i++)
				{
					int bufferSize = reader.ReadInt32();
					// BinaryReader.ReadBytes returns fewer bytes than asked if the stream ends
					// early, so a truncated file gives a short last buffer rather than an
					// exception.
					byte[] buffer = reader.ReadBytes(bufferSize);
					newMipmaps.SetData(i, buffer);
				}

				return newMipmaps;
			}
			catch (System.Exception ex)
			{
				ex.Handle();
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs.Dispose();
				}
			}


			// Reached only when an exception was handled, so callers must check for null.
			return null;
		}
	}
}
