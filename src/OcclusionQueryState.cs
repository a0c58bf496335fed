namespace TE
{
    public enum OcclusionQueryState : byte
    {
        Pending,        // query packet has not been sent
        Fetching,       // packet has been sent; waiting for result
        Completed,      // fecth completed
        Failed          // fetch failed
    }
}
