/*
 * Models an axis-aligned cube as a bounding shape, stored as a center point and a half-extent
 * named size, so each side spans 2 * size. Setting the position or size only raises
 * cornersNeedUpdate. The corner, min/max, vertex, support-vertex and debug-render members check
 * that flag and call UpdateCorners first, so derived data is rebuilt at most once per change.
 * Collision queries go to the static Collision class, frustum tests to FrustumCullerRadar, and the
 * debug renderers draw outlines through GraphicsManager.Core.
 */
using AdvanceMath;


namespace TE
{
    /// <summary>
    /// Axis aligned bounding cube.
    /// </summary>
    public class AABCube3D : IBoundingShape
    {
        /// <summary>
        /// The corners of this Cube
        /// </summary>
        private Vector2D upperLeftCorner, upperRightCorner, lowerLeftCorner, lowerRightCorner;

        /// <summary>
        /// The two max/min corners of this Cube
        /// </summary>
        private Vector3D minCorner, maxCorner;

        /// <summary>
        /// Specifies if the corners are up to date with position and size (for avoiding expensive getter calculations)
        /// </summary>
        private bool cornersNeedUpdate;

        /// <summary>
        /// The central position of this Cube
        /// </summary>
        private Vector3D position;

        /// <summary>
        /// The size of this cube
        /// </summary>
        private float size;

        /// <summary>
        /// The eight cube vertexes, rewritten in place by UpdateCorners; the same array instance is
        /// reused for the object's whole life.
        /// </summary>
        private Vector3D[] vertexes = new Vector3D[8];

        /// <summary>
        /// Constant type tag reported through IBoundingShape; it is AABCube3D for every instance.
        /// </summary>
        public BoundingShapeType ShapeType { get { return BoundingShapeType.AABCube3D; } }

        /// <summary>
        /// Constructs a new cube.
        /// </summary>
        /// <param name="position">the central position</param>
        /// <param name="size">the size of the cube</param>
        public AABCube3D(Vector3D position, float size)
        {
            // Only position and size are stored here. Raising the flag makes the first read of any
            // derived corner data run UpdateCorners.
            this.position = position;
            this.size = size;
            this.cornersNeedUpdate = true;
        }

        /// <summary>
        /// X position of the cube
        /// </summary>
        public float XPos { get { return position.X; } set { position.X = value; cornersNeedUpdate = true; } }

        /// <summary>
        /// Y position of the cube
        /// </summary>
        public float YPos { get { return position.Y; } set { position.Y = value; cornersNeedUpdate = true; } }

        /// <summary>
        /// Z position of the cube
        /// </summary>
        public float ZPos { get { return position.Z; } set { position.Z = value; cornersNeedUpdate = true; } }

        /// <summary>
        /// Scale that corresponds to the X size of the cube
        /// </summary>
        public float XScale { get; set; }

        /// <summary>
        /// Scale that corresponds to the Y size of the cube
        /// </summary>
        public float YScale { get; set; }

        /// <summary>
        /// Angle that corresponds to the Z angle of the cube
        /// </summary>
        public float Angle { get; set; }

        /// <summary>
        /// The position of the central point/position for this cube
        /// </summary>
        public Vector3D Position 
        { 
            get
            {
                return position;
            }
            set
            {
                this.position = value;
                // Raising the flag instead of recomputing keeps repeated moves cheap; the corners
                // are rebuilt on the next read. XScale, YScale and Angle never raise it, and
                // UpdateCorners never reads them, so they do not change the cube's extent.
                cornersNeedUpdate = true;
            }
        }

