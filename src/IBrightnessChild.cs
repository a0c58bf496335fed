/*
 * Implementers are set up through MakeBrightnessChild, and UpdateBrightnessChild then passes
 * elapsed time and a brightness multiplier on each update.
 */
namespace TE
{
    /// <summary>
    /// An object whose brightness is controlled by a named brightness group
    /// </summary>
    public interface IBrightnessChild
    {
        void MakeBrightnessChild();
        void UpdateBrightnessChild(float deltaTime, float brightnessMultiplier);

        string BrightnessGroup { get; set; }
    }
}
