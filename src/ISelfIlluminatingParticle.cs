namespace TE
{
    /// <summary>
    /// Marks particles that give their own light (drawn additively, not lit by the scene's lights).
    /// </summary>
    public interface ISelfIlluminatingParticle
    {
    }
}
