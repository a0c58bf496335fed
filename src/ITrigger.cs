/*
 * Holds a trigger group name and an inverted group name, and accepts ITriggable entities for each.
 * InitTrigger is a separate setup call.
 */
namespace TE
{
    public interface ITrigger
    {
        string TriggerGroupName { get; set; }
        string InvertedTriggerGroupName { get; set; }

        void AddEntityToTrigger(ITriggable entity);
        void AddEntityToInvertedTrigger(ITriggable entity);

        void InitTrigger();
    }
}
