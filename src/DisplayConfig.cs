/*
 * A read-only record of one display mode: pixel size, colour depth and refresh rate. All four are
 * set once in the constructor, since the setters are private.
 */
namespace TE
{
	/// <summary>
	/// One display mode as DisplayHelper lists it.
	/// </summary>
	public class DisplayConfig
	{
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int BitsPerPixel { get; private set; }
		public float RefreshRate { get; private set; }

		public DisplayConfig(int width, int height, int bitsPerPixel, float refreshRate)
		{
			Width = width;
			Height = height;
			BitsPerPixel = bitsPerPixel;
			RefreshRate = refreshRate;
		}
	}
}
