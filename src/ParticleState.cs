/*
 * Byte-backed particle states; Dead is 0, so a default ParticleState value is Dead.
 */
namespace TE
{
    public enum ParticleState : byte
    {
        Dead,
        Alive,
        Respawn
    }
}
