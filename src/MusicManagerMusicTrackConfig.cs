namespace TE
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [PritaTraSerializable("MusicManagerMusicTrackConfig")]
    public class MusicManagerMusicTrackConfig : IPritaTraSerializableEditableCollectionItem
    {
        [PritaTraSerializable("VolumeRelativeToPlayerDistance")]
        public bool VolumeRelativeToPlayerDistance { get; set; }

        [PritaTraSerializable("MinRadius")]
        public float MinRadius { get; set; }

        [PritaTraSerializable("MaxRadius")]
        public float MaxRadius { get; set; }

        [PritaTraSerializable("PositionTargetNodeId")]
        public int PositionTargetNodeId { get; set; }

        [PritaTraSerializable("TargetTrackId")]
        public int TargetTrackId { get; set; }


        public string GetDisplayText()
        {
            return "TRACK " + ValueTypeStringConverter.ToStringInvariant(TargetTrackId) + "  " + "SPATIAL " + ValueTypeStringConverter.ToStringInvariant(VolumeRelativeToPlayerDistance);
        }

    }


}
