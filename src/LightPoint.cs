using AdvanceMath;

namespace TE
{
	/// <summary>
	///         Not-yet-fully-used 2D point light source with a radius. Good for castle corridors near torches.
	/// </summary>
    [EditorIconAttribute( "pointlight_editoricon" )]
    public class LightPoint : Light
    {
        public LightPoint(Vector3D position, float radius, ColorF color, float intensity) : base(LightType.Point)
        {
            this.Position = position;
            this.intensity = intensity;
            this.Color = color;
            this.Radius = radius;
        }
    }
}
