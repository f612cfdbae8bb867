using UnityEngine;

namespace dradelin.Engine.Urbanize
{
    /// <summary>
    /// A layout of modules that RoomGenerator.GenerateModules instantiates at the room's centre.
    /// bounds is the layout's footprint around that centre: RoomGameZone.GenerateWaypoints puts
    /// the room's waypoints in its corners.
    /// </summary>
    [AddComponentMenu("evlaVex/Urbanize/ModuleTemplate")]
    public class ModuleTemplate : ModuleAsset
    {
        private Bounds m_authoredBounds;
        private bool m_isGenerated;

        /// <summary>
        /// Measures the placed layout: the box of its renderers, moved into the template's frame.
        /// A layout without renderers keeps the bounds set on the prefab.
        /// </summary>
        public void Generate()
        {
            if (!m_isGenerated)
                m_authoredBounds = bounds;
            m_isGenerated = true;

            bool measured = false;
            Bounds footprint = new Bounds();
            Quaternion toLocal = Quaternion.Inverse(transform.rotation);
            foreach (Renderer rend in GetComponentsInChildren<Renderer>())
            {
                Bounds b = rend.bounds;
                Vector3 size = toLocal * b.size;
                Bounds local = new Bounds(toLocal * (b.center - transform.position),
                                          new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
                if (measured)
                    footprint.Encapsulate(local);
                else
                    footprint = local;
                measured = true;
            }
            if (measured)
                bounds = footprint;
        }

        /// <summary>
        /// Gives back the bounds set on the prefab.
        /// </summary>
        public void Clear()
        {
            if (m_isGenerated)
                bounds = m_authoredBounds;
            m_isGenerated = false;
        }
    }
}
