/*
 * Groups CellRoom objects into one subnet and keeps a flat XZ rectangle that encloses them. That
 * rectangle can also be rebuilt from the child renderers and colliders. Adding rooms grows the
 * rectangle from each room's surfaceRect, starting from an inverted rect so that the first room
 * sets it outright. The single-room Add also points the room's RoomGameZone back at this subnet.
 * CreateNetSubGrid reuses or attaches a NetSubGrid on the same GameObject, registers it with the
 * given parent grid and links it back here.
 */
using UnityEngine;
using System;
using dradelin.Engine.Level;
using dradelin.Game.Level;
using dradelin.Engine.PCG;
using System.Collections.Generic;
using dradelin.Core;
using System.Linq;

namespace dradelin.Engine.Objects
{
    public class NetSubSpace : MonoBehaviour {

        public CellRoom inRoom, outRoom, spareRoom, jailRoom, idsRoom;

        List<CellRoom> rooms = new List<CellRoom>();
        public List<CellRoom> Rooms { get { return rooms;} }

        public GameZone zone;
        /// <summary>
        /// Starts inverted, with min at float.MaxValue and max at float.MinValue, so the first
        /// Min/Max merge replaces it entirely; until a room is added or bounds are computed it has
        /// negative size.
        /// </summary>
        public Rect bounds = Rect.MinMaxRect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);

        [ContextMenu("ComputeBounds")]
        public void ComputeBounds()
        {
            Bounds tBounds = new Bounds();
            // Inverted so that the first Encapsulate takes the first child's bounds rather than
            // growing from the origin; with no renderers and no solid colliders it stays inverted.
            tBounds.SetMinMax(Vector3.one * float.MaxValue, Vector3.one * float.MinValue);

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach(Renderer r in renderers)
                tBounds.Encapsulate(r.bounds);

            Collider[] colliders = GetComponentsInChildren<Collider>();
            foreach(Collider c in colliders)
            {
                if(c.isTrigger)  //workaround to limit outsized level geometry.
                    continue;

                tBounds.Encapsulate(c.bounds);
            }

            // The 3D extents become Vector2XZ values, and their xz pair is used as the rect's x
            // and y.
            Vector2XZ min = tBounds.min;
            Vector2XZ max = tBounds.max;

            bounds = Rect.MinMaxRect(min.xz.x, min.xz.y, max.xz.x, max.xz.y);
        }

        public void Add(CellRoom newCellRoom)
        {
            // Null or destroyed rooms and rooms already listed are ignored, so a repeated Add
            // neither duplicates an entry nor reassigns the zone.
            if(!newCellRoom || rooms.Contains(newCellRoom))
                return;
            rooms.Add(newCellRoom);

            RoomGameZone rgz = newCellRoom.GetComponent<RoomGameZone>();
            if(rgz)
                rgz.subnet = this;
            
            // Example: bounds (0,0)-(10,10) merged with a surfaceRect of (8,-2)-(14,5) gives
            // (0,-2)-(14,10).
            bounds = Rect.MinMaxRect(Mathf.Min(bounds.xMin, newCellRoom.surfaceRect.xMin), Mathf.Min(bounds.yMin, newCellRoom.surfaceRect.yMin),
                                     Mathf.Max(bounds.xMax, newCellRoom.surfaceRect.xMax), Mathf.Max(bounds.yMax, newCellRoom.surfaceRect.yMax));   
        }

        public void Add(CellRoom[] newRooms)
        {
            for(int i = 0; i < newRooms.Length; i++)
            {
                CellRoom room = newRooms[i];
                // Only duplicates are skipped here; rooms are appended and merged into bounds
                // without touching any RoomGameZone.
                if(rooms.Contains(room))
                    continue;
                rooms.Add(room);
            
                bounds = Rect.MinMaxRect(Mathf.Min(bounds.xMin, room.surfaceRect.xMin), Mathf.Min(bounds.yMin, room.surfaceRect.yMin),
                                         Mathf.Max(bounds.xMax, room.surfaceRect.xMax), Mathf.Max(bounds.yMax, room.surfaceRect.yMax));   
            }
        }

        public NetSubGrid CreateNetSubGrid(INetGrid parentNetGrid)
        {   
            if(parentNetGrid == null)
            {
                Debug.LogWarning("Cant create a NetSubGrid without a parent NetGrid");
                return null;
            }

            NetSubGrid netSubGrid = GetComponent<NetSubGrid>();
            // Reusing and clearing an existing component keeps a single NetSubGrid per GameObject
            // when this is called again.
            if(netSubGrid == null)
                netSubGrid = gameObject.AddComponent<NetSubGrid>();
            else
                netSubGrid.Clear();

            //Register NetSubGrid to parent Network.
            parentNetGrid.Register(netSubGrid);

            netSubGrid.subnet = this;
            
            return netSubGrid;
        }


    }
}
