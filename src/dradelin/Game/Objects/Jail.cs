using UnityEngine;
using dradelin.Engine.Objects;
using dradelin.Engine.PCG;

namespace dradelin.Game.Objects
{
    /// <summary>
    /// The jail of a jail room: a caught stealth player is escorted to its waypoint. FloorGameZone
    /// hands it the locks of the room's in-portal door (doorLock, doorLocks).
    /// </summary>
    [AddComponentMenu("xlDev/Objects/Jail")]
    public class Jail : MonoBehaviour
    {
        public Lockable doorLock;
        public Lockable[] doorLocks;

        /// <summary>
        /// The jail volume in world space, set by ComputeJailBounds.
        /// </summary>
        public Bounds bounds;

        /// <summary>
        /// The jail fills the room it stands in: the room's floor rect, from the floor up to the
        /// room height.
        /// </summary>
        public void ComputeJailBounds()
        {
            CellRoom room = GetComponentInParent<CellRoom>();
            Rect surface = room.surfaceRect;
            bounds = new Bounds(new Vector3(surface.center.x, room.m_height * 0.5f, surface.center.y),
                                new Vector3(surface.width, room.m_height, surface.height));
        }

        /// <summary>
        /// Where an escorted player is led: the middle of the jail floor.
        /// </summary>
        public Vector3 GetWaypointPosition()
        {
            return new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
        }
    }
}
