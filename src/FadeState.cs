namespace TE
{
    /// <summary>
    /// This enum specifies the three different fading states of a particle
    /// </summary>
    public enum FadeState : byte
    {
        /// <summary>
        /// Particle is increasing its alpha to one
        /// </summary>
        FadingIn,

        /// <summary>
        /// Particle shouldn't change its alpha, because it is the perfect time in its life
        /// </summary>
        None,

        /// <summary>
        /// Particle is in its last moments and fade out to an alpha of 0
        /// </summary>
        FadingOut
    }
}
