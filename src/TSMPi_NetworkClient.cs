namespace TE
{
    /// <summary>
    /// Contains State objects applicable to the Client which define the Implementation of Client behavior.
    /// Basic State Pattern.
    /// </summary>
    internal partial class TSMPi_NetworkClient
    {
    }
}
