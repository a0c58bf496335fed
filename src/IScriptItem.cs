/*
 * Lets scripts act on an item identified by ItemId: hand it to an IScriptableCharacter, fade and
 * remove it, or make it collectable.
 */
namespace TE
{
    public interface IScriptItem
    {
        int ItemId { get; }

        void PickUpByCharacter(IScriptableCharacter character);

        void FadeAndRemoveNow();

        void MakeCollectable();
    }
}
