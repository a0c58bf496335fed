namespace TE {
    /// <summary>
    /// Defines the format the vertices are held in: which ones of the four available attributes are present, how long an attribute is (either 2 or 3), together with offsets and sizes in bytes.
    /// </summary>
    public class VertexFormatSettings {
        public bool HasPosition;
        public bool HasColor;
        public bool HasTexcoord;
        public bool HasNormal;

        public int PositionSize;
        public int ColorSize;
        public int TexcoordSize;
        public int NormalSize;

        public int PositionOffset;
        public int ColorOffset;
        public int TexcoordOffset;
        public int NormalOffset;
        public int Stride;
    }
}
