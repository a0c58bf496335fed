/*
 * Draws cylinders and flat disks in immediate-mode OpenGL, replacing the GLU quadric calls. Both
 * shapes first fill sine/cosine tables for the slice angles. Where the shape closes on itself, one
 * extra entry is copied from the first so the last strip meets the first exactly. Each stack or
 * ring is then emitted as one quad strip between GL.Begin and GL.End, and Disk delegates to
 * PartialDisk with a full 360-degree sweep. Invalid sizes throw an Exception with the message
 * GLU_INVALID_VALUE, while slice counts above the table size are clamped instead.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace TE.Graphics.OpenGL.GluReplacements {
    public static class GluReplacements {

        /// <summary>
        /// Size of every angle table. Slices is clamped to CACHE_SIZE - 1 so that index slices,
        /// which holds the seam copy, still fits; for example, slices 500 becomes 239.
        /// </summary>
        private const int CACHE_SIZE = 240;

        /// <summary>
        /// Builds only the side surface along +z, from z=0 at baseRadius to z=height at topRadius;
        /// no end caps are drawn.
        /// </summary>
        public static void Cylinder(float baseRadius, float topRadius, float height, int slices, int stacks) {
            int i, j;
            float[] sinCache = new float[CACHE_SIZE];
            float[] cosCache = new float[CACHE_SIZE];
            float[] sinCache2 = new float[CACHE_SIZE];
            float[] cosCache2 = new float[CACHE_SIZE];
            float[] sinCache3 = new float[CACHE_SIZE];
            float[] cosCache3 = new float[CACHE_SIZE];
            float angle;
            float zLow, zHigh;
            float length;
            float deltaRadius;
            float zNormal;
            float xyNormalRatio;
            float radiusLow, radiusHigh;
            bool needCache2, needCache3;

            if (slices >= CACHE_SIZE)
                slices = CACHE_SIZE - 1;

            if (slices < 2 || stacks < 1 || baseRadius < 0.0 || topRadius < 0.0 || height < 0.0)
            {
                throw new Exception("GLU_INVALID_VALUE");
            }

            /* Compute length (needed for normal calculations) */
            deltaRadius = baseRadius - topRadius;
            // Length of the slanted side in the radius/height plane, used to turn the side's slope
            // into a unit normal.
            length = (float)Math.Sqrt(deltaRadius * deltaRadius + 
                height * height);
            // This is zero only when height is 0 and both radii are equal, where no normal
            // direction exists.
            if (length == 0.0)
            {
                throw new Exception("GLU_INVALID_VALUE");
            }

            /* Cache is the vertex locations cache */
            /* Cache2 is the various normals at the vertices themselves */
            /* Cache3 is the various normals for the faces */
            needCache2 = needCache3 = false;
            needCache2 = true;

            // The side normal has z part deltaRadius/length and radial part height/length, which
            // together form a unit vector. Example: base 1, top 0, height 1 gives length ≈1.414,
            // so both parts are ≈0.707 and the normal tilts toward the narrower end.
            zNormal = deltaRadius / length;
            xyNormalRatio = height / length;


            /* Pre-computed circle */

            for (i = 0; i < slices; i++)
            {
                // Angle 0 points along +y because sin feeds x and cos feeds y below.
                angle = 2 * (float)Math.PI * i / slices;
                if (needCache2)
                {
                    sinCache2[i] = xyNormalRatio * (float)Math.Sin(angle);
                    cosCache2[i] = xyNormalRatio * (float)Math.Cos(angle);
                }
                sinCache[i] = (float)Math.Sin(angle);
                cosCache[i] = (float)Math.Cos(angle);
            }

            if (needCache3)
            {
                for (i = 0; i < slices; i++)
                {
                    angle = 2 * (float)Math.PI * (i - 0.5f) / slices;
                    sinCache3[i] = xyNormalRatio * (float)Math.Sin(angle);
                    cosCache3[i] = xyNormalRatio * (float)Math.Cos(angle);
                }
            }

            // Copying entry 0 into index slices makes the strip's last vertex pair land exactly on
            // its first, leaving no rounding gap at the seam.
            sinCache[slices] = sinCache[0];
            cosCache[slices] = cosCache[0];
            if (needCache2)
            {
                sinCache2[slices] = sinCache2[0];
                cosCache2[slices] = cosCache2[0];
            }
            if (needCache3)
            {
                sinCache3[slices] = sinCache3[0];
                cosCache3[slices] = cosCache3[0];
            }


            for (j = 0; j < stacks; j++)
            {
                zLow = j * height / stacks;
                zHigh = (j + 1) * height / stacks;
                // Radius shrinks linearly per stack: base 2, top 1 and 4 stacks give radiusLow
                // 1.75 and radiusHigh 1.5 for j = 1.
                radiusLow = baseRadius - deltaRadius * ((float)j / stacks);
                radiusHigh = baseRadius - deltaRadius * (((float)j + 1) / stacks);

                GL.Begin(BeginMode.QuadStrip);
                for (i = 0; i <= slices; i++)
                {
                    // One normal per column is shared by the lower and upper vertex, so shading
                    // runs smoothly around the side.
                    GL.Normal3(sinCache2[i], cosCache2[i], zNormal);
                    GL.Vertex3(radiusLow * sinCache[i], radiusLow * cosCache[i],
                        zLow);
                    GL.Vertex3(radiusHigh * sinCache[i], radiusHigh * 
                        cosCache[i], zHigh);
                }
                GL.End();
            }
        }

        public static void Disk(float innerRadius, float outerRadius, int slices, int loops) {
            PartialDisk(innerRadius, outerRadius, slices, loops, 0.0f, 360.0f);
        }

        /// <summary>
        /// Draws rings from outerRadius inward, all in the z=0 plane. The arc starts at startAngle
        /// degrees, with 0 along +y as in Cylinder, and spans sweepAngle degrees.
        /// </summary>
        private static void PartialDisk(float innerRadius, float outerRadius, int slices, int loops,
            float startAngle, float sweepAngle)
        {
            int i, j;

            float[] sinCache = new float[CACHE_SIZE];
            float[] cosCache = new float[CACHE_SIZE];
            float angle;
            float deltaRadius;
            float radiusLow, radiusHigh;

            if (slices >= CACHE_SIZE) slices = CACHE_SIZE - 1;

            if (slices < 2 || loops < 1 || outerRadius <= 0.0 ||
                innerRadius < 0.0 || innerRadius > outerRadius)
            {
                throw new Exception("GLU_INVALID_VALUE");
            }

            if (sweepAngle < -360.0f) sweepAngle = 360.0f;
            if (sweepAngle > 360.0f) sweepAngle = 360.0f;
            // A negative sweep is turned into the same arc run forward: start 90 with sweep -45
            // becomes start 45 with sweep 45.
            if (sweepAngle < 0)
            {
                startAngle += sweepAngle;
                sweepAngle = -sweepAngle;
            }

            deltaRadius = outerRadius - innerRadius;

            startAngle = startAngle * (float)Math.PI / 180f;

            for (i = 0; i <= slices; i++)
            {
                angle = startAngle + ((float)Math.PI * sweepAngle / 180f ) * i / slices;
                sinCache[i] = (float)Math.Sin(angle);
                cosCache[i] = (float)Math.Cos(angle);
            }

            // Only a full circle gets the seam copy, because a partial arc needs its true end
            // point.
            if (sweepAngle == 360.0f)
            {
                sinCache[slices] = sinCache[0];
                cosCache[slices] = cosCache[0];
            }

            // One upward normal, set once, holds for every vertex of the flat disk.
            GL.Normal3(0.0, 0.0, 1.0);

            int finish;
            // With no hole, the innermost ring is drawn as a triangle fan around the origin
            // instead of a quad strip, and the strip loop stops one ring early.
            if (innerRadius == 0.0)
            {
                finish = loops - 1;   /* Don't draw last loop */
                GL.Begin(BeginMode.TriangleFan);
                GL.Vertex3(0.0, 0.0, 0.0);
                // The fan's rim radius equals outerRadius/loops: outer 4 with loops 4 gives 1,
                // which is where the last drawn strip ends.
                radiusHigh = outerRadius - deltaRadius * ((float)(loops - 1) / loops);
                for (i = slices; i >= 0; i--)
                {
                    GL.Vertex3(radiusHigh * sinCache[i], radiusHigh * cosCache[i], (float)0.0);
                }
                GL.End();
            }
            else
            {
                finish = loops;
            }

            for (j = 0; j < finish; j++)
            {
                // Ring j runs from the larger radius to the smaller: outer 4, inner 0 and loops 4
                // give 4 down to 3 for j = 0.
                radiusLow = outerRadius - deltaRadius * ((float)j / loops);
                radiusHigh = outerRadius - deltaRadius * ((float)(j + 1) / loops);

                GL.Begin(BeginMode.QuadStrip);
                for (i = 0; i <= slices; i++)
                {
                    GL.Vertex3(radiusLow * sinCache[i], radiusLow * cosCache[i], (float)0.0);
                    GL.Vertex3(radiusHigh * sinCache[i], radiusHigh * cosCache[i], (float)0.0);
                }
                GL.End();
            }
        }

    }
}
