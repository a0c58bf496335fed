/*
 * Builds, for one light, what the renderer needs at the shadow layer: whether the light is
 * visible, the shadow quads cast by nearby polygons, and the four corners of the light's textured
 * quad. Update drives everything. It clears the previous shadow lists, then checks the light's
 * depth against the shadow layer and its type. It then extrudes shadow edges, which can switch
 * visibility off and stop early. Finally it rebuilds the point or spot quad and writes a
 * brightness factor to the owning light. The results are kept in internal fields for other code to
 * read after each Update.
 */
using AdvanceMath;
using System.Collections.Generic;

namespace TE
{
    public struct LightShadowGeometryBuffer
    {
        /*
         * NOTE THAT THESE ARE SENSITIVE. CHANGING THEM MEANS RENDERING SHADOWMAP SHIT.
         * DONT CHANGE THEM UNLESS YOU KNOW WHAT U DOING LOL
         */
        public const float LIGHTMASK_TEXTURE_W = 256f;
        /// <summary>
        /// Local spot-light x coordinates run from 0 to this width, so dividing Radius by it maps
        /// the far edge of the spot to Radius world units.
        /// </summary>
        public const float LIGHTMASK_TEXTURE_H = 256f;

        /// <summary>
        /// Width of one column of the mask texture in u. Point lights use u 0 to 0.25, and spot
        /// lights are shifted right by one or two such columns.
        /// </summary>
        private const float LIGHTMASK_TEXTURE_XCOORD_SCALE = 0.25f;

        ///////////////////////////////////////////////////////////////////////


        public LightShadowGeometryBuffer(Light ownerLight)
        {
            // Every Update path fills all four entries of lightVertices, so the array length stays
            // fixed at four.
            isLightVisible = false;
            shadowPolys = new List<Vector2D>();
            zDepths = new List<float>();
            lightVertices = new VertexPositionTexcoordNormalScale[4];
            this.ownerLight = ownerLight;
        }

        public void Update(Light light, List<Entity> casters)
        {
            // The two lists are filled together, four points per shadow edge and one depth per
            // edge, so they are cleared together.
            if (shadowPolys.Count > 0)
            {
                shadowPolys.Clear();
                zDepths.Clear();
            }

            // The light counts only if it illuminates fog and its Z is within ShadowLayerBias of
            // the shadow layer depth; lights of any other type or depth are marked invisible.
            if (light.IlluminatesFog && System.Math.Abs(light.ZPosition - GraphicsManager.Renderer.ShadowLayerDepth) < GraphicsManager.Renderer.ShadowLayerBias)
            {
                if (light.lightType == LightType.Point || light.lightType == LightType.Spot)
                {
                    isLightVisible = true;

                    if (light.CastsShadows)
                    {
                        UpdateShadowPoly(light, casters);
                    }

                    if (light.lightType == LightType.Point)
                    {
                        UpdatePointLightVertices(light);
                    }
                    else
                    {
                        UpdateSpotLightVertices(light);
                    }
                }
                else
                {
                    isLightVisible = false;
                }
            }
            else
            {
                isLightVisible = false;
            }

            // Written to the owner light, not to the light argument. It is 1.0 when the light ends
            // up visible and 0.01 otherwise, including when a caster polygon contains the light.
            ownerLight.shadowCasterAffectedBrightness = isLightVisible ? 1.0f : 0.01f;
        }

