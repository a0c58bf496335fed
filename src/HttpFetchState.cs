namespace TE
{
    /// <summary>
    /// The status of fetching the general ingame statistics data
    /// </summary>
    public enum HttpFetchState
    {
        /// <summary>
        /// Not started fetching the ingame statistics or not
        /// yet recieved the data from the server
        /// </summary>
        Fetching,
        /// <summary>
        /// Fetching the data has finished and can now be evaluated
        /// </summary>
        Finished,
        /// <summary>
        /// An error occurrred while fetching the data.
        /// </summary>
        Error
    }
}
