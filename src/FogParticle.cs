/*
 * A fog sprite entity drawn from one texture item whose scale is kept uniform. Its bounding sphere
 * covers the texture, and Update copies position, scale, angle and alpha into that draw item every
 * frame.
 */
using System;
using System.Linq;
using System.ComponentModel;
using AdvanceMath;

namespace TE
{
    public class FogParticle : Entity
    {
        public FogParticle(ITexture texture, float angle)
        {
            ZAngle = angle;

            TextureRenderData textureData = new TextureRenderData { Texture = texture, Angle = angle };
            TexturedDrawList.Add(textureData);
            // The radius is half the texture diagonal, so the sphere encloses the sprite at any
            // rotation. A 100 by 50 texture gives (50, 25), with a length of about 55.9.
            float maxSideLength = (new Vector2D(texture.Size.X, texture.Size.Y) * 0.5f).Magnitude; // sample length from center to texture corner
            this.BoundingShape = new Sphere3D(Position, maxSideLength);

            // Editor only: multiselect picks this particle only when its center lies inside the
            // selection rectangle.
            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.MultiselectOnlyWhenCenterInRectangle = true;
            }
        }

        [Browsable(false)]
        public override Vector2D Scale
        {
            get
            {
                return base.Scale;
            }

            set
            {
                // The larger component is applied to both axes, so (2, 3) becomes a uniform scale
                // of 3.
                var s = Math.Max(value.X,value.Y);
                base.XScale = s;
                base.YScale = s;
            }
        }

        [Category("Scale"), Editable("xs", Info = "The entity's scale in it's own X-axis.")]
        public override float XScale
        {
            get
            {
                return base.XScale;
            }

            set
            {
                base.XScale = value;
                base.YScale = value;
            }
        }

        [Browsable(false), Editable("ys", Info = "The entity's scale in it's own Y-axis.", IsNotSerialized=true), Category("Scale")]
        public override float YScale
        {
            get
            {
                return base.YScale;
            }

            set
            {
                base.XScale = value;
                base.YScale = value;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // Item 0 is the texture added in the constructor; nothing else is added to this list
            // here.
            TexturedDrawList.Items[0].Position = Position;
            TexturedDrawList.Items[0].Scale = Scale;
            TexturedDrawList.Items[0].Angle = ZAngle;
            TexturedDrawList.Items[0].BlendColor.A = Alpha;
        }
    }
}
