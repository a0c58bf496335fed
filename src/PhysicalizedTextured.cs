/*
 * A physics-driven entity rendered with a normal-mapped shader texture. Each constructor lets the
 * base build a rectangle, polygon or circular body, then sets an OBRect2D bounding shape sized
 * from the texture. It then runs BasicConstructor to create the draw data. Update copies position,
 * angle and scale into that draw data after the base update. The reset-position hooks shrink the
 * entity to nothing and then restore its scale.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A physicalized Entity which is textured
    /// </summary>
    public class PhysicalizedTextured : Physicalized
    {
        AdvanceMath.Vector2D startResetScale;

        /// <summary>
        /// Extra per-axis factor applied only to the drawn texture, not to the entity's own Scale;
        /// (1, 1) leaves it unchanged.
        /// </summary>
        protected internal AdvanceMath.Vector2D scaleMult = new AdvanceMath.Vector2D(1,1);

        /// <summary>
        /// Constructs a instance of the PhysicalizedTextured class.
        /// </summary>
        public PhysicalizedTextured(IShaderTexture texture, Vector3D position, float rectangleWidth, float rectangleHeight, float mass, PhysicsCollisionGroup collisionGroup, bool isDynamic)
            : base(position, rectangleWidth, rectangleHeight, mass, collisionGroup, isDynamic)
        {
            this.BoundingShape = OBRect2D.FromTexture(texture, this.Position, this.ZAngle);
            this.BasicConstructor(texture, position);
        }

        /// <summary>
        /// Constructs a instance of the PhysicalizedTextured class with the specified vertices as the physical body.
        /// </summary>
        public PhysicalizedTextured(IShaderTexture texture, Vector3D position, AdvanceMath.Vector2D[] vertices, float mass, PhysicsCollisionGroup collisionGroup, bool isDynamic)
            : base(position, vertices, mass, collisionGroup, isDynamic)
        {
            this.BoundingShape = OBRect2D.FromTexture(texture, this.Position, this.ZAngle);
            this.BasicConstructor(texture, position);
        }

        /// <summary>
        /// Constructs a instance of the PhysicalizedTextured class to suit the specified texture.
        /// </summary>
        public PhysicalizedTextured(IShaderTexture texture, Vector3D position, float sphereRadius, float mass, PhysicsCollisionGroup collisionGroup, bool isDynamic)
            : base(position, sphereRadius, mass, collisionGroup, isDynamic)
        {
            this.BoundingShape = OBRect2D.FromTexture(texture, this.Position, this.ZAngle);
            this.BasicConstructor(texture, position);
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);
            ShaderTextureObj.Position = Position;
            ShaderTextureObj.Angle = ZAngle;
            ShaderTextureObj.Scale.X = Scale.X * scaleMult.X;
            ShaderTextureObj.Scale.Y = Scale.Y * scaleMult.Y;
        }

        protected override void OnStartResetingPosition()
        {
            // Captured once at the start of a reset, so each progress step scales from the same
            // base value.
            startResetScale = this.Scale;
        }

        protected override void OnResetingPosition(float resetationProgress)
        {
            // Scale falls linearly to zero as progress goes from 0 to 1. A start scale of (2, 2)
            // at progress 0.25 gives (1.5, 1.5).
            AdvanceMath.Vector2D scale = this.startResetScale * (1 - resetationProgress);
            this.XScale = scale.X;
            this.YScale = scale.Y;
        }

        protected override void OnResetedPosition()
        {
            // Restores the captured scale after the reset, undoing the shrink.
            AdvanceMath.Vector2D scale = this.startResetScale;
            this.XScale = scale.X;
            this.YScale = scale.Y;
        }

        void BasicConstructor(IShaderTexture texture, Vector3D position)
        {
            // With a null texture, no draw data or shape polygon is set, but Position is still
            // assigned.
            if (texture != null)
            {
                this.ShaderTextureObj = new ShaderTextureRenderData(texture);
                this.NormalmappedDrawList.Add(ShaderTextureObj);
                this.ShaderTextureObj.Position = position;
                this.ShapePolyOrig = texture.Texture.Vertices;
            }

            this.Position = position;
        }
    }
}
