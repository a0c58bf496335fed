/*
 * Answers overlap questions between oriented 2D rectangles, axis-aligned cubes, spheres and
 * points, and supplies the distance and circle-intersection math behind them. Rectangle pairs and
 * rectangle-cube pairs use a separating-axis test. Each CollidesWith builds four edge axes and
 * asks IsAxisCollision whether the corner projections overlap on each axis, stopping at the first
 * gap. Sphere and cube tests reduce to per-axis range checks, clamping with ClosestPoint, or edge
 * distances from DistanceToLine. The IBoundingShape overloads read ShapeType and forward to the
 * concrete pair test. All projection work shares static scratch arrays and min/max fields, which
 * every IsAxisCollision call overwrites.
 */
using System;

namespace TE
{
	public static class Collision
	{
		// an axis-aligned Rectangle
		private static float rectangleAMin;
		/// <summary>
		/// These four extremes and the scalar arrays below are refilled on every IsAxisCollision
		/// call and only ever hold the values of the latest call.
		/// </summary>
		private static float rectangleAMax;
		private static float rectangleBMin;
		private static float rectangleBMax;

		// an Oriented Rectangle
		private static AdvanceMath.Vector2D[] rectangleAxis = new AdvanceMath.Vector2D[4];
		/// <summary>
		/// AScalars holds the second shape's four corner projections and BScalars the first
		/// rectangle's, one slot per corner in the order upper-left, upper-right, lower-left,
		/// lower-right.
		/// </summary>
		private static float[] rectangleAScalars = new float[4];
		private static float[] rectangleBScalars = new float[4];


		/// <summary>
		/// Checks for collision between an oriented rectangle and another oriented rectangle.
		/// </summary>
		/// <param name="rect">An OBRect2D to be checked for collision with another oriented rectangle.</param>
		/// <param name="rect2">An OBRect2D to be checked for collision with another oriented rectangle.</param>
		/// <returns>Returns true if the passed rectangles are colliding.</returns>
		public static bool CollidesWith(OBRect2D rect, OBRect2D rect2)
		{
			// If the rectangles are too far away, there's no need to keep checking
			if (Math.Abs(rect2.ZPos - rect.ZPos) > 10)
				return false;

			// The first two axes are rect's top and right edges, the last two are rect2's left and
			// top edges. A gap on any one axis proves there is no overlap, so the method returns
			// true only when the projections overlap on all four.
			if (!IsAxisCollision(rect, rect2, (rect.UpperRightCorner - rect.UpperLeftCorner)))
				return false;

			if (!IsAxisCollision(rect, rect2, (rect.UpperRightCorner - rect.LowerRightCorner)))
				return false;

			if (!IsAxisCollision(rect, rect2, rect2.UpperLeftCorner - rect2.LowerLeftCorner))
				return false;

			if (!IsAxisCollision(rect, rect2, rect2.UpperLeftCorner - rect2.UpperRightCorner))
				return false;

			return true;
		}

		/// <summary>
		/// Checks for collision between an oriented rectangle and an axis aligned cube.
		/// </summary>
		/// <param name="rect">An OBRect2D to check for collision against an AABB3D.</param>
		/// <param name="cube">An AABCube3D to check for collision against an OBRect2D.</param>
		/// <returns>Returns true if the passed rectangles are colliding.</returns>
		public static bool CollidesWith(OBRect2D rect, AABCube3D cube)
		{
			// if a rectangle and a cube do not have the same Z-position and 
			// size, there's no need to continue to check for collision.
			if (Math.Abs(Math.Round(rect.ZPos) - Math.Round(cube.Position.Z)) > cube.Size)
				return false;

			// Uses the same four-axis test as two rectangles, with the cube's XY corner properties
			// standing in for a second rectangle. The Z gate above rounds both Z values first:
			// ZPos 2.4 and cube Z 5.6 become 2 and 6, a gap of 4 that passes only if Size is at
			// least 4.
			if (!IsAxisCollision(rect, cube, (rect.UpperRightCorner - rect.UpperLeftCorner)))
				return false;

			if (!IsAxisCollision(rect, cube, (rect.UpperRightCorner - rect.LowerRightCorner)))
				return false;

			if (!IsAxisCollision(rect, cube, cube.UpperLeftCorner - cube.LowerLeftCorner))
				return false;

			if (!IsAxisCollision(rect, cube, cube.UpperLeftCorner - cube.UpperRightCorner))
				return false;

			return true;
		}

