/*
 * Byte-sized disconnect cause; None is zero, so the default means no reason.
 */
namespace TE
{
    public enum DisconnectReason : byte
    {
        None,
        Timeout,
        Kick,
        Ban,
        Quit
    }
}
