using System;
using AdvanceMath;

namespace TE
{
    public abstract class Particle : Entity
    {
        public Particle()
        {
            isUpdatedAlways = true;
        }
    }

    /// <summary>
    /// A selfilluminating textured particle.
    /// </summary>
    public class SelfIlluminatingParticle : Particle, ISelfIlluminatingParticle
    {
        /// <summary>
        /// Initializes a new instance of the SelfIlluminatingParticle class.
        /// </summary>
        /// <param name="texture">The texture to render.</param>
        /// <param name="position">The 3D position of the particle.</param>
        /// <param name="scale">The scale of the particle.</param>
        /// <param name="angle">The rotation around the z axis of the particle.</param>
        public SelfIlluminatingParticle(ITexture texture, Vector3D position, Vector2D scale, float angle)
        {
            Position = position;
            Scale = scale;
            ZAngle = angle;

            TexturedDrawList.Add(TextureRenderData.Create(texture));
            TexturedDrawList.Items[0].Position = position;
            TexturedDrawList.Items[0].Scale = scale;
            TexturedDrawList.Items[0].Angle = angle;
            TexturedDrawList.Items[0].BlendingMode = BlendingMode.Additive;
            isTransparent = true;
            BoundingShape = new Sphere3D(position, 1.2f * Math.Max(texture.Size.X * XScale, texture.Size.Y * YScale));
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            TexturedDrawList.Items[0].Position = Position;
            TexturedDrawList.Items[0].Scale = Scale;
            TexturedDrawList.Items[0].Angle = ZAngle;
            TexturedDrawList.Items[0].BlendColor.A = Alpha;
        }
    }
}
