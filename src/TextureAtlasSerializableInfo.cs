/*
 * Wraps one TextureAtlasInfo under its own serializable name; the constructor creates an empty
 * info that the property setter can replace.
 */
using System;
using System.Xml.Serialization;

namespace TE
{
    /// <summary>
    /// Serializable wrapper around a texture atlas info.
    /// </summary>
    [TrueEngineSerializable("TextureAtlasSerializableInfo")]
    public class TextureAtlasSerializableInfo
    {
        private TextureAtlasInfo textureAtlasInfo;

        public TextureAtlasSerializableInfo()
        {
            // Until the setter runs, the property returns this new instance rather than null.
            textureAtlasInfo = new TextureAtlasInfo();    
        }

        [TrueEngineSerializable("TextureAtlasInfo")]
        public TextureAtlasInfo TextureAtlasInfo { get { return textureAtlasInfo; } set { textureAtlasInfo = value; } }
    }
}
