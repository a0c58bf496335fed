/*
 * A scene entity drawn as a single texture. The constructor sizes an oriented bounding rectangle
 * to the texture around the texture's center and adds one draw item. Update copies the entity's
 * position, scale, Z angle and alpha into that item on every call.
 */
namespace TE
{
    public class Prop : Entity
    {
        public Prop(ITexture texture)
        {
            BoundingShape = new OBRect2D(XPosition, YPosition, texture.Size.X, texture.Size.Y, texture.Center.X, texture.Center.Y, ZPosition, 0.0f);
            TexturedDrawList.Add(TextureRenderData.Create(texture));
            TexturedDrawList.Items[0].BlendingMode = BlendingMode.Auto;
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
