/*
 * Selectors between new and old input state; NewAndOld requests both.
 */
namespace TE.Input
{
    public enum NewOldState
    {
        New,
        Old
    }

    public enum RetrieveStates
    {
        New,
        Old,
        NewAndOld
    }
}
