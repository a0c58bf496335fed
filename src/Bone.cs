/*
 * A skeleton bone that is also a drawable Entity. It keeps one texture, its world pose, its facing
 * and fade, the joints hanging from it, and the settings for an optional physics body. The pose
 * setters write both the Entity fields and the ShaderTextureObj that BindTexture creates, so until
 * a texture is bound they change only the Entity. Renaming notifies the owning skeleton, and
 * AddChildJoint links each joint back to this bone.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class Bone : Entity
    {
        IShaderTexture texture;
        float textureZPositionOffset;
        Vector2D textureScale = new Vector2D(1, 1);

        Vector3D currentWorldPos;
        float currentWorldAngle;
        FacingDirection face;
        float fade = 1;

        internal Skeleton owningSkeleton;
        string name;

        internal AnimationJoint ParentJoint;
        internal Vector2D worldPosBeforeIK;
        internal float worldAngleBeforeIK;

        public float IKLength;

        List<AnimationJoint> childJoints;

        /// <summary>
        /// New bones face right and default to a 10 by 10 physics size; no body is enabled until
        /// BindPhysicsBody is called.
        /// </summary>
        public Bone()
        {
            childJoints = new List<AnimationJoint>();

            PhysicsW = 10;
            PhysicsH = 10;
            this.face = FacingDirection.Right;
        }

        public string Name
        {
            get { return name; }
            // The previous name is captured before the overwrite and passed with the bone to the
            // owning skeleton. A bone with no skeleton just stores the new name.
            set
            {
                string oldName = name;
                name = value;
                if (owningSkeleton != null)
                {
                    owningSkeleton.OnBoneRenamed(this, oldName);
                }
            }
        }

        public string TextureKey
        {
            get
            {
                if (texture != null)
                { return texture.Texture.Name; }
                else
                { return ""; }
            }
            // When the lookup yields null, the current texture stays. Otherwise the texture is
            // bound with the bone's current ZPosition as the offset and the existing TextureScale.
            set
            {
                IShaderTexture st = GraphicsManager.GetShaderTexture(value);
                if (st != null)
                { BindTexture(st, this.ZPosition, textureScale); }
            }
        }

        public float TextureZPositionOffset
        {
            get { return textureZPositionOffset; }
            set { textureZPositionOffset = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool HasParentJoint
        {
            get { return (ParentJoint != null); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsRoot { get; set; }

        [System.ComponentModel.Browsable(false)]
        public Vector3D CurrentWorldPos
        {
            get { return currentWorldPos; }
            // The ZPosition shift happens after Position is assigned, so the drawn depth includes
            // textureZPositionOffset while the getter still returns the value as given.
            set {
                Position = value;
                ZPosition += textureZPositionOffset;
                currentWorldPos = value;
                if (ShaderTextureObj != null)
                { ShaderTextureObj.Position = Position; }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public float CurrentWorldAngle
        {
            get { return currentWorldAngle; }
            set {
                // Both the Entity angle and the render angle add the offset after negating. With
                // a value of 30 and an offset of 10, ZAngle and the texture angle are both -20.
                ZAngle = (-value) + TextureAngleOffset;
                currentWorldAngle = value;
                if (ShaderTextureObj != null)
                { ShaderTextureObj.Angle = (-value) + TextureAngleOffset; }
            }
        }
        [System.ComponentModel.Browsable(false)]
        public FacingDirection Face
        {
            get { return face; }
            set
            {
                face = value;
                // Keeps the XScale magnitude that Fade set and takes the sign from the enum's
                // integer value.
                float newXScale = Math.Abs(XScale) * (int)face;
                base.XScale = newXScale;
                if (ShaderTextureObj != null)
                { ShaderTextureObj.Scale.X = newXScale * textureScale.X; }
            }
        }
        [System.ComponentModel.Browsable(false)]
        public float Fade
        {
            get { return fade; }
            set
            {
                fade = value;
                // The sign comes from the direction
                // that the bone is facing in:
                float newXScale = (int)face * fade;
                // Example: an XScale of -1 and a fade of 0.5 give -0.5, and the texture's X scale
                // becomes -0.5 times TextureScale.X.
                base.XScale = newXScale;
                if (ShaderTextureObj != null)
                { ShaderTextureObj.Scale.X = newXScale * textureScale.X; }
            }
        }

        public Vector2D EndOffsetFromCenter { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IShaderTexture Texture
        {
            get { return texture; }
        }

        public Vector2D TextureScale
        {
            get { return textureScale; }
            set
            {
                // Without a bound texture, the scale is only stored and takes effect at the next
                // TextureKey assignment. With a bound texture, the texture is rebound and
                // textureZPositionOffset is reset to the current ZPosition.
                textureScale = value;
                if (texture != null)
                {
                    BindTexture(texture, this.ZPosition, textureScale);
                }
            }
        }

        public float TextureAngleOffset { get; set; }

        //
        // Physics
        //
        public float PhysicsW { get; set; }
        public float PhysicsH { get; set; }
        public bool PhysicsBodyEnabled { get; set; }
        public bool PhysicsShapeIsRectangle { get; set; }
        public float PhysicsDensity { get; set; }
        public bool IsPhysicsRoot { get; set; }

        public void AddChildJoint(AnimationJoint joint)
        {
            // Sets the joint's ParentBone to this bone so the link can be followed in both
            // directions.
            childJoints.Add(joint);
            joint.ParentBone = this;
        }

        public void RemoveChildJoint(AnimationJoint joint)
        {
            childJoints.Remove(joint);
        }

        /// <summary>
        /// Returns the bone's own list, so joints added through it skip AddChildJoint and do not
        /// get ParentBone set.
        /// </summary>
        public List<AnimationJoint> GetChildJoints()
        {
            return childJoints;
        }

        public void BindTexture(IShaderTexture texture, float renderZPos)
        {
            // This overload always uses a scale of 1,1, which replaces any earlier TextureScale.
            BindTexture(texture, renderZPos, new Vector2D(1, 1));
        }

        public void BindTexture(IShaderTexture texture, float renderZPos, Vector2D scale)
        {
            // Clearing first keeps exactly one entry in NormalmappedDrawList, so a rebind replaces
            // the old texture rather than drawing both.
            if (NormalmappedDrawList.Count > 0)
            { NormalmappedDrawList.Clear(); }

            textureZPositionOffset = renderZPos;
            textureScale = scale;
            this.texture = texture;
            ShaderTextureObj = new ShaderTextureRenderData(texture);
            ShaderTextureObj.Scale = scale;
            NormalmappedDrawList.Add(ShaderTextureObj);

            // The bounding shape is rebuilt from the new texture and scale, at the origin with
            // angle 0.
            BoundingShape = OBRect2D.FromTexture(texture, new Vector3D(), 0, scale);
        }

        public void BindPhysicsBody(float sphereWidth, float density)
        {
            // sphereWidth goes into PhysicsW, and PhysicsH keeps its previous value, which is 10
            // unless it was changed.
            PhysicsW = sphereWidth;
            PhysicsShapeIsRectangle = false;
            PhysicsDensity = density;
            PhysicsBodyEnabled = true;
        }

        public void BindPhysicsBody(float rectangleW, float rectangleH, float density)
        {
            PhysicsW = rectangleW;
            PhysicsH = rectangleH;
            PhysicsShapeIsRectangle = true;
            PhysicsDensity = density;
            PhysicsBodyEnabled = true;
        }
    }
}
