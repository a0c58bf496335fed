/*
 * Levels for tagging log messages; Info, Warning, ErrorNonCrashing and Error are declared in
 * rising severity, with values zero to three.
 */
namespace TE
{
    public enum DebugLevel
    {
        /// <summary>
        /// A message to inform about a normal appearing but important state
        /// </summary>
        Info,
        /// <summary>
        /// A message to inform about a unnormal appearing state coud rarely appear if incorrectly used
        /// </summary>
        Warning,
        /// <summary>
        /// A message to inform about a hard error that is wrong in almost all normal cases and is since the error
        /// application can continue but should terminate before release.
        /// </summary>
        ErrorNonCrashing,
        /// <summary>
        /// A message to inform about a hard error that could not be handled
        /// </summary>
        Error,
        /// <summary>
        /// Audio and AudioMood take values four and five, so a numeric comparison ranks them above
        /// Error.
        /// </summary>
        Audio,
        AudioMood,
    }
}
