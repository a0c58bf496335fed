/*
 * Holds width, height, center and position as six private integers that only the constructor sets.
 */
namespace TE
{
    public struct Rect
    {
        int width, height, centerX, centerY, xPos, yPos;
        public Rect(int width, int height, int centerX, int centerY, int xPos, int yPos)
        {
            this.width = width;
            this.height = height;
            this.centerX = centerX;
            this.centerY = centerY;
            this.xPos = xPos;
            this.yPos = yPos;
        }
    }
}