        /// <summary>
        /// Half the edge length: UpdateCorners offsets every corner by size from the center on each
        /// axis, so size 2 gives an edge of 4.
        /// </summary>
        public float Size 
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
                cornersNeedUpdate = true;
            }
        }

        /// <summary>
        /// The four 2D corners describe the cube's XY footprint: upper corners sit at y - size and
        /// lower corners at y + size. Each getter refreshes the cache first if a move or resize
        /// happened.
        /// </summary>
        public Vector2D UpperLeftCorner { get { if (cornersNeedUpdate) UpdateCorners(); return upperLeftCorner; } }
        public Vector2D UpperRightCorner { get { if (cornersNeedUpdate) UpdateCorners(); return upperRightCorner; } }
        public Vector2D LowerLeftCorner { get { if (cornersNeedUpdate) UpdateCorners(); return lowerLeftCorner; } }
        public Vector2D LowerRightCorner { get { if (cornersNeedUpdate) UpdateCorners(); return lowerRightCorner; } }

        /// <summary>
        /// Min and max hold the smallest and largest coordinate on every axis. For example, center
        /// (10, 20, 5) with size 2 gives (8, 18, 3) and (12, 22, 7).
        /// </summary>
        public Vector3D MinCorner { get { if (cornersNeedUpdate) UpdateCorners(); return minCorner; } }
        public Vector3D MaxCorner { get { if (cornersNeedUpdate) UpdateCorners(); return maxCorner; } }

        /// <summary>
        /// Returns the vertex farthest along the normal. Per axis it takes the max coordinate when
        /// the normal component is zero or positive, and the min otherwise. With the cube above and
        /// normal (1, -1, 0) the result is (12, 18, 7), since the zero Z component selects max.
        /// </summary>
        public Vector3D GetVertexPositive(Vector3D normal)
        {
            if (cornersNeedUpdate) UpdateCorners();

            Vector3D res = minCorner;

            if (normal.X >= 0)
                res.X = maxCorner.X;
            if (normal.Y >= 0)
                res.Y = maxCorner.Y;
            if (normal.Z >= 0)
                res.Z = maxCorner.Z;
            return res;
        }

        /// <summary>
        /// Mirror of GetVertexPositive: it starts from the max corner and swaps in the min
        /// coordinate on each axis where the normal component is zero or positive. This gives the
        /// vertex farthest against the normal. For normal (1, -1, 0) and the same cube it returns
        /// (8, 22, 3).
        /// </summary>
        public Vector3D GetVertexNegative(Vector3D normal)
        {
            if (cornersNeedUpdate) UpdateCorners();

            Vector3D res = maxCorner;

            if (normal.X >= 0)
                res.X = minCorner.X;
            if (normal.Y >= 0)
                res.Y = minCorner.Y;
            if (normal.Z >= 0)
                res.Z = minCorner.Z;
            return res;
        }

        public Vector3D[] Vertexes
        {
            get
            {
                if (cornersNeedUpdate) UpdateCorners();
                // Returns the internal array itself rather than a copy. Its contents change when
                // the cube is next moved and read again, and writes by a caller alter the cached
                // vertexes until the next rebuild.
                return vertexes;
            }
        }

        /// <summary>
        /// Updates the corners of the box if the center or size has changed
        /// </summary>
        private void UpdateCorners()
        {
            // Rebuilds every cached value from position and size in one pass. All cached reads in
            // this class go through it while the flag is set.
            float x = position.X, y = position.Y, z = position.Z;

            upperLeftCorner.X = x - size;
            upperLeftCorner.Y = y - size;

            upperRightCorner.X = x + size;
            upperRightCorner.Y = y - size;

            lowerLeftCorner.X = x - size;
            lowerLeftCorner.Y = y + size;

            lowerRightCorner.X = x + size;
            lowerRightCorner.Y = y + size;


            // Min and max are built directly from the center rather than from the 2D corners, so
            // they do not depend on the corner assignments above.
            minCorner = new Vector3D(x - size, y - size, z - size);
            maxCorner = new Vector3D(x + size, y + size, z + size);



            // Indexes 0 to 3 are the near face at z - size and 4 to 7 the far face at z + size.
            // Each face walks upper-left, upper-right, lower-right, lower-left, so index i and i +
            // 4 are joined by an edge.
            vertexes[0] = upperLeftCorner.ToVector3D(position.Z - size);
            vertexes[1] = upperRightCorner.ToVector3D(position.Z - size);
            vertexes[2] = lowerRightCorner.ToVector3D(position.Z - size);
            vertexes[3] = lowerLeftCorner.ToVector3D(position.Z - size);
            vertexes[4] = upperLeftCorner.ToVector3D(position.Z + size);
            vertexes[5] = upperRightCorner.ToVector3D(position.Z + size);
            vertexes[6] = lowerRightCorner.ToVector3D(position.Z + size);
            vertexes[7] = lowerLeftCorner.ToVector3D(position.Z + size);

            // Cleared last, once every cached field has been rewritten.
            this.cornersNeedUpdate = false;
        }

        public bool CollidesWith(AABCube3D cube)
        {
            return Collision.CollidesWith(this, cube);
        }

        /// <summary>
        /// For this pair Collision takes the oriented rectangle as its first argument, so the
        /// operands are passed swapped.
        /// </summary>
        public bool CollidesWith(OBRect2D box)
        {
            return Collision.CollidesWith(box, this);
        }

        public bool CollidesWith(Sphere3D sphere)
        {
            return Collision.CollidesWith(this, sphere);
        }

        public bool CollidesWith(Vector3D point)
        {
            return Collision.CollidesWith(this, point);
        }

        /// <summary>
        /// Passes the shape on untyped and leaves the pairing to Collision.
        /// </summary>
        public bool CollidesWith(IBoundingShape shape)
        {
            return Collision.CollidesWith(this, shape);
        }




        /// <summary>
        /// Renders this cube as a hollow box.
        /// </summary>
        /// <param name="color">the color of this debug render</param>
        public void DebugRender(ColorF color)
        {
            // Draws four outlined quads: the near and far Z faces, then the left (x - size) and
            // right (x + size) side faces. Together their borders cover all twelve cube edges, so
            // the faces at y ± size need no quads of their own.
            if (cornersNeedUpdate) UpdateCorners();
            GraphicsManager.Core.DrawQuadBorder(upperLeftCorner.ToVector3D(position.Z - size),
                                                 upperRightCorner.ToVector3D(position.Z - size),
                                                 lowerRightCorner.ToVector3D(position.Z - size),
                                                 lowerLeftCorner.ToVector3D(position.Z - size),
                                                 color);

            GraphicsManager.Core.DrawQuadBorder(upperLeftCorner.ToVector3D(position.Z + size),
                                                 upperRightCorner.ToVector3D(position.Z + size),
                                                 lowerRightCorner.ToVector3D(position.Z + size),
                                                 lowerLeftCorner.ToVector3D(position.Z + size),
                                                 color);

            GraphicsManager.Core.DrawQuadBorder(upperLeftCorner.ToVector3D(position.Z + size),
                                                 upperLeftCorner.ToVector3D(position.Z - size),
                                                 lowerLeftCorner.ToVector3D(position.Z - size),
                                                 lowerLeftCorner.ToVector3D(position.Z + size),
                                                 color);

            GraphicsManager.Core.DrawQuadBorder(upperRightCorner.ToVector3D(position.Z + size),
                                                 upperRightCorner.ToVector3D(position.Z - size),
                                                 lowerRightCorner.ToVector3D(position.Z - size),
                                                 lowerRightCorner.ToVector3D(position.Z + size),
                                                 color);
        }

        /// <summary>
        /// Draws the same four quads as DebugRender, in the same color.
        /// </summary>
        public void DebugRenderHighlighted(ColorF color)
        {
            if (cornersNeedUpdate) UpdateCorners();
            GraphicsManager.Core.DrawQuadBorder(upperLeftCorner.ToVector3D(position.Z - size),
                                upperRightCorner.ToVector3D(position.Z - size),
                                lowerRightCorner.ToVector3D(position.Z - size),
                                lowerLeftCorner.ToVector3D(position.Z - size),
                                color);

            GraphicsManager.Core.DrawQuadBorder(upperLeftCorner.ToVector3D(position.Z + size),
                                                 upperRightCorner.ToVector3D(position.Z + size),
                                                 lowerRightCorner.ToVector3D(position.Z + size),
                                                 lowerLeftCorner.ToVector3D(position.Z + size),
                                                 color);

            GraphicsManager.Core.DrawQuadBorder(upperLeftCorner.ToVector3D(position.Z + size),
                                                 upperLeftCorner.ToVector3D(position.Z - size),
                                                 lowerLeftCorner.ToVector3D(position.Z - size),
                                                 lowerLeftCorner.ToVector3D(position.Z + size),
                                                 color);

            GraphicsManager.Core.DrawQuadBorder(upperRightCorner.ToVector3D(position.Z + size),
                                                 upperRightCorner.ToVector3D(position.Z - size),
                                                 lowerRightCorner.ToVector3D(position.Z - size),
                                                 lowerRightCorner.ToVector3D(position.Z + size),
                                                 color);
        }

        /// <summary>
        /// Hands the culler this concrete cube type so it runs its cube-specific test.
        /// </summary>
        public Intersection IsInsideFrustum(FrustumCullerRadar culler)
        {
            return culler.IsCubeInFrustum(this);
        }
    }
}
