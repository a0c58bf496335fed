using System;
using AdvanceMath;

namespace TE
{
    // culling class

    public class FrustumCullerRadar
    {
        public FrustumCullerRadar()
        {
            Vector3D default3DVector;
            default3DVector = new Vector3D();

            for (int k = 0; k < 6; k++)
                planes[k] = new Plane(default3DVector, default3DVector, default3DVector);
        }

        internal void Update()
        {
        }

        public void SetCamInternals(float radianFov, float xyratio, float nearDistance, float farDistance)
        {
            // store the information
            float tempTang = (float)System.Math.Tan(radianFov * .5);

            if (xyratio != ratio ||
                nearDistance != nearD ||
                farDistance != farD ||
                tempTang != tang)
            {
                lastChangedFrame = GameStateController.CurrentFrame;
            }
            ratio = xyratio;
            nearD = nearDistance;
            farD = farDistance;
            tang = tempTang;

            sphereFactorX = (float)(1d / System.Math.Cos((double)(radianFov * 0.5f)));
            float angleY = radianFov * 0.5f / xyratio; // xyratio = w/h
            sphereFactorY = (float)(1d / System.Math.Cos((double)angleY));
            
            // compute width and height of the near and far plane sections
            nw = nearD * tang;
            nh = nw / ratio;
            fw = farD * tang;
            fh = fw / ratio;
        }
        

        /// <summary>
        /// Creates a new definition for the frustum. This is also the time where the entire state of the camera
        /// is recalculated.
        /// </summary>
        /// <param name="position">The position of the camera.</param>
        /// <param name="zAngle">The rotation around the z axis (the axis pointing towards the monitor from the center of the screen).</param>
        public void SetCamDef(Vector3D position, float zAngle)
        {
            if (position != cameraPos || frustumSlice.Angle != zAngle)
            {
                lastChangedFrame = GameStateController.CurrentFrame;
            }
            cameraPos = position;

            // compute the Z axis of the camera's local coordinate system
            Z = new Vector3D(0, 0, 1);

            // X axis of the camera's local coord system is simply up.
            Vector3D up = new Vector3D(0, 1, 0);
            up.RotateZ(-zAngle);

            // {X = Z cross up} or {X = up cross Z}
            Vector3D.Cross(ref Z, ref up, out X);

            // because up was not normalized, we have to normalize this now.
            Vector3D.Normalize(ref X);

            // compute the Y axis of the camera's local coordinate system
            // {Y = X cross Z}
            Vector3D.Cross(ref X, ref Z, out Y);


            frustumSlice.Angle = zAngle;
            frustumSlice.XPos = position.X;
            frustumSlice.YPos = position.Y;

            // compute centers of the near and far planes
            Vector3D nearPos = position + Z * nearD;
            Vector3D farPos = position + Z * farD;

            // compute the 4 corners of the frustum on the near plane
            ntl = nearPos + Y * nh - X * nw;
            ntr = nearPos + Y * nh + X * nw;
            nbl = nearPos - Y * nh - X * nw;
            nbr = nearPos - Y * nh + X * nw;

            // compute the 4 corners of the frustum on the far plane
            ftl = farPos + Y * fh - X * fw;
            ftr = farPos + Y * fh + X * fw;
            fbl = farPos - Y * fh - X * fw;
            fbr = farPos - Y * fh + X * fw;

            planes[(int)PlaneId.TOP].RecalculateCoefficientsFromPoints(ntr, ntl, ftl);
            planes[(int)PlaneId.BOTTOM].RecalculateCoefficientsFromPoints(nbl, nbr, fbr);
            planes[(int)PlaneId.LEFT].RecalculateCoefficientsFromPoints(ntl, nbl, fbl);
            planes[(int)PlaneId.RIGHT].RecalculateCoefficientsFromPoints(nbr, ntr, fbr);
            planes[(int)PlaneId.NEARP].RecalculateCoefficientsFromPoints(ntl, ntr, nbr);
            planes[(int)PlaneId.FARP].RecalculateCoefficientsFromPoints(ftr, ftl, fbl);
        }

        
        /// <summary>
        /// Point-containment test.
        /// </summary>
        /// <param name="p">The point to test.</param>
        /// <returns>True when the point is visible. False when it is not visible.</returns>
        public bool IsPointInFrustum(ref Vector3D p)
        {
            float pcz, pcx, aux;

            Vector3D v = p - cameraPos;

            pcz = Vector3D.Dot(v, Z);
            if (pcz > farD || pcz < nearD)
                return false;

            pcx = Vector3D.Dot(v, X);
            aux = pcz * tang;
            if (pcx > aux || pcx < -aux)
                return false;

            float pcy = Vector3D.Dot(v, Y);
            aux /= ratio;
            if (pcy > aux || pcy < -aux)
                return false;

            return true;
        }

