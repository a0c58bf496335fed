using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdvanceMath;

namespace TE {
    public static class WorldManager {
        public static string worldLevelKey;
        private static readonly string worldIniFileName = "World";
        private static readonly string worldIniSectionName = "World";
        private static readonly string iniSettingStrWorld = "World";

        private static Dictionary<string, DoorLinkageDataCollection> doorMap;

        private static List<MapRoomRenderData> mapDrawList;

        private static List<MapRoom.ExtraPoly> mapEdgeExtraPolys;

        private static Dictionary<string, MapRoomRenderData> mapDictionary;

        private static Dictionary<string, MapRoom> editorMapRoomDictionary = new Dictionary<string, MapRoom>();

        /// <summary>
        /// Holds the ProgressChangeListeners that are attached to a single MapRoom object (and not Section).
        /// </summary>
        private static List<IProgressChangeListener> globalProgressChangeListeners;

        public static Bounds WorldBounds { get; private set; }
        
        static bool isCurrentlyInitializing = false;
        public static bool IsCurrentlyInitializing {
            get {
                return isCurrentlyInitializing;
            }
            set {
                isCurrentlyInitializing = value;
            }
        }

        static string lastWorldFileName;
        static long lastWorldUpdateTime;

        static Dictionary<string, long> worldLevelLastUpdateTimes = new Dictionary<string, long>();

        public static void Init() {
            IniParser parser = new IniParser(FileHandling.PathSpLevels + worldIniFileName + FileHandling.FileExtensionIni,
                                       false);
            worldLevelKey = parser.GetSetting(worldIniSectionName, iniSettingStrWorld);

            InitFromCertainFile(FileHandling.PathSpLevels + worldLevelKey + FileHandling.FileExtensionLevel);
        }

