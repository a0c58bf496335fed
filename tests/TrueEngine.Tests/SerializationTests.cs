/*
 * Checks the engine's text serialization: ClassSerializer for registered objects to strings, files
 * and base64 collections; SerializationManager's per-type value conversion; entity state records
 * in two formats; and Mipmaps files. The static constructor registers types before any test runs.
 * xUnit runs tests in the same named collection one after another, which matters because these
 * tests switch global file locations through FilesTestHelper and read the shared log.
 */
using System.IO;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    [Collection("Files")]
    public class SerializationTests
    {
        static SerializationTests()
        {
            // Init registers each type once per process; the game assembly it also looks for is not here.
            if (SerializationManager.GetSerializableObjectList().Count == 0)
            {
                SerializationManager.Init();
            }
            // Entity registration runs whether or not Init was skipped above.
            SerializationManager.InitEntities();
        }

        [Fact]
        public void ClassSerializerRoundTripsARegisteredObjectThroughTextFileAndCollection()
        {
            // An engine type being present confirms that Init registered the engine's serializable
            // classes.
            Assert.True(SerializationManager.GetSerializableObjectList().ContainsKey("LensFlarePiece"));
            var config = new MusicManagerMusicTrackConfig { VolumeRelativeToPlayerDistance = true, MinRadius = 2.5f, TargetTrackId = 3 };

            // The text starts with the registered type name, followed by one "Name value" line per
            // property, for example "MinRadius 2.5".
            string text = ClassSerializer.Serialize(config);
            Assert.StartsWith("MusicManagerMusicTrackConfig", text);
            Assert.Contains("MinRadius 2.5", text);

            string path = FilesTestHelper.UseTempFolders() + "track.txt";
            ClassSerializer.Serialize(path, config);
            var fromFile = new MusicManagerMusicTrackConfig();
            ClassSerializer.Deserialize(path, fromFile);
            Assert.Equal(2.5f, fromFile.MinRadius);
            Assert.True(fromFile.VolumeRelativeToPlayerDistance);
            // An object that can't be serialized leaves the file as it was.
            ClassSerializer.Serialize(path, new UnregisteredConfig());
            Assert.Contains("MinRadius 2.5", File.ReadAllText(path));

            var collection = new TrueEngineSerializableEditableCollection();
            collection.AddObj(config);
            collection.AddObj(new MusicManagerMusicTrackConfig { TargetTrackId = 7 });
            // The deep copy keeps item order and values: 3 then 7.
            TrueEngineSerializableEditableCollection copy = collection.GetDeepCopy();
            Assert.Equal(2, copy.Count);
            Assert.Equal(3, ((MusicManagerMusicTrackConfig)copy.Get(0)).TargetTrackId);
            Assert.Equal(7, ((MusicManagerMusicTrackConfig)copy.Get(1)).TargetTrackId);
            // Written on Windows, where AppendLine ends each line with "\r\n".
            string a = ClassSerializer.Serialize(config), b = ClassSerializer.Serialize(copy.Get(1));
            // Traced layout: item count 2, the type name, then each item as its length followed by
            // its text. The whole string is base64 encoded, and "\r\n" line ends must parse.
            var fromWindows = (TrueEngineSerializableEditableCollection)collection.DeSerialize(StringHelper.EncodeToBase64(
                "2\r\nMusicManagerMusicTrackConfig\r\n" + a.Length + "\r\n" + a + "\r\n" + b.Length + "\r\n" + b + "\r\n"));
            Assert.Equal(7, ((MusicManagerMusicTrackConfig)fromWindows.Get(1)).TargetTrackId);

            // The single-item helper must round trip too.
            var item = (MusicManagerMusicTrackConfig)TrueEngineSerializableEditableItemHelper.DeSerialize(TrueEngineSerializableEditableItemHelper.Serialize(config));
            Assert.Equal(3, item.TargetTrackId);
        }

        [Fact]
        public void PropertyValueTypesRoundTripThroughObjectToStringAndParseToType()
        {
            // Every value goes to text with ObjectToString and back with ParseToType for the same
            // type.
            object floats = SerializationManager.ParseToType(typeof(float[]), SerializationManager.ObjectToString(new float[] { 1.5f, -2f }));
            Assert.Equal(new float[] { 1.5f, -2f }, (float[])floats);

            var vectors = (Vector3D[])SerializationManager.ParseToType(typeof(Vector3D[]), SerializationManager.ObjectToString(new Vector3D[] { new Vector3D(1, 2, 3) }));
            Assert.Equal(3.0, vectors[0].Z);

            // Items holding a space and a comma check that these characters survive the round
            // trip.
            var list = new SerializableStringList();
            list.Items.Add("a");
            list.Items.Add("b c");
            list.Items.Add("d, e");
            var listCopy = (SerializableStringList)SerializationManager.ParseToType(typeof(SerializableStringList), SerializationManager.ObjectToString(list));
            Assert.Equal(list.Items, listCopy.Items);
            // The array includes an empty list, and both entries must come back.
            var lists = (SerializableStringList[])SerializationManager.ParseToType(typeof(SerializableStringList[]), SerializationManager.ObjectToString(new[] { list, new SerializableStringList() }));
            Assert.Equal(2, lists.Length);
            Assert.Equal(list.Items, lists[0].Items);

            var padButton = SerializationManager.ParseToType(typeof(KeyOrButton), SerializationManager.ObjectToString(new KeyOrButton(GamepadButton.A)));
            Assert.Equal(new KeyOrButton(GamepadButton.A), padButton);
            // The default KeyOrButton must round trip to an equal default value.
            Assert.Equal(default(KeyOrButton), SerializationManager.ParseToType(typeof(KeyOrButton), SerializationManager.ObjectToString(default(KeyOrButton))));

            var doors = new DoorLinkageDataCollection();
            doors.doorLinks.Add(1, new DoorLinkageData(1, "Room2", 4));
            // Door links are keyed by door id, and the keyed entry must keep its level name and
            // door id.
            var doorsCopy = (DoorLinkageDataCollection)SerializationManager.ParseToType(typeof(DoorLinkageDataCollection), SerializationManager.ObjectToString(doors));
            Assert.Equal("Room2", doorsCopy.doorLinks[1].otherLevelName);
            Assert.Equal(4, doorsCopy.doorLinks[1].otherDoorId);
        }

        [Fact]
        public void EntityStateRoundTripsInTheOldFormatAndWritesTheNewFormat()
        {
            var node = new TargetNode { TargetId = 5, EntityGroup = "doors" };

            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            // The custom name "Room1:node7" is split at the colon into group "Room1" and code name
            // "node7".
            EntityStateSerializer.SerializeEntityStateWithCustomName(node, "Room1:node7", writer);
            writer.Flush();
            // Rewinds the stream, since the writer left its position at the end.
            stream.Position = 0;
            EntityState state = EntityStateSerializer.DeserializeEntityState(new StreamReader(stream));
            Assert.Equal("Room1", state.Group);
            Assert.Equal("node7", state.CodeName);
            Assert.Equal("TargetNode", state.TargetCodeName);
            // Property values come back as strings, and an unknown property name gives null.
            Assert.Equal("5", state.TryGetPropertyValue("TargetId"));
            Assert.Null(state.TryGetPropertyValue("x"));

            var fromState = new TargetNode();
            // Applying the state to a fresh node restores both TargetId and EntityGroup.
            state.SetEntityStateFromThis(fromState, SerializationManager.GetEntityInvokationInfo(fromState));
            Assert.Equal(5, fromState.TargetId);
            Assert.Equal("doors", fromState.EntityGroup);

            var copy = (TargetNode)node.DeSerialize(node.Serialize());
            Assert.Equal(5, copy.TargetId);

            var newFormat = new StringWriter();
            EntityStateSerializer.SerializeEntityState(node, newFormat, true);
            // Split on the writer's own NewLine with empty lines dropped. The first line is a
            // space followed by the type name.
            string[] lines = newFormat.ToString().Split(new[] { newFormat.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(" TargetNode", lines[0]);
            Assert.Contains("TargetId 5", lines);
        }

        [Fact]
        public void MipmapsFileRoundTrips()
        {
            string path = FilesTestHelper.UseTempFolders() + "tex.mips";
            // Two levels get byte arrays of different lengths, which must come back unchanged
            // along with the format and size.
            var mips = new Mipmaps(TextureFormat.RgbaS3tcDxt5, 2, 4, 4);
            mips.SetData(0, new byte[] { 1, 2, 3, 4 });
            mips.SetData(1, new byte[] { 5 });
            mips.Serialize(path);

            Mipmaps read = Mipmaps.DeSerialize(path);
            Assert.Equal(TextureFormat.RgbaS3tcDxt5, read.format);
            Assert.Equal(4, read.sizeY);
            Assert.Equal(new byte[] { 5 }, read.data[1]);
        }

        // Marked, but in an assembly that SerializationManager does not register.
        [TrueEngineSerializable("UnregisteredConfig")]
        class UnregisteredConfig
        {
        }

        [Fact]
        public void MalformedObjectLineIsLoggedAndLeavesTheObject()
        {
            var config = new MusicManagerMusicTrackConfig { TargetTrackId = 1 };
            // "MinRadius" has no value, so the object is not deserialized. TargetTrackId 9 on the
            // next line is not applied either, and the value stays 1. The error is logged at Info
            // level.
            ClassSerializer.DeserializeFromString("MusicManagerMusicTrackConfig\nMinRadius\nTargetTrackId 9\n", config);
            Assert.Equal(1, config.TargetTrackId);
            Assert.True(FilesTestHelper.Logged("Info", "Could not deserialize object: "));

            // An unknown type name logs a warning and leaves the object as it was.
            ClassSerializer.DeserializeFromString("NoSuchObject\nMinRadius 1\n", config);
            Assert.True(FilesTestHelper.Logged("Warning", "Object 'NoSuchObject' was not found in serialization dictionary."));
        }
    }
}