		/// <summary>
		/// Checks for collision between an oriented rectangle and a sphere.
		/// </summary>
		/// <param name="rect">An OBRect2D to check for collision against a Sphere3D.</param>
		/// <param name="sphere">An Sphere3D to check for collision against an OBRect2D.</param>
		/// <returns>Collision detection between a rect and a circle, this does not seem very accurate as it doesn't take rects that are not axis aligned
		/// into account</returns>
		public static bool CollidesWith(OBRect2D rect, Sphere3D sphere)
		{
			// r starts as the full radius and is shrunk further down to the radius of the sphere's
			// slice at the rectangle's Z.
			float r = sphere.Radius;
			float zdist = Math.Abs(rect.ZPos - sphere.ZPos);

			// If the rectangle is not near enough the sphere, 
			// it's kind of pointless to continue checking.
			if (r < zdist)
				return false;

			// if the center of the circle is within the rectangle, return true
			if (zdist < r && CollidesWith(rect, new AdvanceMath.Vector3D(sphere.XPos, sphere.YPos, rect.ZPos)))
				return true;

			AdvanceMath.Vector2D TopL = rect.UpperLeftCorner;
			AdvanceMath.Vector2D TopR = rect.UpperRightCorner;
			AdvanceMath.Vector2D BotR = rect.LowerRightCorner;
			AdvanceMath.Vector2D BotL = rect.LowerLeftCorner;
			// C drops the sphere center's Z. The square-root step below then replaces r with the
			// slice radius by Pythagoras: radius 5 and Z gap 3 give 4. When the Z gap equals the
			// radius, r becomes 0 and no edge test can pass.
			AdvanceMath.Vector2D C = sphere.Position.ToVector2D();

			// if the Z-position difference between the sphere and the rectangle is 
			// less than the radius of the sphere, we can continue checking,
			// but we need to use a smaller radius.			
			r = (float)Math.Sqrt(r * r - zdist * zdist);

			// if C is within 'r' units of any of the rectangle edges, return true
			if (DistanceToLine(C, TopL, TopR) < r)
				return true;

			if (DistanceToLine(C, BotL, BotR) < r)
				return true;

			if (DistanceToLine(C, TopL, BotL) < r)
				return true;

			if (DistanceToLine(C, TopR, BotR) < r)
				return true;

			// Reached when the center is outside the rectangle and every edge is at least r away.
			// The comparisons are strict, so an edge exactly r away is no contact.
			return false;
		}

