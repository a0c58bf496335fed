/*
 * Settings a map door icon carries: target level, visibility script, required room.
 */
namespace TE
{
    public interface IDoorMapIcon
    {
        string TargetLevelName { get; set; }

        DynamicValue CustomVisiblityScript { get; set; }

        string MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered { get; set; }

    }
}
