/*
 * Represents one textured physics body of a SkeletonRagdoll and keeps its drawn texture in step
 * with that body. Each Update runs the base update first. While blendingFromSkeletonInterpolation
 * is below 1, it then draws the texture between a drifting skeleton position and the body's real
 * Position, so the switch from animation to physics does not jump. Setting the four
 * blendingFromSkeleton fields, with interpolation at 0, starts a blend.
 */
using System;
using System.Linq;
using AdvanceMath;

namespace TE
{
    public class SkeletonRagdollPart : PhysicalizedTextured
    {
        private float angleOffset;
        private SkeletonRagdoll owner;

        public Vector3D blendingFromSkeletonPosition;
        public float blendingFromSkeletonAngle;
        public Vector2D blendingFromSkeletonVelocity;
        public float blendingFromSkeletonInterpolation;

        private float fade = 1f;

        public SkeletonRagdollPart(SkeletonRagdoll owner, IShaderTexture texture, Vector3D position,
            float rectangleWidth, float rectangleHeight, float mass, PhysicsCollisionGroup collisionGroup,
            float angleOffset)
            : base(texture, position, rectangleWidth, rectangleHeight, mass, collisionGroup, true)
        {
            this.owner = owner;
            this.angleOffset = angleOffset;
            PositionCanBeReseted = false;
        }
        public SkeletonRagdollPart(SkeletonRagdoll owner, IShaderTexture texture, Vector3D position,
            Vector2D[] vertices, float mass, PhysicsCollisionGroup collisionGroup,
            float angleOffset)
            : base(texture, position, vertices, mass, collisionGroup, true)
        {
            this.owner = owner;
            this.angleOffset = angleOffset;
            PositionCanBeReseted = false;
        }
        /// <summary>
        /// Sphere parts are built as squares with side 1.5 × radius; radius 2 gives a 3 by 3
        /// rectangle.
        /// </summary>
        public SkeletonRagdollPart(SkeletonRagdoll owner, IShaderTexture texture, Vector3D position,
            float sphereRadius, float mass, PhysicsCollisionGroup collisionGroup,
            float angleOffset)
            : base(texture, position, sphereRadius * 1.5f, sphereRadius * 1.5f, mass, collisionGroup, true)
        {
            this.owner = owner;
            this.angleOffset = angleOffset;
            PositionCanBeReseted = false;
        }

        /// <summary>
        /// The setter keeps the current sign of XScale and only changes its magnitude, so a
        /// mirrored part stays mirrored; an XScale of 0 stays 0.
        /// </summary>
        public float Fade
        {
            get
            {
                return fade;
            }
            set
            {
                fade = value;
                XScale = Math.Sign(XScale) * fade;
                if (ShaderTextureObj != null) ShaderTextureObj.Scale.X = XScale;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);

            if (blendingFromSkeletonInterpolation < 1.0f)
            {
                blendingFromSkeletonPosition += deltaTime * blendingFromSkeletonVelocity;
                // The blend advances by 20 per second of game time. With deltaTime 0.016 it reads
                // 0.32, 0.64, 0.96, then is clamped to 1 on the fourth frame.
                blendingFromSkeletonInterpolation += deltaTime * 20;
                blendingFromSkeletonInterpolation = Math.Min(1.0f, blendingFromSkeletonInterpolation);

                ShaderTextureObj.Position = Matf.CosineInterpolate(blendingFromSkeletonPosition, Position, blendingFromSkeletonInterpolation);
            }
            else
            {
                ShaderTextureObj.Position = Position;
            }

            // angleOffset rotates only the drawn texture; the body's ZAngle is left unchanged.
            ShaderTextureObj.Angle = ZAngle + angleOffset;
        }

        public bool ReverseGravity
        {
            // Reads and writes the owner's flag, so all parts of one ragdoll share one gravity
            // direction.
            get { return owner.ReverseGravity; }
            set { owner.ReverseGravity = value; }
        }

    }
}
