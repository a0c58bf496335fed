/*
 * Writes levels as text in a temp levels folder and loads them through LevelFile into new scenes.
 * It covers the v3 format SaveToFile writes and hand-written v2, v1 and v0 files, then the world
 * map read from World.ini and the program's start-level path. The static constructor registers
 * serializable types; each test sets temp folders, a physics world with gravity (0, 10), play mode
 * and a new scene. LoadIntoNewScene swaps in an empty scene before loading, so entity checks see
 * only what the file made. StartLevel runs GameStateController.LoadStartLevel with a chosen header
 * class and clears that choice afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// A level header a caller chose (Globals.gameControllerType) that records the start calls.
    /// </summary>
    internal class RecordingController : GameControllerBase, IInitializable, IPostInitializable
    {
        /// <summary>
        /// Call names in order; the start-level test expects Init, PostInit, OnLevelStart.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public void Init(GameControllerBase gameControllerThatInitializes) { Calls.Add("Init"); }
        public void PostInit(GameControllerBase gameControllerThatInitializes) { Calls.Add("PostInit"); }
        public override void OnLevelStart() { Calls.Add("OnLevelStart"); }
    }

    // Levels are read and written by LevelFile in a temporary levels folder; TargetNode is the
    // engine's plainest level entity (x, y, TargetId).
    [Collection("Files")]
    public class LevelTests
    {
        readonly Scene scene;

        static LevelTests()
        {
            // Init makes one of each serializable data type, an Entity among them, in the current scene.
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            // Init runs only while nothing is registered, so it isn't repeated once done in this
            // process.
            if (SerializationManager.GetSerializableObjectList().Count == 0)
            {
                SerializationManager.Init();
            }
            SerializationManager.InitEntities();
        }

        public LevelTests()
        {
            FilesTestHelper.UseTempFolders();
            Directory.CreateDirectory(FileHandling.PathSpLevels);
            PhysicsManager.Init();
            PhysicsManager.Core.CurrentWorld = PhysicsManager.Core.CreateWorld(new Vector2D(0, 10));
            // Play mode: v2 loads stop at the end marker unless this is true.
            Globals.inEditor = false;
            scene = new Scene(new CullingSystemBruteForce());
            SceneManager.CurrentScene = scene;
        }

        static string WriteLevel(string name, params string[] lines)
        {
            // E.g. name "V2" gives the levels folder plus "V2" plus the level extension.
            string file = FileHandling.PathSpLevels + name + FileHandling.FileExtensionLevel;
            // Lines joined with "\n" plus a trailing newline.
            File.WriteAllText(file, string.Join("\n", lines) + "\n");
            return file;
        }

        GameControllerBase LoadIntoNewScene(string file)
        {
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            // The load fills this header, which is returned for the asserts.
            var header = new GameControllerBase();
            LevelFile.LoadFromFile(file, header);
            return header;
        }

        [Fact]
        public void V3SaveThenLoadGivesBackTheHeaderAndEntitiesBeforeTheEndMarkers()
        {
            var header = new GameControllerBase { LevelCreator = "Ann", StartGravityY = 4 };
            // Entities made without a scene join the current scene, which is this test's scene.
            new TargetNode { TargetId = 1, XPosition = 10, YPosition = -20 };
            new TargetNode { TargetId = 2, XPosition = 30 };
            string file = FileHandling.PathSpLevels + "Saved.level";

            LevelFile.SaveToFile(file, header, scene.GetEntityList().ToList());

            string[] lines = File.ReadAllLines(file);
            // A v3 file starts with "v3", then a " LevelHeader" section of "name value" lines.
            Assert.Equal("v3", lines[0]);
            Assert.Equal(" LevelHeader", lines[1]);
            Assert.Contains("LevelCreator Ann", lines);
            Assert.Equal(1, lines.Count(l => l == " LevelHeader"));
            // The world-region end marker is written before the entity end marker.
            Assert.True(System.Array.IndexOf(lines, " EndOfFileWorldRegionEntity") < System.Array.IndexOf(lines, " EndOfFileEntity"));
            Assert.Equal(2, lines.Count(l => l == " TargetNode"));

            GameControllerBase loaded = LoadIntoNewScene(file);
            List<TargetNode> nodes = SceneManager.CurrentScene.GetEntityList().OfType<TargetNode>().OrderBy(n => n.TargetId).ToList();
            Assert.Equal(3, loaded.LevelVersion);
            Assert.Equal("Ann", loaded.LevelCreator);
            Assert.Equal(4f, loaded.StartGravityY);
            Assert.Equal(new[] { 1, 2 }, nodes.Select(n => n.TargetId));
            Assert.Equal(10f, nodes[0].XPosition);
            Assert.Equal(-20f, nodes[0].YPosition);
            Assert.Equal(30f, nodes[1].XPosition);
            // The end markers are read but not left behind as entities.
            Assert.Empty(SceneManager.CurrentScene.GetEntityList().Where(e => e is EndOfFileEntity || e is EndOfFileWorldRegionEntity));
        }

        [Fact]
        public void V2LoadStopsAtTheEndOfFileMarkerExceptInTheEditor()
        {
            // "x 5" sets XPosition; the end marker stops the load outside the editor, so TargetId
            // 9 after it is skipped.
            string file = WriteLevel("V2", "v2", " LevelHeader", "LevelCreator Ann", " TargetNode", "x 5", "TargetId 2", " EndOfFileEntity", " TargetNode", "TargetId 9");

            GameControllerBase header = LoadIntoNewScene(file);
            Assert.Equal(2, header.LevelVersion);
            Assert.Equal("Ann", header.LevelCreator);
            TargetNode node = SceneManager.CurrentScene.GetEntityList().OfType<TargetNode>().Single();
            Assert.Equal(2, node.TargetId);
            Assert.Equal(5f, node.XPosition);

            // In the editor the entity after the marker loads too; finally puts play mode back
            // even if the load throws.
            Globals.inEditor = true;
            try
            {
                LoadIntoNewScene(file);
            }
            finally
            {
                Globals.inEditor = false;
            }
            Assert.Equal(new[] { 2, 9 }, SceneManager.CurrentScene.GetEntityList().OfType<TargetNode>().Select(n => n.TargetId).OrderBy(i => i));
        }

        [Fact]
        public void V1LoadReadsTheHeaderThenTheEntitiesInTheOldFormat()
        {
            // v1 marks sections with "n Type" and properties with a leading space.
            string file = WriteLevel("V1", "v1", "n LevelHeader", " LevelCreator Bob", "n TargetNode", " x 7", " TargetId 3", "n TargetNode", " TargetId 4");

            GameControllerBase header = LoadIntoNewScene(file);

            Assert.Equal(1, header.LevelVersion);
            Assert.Equal("Bob", header.LevelCreator);
            List<TargetNode> nodes = SceneManager.CurrentScene.GetEntityList().OfType<TargetNode>().OrderBy(n => n.TargetId).ToList();
            Assert.Equal(new[] { 3, 4 }, nodes.Select(n => n.TargetId));
            Assert.Equal(7f, nodes[0].XPosition);
        }

        [Fact]
        public void V0LoadReadsTheFixedHeaderLinesThenTheEntities()
        {
            // No version line: fixed header lines in order, the first being the map outline (count
            // 3, then x y pairs, the third (100, 50)), then "n" entity sections.
            string file = WriteLevel("V0",
                "3 0 0 100 0 100 50", "1", "2", "-300", "900", "0.5 0.25 0 1", "0.8",
                "0.1", "0.9", "0.1", "0.9", "0", "1", "0", "250", "1.5", "sky", "0", "20", "True", "0", "2",
                "n TargetNode", " x 5", " TargetId 8");

            GameControllerBase header = LoadIntoNewScene(file);

            Assert.Equal(0, header.LevelVersion);
            Assert.Equal(3, header.MapPoly.vertices.Count);
            Assert.Equal(new Vector2D(100, 50), header.MapPoly.vertices[2]);
            Assert.Equal(-300f, header.StartSunPositionZ);
            Assert.Equal(0.25f, header.StartSunColor.G);
            Assert.Equal("sky", header.SkyImageKey);
            Assert.Equal(20f, header.StartGravityY);
            Assert.True(header.StartVacuum);
            Assert.Equal(1.1f, header.FadeInTime);   // 0 means the default fade
            Assert.Equal(2f, header.FadeOutTime);
            TargetNode node = SceneManager.CurrentScene.GetEntityList().OfType<TargetNode>().Single();
            Assert.Equal(8, node.TargetId);
            Assert.Equal(5f, node.XPosition);
        }

        [Fact]
        public void AMissingLevelOrAnUnknownVersionLoadsNothing()
        {
            // A missing file logs an error and leaves the header unfilled.
            GameControllerBase header = LoadIntoNewScene(FileHandling.PathSpLevels + "Nowhere.level");
            Assert.Null(header.LevelCreator);
            Assert.True(FilesTestHelper.Logged("Error", "Nowhere.level could not be found"));

            // Version 9 is recorded, but nothing else in the file is read.
            header = LoadIntoNewScene(WriteLevel("V9", "v9", " LevelHeader", "LevelCreator Ann", " TargetNode"));
            Assert.Equal(9, header.LevelVersion);
            Assert.Null(header.LevelCreator);
            Assert.Empty(SceneManager.CurrentScene.GetEntityList().OfType<TargetNode>());
        }

        /// <summary>
        /// World.ini names the world level; its MapRooms stand for RoomA (door 1 to RoomB's door 2,
        /// door 3 to RoomC), RoomB (door 2 back to RoomA's door 1), RoomC (a level without a map
        /// outline) and RoomA again.
        /// </summary>
        void WriteWorld()
        {
            // Names Overworld as the world level.
            File.WriteAllText(FileHandling.PathSpLevels + "World.ini", "[World]\nWorld=Overworld\n");
            WriteLevel("Overworld", "v3", " LevelHeader",
                " MapRoom", "x 100", "y 50", "za 90", "RoomKey RoomA", "DoorLinkage 2/1 0 0 0 0 2 RoomB 0 0 0 0/3 0 0 0 0 1 RoomC 0 0 0 0",
                " MapRoom", "RoomKey RoomB", "DoorLinkage 1/2 0 0 0 0 1 RoomA 0 0 0 0",
                " MapRoom", "RoomKey RoomC", "DoorLinkage 1/1 0 0 0 0 3 RoomA 0 0 0 0",
                " MapRoom", "x 999", "RoomKey RoomA");
            WriteLevel("RoomA", "v3", " LevelHeader", "MapPoly 4 0 0 100 0 100 80 0 80");
            WriteLevel("RoomB", "v3", " LevelHeader", "MapPoly 3 0 0 50 0 50 50");
            // RoomC has no MapPoly, so it has no outline.
            WriteLevel("RoomC", "v3", " LevelHeader");
        }

        [Fact]
        public void WorldMapDoorLinksLeadFromADoorToTheLinkedRoomAndDoor()
        {
            WriteWorld();
            WorldManager.Init();

            string level;
            int door;
            // Door 1 of RoomA leads to RoomB's door 2, and back.
            Assert.True(WorldManager.GetDoorTarget("RoomA", 1, out level, out door));
            Assert.Equal("RoomB", level);
            Assert.Equal(2, door);
            Assert.True(WorldManager.GetDoorTarget("RoomB", 2, out level, out door));
            Assert.Equal("RoomA", level);
            Assert.Equal(1, door);

            // An unlinked door, and the doors of a room that is not on the map, lead nowhere.
            Assert.False(WorldManager.GetDoorTarget("RoomA", 2, out level, out door));
            // On failure level is set to empty and door to -1.
            Assert.Equal("", level);
            Assert.Equal(-1, door);
            Assert.False(WorldManager.GetDoorTarget("RoomC", 1, out level, out door));
            // Init reads the world without replacing the current scene.
            Assert.Same(scene, SceneManager.CurrentScene);
        }

        [Fact]
        public void WorldMapListsHoldEachRoomWithAnOutlineOnceInItsPlace()
        {
            WriteWorld();
            WorldManager.Init();

            List<MapRoomRenderData> rooms = WorldManager.GetMapDrawList();
            // In MapRoom order; RoomC, with no outline, is left out and the duplicate RoomA
            // appears once.
            Assert.Equal(new[] { "RoomA", "RoomB" }, rooms.Select(r => r.RoomKey));
            Assert.Equal(4, rooms[0].Poly.Length);
            Assert.Equal(new Vector2D(100, 80), rooms[0].Poly[2]);
            Assert.Equal(3, rooms[1].Poly.Length);
            Assert.Empty(WorldManager.GetMapWorldEdgeList());

            float angle;
            // Position comes from the first RoomA's x and y, the angle from its za.
            Assert.Equal(new Vector2D(100, 50), WorldManager.GetRoomTransformation("RoomA", out angle));
            Assert.Equal(90f, angle);
            // A room with no outline gives (0, 0).
            Assert.Equal(new Vector2D(), WorldManager.GetRoomTransformation("RoomC", out angle));
            Assert.True(FilesTestHelper.Logged("Warning", "A room with the name RoomA already exists"));
        }

        [Fact]
        public void ModAndLevelsFlagsChooseTheDataAndLevelsFoldersOfTheStart()
        {
            var window = new TestWindow();
            string gameName = PrivateConfig.GameName;
            try
            {
                // The trailing "-mod" without a value leaves MyMod in place, as the asserts show.
                Globals.ParseCommandLineArgs(new[] { "-debug", "-mod", "MyMod", "-levels", "MyLevels", "-mod" });
                Globals.InitSystemsNeededOnVeryStartOfGame("title", new Vector2D(16, 9), 1280, false, window);

                // The levels folder becomes game path, then mod folder, then levels folder.
                Assert.Equal(FileHandling.PathGame + "MyMod" + FileHandling.DirectorySeparator + "MyLevels" + FileHandling.DirectorySeparator, FileHandling.PathSpLevels);
                Assert.Equal("MyMod", PrivateConfig.GameName);
                Assert.True(PrivateConfig.DebugModeEnabled);
                Assert.Same(window, Globals.RenderWindow);
            }
            finally
            {
                // Parses the default Data and Levels folders again and resets the config fields
                // this start changed.
                Globals.ParseCommandLineArgs(new[] { "-mod", "Data", "-levels", "Levels" });
                Globals.InitSystemsNeededOnVeryStartOfGame("title", new Vector2D(16, 9), 1280, false, window);
                PrivateConfig.GameName = gameName;
                PrivateConfig.DebugModeEnabled = false;
                PrivateConfig.Cheats.IsMapTeleportEnabled = false;
            }
        }

        /// <summary>
        /// Runs the level start of the program on the Start level, with the given level header class.
        /// </summary>
        static void StartLevel(System.Type controller)
        {
            // World.ini names Start as the world level, which LoadStartLevel loads.
            File.WriteAllText(FileHandling.PathSpLevels + "World.ini", "[World]\nWorld=Start\n");
            Globals.gameControllerType = controller;
            // Keeps an existing renderer or makes one.
            GraphicsManager.Renderer = GraphicsManager.Renderer ?? new OpenGL_Renderer();
            try
            {
                GameStateController.LoadStartLevel();
            }
            finally
            {
                // Cleared in finally so a failing load doesn't leave the class set for other
                // tests.
                Globals.gameControllerType = null;
            }
        }

        [Fact]
        public void StartLevelIsWorldIniLevelRunByTheCallersControllerAfterInitAndPostInit()
        {
            // Gravity 5 and saturation 0.5 must reach the physics world and the renderer.
            WriteLevel("Start", "v3", " LevelHeader", "LevelCreator Cy", "StartGravityY 5", "StartPostFxSaturation 0.5", " TargetNode", "TargetId 1");
            StartLevel(typeof(RecordingController));

            Scene started = SceneManager.CurrentScene;
            Assert.Equal("Start", started.LevelName);
            // The header made is of the chosen class and is also an entity of the started scene.
            var header = Assert.IsType<RecordingController>(ScriptFunctions.GameController);
            Assert.Contains(header, started.GetEntityList());
            Assert.Equal("Cy", header.LevelCreator);
            Assert.Equal(new[] { "Init", "PostInit", "OnLevelStart" }, header.Calls);
            Assert.Single(started.GetEntityList().OfType<TargetNode>());
            Assert.Equal(5f, PhysicsManager.Core.Gravity.Y);
            Assert.Equal(0.5f, GraphicsManager.Renderer.PostFxSaturation);
        }

        [Fact]
        public void AnAnimatedSpriteOfTheStartLevelMovesToItsScriptedKeyframeWhenItsKeyIsAdded()
        {
            // Sprite scripts run through ScriptManager and progress keys are kept in the current
            // profile, so both are set up first.
            ScriptManager.Init();
            ProfileManager.AddProfile("Lev");
            Assert.True(ProfileManager.SetCurrentProfile("Lev", false));
            var sprite = new CustomEntityTextured { IsAnimated = true, AnimationProgressKey = "levSpriteKey" };
            // Keyframe 2 is at (40, 20, 0); the scripts choose keyframe 2 and a 0.5 s move.
            sprite.AnimationPositions[2] = new Vector3D(40, 20, 0);
            sprite.AnimationNumScriptSourceCode = "return 2;";
            sprite.AnimationDurationScriptSourceCode = "return 0.5;";
            LevelFile.SaveToFile(FileHandling.PathSpLevels + "Start.level", new GameControllerBase(), new List<Entity> { sprite });
            StartLevel(null);

            // Adding the key starts the move; one 0.5 s interpolator update finishes it.
            ProfileManager.CurrentProfile.AddGeneralProgressKey("levSpriteKey");
            SceneManager.CurrentScene.InterpolatorManager.Update(0.5f, 0.5f);
            CustomEntityTextured started = SceneManager.CurrentScene.GetEntityList().OfType<CustomEntityTextured>().Single(e => e.IsAnimated);
            Assert.Equal(new Vector3D(40, 20, 0), started.Position);
        }

        [Fact]
        public void AScriptsChangeOfTheHeadersGravityReachesTheWorldWhileTheLevelRuns()
        {
            ScriptManager.Init();
            WriteLevel("Start", "v3", " LevelHeader", "StartGravityY 5");
            StartLevel(null);

            // The script turns gravity off through the header; the header's next Update passes it
            // to the physics world.
            ScriptInstance.TryCreateScript("room_make_zerog(false, false);").Execute(null);
            ScriptFunctions.GameController.Update(0.01f, 0.01f);
            Assert.Equal(new Vector2D(), PhysicsManager.Core.Gravity);
        }

        [Fact]
        public void APolygonEntityOfTheStartLevelHasItsPolygonInTheWorld()
        {
            // Makes a graphics core without running its constructor, only when none is set, so no
            // GL context is needed.
            GraphicsManager.Core = GraphicsManager.Core ?? (IGraphicsCore)FormatterServices.GetUninitializedObject(typeof(TE.OpenGL.OpenGL_GraphicsCore));
            var area = new LightAreaPolygon { XPosition = -300, YPosition = -200 };
            LevelFile.SaveToFile(FileHandling.PathSpLevels + "Start.level", new GameControllerBase(), new List<Entity> { area });
            StartLevel(null);

            LightAreaPolygon started = SceneManager.CurrentScene.GetEntityList().OfType<LightAreaPolygon>().Single();
            // The world vertices are taken from the saved position (-300, -200) once the start
            // level has loaded.
            Assert.Equal(new Vector2D(-600, -500), started.TransformedVertices[0]);
        }
    }
}
