/*
 * Lays out one cell of a level on a 2D Hilbert curve: Create builds a trigger box at the cell's
 * grid axes, and setting HilbertIndex splits it into four quarters on a curve of twice the floor's
 * side. On the main path, UpdateQuarters can pick new in and out quarters that link to prevZone,
 * changing prevZone's out quarter too, so prevZone's index must be set first. Registration methods
 * store rooms, halls, sub spaces and a jail with back-references. SpawnEnemies fills sub space
 * rooms with enemies; trigger callbacks track enemy controllers inside the box and pass the jail
 * to the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using dradelin;
using dradelin.Core;
using dradelin.Core.Geometry;
using dradelin.Engine.PCG;

using dradelin.Game.Actors.PC;
using dradelin.Game.Level;

namespace dradelin.Engine.Level
{
	/// <summary>
	/// ExecuteInEditMode also runs Awake and OnDestroy in the editor, so the NetGrid cache is
	/// filled for zones in edit-mode scenes.
	/// </summary>
	[ExecuteInEditMode()]
	[AddComponentMenu("xlDev/Level/GameZone")]
	public class GameZone : MonoBehaviour
	{
        /* properties */
        public uint HilbertIndex { get { return hilbertIndex; } set { hilbertIndex = value; UpdateQuarters(); } }

        /* constant */
        public const int circleResolution = 20;


        /* members */
        //Bounds
        public Bounds bounds;
        /// <summary>
        /// Ground rectangle built by Create from the same centre and size as bounds.
        /// </summary>
        public Rect surface;

        //previous zone
        public GameZone prevZone;
        //next zone
        public GameZone nextZone;

        //network grid
        public dradelin.Engine.Objects.NetGrid m_netGrid;
        /// <summary>
        /// Set by Create from the parent hierarchy only when a parent is given; when null, quarter
        /// axes are computed on a side of 1, and RegisterJail needs it set whenever a jail is
        /// passed.
        /// </summary>
        public FloorGameZone floorZone;

        //Data
        public dradelin.Game.Objects.Jail jail;
        public dradelin.Engine.Objects.NetNode IDS;
        /// <summary>
        /// halls is the subset of rooms whose room was open at registration; UnregisterRoom removes
        /// a hall entry only if it is still open.
        /// </summary>
        public List<RoomGameZone> halls = new List<RoomGameZone>(16);
        /// <summary>
        /// Order is meaningful: entries before lastRoomPathIndex are rooms already placed in path
        /// order by ReorderRoomAndIncrement.
        /// </summary>
        public List<RoomGameZone> rooms = new List<RoomGameZone>(16);
        public List<dradelin.Engine.Objects.Lockable> doors = new List<dradelin.Engine.Objects.Lockable>(24);
        public List<dradelin.Engine.Objects.Openable> containers = new List<dradelin.Engine.Objects.Openable>(32);
        public List<dradelin.Engine.Objects.NetSubSpace> subSpaces = new List<dradelin.Engine.Objects.NetSubSpace>(8);
        //Room order from head to tail
        public int order = int.MaxValue;

        /// <summary>
        /// Controllers whose capsule colliders on the enemy layer are inside the trigger, added on
        /// enter and removed on exit; virtualEnemyCtrls does the same for the virtual-enemy layer.
        /// No duplicate check is made.
        /// </summary>
        public List<dradelin.Engine.Actors.ActorController> enemyCtrls = new List<dradelin.Engine.Actors.ActorController>();
        public List<dradelin.Engine.Actors.ActorController> virtualEnemyCtrls = new List<dradelin.Engine.Actors.ActorController>();

        /// <summary>
        /// Next slot in rooms for ReorderRoomAndIncrement; UnregisterRoom lowers it when it removes
        /// an entry before it, so it keeps pointing past the same ordered rooms.
        /// </summary>
        protected int lastRoomPathIndex = 0;

        //stores the 4 quarter regions
        public GameQuarter[] quarters;

        /// <summary>
        /// Backing field of HilbertIndex: assigning the property rebuilds and relinks quarters,
        /// assigning the field does not. It starts at uint.MaxValue and Create leaves it there.
        /// </summary>
        [SerializeField]
        protected uint hilbertIndex = uint.MaxValue;

        /// <summary>
        /// Quarters where the path enters and leaves the zone; CreateQuarters sets them to slots 0
        /// and 3 and the Update methods move them between slots.
        /// </summary>
        public GameQuarter inQuarter;
        public GameQuarter outQuarter;

        /// <summary>
        /// Grid coordinates of the zone from Hilbert2dAxes; Create multiplies axes[0] by the cell
        /// size along x and axes[1] along z.
        /// </summary>
        public uint[] hilbertAxes;

        /// <summary>
        /// Selects the gizmo colour and whether UpdateQuarters links this zone's quarters to
        /// prevZone.
        /// </summary>
        public bool isMainPath;
        /* methods */

        public bool Contains(Vector3 point)
        {
            // Tests the whole 3D box, so a point above or below the zone's height counts as
            // outside.
            return bounds.Contains(point);
        }

        /// <summary>
        /// Moves roomZone to the slot at lastRoomPathIndex and advances the cursor, so calling it
        /// for each room in visit order builds the path order at the front of rooms. Example: rooms
        /// [A,B,C,D], cursor 1, roomZone D: removing D gives [A,B,C], inserting at 1 gives
        /// [A,D,B,C], cursor 2. A room already at the cursor only advances it. Returns false
        /// without moving the cursor when rooms is null, empty or lacks roomZone.
        /// </summary>
        public bool ReorderRoomAndIncrement(RoomGameZone roomZone)
        {
            if (rooms == null)
                return false;
            int roomCount = rooms.Count;
            if (roomCount == 0)
                return false;
            int inPathRoomIndex = rooms.FindIndex(cell => cell == roomZone);
            if (inPathRoomIndex < 0)
                return false;
            //Reorder if in path
            if (inPathRoomIndex != lastRoomPathIndex)
            {
                rooms.RemoveAt(inPathRoomIndex);
                // Removal shrinks the list first, so the cursor can equal Count and the room is
                // appended: [A,B] with cursor 1 and roomZone A becomes [B,A].
                if (lastRoomPathIndex >= rooms.Count)
                {
                    rooms.Add(roomZone);
                }
                else
                {
                    rooms.Insert(lastRoomPathIndex, roomZone);
                }
            }

            lastRoomPathIndex++;
            return true;
        }



        /// <summary>
        /// Stores the jail even when it is null, replacing any earlier one; only a live jail gets
        /// its bounds computed and is handed with this zone to floorZone.
        /// </summary>
        public void RegisterJail(dradelin.Game.Objects.Jail _jail)
        {
            jail = _jail;
            if (!jail) return;
            jail.ComputeJailBounds();
            floorZone.RegisterJail(jail, this);
        }

        public void RegisterRoom(RoomGameZone roomZone)
        {
            if (roomZone == null) return;
            // A room already tied to any zone, this one included, is refused with a warning, which
            // keeps it from being listed twice in rooms and halls.
            if (roomZone.zone != null) { UnityEngine.Debug.LogWarning("Room " + roomZone.name + " already register to zone " + this.name); return; }
            rooms.Add(roomZone);
            if (roomZone.room && roomZone.room.isOpen) { halls.Add(roomZone); }
            // Back-reference that UnregisterRoom clears; while set, RegisterRoom refuses the room.
            roomZone.zone = this;
        }

        public void UnregisterRoom(RoomGameZone roomZone)
        {
            int index = rooms.FindIndex(cell => cell == roomZone);
            if (index < 0)
                return;
            rooms.RemoveAt(index);
            // Keeps the cursor on the same rooms: with rooms [A,B,C] and cursor 2, removing A
            // gives [B,C] and cursor 1, still just after B.
            if (index < lastRoomPathIndex)
            {
                --lastRoomPathIndex;
            }
            if (roomZone.room && roomZone.room.isOpen) { halls.Remove(roomZone); }
            roomZone.zone = null;
        }

        /// <summary>
        /// Exchanges the slots of two registered rooms without moving lastRoomPathIndex, so a swap
        /// across the cursor moves a room into or out of the ordered part. Returns false and
        /// changes nothing unless both are found; the same room twice changes nothing and returns
        /// true.
        /// </summary>
        public bool SwapRoomsOrder(RoomGameZone roomZone, RoomGameZone other)
        {
            int index = rooms.FindIndex(cell => cell == roomZone);
            int indexOther = rooms.FindIndex(cell => cell == other);
            if (index < 0 || indexOther < 0) return false;
            rooms[index] = other;
            rooms[indexOther] = roomZone;
            return true;
        }

        public void RegisterSubSpace(dradelin.Engine.Objects.NetSubSpace subspace)
        {
            // A null list or an already listed subspace is ignored, and zone is only set on a new
            // entry.
            if (subSpaces == null || subSpaces.Contains(subspace)) return;
            subSpaces.Add(subspace);
            subspace.zone = this;
        }

        /// <summary>
        /// Spawns a random number of enemies from the tile's first role entry into the out and in
        /// rooms of the registered sub spaces. Each enemy goes to its room's surfaceRect centre,
        /// under the room's key, and is parented to the room's transform. Returns at once when the
        /// prefab or tile is missing or there are no sub spaces.
        /// </summary>
        internal IEnumerator SpawnEnemies(Transform prefabEnemy, GameTileDesc gameTileDesc, RNG rng, float stepDelay = 0.0f)
        {
            if (prefabEnemy == null || gameTileDesc == null) yield break;
            if (subSpaces.Count == 0) yield break;


            // The cast throws InvalidCastException if gameTileDesc is another GameTileDesc type.
            HacktagGameTileDesc htgTileDesc = (HacktagGameTileDesc)gameTileDesc;

            //Private enemies to spawn
            int enemyMinCount = Mathf.Max(0, htgTileDesc.roleTileDesc[0].enemyCount-htgTileDesc.roleTileDesc[0].enemyDeviation);
            // Count range is enemyCount plus or minus enemyDeviation, clamped at 0 below: count 3,
            // deviation 1 gives 2..4; count 1, deviation 2 gives 0..3.
            int enemyMaxCount = htgTileDesc.roleTileDesc[0].enemyCount+htgTileDesc.roleTileDesc[0].enemyDeviation;
            // With zero deviation both ends match and the RNG isn't called; otherwise max+1 is
            // passed as the upper bound.
            int enemyCount = enemyMinCount == enemyMaxCount ? enemyMinCount : rng.RandomRange(enemyMinCount, enemyMaxCount+1);
            int enemyToSpawn = enemyCount;

            // Each pass gives one enemy to every out room, walking sub spaces from last to first,
            // then one to every in room, until the count runs out. Example: 5 enemies and 2 sub
            // spaces with both rooms: pass one places 4, pass two places the fifth in the last sub
            // space's out room.
            while (enemyToSpawn > 0 && subSpaces.Count > 0)
            {
                int enemyToSpawnBefore = enemyToSpawn;
                for (int i = subSpaces.Count-1; i >= 0 && enemyToSpawn > 0; --i)
                {
                    if (subSpaces[i].outRoom == null) continue;

                    CellRoom cell = subSpaces[i].outRoom;

                    Transform spawnedEnemy = InstanceManager.Spawn(prefabEnemy, new Vector2XZ(cell.surfaceRect.center), Quaternion.identity, Vector3.one, cell.key);
                    if (spawnedEnemy)
                        spawnedEnemy.parent = cell.transform;
                    // The count drops even when Spawn returns nothing, so failed spawns are not
                    // retried.
                    --enemyToSpawn;
                }

                for (int i = subSpaces.Count-1; i >= 0 && enemyToSpawn > 0; --i)
                {
                    if (subSpaces[i].inRoom == null) continue;

                    CellRoom cell = subSpaces[i].inRoom;

                    Transform spawnedEnemy = InstanceManager.Spawn(prefabEnemy, new Vector2XZ(cell.surfaceRect.center), Quaternion.identity, Vector3.one, cell.key);

                    if (spawnedEnemy)
                        spawnedEnemy.parent = cell.transform;
                    --enemyToSpawn;
                }

                // A pass that placed nothing means no sub space has either room, so stop instead
                // of looping forever.
                if (enemyToSpawn == enemyToSpawnBefore)
                    yield break;
            }
        }


        /* static methods */


        public static GameZone Create(uint index, uint hilbertIndex, uint hilbertSide, Vector3 cellZoneSize, Vector3 cellZoneCenterOffset, Transform parent = null, bool isMainPath = false)
        {
            // Creates a zone GameObject for cell hilbertIndex at grid axes from Hilbert2dAxes,
            // with a trigger box collider matching its bounds. The zone's own HilbertIndex
            // property is not assigned here, so no quarters are built by this call.
            GameZone gameZone = null;
            BoxCollider boxCollider = null;

            GameObject gameObject = new GameObject("Zone");
            if (gameObject)
            {
                gameZone = gameObject.AddComponent<GameZone>();
            }

            if (gameZone)
            {
                gameZone.transform.parent = parent;
                gameZone.isMainPath = isMainPath;

                gameZone.hilbertAxes = HilbertCurve.Hilbert2dAxes(hilbertIndex, hilbertSide);
                gameZone.hilbertAxes = HilbertCurve.Hilbert2dAxes(hilbertIndex, hilbertSide);
                // Name encodes the sequence index, curve index and axes with three digits each:
                // index 5, curve index 12, axes (4,2) gives Zone005-012X004Y002.
                gameZone.name = string.Format("Zone{0:D3}-{1:D3}X{2:D3}Y{3:D3}", index, hilbertIndex, gameZone.hilbertAxes[0], gameZone.hilbertAxes[1]);
                // Centre is one cell size per axis step, raised half the cell height, plus the
                // offset: size (10,4,10), axes (2,1), offset zero gives (20,2,10), so bounds run
                // from (15,0,5) to (25,4,15).
                Vector3 pos = new Vector3(
                    cellZoneSize.x * (float)gameZone.hilbertAxes[0],
                    cellZoneSize.y * 0.5f,
                    cellZoneSize.z * (float)gameZone.hilbertAxes[1]) + cellZoneCenterOffset;

                Vector3 size = cellZoneSize;
                gameZone.bounds = new Bounds(pos, size);
                // surface takes the minimum corner and size of the same box as bounds.
                gameZone.surface = new Rect(new Vector2XZ(pos - size * 0.5f).xz, new Vector2XZ(size).xz);
                gameZone.transform.position = new Vector2XZ(pos);

                if (parent != null)
                {
                    // GetComponentInParent also checks parent itself, so the floor can be the
                    // direct parent or any ancestor.
                    gameZone.floorZone = parent.GetComponentInParent<FloorGameZone>();
                }

                boxCollider = gameObject.AddComponent<BoxCollider>();
            }

            if (boxCollider)
            {
                boxCollider.isTrigger = true;
                // Subtracting the surface centre, the point the transform was placed at, turns
                // bounds.center into a local offset so the trigger lines up with bounds.
                boxCollider.center = gameZone.bounds.center - new Vector2XZ(gameZone.surface.center).xyz;
                boxCollider.size = gameZone.bounds.size;
            }

            return gameZone;

        }

        /// <summary>
        /// Builds an NPC's patrol route from the waypoints of the room zone it sits under,
        /// followed, when that room is one end of a sub net, by the waypoints of the room at the
        /// other end, and moves the NPC to the first own waypoint. Does nothing when the NPC has no
        /// RoomGameZone above it.
        /// </summary>
        public static void InitWaypoints(dradelin.Engine.Actors.NPC.NPCAI npcAI)
        {
            RoomGameZone roomGameZone = npcAI.GetComponentInParent<RoomGameZone>();
            if (!roomGameZone)
                return;

            // An empty array stands in for missing waypoints on either side so the copies below
            // need no null checks.
            Transform[] otherwayPoints = new Transform[0];
            if (roomGameZone.waypoints == null)
            {
                roomGameZone.waypoints = otherwayPoints;
            }

            if (roomGameZone.subnet)
            {
                CellRoom otherRoom = null;
                // Picks the opposite end: a room matching the sub net's out room takes the in
                // side, one matching its in room takes the out side.
                if (roomGameZone.room == roomGameZone.subnet.outRoom && roomGameZone && roomGameZone.inRoom)
                {
                    otherRoom = roomGameZone.inRoom.room;
                }
                else if (roomGameZone.room == roomGameZone.subnet.inRoom && roomGameZone && roomGameZone.outRoom)
                {
                    otherRoom = roomGameZone.outRoom.room;
                }
                // Only logged: the route then holds just this room's waypoints.
                if(!otherRoom)
                    UnityEngine.Debug.LogError("No other room next to "+roomGameZone.name);

                RoomGameZone otherRoomGameZone = otherRoom ? otherRoom.GetComponent<RoomGameZone>() : null;
                if (otherRoomGameZone && otherRoomGameZone.waypoints != null)
                {
                    otherwayPoints = otherRoomGameZone.waypoints;
                }
            }

            // Own waypoints come first, then the other room's: 3 own and 2 other give a 5-entry
            // route with the other room's at indices 3 and 4.
            npcAI.patrolWayPoints = new Transform[roomGameZone.waypoints.Length + otherwayPoints.Length];
            roomGameZone.waypoints.CopyTo(npcAI.patrolWayPoints, 0);
            otherwayPoints.CopyTo(npcAI.patrolWayPoints, roomGameZone.waypoints.Length);

            // With no own waypoints the NPC isn't moved, even if the other room supplied some.
            if (roomGameZone.waypoints.Length > 0)
            {
                npcAI.transform.position = roomGameZone.waypoints[0].position;
            }

        }


        /// <summary>
        /// Caches the NetGrid on the same GameObject, null if there is none; OnDestroy drops the
        /// reference.
        /// </summary>
        private void Awake()
        {
            m_netGrid = GetComponent<dradelin.Engine.Objects.NetGrid>();
        }

        private void OnDestroy()
        {
            m_netGrid = null;
        }

        /// <summary>
        /// Builds four child quarters once; later calls return at once while four exist, so a
        /// changed hilbertIndex keeps the old quarter indices.
        /// </summary>
        protected void CreateQuarters()
        {
            if (quarters != null && quarters.Length == 4)
                return;


            quarters = new GameQuarter[4];

            // Quarters sit on a curve with double the floor's side, so each zone cell covers a 2x2
            // block of quarter cells; without a floorZone the side is 1.
            uint floorHilbertSide = (uint)(floorZone == null ? 1 : floorZone.hilbertSide * 2);

            // Quarter indices are the zone index times four plus 0..3: zone 3 gets quarters 12 to
            // 15, consecutive on the finer curve.
            uint hIndex = hilbertIndex * 4;

            //create quarters plane regions
            for (uint i = 0; i < 4; ++i)
            {
                GameObject gameObjct = new GameObject("Quarter");
                gameObjct.transform.parent = transform;
                GameQuarter gameQuarter = gameObjct.AddComponent<GameQuarter>();
                gameQuarter.hilbertIndex = hIndex + i;
                gameQuarter.hilbertAxes = HilbertCurve.Hilbert2dAxes(gameQuarter.hilbertIndex, floorHilbertSide);

                Vector2 hBound = new Vector2(bounds.size.x * 0.5f, bounds.size.z * 0.5f);

                // Each quarter is half the zone in both directions and placed by its own axes: a
                // 10 by 10 zone gives 5 by 5 quarters, and axes (3,2) put one at (15,10).
                gameQuarter.surface = new Rect(new Vector2(hBound.x * gameQuarter.hilbertAxes[0], hBound.y * gameQuarter.hilbertAxes[1]), hBound);
                gameQuarter.transform.position = new Vector2XZ(gameQuarter.surface.center);

                quarters[i] = gameQuarter;
            }

            // Slot 0 and slot 3 are the first and last quarters along the curve, the default entry
            // and exit.
            inQuarter = quarters[0];
            outQuarter = quarters[3];

        }

        /// <summary>
        /// Called by the HilbertIndex setter. On the main path, when prevZone isn't the previous
        /// curve cell, it searches for a pair of touching quarters, one in prevZone and one here,
        /// makes them prevZone's out and this zone's in quarter, and renames the quarters to match
        /// their slots.
        /// </summary>
        protected void UpdateQuarters()
        {
            //update quarters plane regions
            CreateQuarters();

            uint floorHilbertSide = (uint)(floorZone == null ? 1 : floorZone.hilbertSide * 2);

            // The index check uses uint arithmetic: for index 0, HilbertIndex - 1 wraps to
            // uint.MaxValue, so prevZone counts as the previous cell only if its own index is
            // still uint.MaxValue.
            if (isMainPath)
            {
                //if previous zone is not adjacent on the curve
                if (prevZone && prevZone.HilbertIndex != HilbertIndex - 1)
                {
                    uint inQuarterIndex = 0;
                    uint outQuarterIndex = 3;

                    bool found = false;
                    // Tries prevZone's quarters from slot 3 down, keeping the first one with a
                    // neighbour among this zone's quarters; prevZone's quarters must already
                    // exist.
                    while (!found)
                    {
                        // Reaching slot 0 ends the loop even without a match, leaving prevZone's
                        // out quarter at slot 0 and the in quarter at slot 0 here.
                        if (outQuarterIndex == 0) { found = true; }

                        uint[] neighbours = HilbertCurve.HilbertGet2dNeighboursIndex(prevZone.quarters[outQuarterIndex].hilbertAxes, floorHilbertSide);
                        for (uint i = 0; i < 4; ++i)
                        {
                            for (uint j = 0; j < 4; j++)
                            {
                                // No break: if several of this zone's quarters neighbour the
                                // tested quarter, the highest slot wins.
                                if (quarters[i].hilbertIndex == neighbours[j])
                                {
                                    inQuarterIndex = i;
                                    found = true;
                                }
                            }
                        }

                        if (!found)
                        {
                            outQuarterIndex--;
                        }
                    }

                    if (found)
                    {

                        prevZone.UpdateOutQuarter(outQuarterIndex);
                        UpdateInQuarter(inQuarterIndex);
                    }

                }
                //make sure this zone inquarter is facing the exterior of the level when first room
                if (prevZone != null && prevZone.prevZone == null)
                {
                    // When prevZone is the head of the chain, its in quarter is moved to the
                    // level's outer edge.
                    prevZone.ForceInQuarterFaceExterior();
                }
            }

            for (int i = 0; i < 4; i++)
            {
                // Names follow the current slot order, e.g. slot 0 holding quarter 12 at axes
                // (4,2) becomes Quarter000-012X004Y002.
                quarters[i].name = string.Format("Quarter{0:D3}-{1:D3}X{2:D3}Y{3:D3}", i, quarters[i].hilbertIndex, quarters[i].hilbertAxes[0], quarters[i].hilbertAxes[1]);
            }

        }

        /// <summary>
        /// Only axis values of 0 count as exterior, so just the low x and low y edges of the floor
        /// grid. Returns when the in quarter already lies there, otherwise moves the in role to the
        /// first of slots 1 to 3 on such an edge.
        /// </summary>
        protected void ForceInQuarterFaceExterior()
        {
            if (inQuarter.hilbertAxes[0] == 0 || inQuarter.hilbertAxes[1] == 0)
                return;

            uint externalIndex = 0;
            // externalIndex 0 doubles as not found; then UpdateInQuarter(0) returns early when
            // slot 0 already holds inQuarter.
            for (uint i = 1; i < 4 && externalIndex == 0; ++i)
            {
                if (quarters[i].hilbertAxes[0] == 0 || quarters[i].hilbertAxes[1] == 0)
                {
                    externalIndex = i;
                }
            }

            UpdateInQuarter(externalIndex);
           
        }

        /// <summary>
        /// Makes quarters[outIndex] the out quarter while keeping a walk from slot 0 that reaches
        /// it. If it shares an axis with the in quarter it swaps into slot 3. Otherwise it can't
        /// follow the in quarter directly, so it goes to slot 2 behind the old out quarter in slot
        /// 1, and the remaining quarter moves to slot 3: [I,A,B,O] with outIndex 2 becomes
        /// [I,O,B,A].
        /// </summary>
        protected void UpdateOutQuarter(uint outIndex)
        {
            if (quarters[outIndex] == outQuarter)
                return;

            GameQuarter prevOutQuarter = outQuarter;
            outQuarter = quarters[outIndex];

            //check if adjacent else corner case
            if ((outQuarter.hilbertAxes[0] == inQuarter.hilbertAxes[0] || outQuarter.hilbertAxes[1] == inQuarter.hilbertAxes[1]))
            {
                quarters[3] = outQuarter;
                quarters[outIndex] = prevOutQuarter;
            }
            else
            {

                if (outIndex != 1)
                {
                    quarters[3] = quarters[1];
                }
                else
                {
                    quarters[3] = quarters[2];
                }

                quarters[1] = prevOutQuarter;
                quarters[2] = outQuarter;
            }

        }

        /// <summary>
        /// Makes quarters[inIndex] the in quarter and puts it in slot 0. Sharing an axis with the
        /// out quarter, it simply swaps with the old in quarter. Otherwise the old in quarter goes
        /// to slot 1, the out quarter to slot 2 and the remaining quarter to slot 3: [I,A,B,O] with
        /// inIndex 2 becomes [B,I,O,A].
        /// </summary>
        protected void UpdateInQuarter(uint inIndex)
        {
            if (quarters[inIndex] == inQuarter)
                return;
            GameQuarter prevInQuarter = inQuarter;
            inQuarter = quarters[inIndex];

            //check if adjacent else corner case
            if ((inQuarter.hilbertAxes[0] == outQuarter.hilbertAxes[0] || inQuarter.hilbertAxes[1] == outQuarter.hilbertAxes[1]))
            {
                quarters[0] = inQuarter;
                quarters[inIndex] = prevInQuarter;
            }
            else
            {
                // else need to make it adjacent

                quarters[0] = inQuarter;

                if (inIndex != 1)
                {
                    quarters[3] = quarters[1];
                }
                else
                {
                    quarters[3] = quarters[2];
                }

                quarters[1] = prevInQuarter;
                quarters[2] = outQuarter;
            }

        }

        /// <summary>
        /// Draws the zone box in green for the main path or blue otherwise, then the quarter walk 3
        /// units up: a line from prevZone's out quarter, yellow lines through the slots up to the
        /// out quarter, and orange lines through the rest.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            //Draw zone bounds
            Gizmos.color = isMainPath == true ? Color.green * 0.75f : Color.blue * 0.75f;
            Gizmos.matrix = Matrix4x4.identity;

            // Corners sit 0.01 inside the bounds, so outlines of touching zones stay apart instead
            // of overlapping.
            Vector3[] verts = {
                                    new Vector3(bounds.min.x + 0.01f, bounds.min.y + 0.01f, bounds.min.z+ 0.01f),
                                    new Vector3(bounds.max.x - 0.01f, bounds.min.y + 0.01f, bounds.min.z + 0.01f),
                                    new Vector3(bounds.max.x - 0.01f, bounds.min.y + 0.01f, bounds.max.z - 0.01f),
                                    new Vector3(bounds.min.x + 0.01f, bounds.min.y + 0.01f, bounds.max.z - 0.01f)
                                };

            Vector3[] topVerts = {
                                    new Vector3(bounds.min.x + 0.01f, bounds.max.y - 0.01f, bounds.min.z+ 0.01f),
                                    new Vector3(bounds.max.x - 0.01f, bounds.max.y - 0.01f, bounds.min.z + 0.01f),
                                    new Vector3(bounds.max.x - 0.01f, bounds.max.y - 0.01f, bounds.max.z - 0.01f),
                                    new Vector3(bounds.min.x + 0.01f, bounds.max.y - 0.01f, bounds.max.z - 0.01f)
                                };

            for (int i = 0; i < 4; ++i)
            {
                Gizmos.DrawLine(verts[i],
                    verts[(i + 1) % 4]);
                Gizmos.DrawLine(topVerts[i],
                    topVerts[(i + 1) % 4]);
                Gizmos.DrawLine(verts[i],
                    topVerts[i]);
            }


            if (quarters != null && quarters.Length > 0)
            {

                int index = 0;

                GameQuarter prevQuarter = null;
                // index ends one past the first non-null quarter, where the next loops continue.
                for(;index < 4 && prevQuarter == null; ++index){
                    if(quarters[index]==null) continue;
                    prevQuarter = quarters[index];
                }

                if (prevQuarter == null) return;

                Gizmos.color = Color.yellow * 0.75f;
                Vector3 ptStart;
                Vector3 ptEnd = new Vector2XZ(prevQuarter.surface.center) + Vector3.up * 3.0f;

                //make sure previous zone is a room and has enter room outQuarter
                if (prevZone != null && prevZone.outQuarter != null)
                {
                    ptStart = new Vector2XZ(prevZone.outQuarter.surface.center) + Vector3.up * 3.0f;
                    Gizmos.DrawLine(ptStart, ptEnd);
                }

                ptStart = ptEnd;

                for (; index < 4; ++index)
                {
                    if(quarters[index] == null) continue;
                    ptEnd = new Vector2XZ(quarters[index].surface.center) + Vector3.up * 3.0f;
                    Gizmos.DrawLine(ptStart, ptEnd);
                    ptStart = ptEnd;
                    // Compared by hilbertIndex; the yellow part stops here and the remaining slots
                    // are drawn in the next colour.
                    if (quarters[index].hilbertIndex == outQuarter.hilbertIndex)
                    {
                        break;
                    }
                }

                // Half of yellow plus red is orange; the 0.75 factor also lowers alpha.
                Gizmos.color = ((Color.yellow + Color.red) * 0.5f) * 0.75f;
                for (; index < 4; ++index)
                {
                    if (quarters[index] == null)
                        continue;
                    ptEnd = new Vector2XZ(quarters[index].surface.center) + Vector3.up * 3.0f;
                    Gizmos.DrawLine(ptStart, ptEnd);
                    ptStart = ptEnd;
                }

            }
        }

        /// <summary>
        /// Only capsule colliders count, and nothing happens without the Layers singleton. A player
        /// collider with PCStealthAI receives this zone's jail; one without it stops here. An
        /// ActorController on the enemy or virtual-enemy layer is added to the matching list.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject == null) return;
            if ((other as UnityEngine.CapsuleCollider) == null) return;

            if (!Singleton<dradelin.Game.Utility.Layers>.instance) return;

            if (other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.player)
            {
                PCStealthAI pcStealthAI = other.gameObject.GetComponent<PCStealthAI>();
                if (pcStealthAI == null)  { return; }
                // A zone without a jail leaves the player's current jail in place, and leaving the
                // zone never clears it here.
                if (jail != null)
                {
                    pcStealthAI.jail = jail;
                }
            }

            dradelin.Engine.Actors.ActorController actorCtrl = other.GetComponent<dradelin.Engine.Actors.ActorController>();
            if (actorCtrl)
            {
                if (other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.enemy) {
                    enemyCtrls.Add(actorCtrl);
                }
                else if (other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.virtualEnemy){ 
                    virtualEnemyCtrls.Add(actorCtrl);
                }
            }
        }

        /// <summary>
        /// Mirrors OnTriggerEnter for enemies, with the same layer and capsule checks, removing one
        /// list entry per exit.
        /// </summary>
        public void OnTriggerExit(Collider other)
        {
            if (other && Singleton<dradelin.Game.Utility.Layers>.instance)
            {
                if (other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.enemy || other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.virtualEnemy)
                {
                    if (other as UnityEngine.CapsuleCollider != null)
                    {
                        dradelin.Engine.Actors.ActorController actorCtrl = other.GetComponent<dradelin.Engine.Actors.ActorController>();
                        if (actorCtrl)
                        {
                            if (other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.enemy)
                                enemyCtrls.Remove(actorCtrl);
                            else if (other.gameObject.layer == Singleton<dradelin.Game.Utility.Layers>.instance.virtualEnemy)
                                virtualEnemyCtrls.Remove(actorCtrl);
                        }
                    }
                }
            }
        }
    }
}
