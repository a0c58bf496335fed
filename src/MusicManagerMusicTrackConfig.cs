/*
 * Serialisable settings for one music track: which track it targets, whether its volume follows
 * the player's distance within a min and max radius, and which node supplies the position.
 * GetDisplayText builds the short label for the item in an editable collection.
 */
namespace TE
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [TrueEngineSerializable("MusicManagerMusicTrackConfig")]
    public class MusicManagerMusicTrackConfig : ITrueEngineSerializableEditableCollectionItem
    {
        [TrueEngineSerializable("VolumeRelativeToPlayerDistance")]
        public bool VolumeRelativeToPlayerDistance { get; set; }

        [TrueEngineSerializable("MinRadius")]
        public float MinRadius { get; set; }

        [TrueEngineSerializable("MaxRadius")]
        public float MaxRadius { get; set; }

        [TrueEngineSerializable("PositionTargetNodeId")]
        public int PositionTargetNodeId { get; set; }

        [TrueEngineSerializable("TargetTrackId")]
        public int TargetTrackId { get; set; }


        public string GetDisplayText()
        {
            // Formats the number and the flag with ValueTypeStringConverter's invariant
            // conversion, so the label does not change with the current culture.
            return "TRACK " + ValueTypeStringConverter.ToStringInvariant(TargetTrackId) + "  " + "SPATIAL " + ValueTypeStringConverter.ToStringInvariant(VolumeRelativeToPlayerDistance);
        }

    }


}