        private void UpdateShadowPoly(Light light, List<Entity> casters)
        {
            int i, j, k, n;
            float dot = 0f;
            Vector2D norml, vec, pt;
            // Shadow tests work in 2D, so the light position's Z is dropped.
            Vector2D lightPos = light.Position.ToVector2D();

            // Check shadow casters
            for (n = casters.Count, i = 0; i < n; i++)
            {
                var poly = casters[i].ShapePoly;
                // Entities without a shape polygon cast no shadow.
                if (poly == null)
                {
                    continue;
                }
                // Check that light is not inside this shadow
                if (PolygonMath.ContainsInclusive(poly, ref lightPos))
                {
                    // A light inside or on a caster polygon is treated as fully hidden; shadows
                    // already added for earlier casters stay in the lists.
                    isLightVisible = false;
                    return;
                }

                var count = poly.Length;
                // poly[count - 2] requires the polygon to have at least two vertices.
                k = count - 2;
                norml = poly[count - 1] - poly[k];
                norml = norml.RightHandNormal;

                vec = poly[k] - lightPos;
                Vector2D.Dot(ref vec, ref norml, ref dot);

                for (j = 0; j < count; j++)
                {
                    // Get index
                    k = j - 1;
                    // Wraps to the last vertex so the polygon closes. With 4 vertices the edges
                    // visited are (3,0), (0,1), (1,2), (2,3).
                    if (k < 0)
                    {
                        k = count - 1;
                    }

                    // Get last and this
                    pt = poly[j];
                    Vector2D pt2 = poly[k];

                    // Generate normal angle from both points
                    norml = pt - pt2;
                    norml = norml.RightHandNormal;

                    // Check if shadow normal is facing us (must be inverted, hence check for dot > 0)
                    vec = pt2 - lightPos;
                    Vector2D.Dot(ref vec, ref norml, ref dot);
                    // Only edges whose right-hand normal points away from the light (positive dot
                    // of light-to-edge vector and normal) are extruded into shadow.
                    if (dot > 0.0f)
                    {
                        // Test if light circle intersects this edge
                        if (Collision.LineCircleIntersection(lightPos, light.Radius, pt2, pt))
                        {
                            // These two coordinates are the starting points,
                            // but they have to be extrapolated to the edge of
                            // the screen, or further (doesn't matter)
                            float scale = 10000000.0f;
                            Vector2D end;

                            // Pushes the vertex far out along the ray from the light. With the
                            // light at (0,0) and pt at (1,0), end is (10000001, 0).
                            end = (pt - lightPos) * scale + pt;

                            // Tri 1
                            shadowPolys.Add(pt);
                            shadowPolys.Add(end);

                            // Extend other point
                            end = (pt2 - lightPos) * scale + poly[k];

                            // Tri 2
                            shadowPolys.Add(end);
                            shadowPolys.Add(pt2);
                            // One depth per extruded edge, taken from the caster, so zDepths[m]
                            // belongs to shadowPolys[4m] through [4m+3].
                            zDepths.Add(casters[i].ZPosition);
                        }
                    }
                }
            }
        }

