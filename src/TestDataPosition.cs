using System;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Represents a position within a test
    /// </summary>
    [TrueEngineSerializable("TDP")]
    public class TestDataPosition : TestData
    {
        /// <summary>
        /// The position on the level
        /// </summary>
        [TrueEngineSerializable("XP")]
        public float PositionOnLevelX { get; set; }

        /// <summary>
        /// The position on the level
        /// </summary>
        [TrueEngineSerializable("YP")]
        public float PositionOnLevelY { get; set; }

        /// <summary>
        /// The name of the level
        /// </summary>
        [TrueEngineSerializable("L")]
        public string LevelName { get; set; }

        /// <summary>
        /// Extra data
        /// </summary>
        [TrueEngineSerializable("E", DefaultValue = 0)]
        public string ExtraData { get; set; }

        /// <summary>
        /// The type of position this position is
        /// </summary>
        [TrueEngineSerializable("TY", DefaultValue = TestDataPositionType.PlayerPosition)]
        public TestDataPositionType Type { get; set; }

        /// <summary>
        /// The RenderWindow.RenderTime in terms of seconds elapsed since the game loaded.
        /// </summary>
        [TrueEngineSerializable("RT", DefaultValue = -1)]
        public float RenderTime { get; set; }

        /// <summary>
        /// For reading a logged position back (TestDataLogger).
        /// </summary>
        public TestDataPosition()
        {
        }

        public TestDataPosition(Vector2D positionOnLevel, string levelName, TestDataPositionType type) : this(positionOnLevel, levelName, null, type)
        {
        }

        public TestDataPosition(Vector2D positionOnLevel, string levelName, string extraData, TestDataPositionType type)
        {
            PositionOnLevelX = positionOnLevel.X;
            PositionOnLevelY = positionOnLevel.Y;
            LevelName = levelName;
            ExtraData = extraData;
            Type = type;
            // If we're storing player positions then also grab the current RenderWindow.RenderTime
            if (type == TestDataPositionType.PlayerPosition)
            {
                RenderTime = Globals.RenderWindow.RenderTime;
            }
            else
            {
                RenderTime = -1.0f;
            }
            // Now tell the test to save us to it's log
            AddToLog();
        }
    }
}
