/*
 * Draws 2D lines as triangles with an opaque core that fades to zero alpha at the edges. It
 * handles single segments and closed polygon outlines. Each shape is either sent straight to
 * OpenGL in immediate mode or written into a vertex array the caller supplies. The array path goes
 * through SetColor and AddVertice, which share static state: the target array, a write cursor, the
 * current RGB, and a second vector holding alpha plus two caller values. For polygons,
 * GetLinePoints gives the offset tangents and a side sign at each corner, and each mitre is where
 * two offset segments cross. Because that state is static, one Generate call must finish before
 * another starts.
 */
using System;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using OpenTK.Graphics.OpenGL;
using TE.OpenGL;

namespace TE
{
    public static class LineRenderHelper
    {
        /// <summary>
        /// RGB that AddVertice writes into each vertex; only SetColor changes it.
        /// </summary>
        static Vector3D currentColor;
        /// <summary>
        /// X holds the alpha set by SetColor. Y and Z hold the secondaryData that each Generate
        /// call sets once, so every vertex of one call carries the same pair.
        /// </summary>
        static Vector3D currentColor2;
        /// <summary>
        /// Next slot AddVertice writes to; both Generate overloads return it so the caller knows
        /// where the next shape can start.
        /// </summary>
        static int currentModelIndex;
        /// <summary>
        /// Array AddVertice writes into. It must be assigned before any AddVertice call; the
        /// polygon overload sets it back to null when it finishes.
        /// </summary>
        static VertexPositionTexcoordNormalScale[] currentModel;

        /// <summary>
        /// Outlines a closed quad as four separate segments p1→p2, p2→p3, p3→p4, p4→p1. Each
        /// segment has its own Begin/End, so the corners overlap instead of meeting in mitres.
        /// </summary>
        public static void DrawLineQuadVertices(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, float thickness, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            DrawLineTriangleVertices(p1, p2, thickness, color);
            DrawLineTriangleVertices(p2, p3, thickness, color);
            DrawLineTriangleVertices(p3, p4, thickness, color);
            DrawLineTriangleVertices(p4, p1, thickness, color);
        }

        public static void DrawLineTriangleVertices(Vector2D start, Vector2D end, float thickness, ColorF color)
        {
            DrawLineTriangleVertices(start.X, start.Y, end.X, end.Y, thickness, color);
        }

        /// <summary>
        /// Draws one segment as eight triangles. For a half offset t, the core runs from the centre
        /// line out to ±t, shading from color to whiteColor. The outer band runs from ±t to ±2t and
        /// fades to zero alpha. The whole strip is therefore twice thickness wide.
        /// </summary>
        public static void DrawLineTriangleVertices(float x1, float y1, float x2, float y2, float thickness, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            float xDif = x2 - x1;
            float yDif = y2 - y1;
            // Zero length returns before GL.Begin, so no unmatched Begin is issued and the
            // division by distToTravel below never sees zero.
            float distToTravel = (float)Math.Sqrt((xDif * xDif) + (yDif * yDif));
            if (distToTravel == 0)
            {
                return;
            }
            // zeroColor is color with alpha 0. whiteColor sits 0.72974 of the way from zeroColor
            // to color and is the shade at the inner/outer band boundary.
            ColorF zeroColor = color;
            zeroColor.A = 0;
            ColorF whiteColor = Matf.LinearInterpolate(zeroColor, color, 0.72974f);
            // (-yDif, xDif) is the left-hand perpendicular of the segment, scaled to half the
            // thickness. Example: (0,0)→(10,0) with thickness 4 gives dist 10, fTranslateX 0 and
            // fTranslateY 2, so the bands meet at y=±2 and the outer edge is at y=±4.
            float fTranslateX = (0.5f * thickness) * ((-yDif) / distToTravel);
            float fTranslateY = (0.5f * thickness) * ((xDif) / distToTravel);
            // Triangles mode groups vertices in threes, so the 24 vertices below make exactly
            // eight triangles; adding or dropping one vertex shifts every later triangle.
            GL.Begin(BeginMode.Triangles);

            // Draw 2 centre triangles
            GL.Color4(color.R, color.G, color.B, color.A);
            GL.Vertex2(x1, y1);
            GL.Vertex2(x2, y2);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x1 + fTranslateX, y1 + fTranslateY);
            GL.Color4(color.R, color.G, color.B, color.A);
            GL.Vertex2(x2, y2);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x2 + fTranslateX, y2 + fTranslateY);
            GL.Vertex2(x1 + fTranslateX, y1 + fTranslateY);