		/// <summary>
		/// Checks for collision between an oriented rectangle and a 3d point.
		/// </summary>
		/// <param name="rect">A rectangle to check for collision with a point</param>
		/// <param name="point">The point to check for collision with an oriented rectangle</param>
		/// <returns>True if the point and rectangle are colliding</returns>
		public static bool CollidesWith(OBRect2D rect, AdvanceMath.Vector3D point)
		{
			// The point must lie less than 1 unit from the rectangle's Z. Outside that band the
			// method returns false without any XY test.
			float tolerance = 1f;
			// if we are too far from the rectangle we can stop checking
			if (Math.Abs(point.Z - rect.ZPos) < tolerance)
			{
				// Calculate outer boundaries in the rotated coordinate space
				float left = -rect.CenterXOffset * rect.XScale;
				// Bounds are relative to the rectangle's position, with the left edge
				// CenterXOffset scaled units to the left. Example: CenterXOffset 10, Width 20,
				// XScale -1 give left 10 and right -10. The swap below restores -10..10, so a
				// negative scale mirrors the box instead of making it empty.
				float tmp, right = left + rect.Width * rect.XScale;
				if (left > right)
				{
					tmp = left;
					left = right;
					right = tmp;
				}

				// Vertical extent, derived and swapped the same way from CenterYOffset, Height and
				// YScale.
				float bottom = -rect.CenterYOffset * rect.YScale;
				float top = bottom + rect.Height * rect.YScale;
				if (bottom > top)
				{
					tmp = bottom;
					bottom = top;
					top = tmp;
				}

				// Moves the point into the rectangle's frame: subtract the position first, then
				// undo the rotation, because the bounds above were built around the position in
				// unrotated space.
				point.X -= rect.XPos;
				point.Y -= rect.YPos;
				AdvanceMath.Vector2D pointRelative = point.ToVector2D();

				// Transform to the rotated coordinate space
				if (rect.Angle != 0)
					pointRelative = pointRelative.Rotated(-Matf.ToRadians(rect.Angle));

				// All four comparisons are strict, so a point lying exactly on an edge counts as
				// outside.
				if (pointRelative.X > left && pointRelative.X < right && pointRelative.Y > bottom && pointRelative.Y < top)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Checks for collision between an axis aligned cube and another axis aligned cube.
		/// </summary>
		/// <param name="cube">An AABCube3D to be checked for collision with another axis-aligned cube.</param>
		/// <param name="cube2">An AABCube3D to be checked for collision with another axis-aligned cube.</param>
		/// <returns>Returns true if the passed cubes are colliding.</returns>
		public static bool CollidesWith(AABCube3D cube, AABCube3D cube2)
		{
			// Size acts as a half-extent, since ClosestPoint clamps to Position ± Size. Two cubes
			// pass on an axis while their centers are at most the summed sizes apart. Sizes 2 and
			// 3 with centers 5 apart on X still pass; 5.1 apart fails.
			float size = cube.Size + cube2.Size;

			// Return false immediately if the distance is greater than the sum of their sizes.
			if (Math.Abs(cube.Position.X - cube2.Position.X) > size)
				return false;
			if (Math.Abs(cube.Position.Y - cube2.Position.Y) > size)
				return false;
			if (Math.Abs(cube.Position.Z - cube2.Position.Z) > size)
				return false;

			return true;
		}

		/// <summary>
		/// Checks for collision between an axis aligned cube and a 3d point.
		/// </summary>
		/// <param name="cube">A cube to check for collision with a point.</param>
		/// <param name="point">The vector3D point to check for collision with a cube.</param>
		/// <returns>True if the point and cube are colliding.</returns>
		public static bool CollidesWith(AABCube3D cube, AdvanceMath.Vector3D point)
		{
			// Boundary counts as inside: a coordinate exactly Size from the center passes all
			// three checks.
			float cubeSize = cube.Size;
			// If the point isn't within the cube's boundary, it can't be colliding.
			if (Math.Abs(cube.Position.X - point.X) > cubeSize)
				return false;
			if (Math.Abs(cube.Position.Y - point.Y) > cubeSize)
				return false;
			if (Math.Abs(cube.Position.Z - point.Z) > cubeSize)
				return false;

			return true;
		}

		/// <summary>
		/// Checks for collision between an axis aligned cube and a sphere.
		/// </summary>
		/// <param name="cube">An AABCube3D to check for collision against a Sphere3D.</param>
		/// <param name="sphere">A sphere to be checked for collision with a cube.</param>
		/// <returns>Returns true if the passed cubes are colliding.</returns>
		public static bool CollidesWith(AABCube3D cube, Sphere3D sphere)
		{
			// get closest point to sphere using this square box
			AdvanceMath.Vector3D pClosest = Collision.ClosestPoint(sphere.Position, cube);

			// this is the same as a distance sphere/point collision
			float distSq = (pClosest - sphere.Position).MagnitudeSq;
			// Inclusive test, so a sphere whose surface just touches the box collides. When the
			// sphere center is inside the cube, ClosestPoint returns the center itself and the
			// distance is 0.
			return (distSq <= (sphere.Radius * sphere.Radius));
		}

		/// <summary>
		/// Checks for collision between two spheres.
		/// </summary>
		/// <param name="sphere">A Sphere3D to be checked for collision with another sphere.</param>
		/// <param name="sphere2">A Sphere3D to be checked for collision with another sphere.</param>
		/// <returns>Returns true if the passed spheres are colliding.</returns>
		public static bool CollidesWith(Sphere3D sphere, Sphere3D sphere2)
		{
			// Strict test, so spheres touching at exactly one point are not colliding. This
			// compares the true magnitude (a square root) rather than squared distances.
			return (sphere.Position - sphere2.Position).Magnitude < (sphere.Radius + sphere2.Radius);
		}

		/// <summary>
		/// Checks for collision between a sphere and a 3D point.
		/// </summary>
		/// <param name="sphere">A Sphere3D to be checked for collision with a Vector3D point.</param>
		/// <param name="point">A Vector3D point to be checked for collision with a Sphere3D.</param>
		/// <returns>Returns true if the passed sphere and point are colliding.</returns>
		public static bool CollidesWith(Sphere3D sphere, AdvanceMath.Vector3D point)
		{
			// Strict as well: a point exactly on the surface is outside.
			return (sphere.Position - point).Magnitude < (sphere.Radius);
		}

		/// <summary>
		/// Checks for collision between an oriented rectangle and any 3d shape.
		/// </summary>
		/// <param name="rect">A rectangle to be checked for collision with any shape</param>
		/// <param name="shape">A shape of any type to be checked for collision with an oriented rectangle</param>
		/// <returns>True if a rect and the given shape are colliding</returns>
		public static bool CollidesWith(OBRect2D rect, IBoundingShape shape)
		{
			// Dispatch goes by the ShapeType tag, not by the runtime type, so the cast only
			// succeeds if the tag matches the object. Any unlisted tag value falls into the
			// Sphere3D branch and is cast to Sphere3D.
			switch (shape.ShapeType)
			{
				case BoundingShapeType.AABCube3D:
					return CollidesWith(rect, (AABCube3D)shape);
				case BoundingShapeType.OBRect2D:
					return CollidesWith(rect, (OBRect2D)shape);
				case BoundingShapeType.Sphere3D:
				default:
					return CollidesWith(rect, (Sphere3D)shape);
			}
		}

		/// <summary>
		/// Checks for collision between an sphere and any 3d shape.
		/// </summary>
		/// <param name="sphere">A sphere to be checked for collision with any shape</param>
		/// <param name="shape">A shape of any type to be checked for collision with a sphere</param>
		/// <returns>True if a sphere and the given shape are colliding</returns>
		public static bool CollidesWith(Sphere3D sphere, IBoundingShape shape)
		{
			// Cube and rectangle pair tests exist only with the sphere as second argument, so
			// those branches swap the arguments.
			switch (shape.ShapeType)
			{
				case BoundingShapeType.AABCube3D:
					return CollidesWith((AABCube3D)shape, sphere);
				case BoundingShapeType.OBRect2D:
					return CollidesWith((OBRect2D)shape, sphere);
				case BoundingShapeType.Sphere3D:
				default:
					return CollidesWith(sphere, (Sphere3D)shape);
			}
		}

		/// <summary>
		/// Checks for collision between an AABCube3D and any 3d shape.
		/// </summary>
		/// <param name="cube">A cube to be checked for collision with any shape</param>
		/// <param name="shape">A shape of any type to be checked for collision with an AABCube3D</param>
		/// <returns>True if a cube and the given shape are colliding</returns>
		public static bool CollidesWith(AABCube3D cube, IBoundingShape shape)
		{
			// The rectangle case swaps the arguments so the rectangle leads, matching the only
			// overload for that pair.
			switch (shape.ShapeType)
			{
				case BoundingShapeType.AABCube3D:
					return CollidesWith(cube, (AABCube3D)shape);
				case BoundingShapeType.OBRect2D:
					return CollidesWith((OBRect2D)shape, cube);
				case BoundingShapeType.Sphere3D:
				default:
					return CollidesWith(cube, (Sphere3D)shape);
			}
		}

		/// <summary>
		/// Used to get closest point to sphere using this square box
		/// </summary>
		/// <param name="point">Params that tell the function which directions it needs to 
		/// be checking for collision in, the point paramter is the location from which we are trying to 
		/// find the closest point from.</param>
		/// <param name="cube">A cube that we want to check for collision against from a given point.</param>
		/// <returns>Returns a 3d vector containing the closest point from a point to a cube.</returns>
		public static AdvanceMath.Vector3D ClosestPoint(AdvanceMath.Vector3D point, AABCube3D cube)
		{
			// Clamps each coordinate of point separately into the cube's range Position ± Size,
			// giving the box point nearest to it. Example: cube at (0,0,0) with size 1 and point
			// (3,0.5,-2) give (1,0.5,-1). A point already inside comes back unchanged.
			AdvanceMath.Vector3D result;
			//clamp pPoint.x between the 'left' and 'right' side of the cube
			float temp = point.X;
			float compareNum = cube.Position.X - cube.Size;
			if (temp < compareNum) { temp = compareNum; };
			compareNum = cube.Position.X + cube.Size;
			if (temp > compareNum) { temp = compareNum; };

			result.X = temp;

			temp = point.Y;
			compareNum = cube.Position.Y - cube.Size;
			if (temp < compareNum) { temp = compareNum; };
			compareNum = cube.Position.Y + cube.Size;
			if (temp > compareNum) { temp = compareNum; };

			result.Y = temp;

			temp = point.Z;
			compareNum = cube.Position.Z - cube.Size;
			if (temp < compareNum) { temp = compareNum; };
			compareNum = cube.Position.Z + cube.Size;
			if (temp > compareNum) { temp = compareNum; };

			result.Z = temp;

			return result;
		}

		/// <summary>
		/// Finds the distance between a point and a line.
		/// </summary>
		/// <param name="point">The vector of the shortest distance between the point and the line.</param>
		/// <param name="line">The line to check the distance to.</param>
		/// <returns>Returns the value of the distance between the point and the line.</returns>
		public static float DistanceToLine(AdvanceMath.Vector2D point, Line2D line)
		{
			// Reads the line's start and end fields and forwards them to the point-pair overload.
			return DistanceToLine(point, line.start, line.end);
		}

		/// <summary>
		/// Finds the distance between a point and a line.
		/// </summary>
		/// <param name="point">The vector of the shortest distance between the point and the line.</param>
		/// <param name="lineStart">The starting point of the line.</param>
		/// <param name="lineEnd">The ending point of the line.</param>
		/// <returns>Returns the value of the distance between the point and the line.</returns>
		public static float DistanceToLine(AdvanceMath.Vector2D point, AdvanceMath.Vector2D lineStart, AdvanceMath.Vector2D lineEnd)
		{
			float distance;
			// AdvanceMath's LineSegment.GetDistance takes every argument by ref and writes the
			// result into distance.
			AdvanceMath.Geometry2D.LineSegment.GetDistance(ref lineStart, ref lineEnd, ref point, out distance);
			return distance;
		}

		public static bool LineCircleIntersection(AdvanceMath.Vector2D circlePos, float circleRadius, AdvanceMath.Vector2D lineStart, AdvanceMath.Vector2D lineEnd)
		{
			float dist;
			AdvanceMath.Geometry2D.LineSegment.GetDistance(ref lineStart, ref lineEnd, ref circlePos, out dist);
			// Strict comparison: a segment whose distance to the center exactly equals the radius
			// does not count as intersecting.
			return dist < circleRadius;
		}

		/// <summary>
		/// Checks the distance between an oriented rectangle and a point.
		/// </summary>
		/// <param name="rectangle">The object with an center/origin and possible rotation used to check for 'close-ness'.</param>
		/// <param name="point">The point that we want to check the distance from the oriented rectangle.</param>
		/// <returns>Returns the absolute value of the distance between a rectangle and a point.</returns>
		public static float DistanceToRectangle(OBRect2D rectangle, AdvanceMath.Vector2D point)
		{
			// Treats consecutive entries of GetCornerArray, plus the wrap from the last back to
			// the first, as the four edges, and returns the smallest edge distance. A point inside
			// the rectangle therefore gets its distance to the nearest edge, not zero.
			AdvanceMath.Vector2D[] corners = rectangle.GetCornerArray();

			float line1Distance = DistanceToLine(point, corners[0], corners[1]);
			float line2Distance = DistanceToLine(point, corners[1], corners[2]);
			float line3Distance = DistanceToLine(point, corners[2], corners[3]);
			float line4Distance = DistanceToLine(point, corners[3], corners[0]);

			return Math.Min(
					Math.Min(line1Distance, line2Distance), 
					Math.Min(line3Distance, line4Distance));
		}

		/// <summary>
		/// Finds the points of an intersection between 2 circles
		/// </summary>
		/// <returns>If the circles do not intersect, this returns 0, if there is one intersection point this returns 1, and two if there are 2 intersetion points.  in that case, collisionPoint1 and collisionPoint2 will be filled with the results</returns>
		public static int FindCircleIntersectionPoints(AdvanceMath.Vector2D center1, float r1, 
			AdvanceMath.Vector2D center2, float r2,
			out AdvanceMath.Vector2D collisionPoint1, out AdvanceMath.Vector2D collisionPoint2)
		{
			AdvanceMath.Vector2D centerDistance = center2 - center1;
			float distance = centerDistance.Magnitude;

			// non intersecting 
			if (distance > r1 + r2)
			{
				// Centers are farther apart than the summed radii, so the circles are separate.
				// Both outputs must still be assigned, since they are out parameters, and are set
				// to zero vectors.
				collisionPoint1 = new AdvanceMath.Vector2D();
				collisionPoint2 = new AdvanceMath.Vector2D();
				return 0;
			}

			// one circle within other 
			if (distance < Math.Abs(r1 - r2))
			{
				// One circle lies wholly inside the other without touching, so there are again no
				// points.
				collisionPoint1 = new AdvanceMath.Vector2D();
				collisionPoint2 = new AdvanceMath.Vector2D();
				return 0;
			}

			// a is the distance from center1, along the line between the centers, to the chord
			// joining the intersection points; h is half that chord's length. Example: centers
			// (0,0) and (6,0) with radii 5 and 5 give distance 6, a = 36/12 = 3 and h = 4.
			float a = (r1 * r1 - r2 * r2 + distance * distance) / (2 * distance);
			float h = (float)Math.Sqrt(r1 * r1 - a * a);

			// Each point steps a along the unit center line and h along its perpendicular, the two
			// points going in opposite perpendicular directions. In the example this yields (3,4)
			// and (3,-4), and the method returns 2.
			collisionPoint1 = new AdvanceMath.Vector2D(center1.X + (a * centerDistance.X - h * centerDistance.Y) / distance,
												center1.Y + (h * centerDistance.X + a * centerDistance.Y) / distance);
			collisionPoint2 = new AdvanceMath.Vector2D(center1.X + (a * centerDistance.X + h * centerDistance.Y) / distance,
												center1.Y + (-h * centerDistance.X + a * centerDistance.Y) / distance);

			// if the points are equal then there is only 1 collision point
			if (Math.Abs(collisionPoint1.X - collisionPoint2.X) + Math.Abs(collisionPoint1.Y - collisionPoint2.Y) < 0.001)
				return 1;

			// For circles that just touch, h is 0 and both points coincide. The Manhattan gap
			// check above then returns 1, with both outputs holding the same point.
			return 2;
		}

		/// <summary>
		/// To detect if objects collide on a given axis(x,y)
		/// Called when trying to check for collision in two rectangles
		/// </summary>
		/// <param name="rect1">A rectangle to check for for collision on a certain axis.</param>
		/// <param name="rect2">A rectangle to check for for collision on a certain axis.</param>
		/// <param name="axis">The X and Y directions that we want to check for collision.</param>
		/// <returns>Returns true if there is a collision found on the specified axis of the rectangle.</returns>
		static bool IsAxisCollision(OBRect2D rect1, OBRect2D rect2, AdvanceMath.Vector2D axis)
		{
			// A gets the second rectangle's corner projections and B the first's. The overlap
			// tests below are symmetric in A and B, so this assignment only decides which scratch
			// array holds which shape.
			rectangleAScalars[0] = GenerateScalar(rect2.UpperLeftCorner, axis);
			rectangleAScalars[1] = GenerateScalar(rect2.UpperRightCorner, axis);
			rectangleAScalars[2] = GenerateScalar(rect2.LowerLeftCorner, axis);
			rectangleAScalars[3] = GenerateScalar(rect2.LowerRightCorner, axis);

			rectangleBScalars[0] = GenerateScalar(rect1.UpperLeftCorner, axis);
			rectangleBScalars[1] = GenerateScalar(rect1.UpperRightCorner, axis);
			rectangleBScalars[2] = GenerateScalar(rect1.LowerLeftCorner, axis);
			rectangleBScalars[3] = GenerateScalar(rect1.LowerRightCorner, axis);

			rectangleAMin = Matf.Min(rectangleAScalars);
			rectangleAMax = Matf.Max(rectangleAScalars);
			rectangleBMin = Matf.Min(rectangleBScalars);
			rectangleBMax = Matf.Max(rectangleBScalars);

			// The ranges overlap when either one contains the other's maximum. This covers both
			// partial overlap and full containment, and touching ends count as overlap. Example: A
			// = [2,6], B = [5,9] gives 5 <= 6 and 9 >= 6, so true. A = [2,4], B = [5,9] fails both
			// tests.
			if (rectangleBMin <= rectangleAMax && rectangleBMax >= rectangleAMax)
				return true;
			if (rectangleAMin <= rectangleBMax && rectangleAMax >= rectangleBMax)
				return true;

			return false;
		}

		/// <summary>
		/// To detect if objects collide on a given axis(x,y)
		/// Called when trying to check for collision in a rectangle and cube
		/// </summary>
		/// <param name="rect1">A rectangle to check for for collision on a certain axis.</param>
		/// <param name="cube">A cube to check for for collision on a certain axis.</param>
		/// <param name="axis">The X and Y directions that we want to check for collision.</param>
		/// <returns>Returns true if there is a collision found on the specified axis of the rectangle.</returns>
		static bool IsAxisCollision(OBRect2D rect1, AABCube3D cube, AdvanceMath.Vector2D axis)
		{
			// Same as the rectangle overload, except the A range comes from the cube's four XY
			// corner properties.
			rectangleAScalars[0] = GenerateScalar(cube.UpperLeftCorner, axis);
			rectangleAScalars[1] = GenerateScalar(cube.UpperRightCorner, axis);
			rectangleAScalars[2] = GenerateScalar(cube.LowerLeftCorner, axis);
			rectangleAScalars[3] = GenerateScalar(cube.LowerRightCorner, axis);

			rectangleBScalars[0] = GenerateScalar(rect1.UpperLeftCorner, axis);
			rectangleBScalars[1] = GenerateScalar(rect1.UpperRightCorner, axis);
			rectangleBScalars[2] = GenerateScalar(rect1.LowerLeftCorner, axis);
			rectangleBScalars[3] = GenerateScalar(rect1.LowerRightCorner, axis);

			rectangleAMin = Matf.Min(rectangleAScalars);
			rectangleAMax = Matf.Max(rectangleAScalars);
			rectangleBMin = Matf.Min(rectangleBScalars);
			rectangleBMax = Matf.Max(rectangleBScalars);

			if (rectangleBMin <= rectangleAMax && rectangleBMax >= rectangleAMax)
				return true;
			if (rectangleAMin <= rectangleBMax && rectangleAMax >= rectangleBMax)
				return true;

			return false;
		}

		/// <summary>
		/// To generate an axis with which to detect a collision with. Gets all possible objects that could collide, and knowing the axis,
		/// can assist in whether or not there is a collision.
		/// </summary>
		/// <param name="theRectangleCorner">A vector that represents a corner of the rectangle that we want to generate an axis for.</param>
		/// <param name="theAxis">A vector that represents the axses of the rectangle</param>
		/// <returns>Returns an int representing the axis of a rectangles corner.</returns>
		static int GenerateScalar(AdvanceMath.Vector2D theRectangleCorner, AdvanceMath.Vector2D theAxis)
		{
			// num1/denom is the projection coefficient, and corner becomes the projected point.
			// Dotting it with the axis again scales back by the squared axis length, so the result
			// equals the plain dot product of corner and axis. Example: corner (3,4), axis (2,0)
			// give 6/4 = 1.5, projected point (3,0), result 6.
			float num1 = (theRectangleCorner.X * theAxis.X) + (theRectangleCorner.Y * theAxis.Y);
			float denom = (theAxis.X * theAxis.X) + (theAxis.Y * theAxis.Y);
			float numerator = num1 / denom;
			AdvanceMath.Vector2D corner = new AdvanceMath.Vector2D(numerator * theAxis.X, numerator * theAxis.Y);
			float num = (theAxis.X * corner.X) + (theAxis.Y * corner.Y);
			// The cast truncates toward zero, so projections are compared as whole numbers: 2.9
			// and 2.1 both become 2, and -0.5 becomes 0.
			return (int)(num);
		}
	}
}
