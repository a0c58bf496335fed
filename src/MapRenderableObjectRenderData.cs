/*
 * Carries the inputs for drawing a map object: the time step, optional bounds, map angle, offset,
 * two colors, scale, and a teleport-only flag. It also holds animation values such as a sine
 * value, indicator scale, light ring radius and alpha, a symbol angle, and visited and current
 * room flags.
 */
using AdvanceMath;

namespace TE
{
    public struct MapRenderableObjectRenderData
    {
        public float deltaTime;
        /// <summary>
        /// useBounds is a flag separate from mapRenderBounds, and a default instance has it false.
        /// </summary>
        public bool useBounds;
        public Bounds mapRenderBounds;
        public float mapAngle;
        public Vector3D offset;
        public ColorF color;
        public ColorF colorFill;
        public float scaleMult;
        public bool renderingTeleportsOnly;

        public float sineValue;

        public float playerIndicatorScale;
        public float lightRingRadius;
        public float lightRingAlpha;
        public float mapSymbolAngle;

        public bool isInVisitedRoom;
        public bool isCurrentRoom;
    }
}
