/*
 * Layer blending choices plus a blur mask mode; BlendingMode is int-backed with Default at zero,
 * so an unset layer mode means alpha blending.
 */
namespace TE
{
    /// <summary>
    /// Enum used for determining the blendingMode for a certain layer
    /// </summary>
    public enum BlendingMode : int
    {
        /// <summary>
        /// The layer is rendered using alpha blending
        /// </summary>
        Default,
        /// <summary>
        /// The layer is rendered using linear dodge blending
        /// </summary>
        Additive,
        /// <summary>
        /// The engine switches between normal or additive depending on its own
        /// analysis of the level. If there are more dark objects than light objects, it will
        /// switch to additive.
        /// </summary>
        Auto
    }

    /// <summary>
    /// Byte-backed and separate from BlendingMode; Default is zero and TransparentParticle one.
    /// </summary>
    public enum BlurMaskRenderMode : byte
    {
        Default,
        TransparentParticle
    }
}
