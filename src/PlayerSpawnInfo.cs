namespace TE
{
    /// <summary>
    /// Where the player enters a level (the level and the door), handed to
    /// GameControllerBase.SetChangeLevelDataForFadeOut by the goto_room and set_death_target_room
    /// script functions.
    /// </summary>
    public class PlayerSpawnInfo
    {
        public PlayerSpawnInfo(string levelName, int doorId)
        {
            LevelName = levelName;
            DoorId = doorId;
        }

        public string LevelName { get; private set; }
        public int DoorId { get; private set; }

        public bool IsVirtualSpawnInfo { get; set; }
        public bool DontSaveProgress { get; set; }
        public bool DontReturnToAfterDeathPositionOnRestart { get; set; }
        public bool ReturnToAfterDeathPosition { get; set; }
        public string AfterDeathLevelName { get; set; }
    }
}
