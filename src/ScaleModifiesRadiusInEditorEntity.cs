using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Base of entities whose size is a radius (lights). The bounding shape is a sphere of that
    /// radius, so culling keeps the entity while any part of its reach is in view.
    /// </summary>
    public abstract class ScaleModifiesRadiusInEditorEntity : Entity
    {
        protected internal float radius;

        protected ScaleModifiesRadiusInEditorEntity(bool addToScene)
            : base(addToScene)
        {
        }

        [Editable("Radius", DefaultValue = 0f)]
        [System.ComponentModel.Category("-Transformation")]
        public float Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
                BoundingShape = new Sphere3D(Position, value);
            }
        }
    }
}
