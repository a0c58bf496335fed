/*
 * Holds the name of the trigger group an entity belongs to, and receives true and false trigger
 * calls either with or without a TriggerMessage.
 */
namespace TE
{
    public interface ITriggable
    {
        string TriggableGroupName { get; set; }

        void OnTriggerTrue();
        void OnTriggerFalse();

        void OnTriggerTrue(TriggerMessage msg);
        void OnTriggerFalse(TriggerMessage msg);
    }
}
