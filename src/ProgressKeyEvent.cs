/*
 * Immutable record of a progress key event: whether the key existed, was removed, its name and old
 * value; the two-argument constructor leaves IsRemoved false and OldValue null.
 */
namespace TE
{
    public class ProgressKeyEvent
    {
        public ProgressKeyEvent(bool existed, string key)
        {
            this.Existed = existed;
            this.Key = key;
        }
        public ProgressKeyEvent(bool existed, bool isRemoved, string key, string oldValue)
        {
            this.Existed = existed;
            this.IsRemoved = isRemoved;
            this.Key = key;
            this.OldValue = oldValue;
        }
        public bool Existed { get; private set; }
        public bool IsRemoved { get; private set; }
        public bool KeyWasChanged { get; private set; }
        public string Key { get; private set; }
        public string OldValue { get; private set; }
    }
}
