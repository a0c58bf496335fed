// Stand-in for the FMOD Ex managed wrapper's Reverb class (a 3D reverb zone; the native fmodex
// library and a sound device are not available here), written from the engine's callers. It keeps
// its properties, position and distances until released; nothing is heard.
namespace FMOD
{
    public class Reverb
    {
        private REVERB_PROPERTIES properties;
        private VECTOR position;
        private float minDistance, maxDistance;
        private bool released;

        internal Reverb()
        {
        }

        public RESULT setProperties(ref REVERB_PROPERTIES properties)
        {
            if (this.released)
                return RESULT.ERR_INVALID_HANDLE;
            this.properties = properties;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ref VECTOR position, float mindistance, float maxdistance)
        {
            if (this.released)
                return RESULT.ERR_INVALID_HANDLE;
            if (mindistance > maxdistance)
                return RESULT.ERR_INVALID_PARAM;
            this.position = position;
            this.minDistance = mindistance;
            this.maxDistance = maxdistance;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (this.released)
                return RESULT.ERR_INVALID_HANDLE;
            this.released = true;
            return RESULT.OK;
        }
    }
}
