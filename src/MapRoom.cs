using System.Collections.Generic;
using System.Linq;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A room of the world map, placed in the world level: the level it stands for (RoomKey) and that
    /// level's door links. Applying a room key reads the room level up to its world region marker
    /// (EndOfFileWorldRegionEntity) and takes its outline (the level header's MapPoly), the map icons
    /// and the map obstacles found there. While WorldManager initialises, a room that has read its
    /// level reads it again only when the file has changed since it was last read.
    /// </summary>
    [Editable("MapRoom")]
    public class MapRoom : Entity
    {
        /// <summary>
        /// A polygon added to or, when Substracted, cut from the map's explored area.
        /// </summary>
        public class ExtraPoly
        {
            public Vector2D[] Poly;
            public bool Substracted;
            public DynamicValue CustomMapVisibilityScript;
        }

        /// <summary>
        /// A polygon of the room level that blocks the map; a script may hide it as progress is made.
        /// </summary>
        public class ObstaclePoly
        {
            public Vector2D[] Poly;
            public DynamicValue CustomMapVisibilityScript;
            public bool ProgressBasedVisibility = true;

            public void UpdateMapVisibility()
            {
                ProgressBasedVisibility = CustomMapVisibilityScript == null || CustomMapVisibilityScript.GetValue<bool>();
            }
        }

        public static bool DontInitWhenSettingRoomKey;
        public static bool IsInitializing { get; private set; }

        private string roomKey;
        private bool isRoomLevelRead;

        public Vector2D[] origPoly;
        public List<IMapRenderableObject> renderableObjects = new List<IMapRenderableObject>();
        public List<ObstaclePoly> obstacles = new List<ObstaclePoly>();

        public MapRoom()
        {
            IsPartOfLevel = true;
        }

        [Editable("RoomKey")]
        public string RoomKey
        {
            get { return roomKey; }
            set
            {
                if (DontInitWhenSettingRoomKey)
                {
                    roomKey = value;
                    return;
                }

                long editTime = System.IO.File.GetLastWriteTime(FileHandling.PathSpLevels + value + FileHandling.FileExtensionLevel).Ticks;
                if (roomKey != value || !isRoomLevelRead || WorldManager.IsLevelChangedSinceLastLoaded(value, editTime))
                {
                    roomKey = value;
                    ReadRoomLevel();
                    WorldManager.SetLevelLastUpdateTime(value, editTime);
                }
            }
        }

        [Editable("RoomNameKey")]
        public string RoomNameKey { get; set; }

        [Editable("VisibleInMap", DefaultValue = true)]
        public bool VisibleInMap { get; set; } = true;

        [Editable("RoomIsNotAvailableInMap")]
        public bool RoomIsNotAvailableInMap { get; set; }

        [Editable("DoorLinkage")]
        public DoorLinkageDataCollection DoorLinkage { get; set; } = new DoorLinkageDataCollection();

        private void ReadRoomLevel()
        {
            string fileName = FileHandling.PathSpLevels + roomKey + FileHandling.FileExtensionLevel;
            if (!System.IO.File.Exists(fileName))
            {
                return;
            }

            Scene prevScene = SceneManager.CurrentScene;
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            GameControllerBase controller = new GameControllerBase();
            IsInitializing = true;
            try
            {
                LevelFile.LoadFromFile(fileName, controller);
            }
            finally
            {
                IsInitializing = false;
            }
            controller.Remove();
            isRoomLevelRead = true;
            origPoly = controller.MapPoly != null ? controller.MapPoly.ToArray() : null;

            List<Entity> entities = SceneManager.CurrentScene.GetEntityList().ToList();
            renderableObjects = entities.OfType<IMapRenderableObject>().ToList();
            obstacles = new List<ObstaclePoly>();
            foreach (IPolygonEntity polygonEntity in entities.OfType<IPolygonEntity>())
            {
                if (polygonEntity.AffectsMapPoly)
                {
                    polygonEntity.UpdatePoly();
                    ((Entity)polygonEntity).EditorUpdate(0, 0);
                    IMapEdgePoly edgePoly = polygonEntity as IMapEdgePoly;
                    obstacles.Add(new ObstaclePoly
                    {
                        Poly = polygonEntity.TransformedVertices,
                        CustomMapVisibilityScript = edgePoly != null ? edgePoly.CustomMapVisibilityScript : null
                    });
                }
            }

            SceneManager.RemoveScene(SceneManager.CurrentScene);
            SceneManager.CurrentScene = prevScene;
        }
    }
}
