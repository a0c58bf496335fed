/*
 * Contract for objects that fade out or in at a given speed.
 */
namespace TE
{
    public interface IFadeable
    {
        void FadeOut(float speed);
        void FadeIn(float speed);
    }
}
