using System;
using Newtonsoft.Json;

namespace TE
{
    /// <summary>
    /// DoorLinkageData describes the link between two rooms at one door.
    /// </summary>
    public class DoorLinkageData : ITrueEngineSerializableDataType
    {
        /// <summary>
        /// Stores the id of the door of the levels, described by this class.
        /// </summary>
        public int ownDoorId;
        /// <summary>
        /// The position of the upper part of the door of the level, described by this class.
        /// </summary>
        public AdvanceMath.Vector2D ownUpperRenderPosition;
        /// <summary>
        /// The position of the lower part of the door of the level, described by this class.
        /// </summary>
        public AdvanceMath.Vector2D ownLowerRenderPosition;

        /// <summary>
        /// Stores the id of the door at the end of the link.
        /// </summary>
        public int otherDoorId;
        /// <summary>
        /// Stores the name of the level at the end of the link.
        /// </summary>
        public string otherLevelName;
        /// <summary>
        /// The position of the upper part of the door of the level at the end of the link.
        /// </summary>
        public AdvanceMath.Vector2D otherUpperRenderPosition;
        /// <summary>
        /// The position of the lower part of the door of the level at the end of the link.
        /// </summary>
        public AdvanceMath.Vector2D otherLowerRenderPosition;

        /// <summary>
        /// Determines if the Edge is never visible on the map.
        /// </summary>
        public bool neverVisibleOnMap;
        /// <summary>
        /// Determines if a custom script, will tell the Map, if a door is visible or hidden.
        /// </summary>
        public DynamicValue mapCustomEdgeVisiblityScript;
        /// <summary>
        /// Determines if explored by Ingame Position, shows if an edge is connected and allows showing custom edges.
        /// </summary>
        public string mapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered;

        public DoorLinkageData()
        {
        }
        public DoorLinkageData(int ownDoorId, string otherLevelName, int otherDoorId)
        {
            this.ownDoorId = ownDoorId;
            this.otherLevelName = otherLevelName;
            this.otherDoorId = otherDoorId;
        }
        public DoorLinkageData GetCopy()
        {
            return (DoorLinkageData)this.MemberwiseClone();
        }
        public static DoorLinkageData Parse(string s)
        {
            DoorLinkageData result = new DoorLinkageData();
            string[] arr = s.Split(separator, 14);
            int index = 0;
            result.ownDoorId = (Int32)SerializationManager.ParseToType(typeof(Int32), arr[index++]);
            result.ownUpperRenderPosition.X = ValueTypeStringConverter.Float(arr[index++]);
            result.ownUpperRenderPosition.Y = ValueTypeStringConverter.Float(arr[index++]);
            result.ownLowerRenderPosition.X = ValueTypeStringConverter.Float(arr[index++]);
            result.ownLowerRenderPosition.Y = ValueTypeStringConverter.Float(arr[index++]);
            result.otherDoorId = ValueTypeStringConverter.Int(arr[index++]);
            result.otherLevelName = arr[index++];
            result.otherUpperRenderPosition.X = ValueTypeStringConverter.Float(arr[index++]);
            result.otherUpperRenderPosition.Y = ValueTypeStringConverter.Float(arr[index++]);
            result.otherLowerRenderPosition.X = ValueTypeStringConverter.Float(arr[index++]);
            result.otherLowerRenderPosition.Y = ValueTypeStringConverter.Float(arr[index++]);

            if (arr.Length > 12)
                result.mapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered = arr[index++];

            if (arr.Length > 13)
                result.neverVisibleOnMap = (Boolean)ValueTypeStringConverter.Bool(arr[index++]);

            if (arr.Length > 11)
                result.mapCustomEdgeVisiblityScript = (DynamicValue)SerializationManager.ParseToType(typeof(DynamicValue), arr[index++]);

            return result;
        }
        public string Serialize()
        {
            string result =
                ValueTypeStringConverter.ToStringInvariant(this.ownDoorId) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.ownUpperRenderPosition.X) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.ownUpperRenderPosition.Y) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.ownLowerRenderPosition.X) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.ownLowerRenderPosition.Y) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.otherDoorId) + DoorLinkageData.separatorC +
                this.otherLevelName + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.otherUpperRenderPosition.X) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.otherUpperRenderPosition.Y) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.otherLowerRenderPosition.X) + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.otherLowerRenderPosition.Y) + DoorLinkageData.separatorC +
                this.mapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered + DoorLinkageData.separatorC +
                ValueTypeStringConverter.ToStringInvariant(this.neverVisibleOnMap) + DoorLinkageData.separatorC +
                SerializationManager.ObjectToString(this.mapCustomEdgeVisiblityScript);

            return result;
        }
        public object DeSerialize(string s)
        {
            return Parse(s);
        }
        public static readonly char[] separator = new char[] { ' ' };
        public static readonly char separatorC = ' ';
    }
}