        /// <summary>
        /// Initializes the levels needed to render the world map.
        /// </summary>
        /// <param name="fileName"></param>
        public static void InitFromCertainFile(string fileName) {
            Log.Write("Started initializing WorldManager.");
            doorMap = new Dictionary<string, DoorLinkageDataCollection>();
            mapDrawList = new List<MapRoomRenderData>();
            mapEdgeExtraPolys = new List<MapRoom.ExtraPoly>();
            mapDictionary = new Dictionary<string, MapRoomRenderData>();
            globalProgressChangeListeners = new List<IProgressChangeListener>();
            isCurrentlyInitializing = true;
            long lastModTimeOfFile = File.GetLastWriteTime(fileName).Ticks;

            // create a new temporary scene to handle the data before parsing
            Scene prevScene = SceneManager.CurrentScene;
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            
            GameControllerBase controller = new GameControllerBase();

            IPhysicsWorld prevWorld = PhysicsManager.Core.CurrentWorld;
            if (prevWorld == null)
                PhysicsManager.Core.CurrentWorld = PhysicsManager.Core.CreateWorld(new Vector2D());

            // we must not apply the maproom key because if we do, the SceneEditor might add the new maprooms and rooms created here to the editor scene,
            // which of course would cause a mess.
            MapRoom.DontInitWhenSettingRoomKey = true;
            try {
                LevelFile.LoadFromFile(fileName, controller);
            }
            catch {
                MapRoom.DontInitWhenSettingRoomKey = false;
                isCurrentlyInitializing = false;
                SceneManager.RemoveScene(SceneManager.CurrentScene);
                SceneManager.CurrentScene = prevScene;
                throw;
            }
            controller.Remove();
            MapRoom.DontInitWhenSettingRoomKey = false; // we settings set it back to normal


            // parse the map rooms from the entity list
            IEnumerable<MapRoom> mapRooms = SceneManager.CurrentScene.GetEntityList().OfType<MapRoom>();
            foreach (MapRoom room in mapRooms) {
                MapRoom thisRoom = room;

                if (Globals.inEditor) {
                    MapRoom foundRoomWithSameKey;
                    editorMapRoomDictionary.TryGetValue(thisRoom.RoomKey, out foundRoomWithSameKey);

                    if (foundRoomWithSameKey != null) {
                        thisRoom = foundRoomWithSameKey;

                        // update editor variables.
                        thisRoom.Position = room.Position;
                        thisRoom.ZAngle = room.ZAngle;
                        thisRoom.VisibleInMap = room.VisibleInMap;
                        thisRoom.RoomIsNotAvailableInMap = room.RoomIsNotAvailableInMap;
                        thisRoom.RoomNameKey = room.RoomNameKey;

                        // The doors need to be copied because their link ids are needed for the door door linkage data, which is read below after initialization.
                        // This also sets the new door objects as renderable visual map icons.
                        thisRoom.DoorLinkage = room.DoorLinkage;
                    }
                    else {
                        editorMapRoomDictionary.Add(thisRoom.RoomKey, thisRoom);
                    }
                }

                // will only apply the roomkey if it's not the same, so we can set this to ensure the map room is connected to the correct WorldManager room.
                thisRoom.RoomKey = thisRoom.RoomKey; 

                if (thisRoom.origPoly == null)
                    continue;

                if (!mapDictionary.ContainsKey(thisRoom.RoomKey)) {
                    // the doors we're adding need to be removed from the renderables because the linked door map icon's will be rendered later.
                    // We still need this maproom its physical obstacles etc.
                    thisRoom.renderableObjects.RemoveAll((obj) => { return obj is IDoorMapIcon; });

                    MapRoomRenderData newRenderData = new MapRoomRenderData(thisRoom);
                    mapDrawList.Add(newRenderData);
                    mapDictionary.Add(thisRoom.RoomKey, newRenderData);

                    doorMap.Add(thisRoom.RoomKey, thisRoom.DoorLinkage.GetCopy());
                    
                    bool dymmy = false;
                    UpdateMapRenderableVisibility(newRenderData, ref dymmy);
                }
                else {
                    Log.Write("A room with the name " + thisRoom.RoomKey + " already exists in the world map.", DebugLevel.Warning);
                }
            }

            // here we scale the poly's of the polyentities and maproom edges to perfectly fit the map coordinates
            Vector2D visbilityEdgeExtendingAmount = new Vector2D(0.099999994f, 0.099999994f); // this is how much the obstacles will be grown, because otherwise weird map artifacts can occur.

            // parse the mapRoom polys from the entity list
            IEnumerable<IPolygonEntity> mapRoomPolys = SceneManager.CurrentScene.GetEntityList().OfType<IPolygonEntity>();
            Vector2D[] tempArr;
            foreach (IPolygonEntity er in mapRoomPolys) {
                if (er.AffectsMapPoly) {
                    er.UpdatePoly();
                    (er as Entity).EditorUpdate(0, 0);
                    tempArr = er.TransformedVertices;
                    
                    PolygonMath.ScaleVertices(ref tempArr, ref visbilityEdgeExtendingAmount);
                    mapEdgeExtraPolys.Add(new MapRoom.ExtraPoly() {
                        Poly = tempArr,
                        Substracted = er.SubstractedFromMapPolygon,
                        CustomMapVisibilityScript = (er as IMapEdgePoly).CustomMapVisibilityScript
                    });
                }
            }


            // parse the global ProgressChangeListener's from the entity list
            IEnumerable<IGlobalProgressChangeListener> progressObjects = SceneManager.CurrentScene.GetEntityList().OfType<IGlobalProgressChangeListener>();
            foreach (IGlobalProgressChangeListener obj in progressObjects) {
                if (obj.IsGlobal) {
                    IProgressChangeListener pObj = (obj as IProgressChangeListener);

                    if (pObj != null) {
                        IGlobalInitializable initObj = (obj as IGlobalInitializable);

                        if (initObj != null) {
                            initObj.GlobalInit();
                        }

                        globalProgressChangeListeners.Add(pObj);
                    }
                }
            }

            // When the editor is used, check if the MapRooms have been removed from the level but still exist in the worldManager
            if (Globals.inEditor) {
                List<string> removedRoomKeys = new List<string>();

                foreach (KeyValuePair<string, MapRoom> kvp in editorMapRoomDictionary) {
                    string roomKey = kvp.Key;

                    bool containsRoom = IsRoomWithCertainKeyInList(mapRooms, roomKey);
                    if (!containsRoom) {
                        removedRoomKeys.Add(roomKey);
                    }
                }

                foreach (string s in removedRoomKeys) {
                    editorMapRoomDictionary.Remove(s);
                }
            }

            if (prevWorld != PhysicsManager.Core.CurrentWorld && prevWorld != null) {
                PhysicsManager.Core.CurrentWorld = prevWorld;
            }

            // remove the initialization scene and set the new one to the current
            SceneManager.RemoveScene(SceneManager.CurrentScene);
            SceneManager.CurrentScene = prevScene;

            lastWorldFileName = fileName;
            lastWorldUpdateTime = lastModTimeOfFile;

            WorldBounds = new Bounds();
            RecalculateBounds();

            int particleCount = ParticleSystemManager.UnreleasedSystemCount;
            if(particleCount > 0)
                Log.Write("Unreleased particle systems: " + particleCount);

            isCurrentlyInitializing = false;

            Log.Write("WorldManager initialized.");
        }

        /// <summary>
        /// Returns whether the destination door exists, and where to.
        /// </summary>
        public static bool GetDoorTarget(string levelName, int doorId, out string targetLevelName, out int targetDoorId) {
            if (doorMap.ContainsKey(levelName)) {
                DoorLinkageDataCollection dataCol = doorMap[levelName];
                if (dataCol.doorLinks.ContainsKey(doorId)) {
                    DoorLinkageData data = dataCol.doorLinks[doorId];
                    targetLevelName = data.otherLevelName;
                    targetDoorId = data.otherDoorId;
                    return true;
                }
            }

            targetLevelName = "";
            targetDoorId = -1;
            return false;
        }

        /// <summary>
        /// Gets a list containing all the map rooms that are currently under WorldManager.
        /// </summary>
        public static List<MapRoomRenderData> GetMapDrawList() {return mapDrawList;}