            // Draw the first four solid side triangles
            GL.Color4(color.R, color.G, color.B, color.A);
            GL.Vertex2(x1, y1);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x1 - fTranslateX, y1 - fTranslateY);
            GL.Color4(color.R, color.G, color.B, color.A);
            GL.Vertex2(x2, y2);
            GL.Vertex2(x2, y2);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x1 - fTranslateX, y1 - fTranslateY);
            GL.Vertex2(x2 - fTranslateX, y2 - fTranslateY);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            // This vertex starts the first fade triangle (p1+t, p2+t, p1+2t), so the grouping in
            // threes runs across the section comment below. The last four triangles cover the
            // +t..+2t and -t..-2t bands.
            GL.Vertex2(x1 + fTranslateX, y1 + fTranslateY);
            GL.Vertex2(x2 + fTranslateX, y2 + fTranslateY);

            // Draw the next square section.
            // Square: 4 points.
            // Triangles: 6 points.
            GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
            GL.Vertex2(x1 + fTranslateX + fTranslateX, y1 + fTranslateY + fTranslateY);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x2 + fTranslateX, y2 + fTranslateY);
            GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
            GL.Vertex2(x2 + fTranslateX + fTranslateX, y2 + fTranslateY + fTranslateY);
            GL.Vertex2(x1 + fTranslateX + fTranslateX, y1 + fTranslateY + fTranslateY);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x1 - fTranslateX, y1 - fTranslateY);
            GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
            GL.Vertex2(x1 - fTranslateX - fTranslateX, y1 - fTranslateY - fTranslateY);
            GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
            GL.Vertex2(x2 - fTranslateX, y2 - fTranslateY);
            GL.Vertex2(x2 - fTranslateX, y2 - fTranslateY);
            GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
            GL.Vertex2(x1 - fTranslateX - fTranslateX, y1 - fTranslateY - fTranslateY);
            GL.Vertex2(x2 - fTranslateX - fTranslateX, y2 - fTranslateY - fTranslateY);

            GL.End();
        }

        /// <summary>
        /// Outlines a closed polygon, joining consecutive points with mitred segments. Each half of
        /// the stroke shades from color at the centre line to whiteColor halfway out, then to zero
        /// alpha at the edge.
        /// </summary>
        public static void DrawLineTriangleVertices(Vector2D[] points, float width, ColorF color)
        {
            // Because there can potentially be so many calls to this method, the values have also been manually inlined
            GL_StateMachine.BlendingEnabled = true;
            // Blending is turned on here so the faded alpha shows. The single-segment overloads do
            // not set blending and depend on whatever state is already current.
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            // closePath is always true, so at least three points are needed. With fewer, an empty
            // Begin/End pair is issued and nothing is drawn.
            bool closePath = true;
            if(points.Length < (closePath ? 3 : 2))
            {
                GL.End();
                return;
            }
            ColorF zeroColor = new ColorF(color.R, color.G, color.B, 0);
            ColorF whiteColor = Matf.LinearInterpolate(zeroColor, color, 0.72974f);
            uint zeroColorUint = color.ToRGBAUint();
            uint solidColorUint = zeroColor.ToRGBAUint();
            uint whiteColorUint = whiteColor.ToRGBAUint();
            int arrayLength = points.Length * 8 * 3;
            if(closePath)
            {
                arrayLength += 2;
            }
            // Offsets are taken at halfWidth, so the stroke is width wide in total. Example: width
            // 4 puts the edge at 2 and the core/fade boundary at 1.
            float halfWidth = 0.5f * width;
            int pointsCount = points.Length;
            // Iteration i draws the segment points[i-1]→points[i]; i=0 uses the last point as the
            // start, which closes the loop. Each drawn segment emits 33 vertices (11 triangles).
            for(int i = 0; i < pointsCount; i++)
            {
                Vector2D pPrev, pMid, pNext, vec1Tangent, vec2Tangent;
                // Corner at points[i-1], the start of this segment. A sign of 0 means an adjacent
                // segment has zero length, and then the whole segment is skipped.
                int firstSign = GetLinePoints(points, halfWidth, i - 1, out pPrev, out pMid, out pNext, out vec1Tangent, out vec2Tangent);
                if(firstSign != 0)
                {
                    // Moves both segments meeting at the corner sideways by their tangent on the
                    // sign's side. Where the two offset segments cross is the mitre vertex.
                    Vector2D pm1 = pPrev + vec1Tangent * (float)firstSign;
                    Vector2D pm2 = pMid + vec1Tangent * (float)firstSign;
                    Vector2D pa1 = pMid + vec2Tangent * (float)firstSign;
                    Vector2D pa2 = pNext + vec2Tangent * (float)firstSign;
                    Vector2D firstMiterVertice = Vector2D.Zero;
                    if(!LineSegment.Intersects(ref pm1, ref pm2, ref pa1, ref pa2, ref firstMiterVertice))
                    {
                        // When the offset segments do not cross, the offset end of the incoming
                        // segment serves as the corner vertex instead.
                        firstMiterVertice = pm2;
                    }
                    // This call overwrites pPrev and pMid, so from here on they are the endpoints
                    // of the segment being drawn, points[i-1] and points[i].
                    int secondSign = GetLinePoints(points, halfWidth, i, out pPrev, out pMid, out pNext, out vec1Tangent, out vec2Tangent);
                    if(secondSign != 0)
                    {
                        pm1 = pPrev + vec1Tangent * (float)secondSign;
                        pm2 = pMid + vec1Tangent * (float)secondSign;
                        pa1 = pMid + vec2Tangent * (float)secondSign;
                        pa2 = pNext + vec2Tangent * (float)secondSign;
                        Vector2D secondMiterVertice = Vector2D.Zero;
                        if(!LineSegment.Intersects(ref pm1, ref pm2, ref pa1, ref pa2, ref secondMiterVertice))
                        {
                            secondMiterVertice = pm2;
                        }
                        // Draw the outer triangles
                        bool signsAreDifferent = firstSign != secondSign;
                        // Offsets of the segment's two ends on the side opposite their own
                        // corner's mitre.
                        Vector2D currentPoint1 = pPrev - vec1Tangent * (float)firstSign;
                        Vector2D currentPoint2 = pMid - vec1Tangent * (float)secondSign;
                        // Each mitre lies on the +sign side of its corner. When the two signs
                        // differ, currentPoint2 lies on the same side as firstMiterVertice.
                        // Swapping keeps each side's quad built from points on the same side of
                        // the segment, so the quads do not cross the centre line.
                        if(signsAreDifferent == true)
                        {
                            // Swap
                            Vector2D temp = secondMiterVertice;
                            secondMiterVertice = currentPoint2;
                            currentPoint2 = temp;
                        }
                        // Midpoints between each corner and its mitre mark where the core ends and
                        // the fade band begins.
                        Vector2D midPoint1 = (pPrev + firstMiterVertice) * 0.5f;
                        Vector2D midPoint2 = (pMid + secondMiterVertice) * 0.5f;
                        // Four triangles on the mitre side. The first two are the core from the
                        // centre line to the midpoints; the last two fade from the midpoints to
                        // the mitre vertices at zero alpha.
                        GL.Color4(color.R, color.G, color.B, color.A);
                        GL.Vertex2(pPrev.X, pPrev.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(midPoint1.X, midPoint1.Y);
                        GL.Vertex2(midPoint2.X, midPoint2.Y);
                        GL.Vertex2(midPoint2.X, midPoint2.Y);
                        GL.Color4(color.R, color.G, color.B, color.A);
                        GL.Vertex2(pMid.X, pMid.Y);
                        GL.Vertex2(pPrev.X, pPrev.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(midPoint1.X, midPoint1.Y);
                        GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
                        GL.Vertex2(firstMiterVertice.X, firstMiterVertice.Y);
                        GL.Vertex2(secondMiterVertice.X, secondMiterVertice.Y);
                        GL.Vertex2(secondMiterVertice.X, secondMiterVertice.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(midPoint2.X, midPoint2.Y);
                        GL.Vertex2(midPoint1.X, midPoint1.Y);

                        // Same four-triangle layout, mirrored on the opposite side using the
                        // currentPoint offsets.
                        Vector2D opMidPoint1 = (pPrev + currentPoint1) * 0.5f;
                        Vector2D opMidPoint2 = (pMid + currentPoint2) * 0.5f;
                        GL.Color4(color.R, color.G, color.B, color.A);
                        GL.Vertex2(pPrev.X, pPrev.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(opMidPoint1.X, opMidPoint1.Y);
                        GL.Vertex2(opMidPoint2.X, opMidPoint2.Y);
                        GL.Vertex2(opMidPoint2.X, opMidPoint2.Y);
                        GL.Color4(color.R, color.G, color.B, color.A);
                        GL.Vertex2(pMid.X, pMid.Y);
                        GL.Vertex2(pPrev.X, pPrev.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(opMidPoint1.X, opMidPoint1.Y);
                        GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
                        GL.Vertex2(currentPoint1.X, currentPoint1.Y);
                        GL.Vertex2(currentPoint2.X, currentPoint2.Y);
                        GL.Vertex2(currentPoint2.X, currentPoint2.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(opMidPoint2.X, opMidPoint2.Y);
                        GL.Vertex2(opMidPoint1.X, opMidPoint1.Y);
                        // Make 3 points constant
                        if(signsAreDifferent == true)
                        {
                            // Swap
                            Vector2D temp = secondMiterVertice;
                            secondMiterVertice = currentPoint2;
                            currentPoint2 = temp;
                            temp = midPoint2;
                            secondMiterVertice = opMidPoint2;
                            opMidPoint2 = temp;
                        }
                        // Add the solid mid section
                        // Point 1
                        Vector2D point1 = pMid - vec2Tangent * (float)secondSign;
                        Vector2D point2 = pMid - vec2Tangent * (float)secondSign * 0.5f;
                        // Draw the mid square and triangles to make them up
                        GL.Color4(color.R, color.G, color.B, color.A);
                        GL.Vertex2(pMid.X, pMid.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(opMidPoint2.X, opMidPoint2.Y);
                        GL.Vertex2(point2.X, point2.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(opMidPoint2.X, opMidPoint2.Y);
                        GL.Vertex2(point2.X, point2.Y);
                        GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
                        GL.Vertex2(currentPoint2.X, currentPoint2.Y);
                        GL.Color4(whiteColor.R, whiteColor.G, whiteColor.B, whiteColor.A);
                        GL.Vertex2(point2.X, point2.Y);
                        GL.Color4(zeroColor.R, zeroColor.G, zeroColor.B, zeroColor.A);
                        GL.Vertex2(point1.X, point1.Y);
                        GL.Vertex2(currentPoint2.X, currentPoint2.Y);
                    }
                }
            }
            GL.End();
        }

        /// <summary>
        /// Builds the same geometry as the polygon draw overload, but writes vertices into
        /// targetModel from startIndex and returns the next free index. Each point whose two
        /// corners have nonzero signs adds 33 vertices, so a 4-point square needs up to
        /// startIndex+132 slots. With fewer than 3 points it returns startIndex and writes nothing.
        /// </summary>
        public static int GenerateLineTriangleVertices(int startIndex, Vector2D[] points, VertexPositionTexcoordNormalScale[] targetModel, float width, ColorF color, Vector2D secondaryData)
        {
            currentModelIndex = startIndex;
            currentModel = targetModel;
            // Stored once before any vertex is written, so every vertex of this call carries the
            // same secondary pair.
            currentColor2.Y = secondaryData.X;
            currentColor2.Z = secondaryData.Y;
            if(points.Length < 3)
            {
                return currentModelIndex;
            }
            ColorF zeroColor = new ColorF(color.R, color.G, color.B, 0);
            ColorF whiteColor = Matf.LinearInterpolate(zeroColor, color, 0.72974f);
            float halfWidth = 0.5f * width;
            int pointsCount = points.Length;
            for(int i = 0; i < pointsCount; i++)
            {
                Vector2D pPrev, pMid, pNext, vec1Tangent, vec2Tangent;
                int firstSign = GetLinePoints(points, halfWidth, i - 1, out pPrev, out pMid, out pNext, out vec1Tangent, out vec2Tangent);
                if(firstSign != 0)
                {
                    Vector2D pm1 = pPrev + vec1Tangent * (float)firstSign;
                    Vector2D pm2 = pMid + vec1Tangent * (float)firstSign;
                    Vector2D pa1 = pMid + vec2Tangent * (float)firstSign;
                    Vector2D pa2 = pNext + vec2Tangent * (float)firstSign;
                    Vector2D firstMiterVertice = Vector2D.Zero;
                    if(!LineSegment.Intersects(ref pm1, ref pm2, ref pa1, ref pa2, ref firstMiterVertice))
                    {
                        firstMiterVertice = pm2;
                    }
                    int secondSign = GetLinePoints(points, halfWidth, i, out pPrev, out pMid, out pNext, out vec1Tangent, out vec2Tangent);
                    if(secondSign != 0)
                    {
                        pm1 = pPrev + vec1Tangent * (float)secondSign;
                        pm2 = pMid + vec1Tangent * (float)secondSign;
                        pa1 = pMid + vec2Tangent * (float)secondSign;
                        pa2 = pNext + vec2Tangent * (float)secondSign;
                        Vector2D secondMiterVertice = Vector2D.Zero;
                        if(!LineSegment.Intersects(ref pm1, ref pm2, ref pa1, ref pa2, ref secondMiterVertice))
                        {
                            secondMiterVertice = pm2;
                        }
                        // Draw the outer triangles
                        bool signsAreDifferent = firstSign != secondSign;
                        Vector2D currentPoint1 = pPrev - vec1Tangent * (float)firstSign;
                        Vector2D currentPoint2 = pMid - vec1Tangent * (float)secondSign;
                        if(signsAreDifferent == true)
                        {
                            // Swap
                            Vector2D temp = secondMiterVertice;
                            secondMiterVertice = currentPoint2;
                            currentPoint2 = temp;
                        }
                        Vector2D midPoint1 = (pPrev + firstMiterVertice) * 0.5f;
                        Vector2D midPoint2 = (pMid + secondMiterVertice) * 0.5f;
                        // Vertex order and colours match the immediate-mode overload exactly. Each
                        // SetColor applies to every AddVertice that follows it until the next
                        // SetColor.
                        SetColor(color);
                        AddVertice(pPrev);
                        SetColor(whiteColor);
                        AddVertice(midPoint1);
                        AddVertice(midPoint2);
                        AddVertice(midPoint2);
                        SetColor(color);
                        AddVertice(pMid);
                        AddVertice(pPrev);
                        SetColor(whiteColor);
                        AddVertice(midPoint1);
                        SetColor(zeroColor);
                        AddVertice(firstMiterVertice);
                        AddVertice(secondMiterVertice);
                        AddVertice(secondMiterVertice);
                        SetColor(whiteColor);
                        AddVertice(midPoint2);
                        AddVertice(midPoint1);

                        Vector2D opMidPoint1 = (pPrev + currentPoint1) * 0.5f;
                        Vector2D opMidPoint2 = (pMid + currentPoint2) * 0.5f;
                        SetColor(color);
                        AddVertice(pPrev);
                        SetColor(whiteColor);
                        AddVertice(opMidPoint1);
                        AddVertice(opMidPoint2);
                        AddVertice(opMidPoint2);
                        SetColor(color);
                        AddVertice(pMid);
                        AddVertice(pPrev);
                        SetColor(whiteColor);
                        AddVertice(opMidPoint1);
                        SetColor(zeroColor);
                        AddVertice(currentPoint1);
                        AddVertice(currentPoint2);
                        AddVertice(currentPoint2);
                        SetColor(whiteColor);
                        AddVertice(opMidPoint2);
                        AddVertice(opMidPoint1);
                        // Make 3 points constant
                        if(signsAreDifferent == true)
                        {
                            // Swap
                            Vector2D temp = secondMiterVertice;
                            secondMiterVertice = currentPoint2;
                            currentPoint2 = temp;
                            temp = midPoint2;
                            secondMiterVertice = opMidPoint2;
                            opMidPoint2 = temp;
                        }
                        // Add the solid mid section
                        // Point 1
                        Vector2D point1 = pMid - vec2Tangent * (float)secondSign;
                        Vector2D point2 = pMid - vec2Tangent * (float)secondSign * 0.5f;
                        // Draw the mid square and triangles to make them up
                        SetColor(color);
                        AddVertice(pMid);
                        SetColor(whiteColor);
                        AddVertice(opMidPoint2);
                        AddVertice(point2);
                        SetColor(whiteColor);
                        AddVertice(opMidPoint2);
                        AddVertice(point2);
                        SetColor(zeroColor);
                        AddVertice(currentPoint2);
                        SetColor(whiteColor);
                        AddVertice(point2);
                        SetColor(zeroColor);
                        AddVertice(point1);
                        AddVertice(currentPoint2);
                    }
                }
            }
            // Drops the reference to the caller's array once the call is complete.
            currentModel = null;
            return currentModelIndex;
        }

        /// <summary>
        /// Array version of the single-segment draw. It writes 24 vertices and returns
        /// startIndex+24, or returns startIndex without writing when the two points coincide.
        /// </summary>
        public static int GenerateLineTriangleVertices(int startIndex, VertexPositionTexcoordNormalScale[] targetModel, float x1, float y1, float x2, float y2, float thickness, ColorF color, Vector2D secondaryData)
        {
            currentModel = targetModel;
            currentModelIndex = startIndex;
            currentColor2.Y = secondaryData.X;
            currentColor2.Z = secondaryData.Y;
            float xDif = x2 - x1;
            float yDif = y2 - y1;
            float distToTravel = (float)Math.Sqrt((xDif * xDif) + (yDif * yDif));
            if (distToTravel == 0)
            {
                return startIndex;
            }
            ColorF zeroColor = color;
            zeroColor.A = 0;
            ColorF whiteColor = Matf.LinearInterpolate(zeroColor, color, 0.72974f);
            float fTranslateX = (0.5f * thickness) * ((-yDif) / distToTravel);
            float fTranslateY = (0.5f * thickness) * ((xDif) / distToTravel);

            // Draw 2 centre triangles
            SetColor(color);
            AddVertice(new Vector2D(x1, y1));
            AddVertice(new Vector2D(x2, y2));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x1 + fTranslateX, y1 + fTranslateY));
            SetColor(color);
            AddVertice(new Vector2D(x2, y2));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x2 + fTranslateX, y2 + fTranslateY));
            AddVertice(new Vector2D(x1 + fTranslateX, y1 + fTranslateY));

            // Draw the first four solid side triangles
            SetColor(color);
            AddVertice(new Vector2D(x1, y1));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x1 - fTranslateX, y1 - fTranslateY));
            SetColor(color);
            AddVertice(new Vector2D(x2, y2));
            AddVertice(new Vector2D(x2, y2));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x1 - fTranslateX, y1 - fTranslateY));
            AddVertice(new Vector2D(x2 - fTranslateX, y2 - fTranslateY));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x1 + fTranslateX, y1 + fTranslateY));
            AddVertice(new Vector2D(x2 + fTranslateX, y2 + fTranslateY));

            // Draw the next square section.
            // Square: 4 points.
            // Triangles: 6 points.
            SetColor(zeroColor);
            AddVertice(new Vector2D(x1 + fTranslateX + fTranslateX, y1 + fTranslateY + fTranslateY));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x2 + fTranslateX, y2 + fTranslateY));
            SetColor(zeroColor);
            AddVertice(new Vector2D(x2 + fTranslateX + fTranslateX, y2 + fTranslateY + fTranslateY));
            AddVertice(new Vector2D(x1 + fTranslateX + fTranslateX, y1 + fTranslateY + fTranslateY));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x1 - fTranslateX, y1 - fTranslateY));
            SetColor(zeroColor);
            AddVertice(new Vector2D(x1 - fTranslateX - fTranslateX, y1 - fTranslateY - fTranslateY));
            SetColor(whiteColor);
            AddVertice(new Vector2D(x2 - fTranslateX, y2 - fTranslateY));
            AddVertice(new Vector2D(x2 - fTranslateX, y2 - fTranslateY));
            SetColor(zeroColor);
            AddVertice(new Vector2D(x1 - fTranslateX - fTranslateX, y1 - fTranslateY - fTranslateY));
            AddVertice(new Vector2D(x2 - fTranslateX - fTranslateX, y2 - fTranslateY - fTranslateY));
            return currentModelIndex;
        }

        /// <summary>
        /// Describes the corner at index i: its neighbours with wraparound, each adjacent segment's
        /// left-hand perpendicular scaled to halfWidth, and ±1 for which side of the line
        /// pPrev→pNext the corner lies on. Returns 0 if either adjacent segment has zero length.
        /// </summary>
        static int GetLinePoints(Vector2D[] points, float halfWidth, int i, out Vector2D pPrev, out Vector2D pMid, out Vector2D pNext, out Vector2D vec1Tangent, out Vector2D vec2Tangent)
        {
            int count = points.Length;
            // Any negative index maps to the last point; callers pass i-1, so -1 means the corner
            // at the end of the list.
            if(i < 0)
            {
                i = count - 1;
            }
            pPrev = i == 0 ? points[count - 1] : points[i - 1];
            pMid = points[i];
            pNext = i == (count - 1) ? points[0] : points[i + 1];
            bool whichSide = Matf.WhichSideOfLineAPointIs(pPrev, pNext, pMid);
            int sign = whichSide ? -1 : 1;
            Vector2D dir1 = pMid - pPrev;
            Vector2D dir2 = pNext - pMid;
            float mag1 = dir1.Magnitude;
            float mag2 = dir2.Magnitude;
            // Catches duplicate consecutive points, which would otherwise divide by zero in the
            // scaling below.
            if((mag1 == 0) || (mag2 == 0.0f))
            {
                vec1Tangent = Vector2D.Zero;
                vec2Tangent = Vector2D.Zero;
                return 0;
            }
            // Example: dir1 (3,4) with halfWidth 2 gives (-4,3)·(2/5) = (-1.6,1.2), a vector of
            // length 2.
            vec1Tangent = new Vector2D(-dir1.Y, dir1.X) * (halfWidth / mag1);
            vec2Tangent = new Vector2D(-dir2.Y, dir2.X) * (halfWidth / mag2);
            return sign;
        }

        /// <summary>
        /// Splits the colour: RGB goes to currentColor and alpha to currentColor2.X, leaving the
        /// secondary Y and Z untouched.
        /// </summary>
        static void SetColor(ColorF color)
        {
            currentColor = new Vector3D(color.R, color.G, color.B);
            currentColor2.X = color.A;
        }

        /// <summary>
        /// Writes at the cursor and advances it. There is no bounds check, so an array sized too
        /// small throws IndexOutOfRangeException partway through a shape.
        /// </summary>
        static void AddVertice(Vector2D position)
        {
            currentModel[currentModelIndex] = new VertexPositionTexcoordNormalScale(position.ToVector3D(0), currentColor, currentColor2);
            currentModelIndex++;
        }
    }
}
