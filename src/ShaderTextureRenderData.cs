using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Contains a reference to a Texture in the Texture Manager, as well as
    /// a position, a rotation angle and scaling parameters.
    /// </summary>
    public class ShaderTextureRenderData
    {
        public IShaderTexture ShaderTexture;
        public Vector3D Position;
        public float Angle;
        public Vector2D Scale;
        public bool dontUseEntityBbTransformation;
        public IModelRenderBatch model;

        public ShaderTextureRenderData(IShaderTexture texture)
        {
            ShaderTexture = texture;
            Scale = new Vector2D(1, 1);
        }

        public override string ToString()
        {
            if (ShaderTexture == null)
            {
                return base.ToString();
            }
            else
            {
                return ShaderTexture.Texture.FileName;
            }
        }
    }
}