        /// <summary>
        /// Gets a list of points that oultine the explored area on the map.
        /// </summary>
        /// <returns></returns>
        public static List<MapRoom.ExtraPoly> GetMapWorldEdgeList() {
            return mapEdgeExtraPolys;
        }

        public static Vector2D GetRoomTransformation(string levelName, out float angle) {
            MapRoomRenderData room;
            mapDictionary.TryGetValue(levelName, out room);

            if (room != null) {
                angle = room.AngleOnMapCoordinates;
                return room.PositionOnMapCoordinates;
            }
            
            Log.Write("Could not find a map room called " + levelName + " when calling  WorldManager.GetRoomPosition().", DebugLevel.Warning);
            angle = 0;
            return new Vector2D();
        }
        
        public static bool IsLevelChangedSinceLastLoaded(string levelName, long lastLevelEditTime) {
            if (!isCurrentlyInitializing)
                return true;

            long lastLoadedWorldTime;
            bool hasBeenLoaded = worldLevelLastUpdateTimes.TryGetValue(levelName, out lastLoadedWorldTime);

            if (hasBeenLoaded) {
                bool modified = lastLevelEditTime > lastLoadedWorldTime;

                return modified;
            }

            // level hasn't been read yet, so it thereby is also it should be reread.
            return true;
        }

        public static void SetLevelLastUpdateTime(string levelName, long time) {
            if (!isCurrentlyInitializing)
                return;

            worldLevelLastUpdateTimes.Remove(levelName);
            worldLevelLastUpdateTimes.Add(levelName, time);
        }


        public static void OnLevelReached(string levelName) {
            ExpandBounds(levelName);
        }

        public static DoorLinkageDataCollection GetDoorLinkageData(string levelName) {
            DoorLinkageDataCollection stuff;
            doorMap.TryGetValue(levelName, out stuff);

            return stuff;
        }

        /// <summary>
        /// Returns a list of texture keys needed to draw the targeted room:
        /// including textures for obstacleic background sprites and sprites not bound to obstacles.
        /// </summary>
        /// <param name="levelName"></param>
        /// <returns></returns>
        public static List<string> GetTextureKeys(string levelName) {
            MapRoomRenderData room;
            bool success = mapDictionary.TryGetValue(levelName, out room);

            if (success) {
                return room.NeededTextureKeys;
            }

            return null;
        }

        // #### PROGRESS EVENT HANDLING ####

        public static void OnProgressChanged(ProgressKeyEvent changeEvent) {
            bool obstacleVisibilityAltered = false;

            foreach(IProgressChangeListener l in globalProgressChangeListeners)
                l.OnProgressChanged(changeEvent);
            
            foreach (MapRoomRenderData room in mapDrawList) {
                UpdateMapRenderableVisibility(room, ref obstacleVisibilityAltered);
            }

            // might have have to update logic obstacles, if we are using a GameController that supports that
            if(obstacleVisibilityAltered && ScriptFunctions.GameController != null)
                ScriptFunctions.GameController.GenerateMapGeometryObstacles();
        }

        public static void OnLevelStart() {
            foreach (IProgressChangeListener l in globalProgressChangeListeners) {
                IGlobalProgressChangeListener gl = l as IGlobalProgressChangeListener;
                if( gl != null )
                    gl.OnLevelStart();
            }
        }

        // #### RECALCULATION OF MAP COORDINATES AND SIZE ####
        public static void RecalculateBounds() {
            
        }

        /// <summary>
        /// Expands the map coordinate system to fit the given room.
        /// </summary>
        /// <param name="levelName"></param>
        static void ExpandBounds(string levelName) {
            MapRoomRenderData room;
            mapDictionary.TryGetValue(levelName, out room);

            if(room != null)
                ExpandBounds(room);
        }

        static void ExpandBounds(MapRoomRenderData room) {
        }

        static bool IsRoomWithCertainKeyInList(IEnumerable<MapRoom> mapRooms, string roomKey) {
            bool contains = mapRooms.FirstOrDefault(room => room.RoomKey == roomKey) != null;

            return contains;
        }

        static void UpdateMapRenderableVisibility(MapRoomRenderData room, ref bool obstacleVisibilityAltered) {
            foreach (IMapRenderableObject renderable in room.RenderableObjects) {
                MapRenderableObjectInfo info = renderable.Info;
                if (info == null) {
                    info = new MapRenderableObjectInfo();
                    renderable.Info = info;
                }

                info.ProgressBasedVisibility = renderable.ShouldBeVisibleOnMap;
            }

            foreach (MapRoom.ObstaclePoly obstacle in room.Obstacles) {
                // we're going to check if the visibility has altered. However, if we end up doing nothing (the visibility is based on progress) then we do nothing.
                bool prevVisibility = obstacle.ProgressBasedVisibility;
                obstacle.UpdateMapVisibility();

                if (prevVisibility != obstacle.ProgressBasedVisibility) {
                    obstacleVisibilityAltered = true;
                }
            }
        }

        }
}
