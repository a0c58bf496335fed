using System;
using AdvanceMath;
 
namespace TE
{
    public partial struct RenderBufferNormalmapped : IRenderBuffer
    {
        internal IShaderTexture shaderTexture;
        internal Vector3D position;
        internal Vector2D scale;
        internal Single degreeAngle;
        internal ColorF color;
        internal IModelRenderBatch model;
        internal int modelRangeStart;
        internal int modelRangeCount;


        internal RenderBufferNormalmapped(IShaderTexture texture,
                         Vector3D position, Vector2D scale, Single degreeAngle,
                         ColorF colorAlpha, IModelRenderBatch model)
        {
            if (texture == null)
            {
                Log.Write("Trying to build renderbuffernormalmapped with no texture.");
                texture = GraphicsManager.GetShaderTexture("default");
            }
            shaderTexture = texture;
            this.position = position;
            this.scale = scale;
            this.degreeAngle = degreeAngle;
            this.color = colorAlpha;
            this.model = model;
            modelRangeStart = 0;
            modelRangeCount = 0;
        }

        public bool UseDepthTesting { get { return true; } }
        public bool IsDistorter { get { return false; } }
        public RenderMoment RenderMoment { get { return RenderMoment.BeforePostfx; } }
        public float DepthZ { get { return position.Z; } }

        /// <summary>
        /// Draws the model, or else the diffuse texture as a quad (the renderer's deferred passes
        /// draw these buffers themselves).
        /// </summary>
        public void Render(RendererState state)
        {
            if (model != null)
            {
                model.Bind();
                model.Draw();
            }
            else
            {
                shaderTexture.Texture.Draw(position.X, position.Y, position.Z, degreeAngle, scale.X, scale.Y, color, BlendingMode.Default);
            }
        }

        internal static RenderBufferNormalmapped FromShaderTextureObj(ShaderTextureRenderData obj)
        {
            return new RenderBufferNormalmapped(
                obj.ShaderTexture,
                obj.Position,
                obj.Scale,
                obj.Angle,
                ColorF.White,
                obj.model);
        }
        public override string ToString()
        {
            return (model == null ? "QUAD  " : "MODEL  ") +
                (shaderTexture.Texture.IsInAtlas ? " - ATLASED - " : "") +
                shaderTexture.Texture.Name;
        }
    }
}
