namespace TE
{
    /// <summary>
    /// Carries what a trigger asks of the ITriggables of its group.
    /// </summary>
    public class TriggerMessage
    {
        public readonly TriggerMessageType Type;

        public TriggerMessage(TriggerMessageType type)
        {
            Type = type;
        }
    }
}
