namespace TE {
    /// <summary>
    /// Entity to be used in scenes that simulate the movement and action of objects, but draws nothing.
    /// </summary>
    public abstract class LogicEntity : Entity {
        public LogicEntity(): base() {
            isUpdatedAlways = true;
            IsVisible = false;
        }
    }
}
