/*
 * Solves and draws a two-bone inverse-kinematics chain. Solve places the joint between the bones
 * where a circle around the first bone's start, with the first bone's length as radius, meets a
 * circle around the target, with the second bone's length as radius, and then writes both bone
 * angles. VisualizeSolve draws the same circles and candidate joint points through
 * GraphicsManager.
 */
using System;
using AdvanceMath;
using AdvanceMath.Geometry2D;

namespace TE
{
    public static class IKSolver
    {
        /// <summary>
        /// face chooses between the two joint solutions and also flips the fallback direction; the
        /// method returns true in every case.
        /// </summary>
        public static bool Solve(IKBone bone, IKBone bone2, Vector2D worldTargetPos, int face)
        {
            Vector2D boneWorldPosition = bone.startPosition;

            Vector2D worldP = boneWorldPosition;
            Vector2D targetP = worldTargetPos;
            float boneL = bone.length;
            float bone2L = bone2.length;
            Vector2D firstTargetIntersection;
            Vector2D secondTargetIntersection;
            int intersectionCount = Collision.FindCircleIntersectionPoints(worldP, boneL, targetP, bone2L, out firstTargetIntersection, out secondTargetIntersection);

            switch (intersectionCount)
            {
                case 0:
                    Vector2D whatIsCloser = (worldP - targetP);
                    // Fallback when the circles do not meet. Example: start (0,0), target (100,0),
                    // first bone length 40, face 1: the X test gives 1, the vector is (-100,0),
                    // clamped to length 40, so the joint lands at (-40,0); with face -1 it lands
                    // at (40,0).
                    whatIsCloser = whatIsCloser * ((worldP.X > targetP.X) ? -1 : 1) * face;
                    whatIsCloser.Magnitude = Math.Min(boneL, whatIsCloser.Magnitude);
                    firstTargetIntersection = worldP + whatIsCloser;
                    // Subtracting pi from the angle of (start minus joint) gives the direction
                    // from start to joint, so each bone points from its own start toward its end.
                    bone.radianAngle = (worldP - firstTargetIntersection).Angle - 3.14159265f;
                    bone2.radianAngle = (firstTargetIntersection - worldTargetPos).Angle - 3.14159265f;
                    break;
                case 1:
                    bone.radianAngle = (worldP - firstTargetIntersection).Angle - 3.14159265f;
                    bone2.radianAngle = (firstTargetIntersection - worldTargetPos).Angle - 3.14159265f;
                    break;
                case 2:
                    // With two intersections, a positive face takes the first point and zero or
                    // negative takes the second, which sets the way the joint bends.
                    if (face > 0)
                    {
                        bone.radianAngle = (worldP - firstTargetIntersection).Angle - 3.14159265f;
                        bone2.radianAngle = (firstTargetIntersection - worldTargetPos).Angle - 3.14159265f;
                    }
                    else
                    {
                        bone.radianAngle = (worldP - secondTargetIntersection).Angle - 3.14159265f;
                        bone2.radianAngle = (secondTargetIntersection - worldTargetPos).Angle - 3.14159265f;
                    }
                    break;
            }
            return true;
        }
        public static void VisualizeSolve(IKBone bone1, IKBone bone2, Vector2D worldTargetPos, int face, ColorF color)
        {
            Vector2D boneWorldPosition = bone1.startPosition;

            Vector2D worldP = boneWorldPosition;
            Vector2D targetP = worldTargetPos;
            float boneL = bone1.length;
            float bone2L = bone2.length;

            GraphicsManager.Core.DrawCircle(worldP.ToVector3D(), boneL, color);
            GraphicsManager.Core.DrawCircle(targetP.ToVector3D(), bone2L, color);

            Vector2D firstTargetIntersection;
            Vector2D secondTargetIntersection;

            Vector2D worldWholePos = worldP;
            int intersectionCount = Collision.FindCircleIntersectionPoints(worldWholePos, boneL, targetP, bone2L, out firstTargetIntersection, out secondTargetIntersection);

            if (intersectionCount > 0)
            {
                GraphicsManager.Core.DrawCircle(firstTargetIntersection.ToVector3D(), 10, color);
                if (intersectionCount > 1)
                {
                    GraphicsManager.Core.DrawCircle(secondTargetIntersection.ToVector3D(), 10, color);
                }
            }
            else
            {
                // The same fallback point Solve uses, computed here without the face factor and
                // marked in orange-red.
                Vector2D whatIsCloser = (worldP - targetP);
                whatIsCloser = whatIsCloser * ((worldP.X > targetP.X) ? -1 : 1);
                whatIsCloser.Magnitude = Math.Min(boneL, whatIsCloser.Magnitude);
                firstTargetIntersection = worldP + whatIsCloser;
                GraphicsManager.Core.DrawCircle(firstTargetIntersection.ToVector3D(), 10, ColorF.OrangeRed);
            }
        }
    }
}