        /// <summary>
        /// Sphere-containment test. Determines whether the specified sphere is wholly, partially, or untouched in the
        /// frustum.
        /// </summary>
        /// <param name="sphere">Sphere to test.</param>
        /// <returns>Returns the type of containment: Complete, Partial or False.</returns>
        public Intersection IsSphereInFrustum(Sphere3D sphere)
        {
            float distance;
            float pcz, pcx, pcy, aux;
            Vector3D m_position = sphere.Position;
            m_position -= cameraPos;
            Intersection result = Intersection.Complete; // optimistic assumption

            pcz = Vector3D.Dot(m_position, Z);
            if (pcz > farD + sphere.Radius || pcz < nearD - sphere.Radius)
                return Intersection.False;
            if (pcz > farD - sphere.Radius || pcz < nearD + sphere.Radius)
                result = Intersection.Partial;
            
            pcx = Vector3D.Dot(m_position, X);
            aux = pcz * tang;
            distance = sphereFactorX * sphere.Radius;
            if (pcx > aux + distance || pcx < -aux - distance)
                return Intersection.False;
            if (pcx > aux - distance || pcx < -aux + distance)
                result = Intersection.Partial;

            pcy = Vector3D.Dot(m_position, Y);
            distance = sphereFactorY * sphere.Radius;
            aux /= ratio;
            if (pcy > aux + distance || pcy < -aux - distance)
                return Intersection.False;
            if (pcy > aux - distance || pcy < -aux + distance)
                result = Intersection.Partial;

            return result;
        }

        /// <summary>
        /// Axis Bounding Box (ABB)-containment test. Determines whether any vertex of the cube is contained in the
        /// frustum.
        /// </summary>
        /// <param name="cube">The (AA)BB to test.</param>
        /// <returns>True when the cube is visible. False when it is not visible.</returns>
        public Intersection IsCubeInFrustum(AABCube3D cube)
        {
            
            Intersection ret = Intersection.Complete;
            int outvotes, invotes;
            Vector3D[] vertexes = cube.Vertexes; // copy is cheaper to access

            for (int k = 0; k < 6; k++)
            {
                invotes = 0;
                outvotes = 0;

                for (int i = 0; i < 8 && (outvotes == 0 || invotes == 0); ++i)
                {
                    if (planes[k].DistanceToPointSigned(vertexes[i]) < 0)
                    {
                        invotes++;
                    }
                    else
                    {
                        outvotes++;
                    }

                }
                
                if (outvotes == 0)
                {
                    return Intersection.False;
                }

                if (invotes > 0)
                    ret = Intersection.Partial;
                
            }
            return ret;
        }

        /// <summary>
        /// Rectangle-containment test. Determines if the corners of a rectangle are in the frustum.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <returns>True when the rectangle is visible. False when it is not visible.</returns>
        public Intersection IsRectFInFrustum(OBRect2D rect)
        {
            float far_H;
            float far_W;
            
            Vector3D vectorBetweenThisItemAndCamera = rect.Position - cameraPos;

            // if it is behind the camera, skip it.
            if (vectorBetweenThisItemAndCamera.Z < 0)
                return Intersection.False;

            far_W = vectorBetweenThisItemAndCamera.Z * tang;
            far_H = far_W / ratio;
            frustumSlice.Width = 2 * far_W;
            frustumSlice.Height = 2 * far_H;
            frustumSlice.CenterXOffset = far_W;
            frustumSlice.CenterYOffset = far_H;
            frustumSlice.ZPos = rect.ZPos;


            if (Collision.CollidesWith(frustumSlice, rect))
            {
                return Intersection.Partial;
            }
            else
            {
                return Intersection.False;
            }
        }

        #region Private member variables
        private enum PlaneId
        {
            TOP = 0,
            BOTTOM = 1,
            LEFT = 2,
            RIGHT = 3,
            NEARP = 4,
            FARP = 5
        }

        #region Frustum definition variables
        private Plane[] planes = new Plane[6];

        private Vector3D cameraPos;

        private OBRect2D frustumSlice = new OBRect2D(0, 0, 0, 0, 0, 0, 0, 0);

        #region Camera internals
        private Vector3D X, Y, Z;

        private float nearD, farD, tang;

        private float ratio, sphereFactorY, sphereFactorX, nh, nw, fh, fw;
        #endregion camera internals

        #region Frustum points
        // vectors for near and far plane rectangle corners
        private Vector3D ntl, ntr, nbl, nbr, ftl, ftr, fbl, fbr;
        #endregion Frustum points
        #endregion Frustum definition variables

        public bool IsVisiblityCached;
        private int lastChangedFrame;

        #endregion        
    }//End of class  
}