        private void UpdateSpotLightVertices(Light light)
        {
            var scaleW = 1.0f;
            // Radius divided by 256. A light of Radius 128 gives 0.5, placing the far corners 128
            // units out.
            var scaleW2 = light.Radius * scaleW / LIGHTMASK_TEXTURE_W;
            // ReSharper disable once NotAccessedVariable
            var scaleH2 = light.Radius * scaleW / LIGHTMASK_TEXTURE_H;

            // The far half-width grows with the tangent of half the outer spot angle, so wider
            // cones spread the far edge.
            var len = 253.80864f * (float)System.Math.Tan(Matf.ToRadians(light.SpotOuterAngle * 0.5f));

            // Spot offset (local space bottom)
            var offset = AdvanceMath.Vector2D.Zero;
            var offsetTexcoord = 0.0f;

            const float w = 0.48f;
            const float wOffset = 0.0508f;

            offset = new Vector2D(
                0.0f,
                0.0f
            );

            // Rotation angle for all four corners; the local quad points along +X before rotation.
            var angle = -light.Angle.Z - 90.0f;
            AdvanceMath.Vector3D pos = light.Position;

            // Softened edges add two texture columns instead of one, so the far corners use u 0.75
            // instead of 0.5.
            var xTexCoord = light.softenSpotlightEdge ? LIGHTMASK_TEXTURE_XCOORD_SCALE * 2.0f : LIGHTMASK_TEXTURE_XCOORD_SCALE;

            // The near edge is not a point: its half-width is 0.2 times the outer angle, before
            // scaling.
            var vs0 = new AdvanceMath.Vector3D(0.0f + offset.X, -0.2f * light.SpotOuterAngle + offset.Y, 0);
            vs0 *= scaleW2;
            // Each corner is scaled, then rotated about the local origin, then moved to the light
            // position; changing this order moves the pivot.
            vs0.RotateZ(angle);
            vs0 += pos;

            var vs1 = new AdvanceMath.Vector3D(LIGHTMASK_TEXTURE_W + offset.X, -len + offset.Y, 0);
            vs1 *= scaleW2;
            vs1.RotateZ(angle);
            vs1 += pos;

            var vs2 = new AdvanceMath.Vector3D(LIGHTMASK_TEXTURE_W + offset.X, len + offset.Y, 0);
            vs2 *= scaleW2;
            vs2.RotateZ(angle);
            vs2 += pos;

            var vs3 = new AdvanceMath.Vector3D(0 + offset.X, 0.2f * light.SpotOuterAngle + offset.Y, 0);
            vs3 *= scaleW2;
            vs3.RotateZ(angle);
            vs3 += pos;

            // Near corners sample u = 0.12 plus the column offset and v = 0.5 ± 0.0508, while far
            // corners sample v 0 and 1.
            lightVertices[0] = new VertexPositionTexcoordNormalScale(
                vs0,
                new AdvanceMath.Vector3D(w * LIGHTMASK_TEXTURE_XCOORD_SCALE + xTexCoord, 0.5f - wOffset + offsetTexcoord, 0), AdvanceMath.Vector3D.Zero);
            lightVertices[1] = new VertexPositionTexcoordNormalScale(
                vs1,
                new AdvanceMath.Vector3D(LIGHTMASK_TEXTURE_XCOORD_SCALE + xTexCoord, 0, 0), AdvanceMath.Vector3D.Zero);
            lightVertices[2] = new VertexPositionTexcoordNormalScale(
                vs2,
                new AdvanceMath.Vector3D(LIGHTMASK_TEXTURE_XCOORD_SCALE + xTexCoord, 1, 0), AdvanceMath.Vector3D.Zero);
            lightVertices[3] = new VertexPositionTexcoordNormalScale(
                vs3,
                new AdvanceMath.Vector3D(w * LIGHTMASK_TEXTURE_XCOORD_SCALE + xTexCoord, 0.5f + wOffset + offsetTexcoord, 0),
                AdvanceMath.Vector3D.Zero);
        }

        /// <summary>
        /// Produces an axis-aligned square of side 2 × Radius centred on the light, mapped to u 0
        /// to 0.25 and v 0 to 1.
        /// </summary>
        private void UpdatePointLightVertices(Light light)
        {
            float x = light.Radius;
            float y = light.Radius;

            var pos = light.Position;
            var vs0 = new AdvanceMath.Vector3D(-x, -y, 0);
            vs0 += pos;

            var vs1 = new AdvanceMath.Vector3D(x, -y, 0);
            vs1 += pos;

            var vs2 = new AdvanceMath.Vector3D(x, y, 0);
            vs2 += pos;

            var vs3 = new AdvanceMath.Vector3D(-x, y, 0);
            vs3 += pos;

            lightVertices[0] = new VertexPositionTexcoordNormalScale(vs0, new AdvanceMath.Vector3D(0, 0, 0), AdvanceMath.Vector3D.Zero);
            lightVertices[1] = new VertexPositionTexcoordNormalScale(vs1, new AdvanceMath.Vector3D(LIGHTMASK_TEXTURE_XCOORD_SCALE, 0, 0), AdvanceMath.Vector3D.Zero);
            lightVertices[2] = new VertexPositionTexcoordNormalScale(vs2, new AdvanceMath.Vector3D(LIGHTMASK_TEXTURE_XCOORD_SCALE, 1, 0), AdvanceMath.Vector3D.Zero);
            lightVertices[3] = new VertexPositionTexcoordNormalScale(vs3, new AdvanceMath.Vector3D(0, 1, 0), AdvanceMath.Vector3D.Zero);
        }

        /// <summary>
        /// Set false by Update whenever the light is off the shadow layer, of another type, or
        /// inside a caster.
        /// </summary>
        internal bool isLightVisible;

        /// <summary>
        /// Flat list of quads, four points each: vertex, its far extrusion, the other vertex's far
        /// extrusion, then the other vertex.
        /// </summary>
        internal List<Vector2D> shadowPolys;
        internal List<float> zDepths;
        internal VertexPositionTexcoordNormalScale[] lightVertices;

        private Light ownerLight;
    }
}
