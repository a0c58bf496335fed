/*
 * Lists network backends; Lidgren is the only member and so the default.
 */
namespace TE
{
    public enum NetworkImplementations
    {
        Lidgren
    }
}
