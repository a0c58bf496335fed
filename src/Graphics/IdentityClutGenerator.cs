/*
 * Builds a 64-level-per-channel RGB lookup grid in which each cell's colour equals its own
 * coordinates, lays it out as a 512×512 image, mirrors it top to bottom and hands it to
 * DebugUtilities.SaveTGAImage under the given file name.
 */
namespace TE.Graphics
{
    public static class IdentityClutGenerator
    {
        public static void SaveClut(string filename)
        {
            var n = 8;
            int m = 255;

            // j is 64 levels per channel; 64³ = 262144 cells, exactly the pixel count of the
            // 512×512 image produced once j is multiplied by n below.
            int j = n * n;

            byte[] data = new byte[j * j * j * 3];

            for (int rIndex = 0; rIndex < j; rIndex++)
            {
                for (int gIndex = 0; gIndex < j; gIndex++)
                {
                    for (int bIndex = 0; bIndex < j; bIndex++)
                    {
                        // Blue varies fastest, then green, then red; pixel index r*4096 + g*64 + b
                        // puts each image row of 512 pixels over eight green values of 64 blue
                        // steps, and each red level over eight rows.
                        int pos = ((rIndex * j) + gIndex) * j + bIndex;

                        pos *= 3;

                        // Level i maps to i/63*255 with the fraction truncated by the cast, e.g.
                        // index 1 gives 4.047 → 4 and index 63 gives exactly 255.
                        data[pos + 0] = (byte)((float)rIndex / (j - 1) * m);
                        data[pos + 1] = (byte)((float)gIndex / (j - 1) * m);
                        data[pos + 2] = (byte)((float)bIndex / (j - 1) * m);
                    }
                }
            }

            // From here j is the image edge, 512, not the level count.
            j *= n;

            //flip it up.
            for (int x = 0; x < j; x++)
                for (int y = 0; y < j / 2; y++)
                {
                    // Row y swaps with row 511 - y; y stops at 256, so each pair is swapped once
                    // and the image is mirrored rather than restored.
                    int pos = y * j + x;
                    pos *= 3;
                    int pos2 = ((j - y) - 1) * j + x;
                    pos2 *= 3;

                    byte b = data[pos];
                    data[pos] = data[pos2];
                    data[pos2] = b;
                    b = data[pos + 1];
                    data[pos + 1] = data[pos2 + 1];
                    data[pos2 + 1] = b;
                    b = data[pos + 2];
                    data[pos + 2] = data[pos2 + 2];
                    data[pos2 + 2] = b;
                }

            DebugUtilities.SaveTGAImage(data, j, j, filename);
        }
    }
}
