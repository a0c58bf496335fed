/*
 * Groups a diffuse texture with optional normal and gloss maps for shader-based drawing. It also
 * has helpers that set a blending state and move a point into a draw buffer's object space. The
 * lights array gets maxLightsPerShader slots, and that value is 0 when the constructor runs.
 */
using System.Linq;

using AdvanceMath;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    public class OpenGL_ShaderTexture : IShaderTexture
    {
        private ITexture texture;
        private ITexture normalmap;
        private ITexture glossmap;

        private int maxLightsPerShader = 0; //This is fetched from the shaders

        private Light[] lights;

        public OpenGL_ShaderTexture(ITexture texture, ITexture normalmap, ITexture glossmap)
        {
            this.texture = texture;
            this.normalmap = normalmap;
            this.glossmap = glossmap;

            lights = new Light[maxLightsPerShader];
        }
        public ITexture Texture
        {
            get
            {
                return this.texture;
            }
            set
            {
                this.texture = value;
            }
        }

        public ITexture NormalMap
        {
            get
            {
                return this.normalmap;
            }
            set
            {
                this.normalmap = value;
            }
        }

        public ITexture GlossMap
        {
            get
            {
                return this.glossmap;
            }
            set
            {
                this.glossmap = value;
            }
        }

        public Vector2D Size
        {
            get
            {
                // Comes from the diffuse texture, so this throws if Texture is null.
                return texture.Size;
            }
        }

        private void SetOpenGLState()
        {
            // White color with color material and 2D texturing off, so the blend result depends
            // only on what is drawn.
            GL_StateMachine.SetColor4(1.0f, 1.0f, 1.0f, 1.0f);
            GL_StateMachine.ColorMaterial = false;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.BlendingEnabled = true;

            GL.Enable(EnableCap.PolygonSmooth);

            // Color is alpha-blended, while the separate alpha factors (Zero, One) keep the alpha
            // already in the target.
            GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.Zero, BlendingFactorDest.One);
        }

        /// <summary>
        /// Translates and rotates the vector correctly for given buffers object space.
        /// </summary>
        private Vector3D ConvertVectorToObjectSpace(Vector3D vector, ref RenderBufferNormalmapped buffer)
        {
            // Moves the point relative to the buffer position, rotates it by the buffer angle,
            // then shifts it by the texture's centre minus its size, scaled.
            vector.X -= buffer.position.X;
            vector.Y -= buffer.position.Y;
            vector.RotateZ(buffer.degreeAngle);
            vector.X += (this.texture.Center.X - this.texture.Size.X) * buffer.scale.X;
            vector.Y += (this.texture.Center.Y - this.texture.Size.Y) * buffer.scale.Y;

            // For a positive X scale the X axis is mirrored. For example, with angle 0 and centre
            // equal to size, the point (10, 0, 2) with buffer position (4, 0, 1) becomes (-6, 0,
            // -1).
            if (buffer.scale.X > 0)
            {
                vector.X = -vector.X;
            }
            vector.Z = -vector.Z + buffer.position.Z;

            return vector;
        }
    }
}
