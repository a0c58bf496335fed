/*
 * Carries a 3D sound position and a start-faded flag together as one value, set in one step by its
 * constructor.
 */
using AdvanceMath;

namespace TE
{
    public struct SoundPlayTransformation
    {
        public Vector3D Position;
        public bool StartFaded;

        public SoundPlayTransformation(Vector3D position, bool startFaded)
        {
            Position = position;
            StartFaded = startFaded;
        }
    }
}
