/*
 * Builds one room of a generated floor. The static Create picks a room object in order: a copy
 * from a labelled asset library, then a copy of a given default generator, then an empty
 * placeholder. It centres that object on the cell and attaches a CellRoom carrying the cell's key
 * and rectangle. CreateDoorsFromCell reads the cell's doorways into four sorted door arrays,
 * remapped by the object's quarter-turn rotation, and BuildInnerCorners reads those arrays to skip
 * corners a door touches. Generate finds the floor generator and building, then at the end of the
 * frame tiles the ceiling and spawns module templates; Clear removes what generation created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.PCG;
using dradelin.Game.Level;

namespace dradelin.Engine.Urbanize
{
    /// <summary>
    /// Opens/Closes doors and generates walls/floors/ceilings for the room
    /// </summary>
	[AddComponentMenu("evlaVex/Urbanize/RoomGenerator")]
    public class RoomGenerator : MonoBehaviour, IGeneratable 
	{
		/// <summary>
		/// Clear destroys direct children by these exact names, so a group object renamed elsewhere
		/// survives a Clear; BuildInnerCorners also looks up the Walls child by name.
		/// </summary>
		public const string floorGroupName = "Floors";
		public const string wallGroupName = "Walls";
		public const string ceilingGroupName = "Ceilings";
        public const string moduleGroupName = "Modules";
        protected RNG ms_rnd = null;

        [System.Serializable]
        public class DoorHandle {
            public Rect surface;
            public int key;
            public int otherRoomKey;
            public bool isOpen;
            public DoorHandle(int _key, int _otherRoomKey, Rect _surf, bool _open) {
                this.key = _key;
                this.otherRoomKey = _otherRoomKey;
                this.surface = _surf;
                this.isOpen = _open;
            }
        }

        /// <summary>
        /// Size limits that Create passes on to CellRoom.UpdateSettings for the new room.
        /// </summary>
        public class RoomConstraints {
            public float unitMeter = 1f;
            public float minRoomWidth = 1f;
            public float minRoomHeight = 1f;
            public float minRoomArea = 1f;
            public RoomConstraints(float _unitMeter, float _minRoomWidth, float _minRoomHeight, float _minRoomArea) {
                this.unitMeter = _unitMeter;
                this.minRoomWidth = _minRoomWidth;
                this.minRoomHeight = _minRoomHeight;
                this.minRoomArea = _minRoomArea;
            }
        }

        /// <summary>
        /// DoorArray contains information about the doors and how they are used in rooms
        /// </summary>
        [System.Serializable]
        public class DoorArray : System.Collections.IEnumerable {
            public RoomGenerator.DoorHandle[] doors;

            public DoorArray(RoomGenerator.DoorHandle[] _doors) {
                this.doors = _doors;
            }
            /// <summary>
            /// Enumerates the underlying array, so foreach over a DoorArray yields DoorHandle items
            /// and fails if doors is null.
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return this.doors.GetEnumerator();
            }

            public RoomGenerator.DoorHandle this[int i] {
                get { return this.doors[i]; }
                set { this.doors[i] = value; }
            }
            /// <summary>
            /// Lets a DoorHandle[] be assigned straight into a DoorArray slot, as
            /// _CreateDoorsFromCell does with doorL.ToArray().
            /// </summary>
            public static implicit operator DoorArray(RoomGenerator.DoorHandle[] d) { return new DoorArray(d); }
        }

        [FormerlySerializedAs("floor")]
        public Transform prefabFloor;

        [FormerlySerializedAs("wall")]
        public Transform prefabWall;

        [FormerlySerializedAs("doorWall")]
        public Transform prefabDoorWall;

        [FormerlySerializedAs("windowWall")]
        public Transform prefabWindowWall;

        [FormerlySerializedAs("ceiling")]
        public Transform prefabCeiling;

        [FormerlySerializedAs("door")]
        public Transform prefabDoor;

        public Transform childFloor;
        public Transform childWall;
        public Transform childCeiling;
        public Transform childModule;
        public Transform ceilingsGroup;
        /// <summary>
        /// Null until _CreateDoorsFromCell runs; after that it always holds four arrays, possibly
        /// empty, which BuildInnerCorners iterates without null checks.
        /// </summary>
        public DoorArray[] doors; //top, right, bottom, left (for x+,z+,x-,z-)
        /// <summary>
        /// Prefabs to copy; the live copies made by GenerateModules are kept in _templates instead.
        /// </summary>
        public ModuleTemplate[] templates;
        public CellRoom room;

        public bool generateFloor = true;
        public bool generateWall = true;
        public bool generateDoorWall = true;
        public bool generateWindowWall = true;
        public bool generateCeiling = true;
        [FormerlySerializedAs("generateDoor")]
        public bool generateDoors = true;
        public bool generateWindow = true;
        public bool generateModules = true;

        /// <summary>
        /// Grid unit used to turn positions into the integer indices in tile names, and passed on
        /// as the wall tile unit for corners.
        /// </summary>
        public float unitMeter = 1f;
        private Building building;
        private FloorGenerator parentGenerator;

        /// <summary>
        /// Module instances from the last GenerateModules call, kept so Clear can destroy them;
        /// null after Clear.
        /// </summary>
        private ModuleTemplate[] _templates = null;

        [SerializeField]
        protected bool m_isGenerated = false;

        [SerializeField]
        private CellDirection m_frontDir;

        public FloorGenerator ParentGenerator {
            get { return this.parentGenerator; }
        }

        public CellDirection FrontDirection {
            get { return this.m_frontDir; }
            set { this.m_frontDir = value; }
        }

        public bool IsGenerated {
            get { return this.m_isGenerated; }
            protected set { this.m_isGenerated = value; }
        }

        /// <summary>
        /// Does nothing unless a CellRoom is attached and its key matches the cell, so calling it
        /// for another room leaves the door arrays as they were.
        /// </summary>
        public void CreateDoorsFromCell(Cell cell) {

            if (this.room && this.room.key == cell.Key) {
                this._CreateDoorsFromCell(cell);
            }

        }

        private void _CreateDoorsFromCell(Cell cell) {

            // The y Euler angle is read in the range 0 to 360, so quadRot is 0 to 3; for example
            // 180° gives 2.
            Quaternion tmpRot = this.transform.rotation;
            float rot = tmpRot.eulerAngles.y;
            while(rot < 0) rot += 360f;
            int quadRot = Mathf.FloorToInt(rot / 90f);

            dradelin.Game.Level.RoomGameZone roomGameZone = GetComponent<dradelin.Game.Level.RoomGameZone>();

            List<DoorHandle> doorL = new List<DoorHandle>(16);
            // A fresh array of four replaces any earlier doors, so every slot is rewritten even
            // when a side has no doorways.
            doors = new DoorArray[4];
            for (int i = 0; i < 4; i++) {
                // Sides 0 and 2 use 0 (x) and sides 1 and 3 use 1 (y) as the axis the doors are
                // sorted along.
                int alongAxis = i % 2;
                doorL.Clear();
                foreach(FloorGenerator.DoorWay doorWay in cell.doors[i]) {

                    //get neighbors of portal
                    Cell portalCell = null;
                    // Doorways whose portal cell cannot be found are skipped entirely, including
                    // the in/out portal links below.
                    if (!cell.TryFindInDb( doorWay.portalKey, out portalCell))
                        continue;
                    Cell n0 = cell.FindInDb(portalCell.neighbors[0]);
                    Cell n1 = cell.FindInDb(portalCell.neighbors[1]);
                    // The room across the portal is whichever neighbour is not this cell; if
                    // neither neighbour is this cell it stays null and no door is recorded.
                    Cell otherRoom = null;
                    if (n0 == cell)
                        otherRoom = n1;
                    else if (n1 == cell)
                        otherRoom = n0;

                    //In/Out portals for game
                    if (roomGameZone && this.room.hasInPortal && room.portalInKey == portalCell.Key)
                        roomGameZone.inRoom = otherRoom != null && otherRoom.instance ? otherRoom.instance.GetComponent<RoomGameZone>() : null;
                    if (roomGameZone && this.room.hasOutPortal && room.portalOutKey == portalCell.Key)
                        roomGameZone.outRoom = otherRoom != null && otherRoom.instance ? otherRoom.instance.GetComponent<RoomGameZone>() : null;

                    //populate door handles
                    if (portalCell.surface.OverlapsOrTouches(cell.surface) && otherRoom != null)
                        doorL.Add(new DoorHandle(portalCell.Key, otherRoom.Key, portalCell.surface, cell.FindInDb(portalCell.neighbors[0]).isOpen && cell.FindInDb(portalCell.neighbors[1]).isOpen));
                }
                // Ascending order along the side; for example on side 0 doors centred at x 4 and x
                // 1 end up as [x 1, x 4].
                doorL.Sort((x, y) => x.surface.center[alongAxis].CompareTo(y.surface.center[alongAxis]));

                if (quadRot != 0)
                    Debug.Log("room: " + cell.name + ", AXIS was " + System.Enum.GetName(typeof(CellDirection), (CellDirection)i)
                        + " and is now " + System.Enum.GetName(typeof(CellDirection), (CellDirection)((i + quadRot) % 4)) + ", rotation=" + rot);
                // Stores the side turned by the object's rotation: with quadRot 1, doors read from
                // side 3 land in slot (3+1)%4 = 0.
                doors[(i + quadRot) % 4] = doorL.ToArray();
            }
        }

        /// <summary>
        /// Falls through three ways to make the room object and returns null only if all three
        /// fail; on success the object also gets a CellRoom filled from the cell and the
        /// constraints.
        /// </summary>
        public static RoomGenerator Create(Cell room, RoomConstraints constraints, ModuleAssetDb roomLib, RoomGenerator _roomGenerator, FloorGenerator floorGen, params Utility.Label[] labels) {

            Transform floorGenXform = floorGen.transform;
            RoomGenerator newRoomGenerator = null;

            //find a new one from library
            newRoomGenerator = RoomGenerator.CreateFromLibWithRotation(room, roomLib, floorGen.Rng, floorGenXform, labels);

            //Create a room with our default template as a child
            if (newRoomGenerator == null && _roomGenerator != null) {
                // Used only when the library gave nothing and a default generator was supplied.
                newRoomGenerator = RoomGenerator.CreateDefault(room, _roomGenerator, floorGenXform);
            }

            //null assert
            if (newRoomGenerator == null) {
                // Last resort: an empty object with a bare RoomGenerator, so generation still has
                // a place in the hierarchy.
                newRoomGenerator = RoomGenerator.CreatePlaceholder(room, constraints, floorGenXform);
            }

            //Still not we must leave
            if (newRoomGenerator == null) {
                return null;
            }

            //Add CellRoom component to newly created RoomGenerator
            CellRoom newRoom = newRoomGenerator.gameObject.AddComponent<CellRoom>();
            // The CellRoom links the generator to its cell key and rectangle, which
            // CreateDoorsFromCell and ceiling tiling later read.
            if (newRoom) {
                newRoom.key = room.Key;
                newRoom.surfaceRect = room.surface;
                newRoomGenerator.room = newRoom;
                newRoom.UpdateSettings(room, constraints, false);
            }

            return newRoomGenerator;
        }

        /// <summary>
        /// Picks a library asset whose RoomGenerator passes CheckConstraints, copies it, centres it
        /// on the cell and parents it; returns null without a library, with no assets, with a zero
        /// total probability or when no asset qualifies.
        /// </summary>
        protected static RoomGenerator CreateFromLibWithRotation(Cell room, ModuleAssetDb roomLib, RNG rng, Transform defaultParent, params Utility.Label[] labels) {

            if (roomLib == null)
                return null;

            //gather available rooms
            Transform newTemplate = null;
            float rotation = 0;

            int i = 0, j;
            // With no labels given, assets are requested under the "office" label.
            ModuleAsset[] theAssets = roomLib.GetAssets(false, ((labels.Length > 0) ? labels : new Utility.Label[]{ new Utility.Label("office")}));
            int _numAssets = theAssets.Length;
            float _probTotal = theAssets.ProbabilityTotal();

            // The start index uses equal shares of the total rather than each asset's own weight,
            // so every asset is equally likely to be tried first.
            if (_probTotal > 0) {
                float val = rng.RandomRange(Mathf.Epsilon, _probTotal);
                float add = _probTotal / _numAssets;
                float accumValue = _numAssets > 0 ? add : 0;
                // Trace with 4 assets, total 8, val 5: share 2, accum runs 2, 4, 6 and stops when
                // i reaches 3, then --i gives index 2, the share covering (4,6].
                for (i = 0; ++i < _numAssets && accumValue < val; ) {
                    add = _probTotal / _numAssets;
                    accumValue += add;
                }
                --i;
            }

            // Tries assets from the chosen index onward, wrapping round, and keeps the first that
            // has a RoomGenerator and passes its constraints.
            for (j = 0; j < _numAssets && newTemplate == null; ++j) {
                float probdiff = _probTotal / _numAssets;
                Transform templateObject = theAssets[(i + j) % _numAssets].transform;

                RoomGenerator rg = templateObject.GetComponent<RoomGenerator>();
                // probdiff is the same for every asset and only positive when the total is, so a
                // zero total rules out all assets.
                if (probdiff > 0 && rg && rg.CheckConstraints(room.surface.Area(), room.surface.width, room.surface.height)) {
                    newTemplate = templateObject;
                    // Rotation is set to 0 in this path, so library rooms are placed without a
                    // turn.
                    rotation = 0;
                }
            }

            if (newTemplate == null)
                return null;

            GameObject instantiatedTemplate = (GameObject)GameObject.Instantiate(newTemplate.gameObject);
            if (instantiatedTemplate == null)
                return null;

            RoomGenerator roomGenerator = instantiatedTemplate.GetComponent<RoomGenerator>();
            if (roomGenerator == null)
                return null;
            Transform parentTransform = room.GetParentTransform(defaultParent);
            // Prefixes the cell name to the copy's own name.
            roomGenerator.name = room.name + roomGenerator.name;
            // The cell rectangle's x and y become world x and z at height 0.
            roomGenerator.transform.position = new Vector3(room.surface.center.x, 0, room.surface.center.y);
            roomGenerator.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
            roomGenerator.transform.parent = parentTransform;
            return roomGenerator;
        }

        /// <summary>
        /// Copies the given generator as-is, including its flags and templates, and places it at
        /// the cell centre; unlike the library path it keeps the copied rotation and takes the cell
        /// name alone.
        /// </summary>
        protected static RoomGenerator CreateDefault(Cell room, RoomGenerator _roomGenerator, Transform defaultParent) {

            if (_roomGenerator == null)
                return null;

            //Get parent for this object
            Transform parentTransform = room.GetParentTransform(defaultParent);

            GameObject instantiatedTemplate = (GameObject)GameObject.Instantiate(_roomGenerator.gameObject);
            if (instantiatedTemplate == null)
                return null;

            RoomGenerator roomGenerator = instantiatedTemplate.GetComponent<RoomGenerator>();
            if (roomGenerator == null)
                return null;

            roomGenerator.name = room.name;
            roomGenerator.transform.position = new Vector3(room.surface.center.x, 0, room.surface.center.y);
            roomGenerator.transform.parent = parentTransform;

            return roomGenerator;
        }

        /// <summary>
        /// Creates an empty object named after the cell with only a RoomGenerator, at the cell
        /// centre with no rotation; constraints are not read here.
        /// </summary>
        protected static RoomGenerator CreatePlaceholder(Cell room, RoomConstraints constraints, Transform defaultParent) {
            //Get parent for this object
            Transform parentTransform = room.GetParentTransform(defaultParent);
            //Create Empty object
            GameObject gObj = new GameObject(room.name, new System.Type[] { typeof(RoomGenerator) });
            gObj.transform.position = new Vector3(room.surface.center.x, 0f, room.surface.center.y);
            gObj.transform.rotation = Quaternion.identity;
            gObj.transform.parent = parentTransform;
            RoomGenerator newRoomGenerator = gObj.GetComponent<RoomGenerator>();

            return newRoomGenerator;
        }

		void Awake() {
		}
		
		// Update is called once per frame
		void Update () {
			
		}

		#region Clear
		[ContextMenu("Clear")]
		public void Clear() {
            // Light generators under this object are cleared first, although their objects are
            // kept.
            RoomLightGenerator[] generators = GetComponentsInChildren<RoomLightGenerator>();
            foreach (RoomLightGenerator rlg in generators)
                rlg.Clear();

            //clear previous modules
            if (this._templates != null) {
                for (int i = 0, k = this._templates.Length; i < k; ++i) {
                    if (this._templates[i] != null) {
                        this._templates[i].Clear();
                        // Unparenting before destroying detaches each module copy from this
                        // object's hierarchy.
                        this._templates[i].transform.parent = null;
                        DestroyImmediate(this._templates[i].gameObject);
                    }
                }
                this._templates = null;
            }

            //don't destroy room lights
			GameObject[] children = new GameObject[transform.childCount];
			// Children are collected first and destroyed afterwards, so the transform enumeration
			// is not changed while it runs; j counts only matching group children.
			int j = 0;
			foreach(Transform child in transform) {
				if (child.name == floorGroupName
					|| child.name == wallGroupName
					|| child.name == ceilingGroupName
                    || child.name == moduleGroupName)
                    children[j++] = child.gameObject;
			}
            for (int i = 0, k = j; i < k; ++i)
				DestroyImmediate(children[i]);
			children = null;
			
			// Dropping the references and IsGenerated lets a later generation start from an empty
			// room.
			childFloor = null;
			childWall = null;
			childCeiling = null;
            childModule = null;
            IsGenerated = false;
		}
		#endregion //Clear
		
		#region Generate
        /// <summary>
        /// Triggers a task to instantiate the tiles
        /// </summary>
		[ContextMenu("Generate")]
		public void Generate() {
		    //Search components in hierarchy
		    this.parentGenerator = GetComponentInParent<FloorGenerator>();
	        // A FloorGenerator among the parents wins; otherwise the object tagged "Floor" is
	        // used, if any.
	        if (this.parentGenerator == null) {
                GameObject go = GameObject.FindGameObjectWithTag("Floor");
	            if (go != null) {
	                this.parentGenerator = go.GetComponent<FloorGenerator>();
	            }
	        }

            if (this.parentGenerator) {
                this.building = this.parentGenerator.GetComponentInParent<Building>();
            }
			// The Building is looked up above the floor generator first and then above this
			// object, so a room that sits outside any floor can still find one.
			if (this.building == null) {
                //Search in hierarchy since non floor generators are permitted
                this.building = GetComponentInParent<Building>();
            }
            // Without a Building nothing is generated and no coroutine starts.
            if (this.building == null) {
                Debug.LogWarning("No Building component found in hierarchy, cannot use themes");
                return;
            }

            // The work runs in a coroutine so it can wait until the end of the frame.
            StartCoroutine(this.GenerateWithDelay());
		}

        protected IEnumerator GenerateWithDelay()
        {
            // Everything below happens only after the current frame ends.
            yield return new WaitForEndOfFrame();

            #region Ceilings
            // The Ceilings group is made and stored even when ceilings are off or the room is
            // missing, so the group exists in every case.
            var ceiling = new GameObject(RoomGenerator.ceilingGroupName);
            ceiling.transform.parent = this.transform;
            ceiling.transform.localPosition = Vector3.zero;
            ceiling.transform.localRotation = Quaternion.identity;
            this.ceilingsGroup = ceiling.transform;
            if (this.generateCeiling) {
                if (this.room != null) {
                    float roomWidth =  this.room.surfaceRect.width;
                    float roomHeight =  this.room.surfaceRect.height;
                    float roomX =  this.room.surfaceRect.xMin;
                    float roomY =  this.room.surfaceRect.yMin;
                    float startX = roomX;
                    // Steps over the room rectangle in whole units. Each tile is placed half a
                    // unit past its start and clipped to what remains; for a width of 2.5 the x
                    // sizes are 1, 1 and 0.5.
                    while(startX < roomX + roomWidth) {
                        float startY = roomY;
                        while(startY < roomY + roomHeight) {
                            this.InstantiateCeilingTile("GenCeiling_", 
                                new Vector2(startX + .5f, startY + .5f),
                                new Vector2(Mathf.Min(1, roomWidth - (startX - roomX)), 
                                    Mathf.Min(1, roomHeight - (startY - roomY))), 
                                ceiling.transform);
                            startY += 1; 
                        }
                        startX += 1; 
                    }
                } else {
                    Debug.LogWarning("RoomGenerator from " + gameObject.name + " has no valid room");
                }
            }
            #endregion //Ceilings

            #region Generate templates
            // Module templates are spawned after the ceiling in the same coroutine.
            UnityEngine.Transform[] moduleWaypoints = this.GenerateModules();
            #endregion //Generate templates
        }

        #endregion

        #region Modules

        /// <summary>
        /// Copies each template at this object's pose, keeps the copies in _templates for Clear,
        /// groups them under a Modules child and generates each; returns waypoints built from the
        /// first copy's bounds, or null.
        /// </summary>
        private Transform[] GenerateModules() {

            //Instantiate modules
            if (!this.generateModules || this.templates == null || this.templates.Length == 0)
                return null;

            // The Modules group is created only when templates exist, so Clear may find no Modules
            // child.
            GameObject moduleGroup = new GameObject(moduleGroupName);
            this.childModule = moduleGroup.transform;
            moduleGroup.transform.parent = this.transform;
            moduleGroup.transform.localPosition = Vector3.zero;
            moduleGroup.transform.localRotation = Quaternion.identity;

            ModuleTemplate first = null;
            this._templates = new ModuleTemplate[this.templates.Length];

            for (int i = 0; i < this.templates.Length; i++) {
                GameObject src = Object.Instantiate(this.templates[i].gameObject, 
                    this.transform.position, this.transform.rotation) as GameObject;

                var template = this._templates[i] = src.GetComponent<ModuleTemplate>();
                if (first == null)
                    first = template;
                template.transform.parent = this.transform;
                template.transform.parent = moduleGroup.transform;
                // Each copy generates right after it is parented, in template order.
                template.Generate();
            }

            // Waypoints need a room, a RoomGameZone with a zone, and a waypoint prefab on that
            // zone's floor zone; any missing piece gives null.
            if (first && this.room) {
                var roomGameObject = this.GetComponent<RoomGameZone>();
                if (roomGameObject && roomGameObject.zone && roomGameObject.zone.floorZone.waypointPrefab) {
                    return roomGameObject.GenerateWaypoints(first.bounds);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true for any size, so every library asset with a RoomGenerator passes the check
        /// in CreateFromLibWithRotation.
        /// </summary>
        public bool CheckConstraints(float area, float width, float height) {
            return true;
        }
		#endregion //Modules

        #region Corners

        /// <summary>
        /// Puts a corner piece at each of the four room corners that no door touches; without a
        /// room a 5 by 5 square at the origin is used. Needs the door arrays that
        /// _CreateDoorsFromCell fills.
        /// </summary>
        public void BuildInnerCorners(Transform prefabInnerCorner) {
            if (prefabInnerCorner == null)
                return;

            Rect surface = this.room ? this.room.surfaceRect : new Rect(Vector2.zero, Vector2.one * 5);
            // Zero-size rectangles at the corners in CellDirection order, so corner j gets facing
            // direction j below.
            Rect[] corners = {
                Rect.MinMaxRect(surface.xMin, surface.yMin, surface.xMin, surface.yMin),
                Rect.MinMaxRect(surface.xMin, surface.yMax, surface.xMin, surface.yMax),
                Rect.MinMaxRect(surface.xMax, surface.yMax, surface.xMax, surface.yMax),
                Rect.MinMaxRect(surface.xMax, surface.yMin, surface.xMax, surface.yMin)
            };

            for(int i = 0; i < 4; ++i) {
                foreach(DoorHandle door in doors[i]) {
                    for(int j = 0; j < 4; ++j) {
                        if (corners[j].size.x != 0)
                            continue;
                        // Only corners still of zero width are tested; a touched corner becomes an
                        // inverted infinite rectangle whose width is no longer zero, which marks
                        // it removed.
                        if (door.surface.OverlapsOrTouches(corners[j])) {
                            corners[j] = Rect.MinMaxRect(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
                        }
                    }
                }
            }
            // 0 stands in as the pooling parent key when no room is attached.
            int roomKey = this.room ? room.key : 0;

            for(int i = 0; i < 4; ++i) {
                if (corners[i].size.x == 0) {
                    CellDirection dir = (CellDirection)i;
                    // A zero size makes TransformInstanceMesh leave the corner mesh unscaled; the
                    // parent is the Walls child, found by name.
                    InstantiateWallTile("GenOuterCorner", prefabInnerCorner, corners[i].center, Vector2.zero, dir, unitMeter,
                         this.transform.Find(wallGroupName), roomKey, wallGroupName.GetStableHashCode());
                }
            }
        }

        #endregion //Corners

		#region Floors
        /// <summary>
        /// Spawns a horizontal tile at the given height, names it by grid cell and stretches its
        /// mesh to size with UVs measured in units of 4; a null prefab means no tile.
        /// </summary>
        private static void InstantiateHorizontalTile(Transform horizontalTile, string name, Vector2 pos, Vector2 size, float unitLength, Transform parent, float height) {
            if (horizontalTile == null)
                return;
            GameObject goTile = Object.Instantiate<Transform>(horizontalTile).gameObject;

			// The grid indices are the position divided by the unit and truncated: pos (2.5, 1.5)
			// with unit 1 gives the suffix "(002,001)".
			goTile.name = string.Format(name + "({0:D3},{1:D3})", (int)(pos.x / unitLength), (int)(pos.y / unitLength));
			// The world position is set before parenting, and the parent change keeps that world
			// position.
			goTile.transform.position = new Vector3(pos.x, height, pos.y);
			goTile.transform.parent = parent;
			TransformInstanceMesh(goTile, size, Vector2.one * 4f);
		}

		/// <summary>
		/// Floor tiles use the horizontal tile path at height 0.
		/// </summary>
		public static void InstantiateFloorTile(string name, Transform horizontalPrefab, Vector2 pos, Vector2 size, float unitLength, Transform parent) {
            InstantiateHorizontalTile(horizontalPrefab, name, pos, size, unitLength, parent, 0f);
        }

        private void InstantiateCeilingTile(string name, Vector2 pos, Vector2 size, Transform parent) {
            // Ceiling height is the room's height, or 3 when no room is attached.
            float height = this.room ? this.room.m_height : 3f;
            InstantiateHorizontalTile(this.prefabCeiling, name, pos, size, unitMeter, parent, height);
        }
		#endregion //Floors

		#region Walls

        /// <summary>
        /// Spawns a wall through the instance pool, keyed by parent and group, turned to face
        /// toDirection, and stretches it to size; returns null when no prefab is given or the spawn
        /// fails.
        /// </summary>
        public static GameObject InstantiateWallTile(string name, Transform verticalPrefab, Vector2 pos, Vector2 size, CellDirection toDirection, float unitLength, Transform parent, int parentKey, int groupKey) {
            if (verticalPrefab == null)
                return null;
            //Translate pos
            var instPos = new Vector3(pos.x, 0, pos.y);
            // The wall's forward axis points along the direction's vector, with up kept vertical.
            var instRot = Quaternion.LookRotation(CellDirections.ToVector2XZ(toDirection), Vector3.up);
			Transform goTile = InstanceManager.Spawn(verticalPrefab,
                instPos, //Position
                instRot, //Rotation
                verticalPrefab.localScale, //Scale
                parentKey, //parent key for object pooling
                groupKey, //group key for object pooling
                string.Format(name + "({0:D3},{1:D3})", (int)(pos.x / unitLength), (int)(pos.y / unitLength)) //Object name
                );
			if (goTile != null) {
				goTile.parent = parent;
				// Even directions (0 and 2) give iDir 0 and odd ones give 1, which swaps which
				// size component stretches the mesh x and z axes.
				int iDir = (int)toDirection % 2;
				int iOtherDir = 1 - iDir;
				// For direction 0 the mesh x is scaled by size.x and z by size.y, y stays as it
				// is; UVs are measured in units of 3 across and 1 up.
				TransformInstanceMesh(goTile.gameObject, size, new Vector2(3, 1),
					new short[]{(short)iDir, -1, (short)iOtherDir},
					new short[]{(short)iOtherDir, (short)iDir});
            }

            return goTile ? goTile.gameObject : null;
		}
		#endregion //Walls

		#region Tiles
		/// <summary>
		/// Stretches every child mesh of the tile. lutCoords picks, for each of x, y and z, a size
		/// component to scale by, where a negative entry leaves that axis unscaled; lutUvs picks
		/// which size component scales u and v, each then divided by uvUnit.
		/// </summary>
		private static void TransformInstanceMesh(GameObject goTile, Vector2 size, Vector2 uvUnit, short[] lutCoords = null, short[] lutUvs = null) {

            lutCoords = lutCoords ?? new short[]{ 0, -1, 1 };
            lutUvs = lutUvs ?? new short[]{ 0, 1 };

            // Zero sizes count as 1, so a size of (0,0) leaves the meshes untouched.
            if (Mathf.Approximately(size.x, 0))
                size.x = 1;
            if (Mathf.Approximately(size.y, 0))
                size.y = 1;
            if (size.x == size.y && size.x == 1)
                return;
            MeshFilter[] mfs = goTile.GetComponentsInChildren<MeshFilter>();

			foreach (MeshFilter mf in mfs)
			{
				if (mf == null)
					continue;
				MeshCollider mc = mf.GetComponent<MeshCollider>();
                // MeshFilter.mesh gives this filter its own mesh instance, so the prefab's shared
                // mesh is not altered.
                Mesh mesh = mf.mesh;
				Vector3[] vertices = mesh.vertices;
                Color[] colors = mesh.colors;
				Vector2[] uv = mesh.uv;
                int[] triangles = mesh.triangles;
                Matrix4x4 mtx_scale = Matrix4x4.Scale(new Vector3(
					lutCoords[0] < 0 || lutCoords[0] > 2 ? 1 : size[lutCoords[0]],
					lutCoords[1] < 0 || lutCoords[1] > 2 ? 1 : size[lutCoords[1]],
					lutCoords[2] < 0 || lutCoords[2] > 2 ? 1 : size[lutCoords[2]]));

				for (int i = 0; i < mesh.vertexCount; i++) {
					vertices[i] = mtx_scale.MultiplyPoint3x4(vertices[i]);
				}
				for (int i = 0; i < mesh.uv.Length; i++) {
					// For example a floor tile of size (0.5, 1) with uvUnit 4 multiplies u by
					// 0.125 and v by 0.25.
					uv[i] = new Vector2(mesh.uv[i].x * size[lutUvs[0]] / uvUnit.x, mesh.uv[i].y * size[lutUvs[1]] / uvUnit.y);
				}

				mesh.vertices = vertices;
				mesh.triangles = triangles;
                mesh.colors = colors;
				mesh.uv = uv;
				// The size is appended to the mesh name, for example "_0.5x1".
				mesh.name += "_" + size.x + "x" + size.y;
				mesh.RecalculateNormals();
				mesh.RecalculateBounds();
				mesh.Optimize();
				
				// A mesh collider on the same object gets the stretched mesh so collision matches
				// the visible shape.
				if (mc)
					mc.sharedMesh = mesh;
			}
		}
		#endregion //Tiles
    }
}
