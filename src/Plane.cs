using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A plane of the view frustum, given by three points: normal = (p3 - p2) x (p1 - p2),
    /// normalized. The frustum's points are ordered so that the normal faces into the frustum, where
    /// the signed distance is positive.
    /// </summary>
    public class Plane
    {
        Vector3D normal;
        float d;

        public Plane(Vector3D p1, Vector3D p2, Vector3D p3)
        {
            RecalculateCoefficientsFromPoints(p1, p2, p3);
        }

        public Vector3D Normal
        {
            get { return normal; }
        }

        public void RecalculateCoefficientsFromPoints(Vector3D p1, Vector3D p2, Vector3D p3)
        {
            Vector3D aux1 = p1 - p2;
            Vector3D aux2 = p3 - p2;
            Vector3D n;
            Vector3D.Cross(ref aux2, ref aux1, out n);
            float length = n.Magnitude;
            normal = length > 0 ? n * (1f / length) : n;
            d = -Vector3D.Dot(normal, p2);
        }

        public float DistanceToPointSigned(Vector3D point)
        {
            return Vector3D.Dot(normal, point) + d;
        }
    }
}
