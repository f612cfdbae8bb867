/*
 * Marks a room of the generated level as a trigger zone and builds its navigation waypoints. One
 * GenerateWaypoints overload rings the room with four corner waypoints taken from a bounds box.
 * The other places a waypoint for each given portal, or a single waypoint, depending on the room
 * size and the portals. Both overloads instantiate the floor zone's waypoint prefab, parent the
 * copies under this object and store them in waypoints. Capsule colliders with an ActorInteraction
 * that enter or leave the trigger report this zone to that component.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors;
using dradelin.Engine.Level;
using dradelin.Engine.Objects;
using dradelin.Engine.PCG;

namespace dradelin.Game.Level
{
    [AddComponentMenu("xlDev/Level/RoomGameZone")]
    public class RoomGameZone : MonoBehaviour
    {
        public Transform[] waypoints = null;

        public NetSubSpace subnet;
        public CellRoom room;
        public RoomGameZone inRoom, outRoom;
        public GameZone zone;

        public RoomGameZone()
        {
        }

        public Transform[] GenerateWaypoints(Bounds bounds) 
        {
            // Without a zone and a floor zone there is no prefab, so null is returned and
            // waypoints keeps its previous value.
            if (!this.zone || !this.zone.floorZone) { return null; }

            Transform waypointPrefab = this.zone.floorZone.waypointPrefab.transform;

            // determine the 4 corner cell on the surface
            Transform topLeft, topRight, bottomRight, bottomLeft;

            // Each corner is inset half a unit from the bounds edges and offset by the room
            // surface centre. For example, with bounds.min.x at -2 and bounds.max.x at 2, the left
            // pair sits at x -1.5 and the right pair at x 1.5 before the offset.
            topLeft = (Transform)Instantiate(waypointPrefab, 
                new Vector3(bounds.min.x + .5f, 0f, bounds.min.z + .5f) + new Vector2XZ(this.room.surfaceRect.center).xyz, 
                Quaternion.identity);

            topRight = (Transform)Instantiate(waypointPrefab, 
                new Vector3(bounds.min.x + .5f, 0f, bounds.max.z - .5f) + new Vector2XZ(this.room.surfaceRect.center).xyz, 
                Quaternion.identity);

            bottomRight = (Transform)Instantiate(waypointPrefab, 
                new Vector3(bounds.max.x - .5f, 0f, bounds.max.z - 0.5f) + new Vector2XZ(this.room.surfaceRect.center).xyz, 
                Quaternion.identity);

            bottomLeft = (Transform)Instantiate(waypointPrefab, 
                new Vector3(bounds.max.x - .5f, 0f, bounds.min.z + 0.5f) + new Vector2XZ(this.room.surfaceRect.center).xyz, 
                Quaternion.identity);

            // Parenting keeps the waypoints under the room zone, so destroying the zone also
            // destroys them.
            bottomLeft.parent = topRight.parent = topLeft.parent = bottomRight.parent = this.transform;

            waypoints = new Transform[] { topLeft, topRight, bottomRight, bottomLeft };
            return waypoints;
        }

        public Transform[] GenerateWaypoints(
            System.Collections.Generic.Dictionary<int, Cell> cellDatabase,
            bool hasInPortal, int inPortalKey,
            bool hasOutPortal, int outPortalKey) 
        {
            if (!this.zone || !this.zone.floorZone) { return null; }

            Transform waypointPrefab = this.zone.floorZone.waypointPrefab.transform;

            Transform roomWaypoint;
            float minDistance = 5f;
            if (room.surfaceRect.size.x < minDistance ||
                room.surfaceRect.size.y < minDistance ||
                room.surfaceRect.size.x == minDistance && room.surfaceRect.size.y == minDistance ||
                room.surfaceRect.size.x > minDistance && room.surfaceRect.size.y > minDistance)
            {
                // not enough space in room to generate 2 waypoints, so create one instead
                roomWaypoint = (Transform)Instantiate(waypointPrefab, base.transform.position, Quaternion.identity);
                // This single waypoint uses the zone object's own position, not the surface
                // centre.
                roomWaypoint.parent = base.transform;
                waypoints = new Transform[]
                {
                    roomWaypoint
                };
                return waypoints;
            }

            // determine better axis to spaw the 2 waypoints
            bool xBigger = room.surfaceRect.size.x > room.surfaceRect.size.y;
            // Index 0 is the x side of surfaceRect and index 1 the y side; a square room takes 1.
            int biggerAxis = xBigger ? 0 : 1;

            // The array length counts only the portals given, so one portal yields a one-entry
            // array.
            int numWayponts = (hasInPortal ? 1 : 0) + (hasOutPortal ? 1 : 0);
            int n = 0;

            if (numWayponts > 0)
                waypoints = new Transform[numWayponts];

            // we use the axis that has most space and set the waypoint at the opposite side that
            // the portal cell resides
            if (hasInPortal)
            {
                // The key must exist in cellDatabase and map to a PortalCell, otherwise the lookup
                // or the cast throws.
                PortalCell inPortal = (PortalCell)cellDatabase[inPortalKey];
                Vector2XZ pos = new Vector2XZ(this.room.surfaceRect.center);
                // The waypoint keeps the surface centre on the shorter axis and takes the portal's
                // centre on the longer one. For example, a 5 by 10 room centred at (0,0) with the
                // in portal centred at y 4 gets its waypoint at (0,4).
                pos[biggerAxis] = inPortal.surface.center[biggerAxis];

                roomWaypoint = (Transform)Instantiate(waypointPrefab, (Vector3)pos, Quaternion.identity);
                roomWaypoint.parent = base.transform;
                // n advances, so the out-portal waypoint follows the in-portal waypoint in the
                // array.
                waypoints[n++] = roomWaypoint;
            }

            if (hasOutPortal)
            {
                PortalCell outPortal = (PortalCell)cellDatabase[outPortalKey];
                Vector2XZ pos = new Vector2XZ(this.room.surfaceRect.center);
                pos[biggerAxis] = outPortal.surface.center[biggerAxis];

                roomWaypoint = (Transform)Instantiate(waypointPrefab, (Vector3)pos, Quaternion.identity);
                roomWaypoint.parent = base.transform;
                waypoints[n++] = roomWaypoint;
            }

            if (numWayponts == 0) // no portals are assigned, so just create a waypoint in middle of room
            {
                roomWaypoint = (Transform)Instantiate(waypointPrefab, base.transform.position, Quaternion.identity);
                roomWaypoint.parent = base.transform;
                // With no portals, no array was allocated above, so one is created here with a
                // single central entry.
                waypoints = new Transform[] { roomWaypoint};
            }

            return waypoints;
        }

        /// <summary>
        /// Collider IN event.
        /// </summary>
        protected void OnTriggerEnter(Collider other)
        {
            // Colliders other than capsules, including others on the same actor, are ignored, so
            // an actor reports through its capsule only.
            if (!other || !(other is CapsuleCollider)) // filter any collider but capsule
                return;
		
		    ActorInteraction interact = other.GetComponent<ActorInteraction>();
		    if (!interact){ return; }
		
		    // OnTriggerExit sends the matching ExitRoomZone call with this same zone.
		    interact.EnterRoomZone(this);
        }

        /// <summary>
        /// Collider OUT event.
        /// </summary>
        protected void OnTriggerExit(Collider other)
        {
            if(!other || !(other is CapsuleCollider)) // filter any collider but capsule
                return;
		
		    ActorInteraction interact = other.GetComponent<ActorInteraction>();
		
		    if (!interact){ return; }
		
		    interact.ExitRoomZone(this);
        }
    }
}
