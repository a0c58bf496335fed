/*
 * Holds one serializable element of a lens flare: a texture looked up by key, a color and an X/Y
 * offset. The Texture setter resolves the key through GraphicsManager and keeps the loaded texture
 * and its key together, and the key also serves as the display text.
 */
using System.Reflection;




namespace TE
{
    /// <summary>
    /// True engine core implementation of LensFlare entity that provides lens flare functionality when light
    /// is shining directly to the camera.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [TrueEngineSerializable("LensFlarePiece")]
    public class LensFlarePiece : ITrueEngineSerializableEditableCollectionItem
    {
        internal ITexture texture;

        internal string textureKey = "";

        public LensFlarePiece()
        {

        }

        #region ITrueEngineSerializableEditableCollectionItem Members

        [TrueEngineSerializable("Texture")]
        public string Texture
        {
            get
            {
                return textureKey;
            }
            set
            {
                // The key and the texture change together and only when the lookup returns a
                // texture, so an unknown key leaves the previous pair in place.
                ITexture newTexture = GraphicsManager.GetTexture(value, true);
                if (newTexture != null)
                {
                    texture = newTexture;
                    textureKey = value;
                }
            }
        }

        [TrueEngineSerializable("Color")]
        public ColorF Color
        {
            get;
            set;
        }

        [TrueEngineSerializable("PositionOffsetX")]
        public float PositionOffsetX
        {
            get;
            set;
        }

        [TrueEngineSerializable("PositionOffsetY")]
        public float PositionOffsetY
        {
            get;
            set;
        }

        public string GetDisplayText()
        {
            return this.textureKey;
        }

        #endregion
    }
}
