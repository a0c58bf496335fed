/*
 * Models a spot light and answers whether it might light a bounding shape. The IBoundingShape
 * overload picks a per-type overload by ShapeType. For a 2D oriented rectangle, the corners are
 * moved relative to the light's 2D position, rotated by ZAngle, and checked against the Y axis.
 */
using System;
using System.Reflection;
using AdvanceMath;
namespace TE
{
	[Obfuscation(Feature = "properties renaming")]
	[EditorIcon("spotlight_editoricon")]
	public class LightSpot : Light
	{
		public LightSpot(Vector3D position, float radius, Vector3D spotAngles, float spotInnerAngle, float spotOuterAngle, ColorF color, float intensity) : base(LightType.Spot)
		{
			Position = position;
			this.intensity = intensity;
			Color = color;
			// Each component of spotAngles is stored as a separate axis angle, but only ZAngle is
			// read by the shown tests.
			XAngle = spotAngles.X;
			YAngle = spotAngles.Y;
			ZAngle = spotAngles.Z;
			SpotInnerAngle = spotInnerAngle;
			SpotOuterAngle = spotOuterAngle;
			Radius = radius;
		}
		public bool MightIlluminate (IBoundingShape shape)
		{
			switch (shape.ShapeType) {
			case BoundingShapeType.AABCube3D:
				return MightIlluminate ((AABCube3D)shape);
			case BoundingShapeType.OBRect2D:
				return MightIlluminate ((OBRect2D)shape);
			case BoundingShapeType.Sphere3D:
			// Any shape type not matched above is cast to Sphere3D, just like Sphere3D itself.
			default:
				return MightIlluminate ((Sphere3D)shape);
			}
		}
		public bool MightIlluminate (AABCube3D shape)
		{
			throw new NotImplementedException ();
		}
		public bool MightIlluminate (OBRect2D shape)
		{
			Vector2D sphereCenter = Position.ToVector2D ();
			Vector2D UpperLeftCorner = shape.UpperLeftCorner - sphereCenter;
			Vector2D UpperRightCorner = shape.UpperRightCorner - sphereCenter;
			Vector2D LowerLeftCorner = shape.LowerLeftCorner - sphereCenter;
			Vector2D LowerRightCorner = shape.LowerRightCorner - sphereCenter;
			float AngleInRadians = Matf.ToRadians (ZAngle);
			UpperLeftCorner.Rotate (AngleInRadians);
			UpperRightCorner.Rotate (AngleInRadians);
			LowerLeftCorner.Rotate (AngleInRadians);
			LowerRightCorner.Rotate (AngleInRadians);
			// A corner counts only if its rotated Y is strictly positive, so a Y of exactly zero
			// does not. For example, a light at (1,1) and a corner at (3,2) with ZAngle 0 give
			// (2,1), which returns true.
			if (UpperRightCorner.Y > 0f) {
				return true;
			}
			if (LowerRightCorner.Y > 0f) {
				return true;
			}
			if (LowerLeftCorner.Y > 0f) {
				return true;
			}
			if (UpperLeftCorner.Y > 0f) {
				return true;
			}
			return false;
		}
		public bool MightIlluminate (Sphere3D shape)
		{
			throw new NotImplementedException ();
		}
	}
}
