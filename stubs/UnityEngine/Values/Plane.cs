// Stand-in for the Unity engine (UnityEngine core): Plane.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        // The plane through three points; the normal follows the winding a, b, c (left-handed).
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            m_Normal = Vector3.Cross(b - a, c - a).normalized;
            m_Distance = -Vector3.Dot(m_Normal, a);
        }

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        // Distance from the origin to the plane along the normal, negated: points p on the plane have Dot(normal, p) + distance = 0.
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }
}
