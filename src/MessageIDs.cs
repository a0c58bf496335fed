namespace TE
{
    /// <summary>
    /// The first byte of every data message between the game's clients and server; the game's own
    /// message types use the other values.
    /// </summary>
    public static class MessageIDs
    {
        public const byte ConnectionInit = 0;
    }
}
