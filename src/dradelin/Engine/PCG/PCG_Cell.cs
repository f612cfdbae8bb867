/*
 * Builds and maintains a graph of axis-aligned rectangular cells for procedural layout. Cells link
 * to neighbours through paired CellEdge objects, one on each side under opposite directions, and
 * record doors as PortalRoomPair entries that name a portal cell and the room across it.
 * CellDirections maps the four direction values to unit vectors, opposites, perpendicular sides
 * and axes through lookup tables indexed by the direction's integer value. Cells share a
 * dictionary keyed by Cell.Key, and portal and room lookups go through it, so a cell must be
 * registered before other code resolves its key. When a cell is split or replaced, the copy and
 * remove methods move edges and door records to the new cells and rewrite the keys held by portal
 * cells, and CellRoom sizes a Unity object's sector and trigger box from a finished cell.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Scene;

namespace dradelin.Engine.PCG
{
	public static class CellDirections
	{
		public const int Count = 4;

		/// <summary>
		/// Indices 0 to 3 hold the up, right, down and left vectors; the other tables use the same
		/// indexing, so their order must stay in step with this one and with the enum's integer
		/// values.
		/// </summary>
		private static Vector2XZ[] ms_vectorsXZ = new Vector2XZ[] { 
			Vector2XZ.up,
			Vector2XZ.right,
			Vector2XZ.down,
			Vector2XZ.left
		};

		private static CellDirection[] ms_opposites = new CellDirection[] {
			CellDirection.South,
			CellDirection.West,
			CellDirection.North,
			CellDirection.East
		};

		/// <summary>
		/// The perpendicular direction for each index: the entry for the up vector is East, the one
		/// for down is West.
		/// </summary>
		private static CellDirection[] ms_sides = new CellDirection[] {
			CellDirection.East,
			CellDirection.South,
			CellDirection.West,
			CellDirection.North
		};

		/// <summary>
		/// True at indices 1 and 3, the right and left vectors, whose movement is along x.
		/// </summary>
		private static bool[] ms_xAxes = new bool[] {
			false, true, false, true
		};

		public static Vector2 ToVector2(this CellDirection dir)
		{
			return ms_vectorsXZ[(int)dir].xz;
		}

		public static Vector2XZ ToVector2XZ(this CellDirection dir)
		{
			return ms_vectorsXZ[(int)dir];
		}

		public static Vector3 ToVector3(this CellDirection dir)
		{
			return (Vector3)ms_vectorsXZ[(int)dir];
		}

		public static CellDirection ToClosestDirection(this Vector2 dir)
		{
			return ToClosestDirection(new Vector2XZ(dir));
		}

		/// <summary>
		/// Returns the table direction with the largest dot product. Ties keep the lower index
		/// because the comparison is strict: (1,1) scores 1 against both up and right and yields
		/// index 0, and a zero vector also yields index 0.
		/// </summary>
		public static CellDirection ToClosestDirection(Vector2XZ dir)
		{
			float maxDot = Vector2XZ.Dot(dir, ms_vectorsXZ[0]);
			int index = 0;
			for (int i = 1; i < (int)CellDirection.Count; ++i) 
			{
				float dot = Vector2XZ.Dot(dir, ms_vectorsXZ[i]);
				if (dot > maxDot) 
				{
					maxDot = dot;
					index = i;
				}
			}
			return (CellDirection)index;
		}

		public static CellDirection GetOpposite(CellDirection dir)
		{
			return ms_opposites[(int)dir];
		}

		public static CellDirection GetSide(CellDirection dir)
		{
			return ms_sides[(int)dir];
		}

		public static CellDirection Opposite(this CellDirection dir)
		{
			return ms_opposites[(int)dir];
		}

		public static CellDirection Side(this CellDirection dir)
		{
			return ms_sides[(int)dir];
		}

		public static bool IsXAligned(this CellDirection dir)
		{
			return ms_xAxes[(int)dir];
		}

		public static bool IsYAligned(this CellDirection dir)
		{
			return !ms_xAxes[(int)dir];
		}

		/// <summary>
		/// Returns 0, the x component in Vector2 indexing, for the right and left directions, and
		/// 1, the y component, for up and down.
		/// </summary>
		public static int AxisCoord(this CellDirection dir)
		{
			return ms_xAxes[(int)dir] ? 0 : 1;
		}
	}
	
	
	
	/// <summary>
	/// One directed half of a link between two cells; CreateOppositeEdges makes them in pairs, each
	/// edge's twin sitting in the other cell's list under the opposite direction.
	/// </summary>
	public class CellEdge
	{
		public Cell cell;
		public Cell otherCell;
		public CellDirection direction;
		public Vector2 position;

		public CellEdge(Vector2 point)
		{
			position = point;
		}

		/// <summary>
		/// Registers the edge in the owning cell's list for dir; without this call the edge is not
		/// reachable from any cell.
		/// </summary>
		public void Initialize(Cell _cell, Cell _otherCell, CellDirection dir)
		{ 
			cell = _cell;
			otherCell = _otherCell;
			direction = dir;
			cell.AddEdge(dir, this);
		}

		public static bool CreateOppositeEdges(Cell _cell, Cell _otherCell, Vector2XZ dir)
		{
			return CreateOppositeEdges(_cell, _otherCell, CellDirections.ToClosestDirection(dir));
		}
		
		/// <summary>
		/// Both edges take the center of the overlap as position. Nothing checks for an existing
		/// link, so calling this twice for the same two cells adds a second pair. Returns false,
		/// adding nothing, when CanEdgeExist rejects the pair.
		/// </summary>
		public static bool CreateOppositeEdges(Cell _cell, Cell _otherCell, CellDirection dir)
		{
			Vector2 position;
			if(!CanEdgeExist(_cell, _otherCell, dir, out position))
				return false;
			
			CellEdge edge = new CellEdge(position);
			edge.Initialize(_cell, _otherCell, dir);
			CellEdge edgeOpp = new CellEdge(position);
			edgeOpp.Initialize(_otherCell, _cell, CellDirections.GetOpposite(dir));
			return true;
		}

		/// <summary>
		/// Rejects the pair when IsInversed reports true, when the overlap is a single point, or
		/// when the overlap runs along dir rather than across it. Example: cells meeting on a
		/// vertical line overlap in size (0, h), normalized (0, 1); with the right vector the dot
		/// is 0 and the edge is kept, with the up vector it is 1 and rejected. position is written
		/// even when false is returned.
		/// </summary>
		public static bool CanEdgeExist(Cell _cell, Cell _otherCell, CellDirection dir, out Vector2 position)
		{
			Rect sharingSide = _cell.surface.OverlappingRect(_otherCell.surface);
			position = sharingSide.center;
			// Don't add non existing edges
			if (sharingSide.IsInversed() || 
				(Mathf.Approximately(sharingSide.width, 0f) && Mathf.Approximately(sharingSide.height, 0f)) ||
			    Mathf.Approximately(Mathf.Abs(Vector2.Dot(sharingSide.size.normalized, CellDirections.ToVector2(dir))), 1f))
				return false;

			return true;
		}

		/// <summary>
		/// Each side drops only its first edge that references the other cell.
		/// </summary>
		public static void RemoveOppositeEdges(Cell _cell, Cell _otherCell, CellDirection dir)
		{
			_cell.RemoveEdgeFromDir(dir, _otherCell);
			_otherCell.RemoveEdgeFromDir(CellDirections.Opposite(dir), _cell);
		}
		
		/// <summary>
		/// An open neighbour counts as a hallway here; a missing neighbour does not.
		/// </summary>
		public bool IsOtherCellHallway()
		{
			if(otherCell == null)
				return false;
			return otherCell.isOpen;
		}
	}
	
	public class Cell
	{
		public class PortalRoomPair
		{
			public int portalKey;
			public int roomKey;

			public PortalRoomPair(int pKey, int rKey)
			{
				portalKey = pKey;
				roomKey = rKey;
			}
		}

		/// <summary>
		/// Counter shared by all cells; the non-prebuilt constructors take its value as id and
		/// increment it, while the prebuilt one leaves it alone.
		/// </summary>
		public static int uniqueId = 0;

		protected Dictionary<int, Cell> database;
		public Dictionary<int, Cell> CellDatabase
		{
			get { return database; }
		}
		
		// unique within the maze cells
		public int id { get; private set; }

		// hierarchical distance from the root
		public int level = 0;

		// coordinate of the surface
		public Rect surface = new Rect();

		// edges definition
		public List<CellEdge>[] edges = new List<CellEdge>[CellDirections.Count] {
			new List<CellEdge>(), new List<CellEdge>(), new List<CellEdge>(), new List<CellEdge>()
		};

		// Key list of the neighbors
		public List<int> neighbors = new List<int>();

		// room connections
		public List<PortalRoomPair>[] doors = new List<PortalRoomPair>[CellDirections.Count] {
			new List<PortalRoomPair>(), new List<PortalRoomPair>(), new List<PortalRoomPair>(), new List<PortalRoomPair>()
		};

		public string basename = "Cell";
		/// <summary>
		/// Prebuilt cells use the basename as is; others append id as 8 hex digits and level as 4
		/// digits, so basename Cell with id 26 and level 3 gives Cell-0x0000001A-0003.
		/// </summary>
		public string name
		{
			get { return prebuilt ? basename : string.Format(basename + "-0x{0:X8}-{1:D4}", id, level); }
		}

		/// <summary>
		/// For generated cells the key is a hash of name, so it changes whenever basename, id or
		/// level changes; a cell stored in a database under an earlier key is then no longer found
		/// by its current Key.
		/// </summary>
		public int Key
		{ 
			get { return prebuilt ? id : name.GetStableHashCode(); }
		}

		// Instance
		public GameObject instance;
		public Cell parent;

		public List<SimplePortal> portals = new List<SimplePortal>();

		public Vector2 pathFrom = new Vector2();
		public Vector2 pathTo = new Vector2();

		public bool isBlock = false;
		public bool isOpen = false;
		public bool isReachable = false;
		public bool isMainPath = false;
		protected bool prebuilt = false;

		// Constructors
		public Cell(Dictionary<int, Cell> hierarchy, string _basename = "Cell")
		{
			database = hierarchy;
			basename = _basename;
			id = uniqueId++;
		}

		/// <summary>
		/// Starts one level below prev and copies its surface; CreateCell overwrites that surface
		/// afterwards.
		/// </summary>
		public Cell(Dictionary<int, Cell> hierarchy, Cell prev, string _basename = "Cell"): this(hierarchy, _basename)
		{
			level = prev.level + 1;
			surface = prev.surface;
			parent = prev;
		}

		public Cell(Dictionary<int, Cell> hierarchy, Rect surfaceRect, string _basename = "Cell"): this(hierarchy, _basename)
		{
			surface = surfaceRect;
		}

		/// <summary>
		/// Constructor and param used for pre-fab room.
		/// </summary>
		public Cell(Dictionary<int, Cell> hierarchy, int key, string name, Rect surfaceRect, string _basename = "Cell")
		{
			// Prebuilt path: uniqueId is untouched, the given key becomes both id and Key, and
			// name becomes the basename that name returns.
			prebuilt = true;
			database = hierarchy;
			basename = name;
			id = key;
			surface = surfaceRect;
		}

		/// <summary>
		/// Builds a child of parent, applies the flags and surface, then registers it under Key;
		/// Dictionary.Add throws ArgumentException if that key is already present. When
		/// keyContainer is given, the key is also queued there.
		/// </summary>
		public static Cell CreateCell(Dictionary<int, Cell> hierarchy, Cell parent, string basename, bool isBlock, bool isOpen, Rect surfaceRect, Queue<int> keyContainer = null)
		{
			Cell c = new Cell(hierarchy, parent, basename);
			c.isBlock = isBlock;
			c.isOpen = isOpen;
			c.surface = surfaceRect;
			hierarchy.Add(c.Key, c);
			if(!object.ReferenceEquals(keyContainer, null))
				keyContainer.Enqueue(c.Key);
			return c;
		}

		public bool TryFindInDb(int key, out Cell cell) 
		{
			return database.TryGetValue(key, out cell);
		}

		public Cell FindInDb(int key) 
		{
			return database[key];
		}

		/// <summary>
		/// Returns 1 when the surface is wider than tall and 0 otherwise, squares included.
		/// </summary>
		public int GetSplitAxisIndex()
		{
			return surface.width > surface.height ? 1 : 0;
		}

		/// <summary>
		/// The parent is looked up again through the database by its key and must have an instance;
		/// a parent missing from the database throws KeyNotFoundException. With no parent the given
		/// default, possibly null, is returned.
		/// </summary>
		public Transform GetParentTransform(Transform  defaultTransform = null)
		{
			Transform parentTransform = defaultTransform;
			if(parent != null)
			{
				parentTransform = database[parent.Key].instance.transform;
			}
			return parentTransform;
		}

		public PortalRoomPair GetDoorConnectedTo(int otherKey, CellDirection dir)
		{
			return doors[(int)dir].FirstOrDefault(p => p.roomKey == otherKey);
		}

		/// <summary>
		/// A direction's doors are searched only while iterating that direction's edges, so doors
		/// in a direction with no edges are not found, and a direction with several edges repeats
		/// the same search.
		/// </summary>
		public bool HasDoorConnectedTo(int otherKey)
		{
			for(int dir = 0; dir < (int)CellDirection.Count; ++dir)
			{
				foreach(CellEdge e in edges[dir])
				{
					if(HasDoorConnectedTo(otherKey, (CellDirection)dir))
						return true;
				}
			}
			return false;
		}

		public bool HasDoorConnectedTo(int otherKey, CellDirection dir)
		{
			return !object.ReferenceEquals(GetDoorConnectedTo(otherKey, dir), null);
		}

		/// <summary>
		/// For each neighbour in sideDir that touches targetSurface, appends to rects, without
		/// clearing it, the overlap with targetSurface of every door on the neighbour's two
		/// perpendicular sides whose portal also touches targetSurface.
		/// </summary>
		public void FindAdjacentOverlappingPortals(Rect targetSurface, CellDirection sideDir, List<Rect> rects)
		{
			foreach(CellEdge e in edges[(int)sideDir])
			{
				if(e.otherCell.surface.OverlapsOrTouches(targetSurface))
				{
					foreach(var p in e.otherCell.doors[(int)sideDir.Side()])
					{
						if(database[p.portalKey].surface.OverlapsOrTouches(targetSurface))
							rects.Add(database[p.portalKey].surface.OverlappingRect(targetSurface));
					}
					foreach(var p in e.otherCell.doors[(int)sideDir.Side().Opposite()])
					{
						if(database[p.portalKey].surface.OverlapsOrTouches(targetSurface))
							rects.Add(database[p.portalKey].surface.OverlappingRect(targetSurface));
					}
				}
			}
		}

		/// <summary>
		/// Checks the doors these neighbours have on the side facing back toward this cell; only
		/// open portals count, and each portal key must map to a PortalCell or the cast throws
		/// InvalidCastException.
		/// </summary>
		public bool FindPerpendicularOverlappingPortals(Rect targetSurface, CellDirection sideDir)
		{
			foreach(CellEdge e in edges[(int)sideDir])
			{
				if(e.otherCell.surface.OverlapsOrTouches(targetSurface))
				{
					foreach(var p in e.otherCell.doors[(int)sideDir.Opposite()])
					{
						PortalCell targetCell = (PortalCell)database[p.portalKey];
						if(!targetCell.isOpen)
							continue;
						if(targetCell.surface.OverlapsOrTouches(targetSurface))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Null neighbours are skipped, and a direction with no edges returns true.
		/// </summary>
		public bool HasOnlyHallwayNeighbors(CellDirection dir)
		{
			foreach(CellEdge e in edges[(int)dir])
			{
				if(e.otherCell == null)
					continue;
				if(!e.otherCell.isOpen)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false unless the cells meet on a segment at least minDoorBreadth long that lies
		/// across dirToOther; doorSurface then still holds the raw overlap.
		/// </summary>
		public bool ComputeDoorSurface(Cell otherCell, CellDirection dirToOther, bool isOpen, float doorBreadth, float minDoorBreadth, float unitMeter, out Rect doorSurface)
		{
			// Overlap suits with the other cell
			doorSurface = surface.OverlappingRect(otherCell.surface);

			// All surfaces are either equals on one axis, one of them is null sized or one is a line and the other a rectangle, no lower sized cell
			// Detect which side is shared in order to pin the door on the wall
			bool xEqual = Mathf.Approximately(doorSurface.size.x, 0f);
			bool yEqual = Mathf.Approximately(doorSurface.size.y, 0f);
			// xSidewall means the overlap is a horizontal segment (zero height, nonzero width),
			// ySidewall a vertical one; area overlaps and single points set neither and are
			// rejected below.
			bool xSidewall = yEqual && !xEqual;
			bool ySidewall = xEqual && !yEqual;
			
			// Don't add a door on a too small surface, or smaller than the desired breadth
			if(!(xSidewall && doorSurface.size.x >= minDoorBreadth || ySidewall && doorSurface.size.y >= minDoorBreadth))
				return false;
			
			// Taken before resizing; for a horizontal wall it is (1, 0), the axis also used for
			// the half-unit shift at the end.
			Vector2 normDoorSize = doorSurface.size.normalized; 
			
			// If normalized length isn't one, there hasn't been perfect overlap
			if(!Mathf.Approximately(0f, Vector2.Dot(normDoorSize, dirToOther.ToVector2())))
				return false;
			
			// Save center for later
			Vector2 center = doorSurface.center;
			
			// Resize the door surface
			doorSurface.size = new Vector2(
				ySidewall || xSidewall && isOpen ? doorSurface.size.x : doorBreadth,
				xSidewall || ySidewall && isOpen ? doorSurface.size.y : doorBreadth);
			
			// Restore center
			doorSurface.center = center;

			// After the resize an open target keeps the full shared length and any other target
			// gets doorBreadth, centered on the overlap, with zero size across the wall. The flag
			// is true when that length is a whole multiple of twice unitMeter: length 4 with unit
			// 1 leaves remainder 0, length 3 leaves 1.
			bool offsetForOddLength = Mathf.Approximately(doorSurface.size.magnitude % (unitMeter * 2f), 0f);
			Vector3 newCenter = Vector2.Lerp(doorSurface.min, doorSurface.max, 0.5f);
			doorSurface.size = doorSurface.size;
			doorSurface.center = newCenter;

			// The coordinate along the wall goes through Snap(unitMeter) and then moves half a
			// unit up; the coordinate across the wall stays on the wall line.
			if(xSidewall)
				doorSurface.center = new Vector2(doorSurface.center.x.Snap(unitMeter) + unitMeter * 0.5f,
				                                 doorSurface.center.y);
			else
				doorSurface.center = new Vector2(doorSurface.center.x,
				                                 doorSurface.center.y.Snap(unitMeter) + unitMeter * 0.5f);

			// Moves back half a unit along the wall, so when the flag is set the two half-unit
			// shifts cancel and the center ends on the snapped value.
			if(offsetForOddLength)
				doorSurface.center -= normDoorSize * unitMeter * 0.5f;

			return true;
		}

		public PortalRoomPair FindDoorFromDir(int portalKey, CellDirection toDir)
		{
			PortalRoomPair p = null;
			List<PortalRoomPair> list = doors[(int)toDir];
			for(int j = 0; j < list.Count; ++j)
			{
				p = list[j];
				if(p.portalKey == portalKey)
					return p;
			}
			return null;
		}

		/// <summary>
		/// Searches directions in index order and returns the first door whose room is otherCell.
		/// </summary>
		public PortalRoomPair FindDoor(Cell otherCell)
		{
			PortalRoomPair p = null;
			for(int i = 0; i < (int)CellDirection.Count; ++i)
			{
				if((p = FindDoor(otherCell, (CellDirection)i)) != null)
					return p;
			}
			return null;
		}

		public PortalRoomPair FindDoor(Cell otherCell, CellDirection toDir)
		{
			PortalRoomPair p = null;
			List<PortalRoomPair> list = doors[(int)toDir];
			for(int j = 0; j < list.Count; ++j)
			{
				p = list[j];
				if(p.roomKey == otherCell.Key)
					return p;
			}
			return null;
		}

		/// <summary>
		/// Matches the neighbour by reference, not by key.
		/// </summary>
		public CellEdge FindEdge(Cell otherCell, CellDirection toDir)
		{
			List<CellEdge> edgeList = edges[(int)toDir];
			for(int j = 0; j < edgeList.Count; ++j)
			{
				if(object.ReferenceEquals(edgeList[j].otherCell, otherCell))
					return edgeList[j];
			}
			return null;
		}

		/// <summary>
		/// Tries the start direction and its opposite, then the next index and its opposite, so two
		/// passes cover all four. Returns true at the first direction with no open neighbour, an
		/// empty direction included, leaving that direction in alongDirection. On false
		/// alongDirection is still overwritten, ending at the opposite of the next index.
		/// </summary>
		public bool FindEdgeWithoutHallway(ref CellDirection alongDirection)
		{
			bool isHallway = false;
			int dirMax = (int)CellDirection.Count;
			int current = (int)alongDirection;
			for(int i = 0; i < 2; ++i)
			{
				current = current % dirMax;
				isHallway = false;
				alongDirection = (CellDirection)current;
				foreach(CellEdge e in edges[current])
				{
					isHallway = e.IsOtherCellHallway();
					if(isHallway)
						break;
				}
				if(!isHallway)
					return true;
				
				alongDirection = alongDirection.Opposite();
				isHallway = false;
				foreach(CellEdge e in edges[(int)alongDirection])
				{
					isHallway = e.IsOtherCellHallway();
					if(isHallway)
						break;
				}
				if(!isHallway)
					return true;

				++current;
			}
			return false;
		}

		/// <summary>
		/// Adds the key only when the surfaces overlap or touch; repeated calls add repeated keys.
		/// </summary>
		public void AddNeighbor(Cell neighbor)
		{
			if(surface.OverlapsOrTouches(neighbor.surface))
				neighbors.Add(neighbor.Key);
		}

		/// <summary>
		/// Copies, or moves when removeCopied is set, the doors in dir that lead to targetCellKey
		/// onto other, adding the same PortalRoomPair objects rather than copies. Iterates a
		/// snapshot while removeIndex tracks the live list, which shrinks with each removal.
		/// </summary>
		public void CopyDoorsFromDirTo(Cell other, int targetCellKey, CellDirection dir, bool removeCopied = false)
		{
			int id = (int)dir;
			PortalRoomPair[] list = doors[id].ToArray();
			int removeIndex = 0;
			for(int i = 0; i < list.Length; ++i)
			{
				if(list[i].roomKey == targetCellKey)
				{
					PortalCell cell = (PortalCell)database[list[i].portalKey];
					other.doors[id].Add(list[i]);
					// When moving, the portal is rewired: unless its front is the target, it now
					// faces other, looking back along the opposite direction, and whichever of its
					// two neighbour slots does not hold the target key is set to other's key.
					if(removeCopied)
					{
						if(cell.frontCell != targetCellKey)
						{
							cell.frontCell = other.Key;
							cell.frontDir = dir.Opposite();
						}
						if(cell.neighbors[0] == targetCellKey)
							cell.neighbors[1] = other.Key;
						else
							cell.neighbors[0] = other.Key;
						doors[id].RemoveAt(removeIndex);
						continue;
					}
				}
				++removeIndex;
			}
		}

		/// <summary>
		/// Retargets the doors in dir from oldCellKey to newCellKey; the snapshot holds the same
		/// pair objects, so the roomKey change reaches the real list. A portal that already lists
		/// newCellKey keeps its slots and front; otherwise slot 0 is replaced if it held
		/// oldCellKey, else slot 1 is, whatever it held.
		/// </summary>
		public void UpdateDoorsFromDirTo(int oldCellKey, int newCellKey, CellDirection dir)
		{
			int id = (int)dir;
			PortalRoomPair[] list = doors[id].ToArray();
			for(int i = 0; i < list.Length; ++i)
			{
				if(list[i].roomKey == oldCellKey)
				{
					list[i].roomKey = newCellKey;
					var cell = (PortalCell)database[list[i].portalKey];
					if(cell.neighbors[0] == newCellKey || cell.neighbors[1] == newCellKey)
						continue;
					if(cell.neighbors[0] == oldCellKey)
						cell.neighbors[0] = newCellKey;
					else
						cell.neighbors[1] = newCellKey;
					if(cell.frontCell == oldCellKey)
					{
						cell.frontCell = newCellKey;
						cell.frontDir = dir.Opposite();
					}
				}
			}
		}

		public void RemoveDoors()
		{
			for(int i = 0; i < (int)CellDirection.Count; ++i)
			{
				RemoveDoors((CellDirection)i);
			}
		}

		/// <summary>
		/// Each door is also removed from the room across it, under the opposite direction, and its
		/// portal cell is dropped from the database; rooms no longer in the database are skipped.
		/// </summary>
		public void RemoveDoors(CellDirection dir)
		{
			CellDirection opposite = dir.Opposite();
			int id = (int)dir;
			foreach(PortalRoomPair p in doors[id])
			{
				Cell c;
				if(database.TryGetValue(p.roomKey, out c))
				{
					c.RemoveDoorFromDir(p.portalKey, opposite);
				}
				database.Remove(p.portalKey);
			}
			doors[id].Clear();
		}

		public void RemoveDoorFromDir(int portalKey, CellDirection dir)
		{
			int dirId = (int)dir;
			int index = doors[dirId].FindIndex(cell => cell.portalKey == portalKey);
			if(index >= 0)
			{
				doors[dirId].RemoveAt(index);
			}
		}

		/// <summary>
		/// Snapshot with a live removeIndex as in CopyDoorsFromDirTo, so several matching doors can
		/// be removed in one pass.
		/// </summary>
		public void RemoveDoorToCellFromDir(int targetCellKey, CellDirection dir)
		{
			int id = (int)dir;
			PortalRoomPair[] list = doors[id].ToArray();
			int removeIndex = 0;
			for(int i = 0; i < list.Length; ++i)
			{
				if(list[i].roomKey == targetCellKey)
				{
					doors[id].RemoveAt(removeIndex);
				}
				else
					++removeIndex;
			}
		}

		/// <summary>
		/// Hands this cell's links to its split pieces. Neighbours ahead along splitAlongDir go to
		/// topOrRightCell, or middle when that is null; neighbours behind go to bottomOrLeftCell,
		/// which must not be null; side neighbours are offered to every piece, and
		/// CreateOppositeEdges keeps only those sharing a segment. This cell's own links are
		/// removed direction by direction.
		/// </summary>
		public void CopyEdgesToSplitCells(Cell bottomOrLeftCell, Cell middle, Cell topOrRightCell, CellDirection splitAlongDir)
		{
			for(int i = 0; i < CellDirections.Count; ++i)
			{
				CellDirection dirId = (CellDirection)i;
				CellEdge[] list = GetEdges(dirId);
				if(list.Length == 0)
					continue;
				if(dirId == splitAlongDir) // all copied to middle or ( and ) top
				{
					Cell c = topOrRightCell != null ? topOrRightCell : middle;
					if(c != null)
					{
						foreach(var e in list)
						{
							CellEdge.CreateOppositeEdges(c, e.otherCell, dirId);
						}
					}
				}
				else if(dirId == splitAlongDir.Opposite()) // all copied to bottom
				{
					foreach(var e in list)
					{
						CellEdge.CreateOppositeEdges(bottomOrLeftCell, e.otherCell, dirId);
					}
				}
				else // all copied to bottom, middle & top
				{
					foreach(var e in list)
					{
						CellEdge.CreateOppositeEdges(bottomOrLeftCell, e.otherCell, dirId);
						if(topOrRightCell != null)
							CellEdge.CreateOppositeEdges(topOrRightCell, e.otherCell, dirId);
						if(middle != null)
							CellEdge.CreateOppositeEdges(middle, e.otherCell, dirId);
					}
				}
				RemoveEdges(dirId);
			}
			
			// Copy for middle cell it's splitted on both sides
			if(middle != null)
			{
				// The pieces are linked to each other only when middle exists: bottom to middle,
				// then middle to top if present.
				CellEdge.CreateOppositeEdges(bottomOrLeftCell, middle, splitAlongDir);
				if(topOrRightCell != null)
					CellEdge.CreateOppositeEdges(middle, topOrRightCell, splitAlongDir);
			}
		}

		/// <summary>
		/// For each edge in dir, links other to the same neighbour; edges other cannot share stay
		/// with this cell. With copyPortals, doors toward that neighbour go to other and the
		/// neighbour's doors back are retargeted to other's Key. The copy runs first: with
		/// removeCopied it already puts other's key into the portal, so the retarget finds it and
		/// only changes roomKey; without removal the retarget rewrites the portal's slot and front
		/// itself.
		/// </summary>
		public void CopyEdgesFromDirTo(Cell other, CellDirection dir, bool copyPortals = false, bool removeCopied = false)
		{
			int id = (int)dir;
			CellEdge[] list = GetEdges(dir);
			int removeIndex = 0;
			foreach(CellEdge e in list)
			{
				bool graph = CellEdge.CreateOppositeEdges(other, e.otherCell, dir);
				if(graph)
				{
					if(copyPortals)
					{
						CopyDoorsFromDirTo(other, e.otherCell.Key, dir, removeCopied);
						e.otherCell.UpdateDoorsFromDirTo(Key, other.Key, dir.Opposite());
					}
					// The neighbour's back edge and this edge are removed, and removeIndex stays
					// put because the live list shrank.
					if(removeCopied)
					{
						e.otherCell.RemoveEdgeFromDir(dir.Opposite(), this);
						edges[id].RemoveAt(removeIndex);
						continue;
					}
				}
				++removeIndex;
			}
		}

		/// <summary>
		/// Covers dir and both perpendicular directions, but not the opposite of dir.
		/// </summary>
		public void CopyEdgesFromDirAndSidesTo(Cell other, CellDirection dir, bool copyPortals = false, bool removeCopied = false)
		{
			CopyEdgesFromDirTo(other, dir, copyPortals, removeCopied);
			CellDirection dirSide = dir.Side();
			CopyEdgesFromDirTo(other, dirSide, copyPortals, removeCopied);
			CopyEdgesFromDirTo(other, dirSide.Opposite(), copyPortals, removeCopied);
		}

		public void AddEdge(CellDirection dir, CellEdge edge)
		{
			edges[(int)dir].Add(edge);
		}
		
		public CellEdge[] GetEdges(CellDirection dir)
		{
			return edges[(int)dir].ToArray();
		}

		/// <summary>
		/// Returns right after the first removal, because continuing the foreach over a changed
		/// list would throw InvalidOperationException.
		/// </summary>
		public void RemoveEdgeFromDir(CellDirection dir, Cell otherCell)
		{
			List<CellEdge> list = edges[(int)dir];
			int removeIndex = 0;
			foreach(CellEdge e in list) 
			{
				if(object.ReferenceEquals(e.otherCell, otherCell))
				{
					list.RemoveAt(removeIndex);
					return;
				}
				++removeIndex;
			}
		}

		/// <summary>
		/// The loop changes only the neighbours' lists, not this one, so this list can be iterated
		/// directly and cleared afterwards.
		/// </summary>
		public void RemoveEdges(CellDirection dir)
		{
			CellDirection opposite = dir.Opposite();
			foreach(CellEdge e in edges[(int)dir]) 
			{
				e.otherCell.RemoveEdgeFromDir(opposite, this);
			}
			edges[(int)dir].Clear();
		}

		public void RemoveDeprecatedEdges(CellDirection dir, bool removeDoors = false)
		{
			CellDirection opposite = dir.Opposite();
			// A copy is iterated because RemoveEdgeFromDir changes this list. An edge is kept
			// while its stored position lies inside the surface and the two cells still share a
			// segment across dir.
			foreach(CellEdge e in edges[(int)dir].ToArray()) 
			{
				Vector2 pos = e.position;
				if(surface.Contains(pos) && CellEdge.CanEdgeExist(this, e.otherCell, dir, out pos)) // still works exactly aligned
					continue;
				e.otherCell.RemoveEdgeFromDir(opposite, this);
				RemoveEdgeFromDir(dir, e.otherCell);

				throw new System.NotImplementedException("remove doors?");
			}
		}

		public void RemoveDeprecatedEdges(bool removeDoors = false)
		{
			for(int i = 0; i < (int)CellDirection.Count; ++i)
			{
				RemoveDeprecatedEdges((CellDirection)i, removeDoors);
			}
		}

		public void RemoveAllEdges()
		{
			for(int i = 0; i < (int)CellDirection.Count; ++i)
			{
				CellDirection opposite = CellDirections.Opposite((CellDirection)i);
				foreach(CellEdge e in edges[i]) 
				{
					e.otherCell.RemoveEdgeFromDir(opposite, this);
				}
				edges[i].Clear();
			}
		}

		/// <summary>
		/// Returns a rect unbounded both ways along the axis of direction and bounded by the
		/// surface on the other axis; the sign of the direction doesn't matter. Index 1, the right
		/// vector, with surface x 2..5 and y 3..7 gives unbounded x and y 3..7.
		/// </summary>
		public Rect GetMaxExpandedRect(CellDirection direction)
		{
			int dir = (int)direction;
			int axisExpanded = (1 + dir) % 2;
			int axisOpposite = 1 - axisExpanded;
			Vector2 min = new Vector2 { 
				[axisExpanded] = float.MinValue,
				[axisOpposite] = surface.min[axisOpposite]
			};
			Vector2 max = new Vector2 { 
				[axisExpanded] = float.MaxValue,
				[axisOpposite] = surface.max[axisOpposite]
			};
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}

		/// <summary>
		/// Along the axis of direction the rect is open on one side and clipped against other on
		/// the other: indices 0 and 1 leave the low side open and end at the smaller of rect.max
		/// and other.min; indices 2 and 3 start at the larger of rect.min and other.max and leave
		/// the high side open. With index 1, rect x 0..10 and other x 6..8 give x from
		/// float.MinValue to 6; index 3 gives 8 to float.MaxValue.
		/// </summary>
		public static Rect GetContractedRect(Rect rect, Rect other, CellDirection direction)
		{
			int dir = (int)direction;

			bool expandNeg = false;
			bool expandPos = false;

			if(dir < 2)
			{
				expandNeg = true;
			}
			else
			{
				expandPos = true;
			}
			
			int axisExpanded = (1 + dir) % 2;
			int axisOpposite = 1 - axisExpanded;
			Vector2 min = new Vector2 { 
				[axisExpanded] = expandNeg ? float.MinValue : Mathf.Max(rect.min[axisExpanded], other.max[axisExpanded]),
				[axisOpposite] = rect.min[axisOpposite]
			};
			Vector2 max = new Vector2 { 
				[axisExpanded] = expandPos ? float.MaxValue : Mathf.Min(rect.max[axisExpanded], other.min[axisExpanded]),
				[axisOpposite] = rect.max[axisOpposite]
			};
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
	}

	/// <summary>
	/// A cell designed to be as an entry point in another rect
	/// </summary>
	public class PortalCell : Cell
	{
		// this portal is adjacent to another cell that is produced
		public bool hasDoor = false;
		/// <summary>
		/// Count marks the front direction as unset; IsValid requires it to be replaced.
		/// </summary>
		public CellDirection frontDir = CellDirection.Count;
		/// <summary>
		/// Starts equal to the portal's own Key, which IsValid treats as unset; the base
		/// constructor has already set id and level when Key is read here.
		/// </summary>
		public int frontCell;
		
		public Transform prefabDoor;
		
		public PortalCell(Dictionary<int, Cell> hierarchy, string _basename = "Cell") : base(hierarchy, _basename) 
		{
			frontCell = Key;
		}
		public PortalCell(Dictionary<int, Cell> hierarchy, Cell prev, string _basename = "Cell") : base(hierarchy, prev, _basename) 
		{
			frontCell = Key;
		}
		public PortalCell(Dictionary<int, Cell> hierarchy, Rect surfaceRect, string _basename = "Cell") : base(hierarchy, surfaceRect, _basename) 
		{
			frontCell = Key;
		}
		
		public bool IsValid()
		{
			return frontCell != Key && frontDir != CellDirection.Count;
		}
	}
	
	public class CellRoom : MonoBehaviour
	{
		public int key;
		public bool isOpen;
		
		public float unitMeter = 1f;
		public float m_height = 3f;
		
		public Rect surfaceRect;
		
		public bool isOut = false;
		
		public bool hasInPortal = false;
		public int portalInKey;
		
		public bool hasOutPortal = false;
		public int portalOutKey;
		
		public bool hasSecondaryPortal = false;
		public int portalSecondaryKey;

		/// <summary>
		/// A unit mismatch is only logged, and this component keeps its own unitMeter. Height is
		/// raised to the constraint's minimum but never lowered, and the object is placed at the
		/// surface center on the XZ plane at height 0.
		/// </summary>
		public void UpdateSettings(Cell room, Engine.Urbanize.RoomGenerator.RoomConstraints constraints, bool updateSector = false)
		{
			if(constraints.unitMeter != unitMeter)
			{
				Debug.LogWarning("not same unit length between RoomGenerator & FloorGenerator");
			}
			key = room.Key;
			isOpen = room.isOpen;
			m_height = Mathf.Max(m_height, constraints.minRoomHeight);
			surfaceRect = room.surface;
			
			transform.position = new Vector3(room.surface.center.x, 0f, room.surface.center.y);
			
			// Only post generation
			if(updateSector)
			{
				// Requires SimpleSector and BoxCollider to be attached already, since nothing adds
				// them here; the BoxCollider used is the first one found, trigger or not.
				Bounds bounds = ComputeBounds();
				SimpleSector sector = this.GetComponent<SimpleSector>();
				sector.box = bounds;
				BoxCollider box = this.GetComponent<BoxCollider>();
				box.center = bounds.center;
				box.size = bounds.size;
			}
		}

		/// <summary>
		/// Rotates the room size into local space and takes absolute values, so a 90 degree
		/// rotation about Y turns a 4 by 6 surface with height 3 into size (6, 3, 4). The box is
		/// centered on the local origin, raised by half the height.
		/// </summary>
		public Bounds ComputeBounds()
		{
			Vector3 max = Quaternion.Inverse(transform.rotation) * new Vector3(surfaceRect.size.x, m_height, surfaceRect.size.y);
			return new Bounds(new Vector3(0f, m_height * 0.5f, 0f), new Vector3(Mathf.Abs(max.x), Mathf.Abs(max.y), Mathf.Abs(max.z)));
		}

		/// <summary>
		/// Reuses an existing sector or adds one, then registers each direct child carrying
		/// SimpleSectorMember with it before setting the box.
		/// </summary>
		public SimpleSector AddSector(Bounds bounds)
		{
			SimpleSector sector = GetComponent<SimpleSector>();
			if(sector == null)
				sector = gameObject.AddComponent<SimpleSector>();
			if(sector == null)
				return null;
			foreach(Transform t in transform)
			{
				SimpleSectorMember member;
				if((member=t.GetComponent<SimpleSectorMember>()) != null)
				{
					member.AddToSector(sector, true);
				}
			}
			sector.box = bounds;
			return sector;
		}

		public BoxCollider AddTriggerBox(Bounds bounds) 
		{
			// When several trigger colliders exist the last one is reused; non-trigger colliders
			// are left as they are, and a new collider is added and made a trigger when no trigger
			// is found.
			BoxCollider[] boxes = GetComponents<BoxCollider>();
			BoxCollider box = null;
			for (int i = 0; i < boxes.Length; ++i)
			{
				if(boxes[i].isTrigger)
					box = boxes[i];
			}
			if(box == null)
				box = gameObject.AddComponent<BoxCollider>();
			if(box == null)
				return null;
			
			box.isTrigger = true;
			box.center = bounds.center;
			box.size = bounds.size;
			return box;
		}
	}
}
