/*
 * Lays a square grid of game zones over a floor's surface, orders them along a Hilbert curve and
 * picks a leading run of them as the main path. It then builds gameplay in coroutine stages that
 * run through floorGen.GenCoroutine. CreateGameZones fills zones; CreatePath, CreateGameplay and
 * CreateGameplayInstances then read that list and carve portals, build the net grid, split jails
 * and spawn nodes and enemies. Generate, run on GamePreInit while IsGenerated is false, links the
 * net nodes of rooms across portals and sets enemy waypoints. World positions map to zones through
 * a Hilbert index, which the Register/Unregister methods use for rooms, doors, subspaces and
 * jails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using dradelin.Core;
using dradelin.Core.Geometry;
using dradelin.Game.Level;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Game.Utility;
using dradelin.Engine.Utility;
using dradelin.Engine.PCG;
using dradelin.Engine.Urbanize;
using dradelin.Game.Objects;
using dradelin.Game.Networking;
using dradelin.Game;
using dradelin.Game.Loot;


namespace dradelin.Engine.Level
{
	[AddComponentMenu ("xlDev/Level/FloorGameZone")]
	public class FloorGameZone : MonoBehaviour, IGeneratable
	{
		public bool generateEnemies = true;
		public Rect surfaceRect = new Rect();
		public List<GameZone> zones = new List<GameZone>();

		/// <summary>
		/// Number of cells per side of the Hilbert grid, always a power of two; the grid holds
		/// hilbertSide * hilbertSide zones.
		/// </summary>
		public uint hilbertSide = 1;
		public List<NPCAI> enemies = new List<NPCAI>();

		public bool mustGenerateJail = true;

		/// <summary>
		/// Starts true, and only Clear sets it false; HandleGamePreInit calls Generate only when it
		/// is false.
		/// </summary>
		[SerializeField]
		public bool m_isGenerated = true;
		
		public bool IsGenerated
		{
			get { return m_isGenerated; }
			protected set { m_isGenerated = value; }
		}

		private uint gameZoneCount = 0;
		public uint GameZoneCount
		{
			get { return gameZoneCount; }
			// The side is the next power of two of the truncated square root: 10 zones give sqrt
			// 3.16, then 3, then a side of 4; 2 zones give a side of 1.
			set
			{
				gameZoneCount = value;
				hilbertSide = (uint)(gameZoneCount == 0 ? 1 : Mathf.NextPowerOfTwo((int)Mathf.Sqrt(gameZoneCount)));
			}
		}

		/// <summary>
		/// gameZones is indexed by creation order (zone.order) and hilbertZones by Hilbert index;
		/// CreateGameZones fills both with the same zones.
		/// </summary>
		private GameZone[] gameZones = new GameZone[0];
		private GameZone[] hilbertZones = new GameZone[0];
		public GameZone FirstGameZone
		{
			get
			{
				return (gameZones != null && gameZones.Length > 0) ? gameZones[0] : null;
			}
		}

		public FloorGameTiles floorTilesArray;
		public FloorGameTileDesc floorTiles;

		public GameObject waypointPrefab;
		public GameObject stealthSpawnPrefab;
		public GameObject hackerSpawnPrefab;
		public Transform stealthSpawn;
		public Transform hackerSpawn;

		[SerializeField]
		private FloorGenerator floorGen;
		[SerializeField]
		private FloorNetGrid floorNetGrid;
		public FloorNetGrid FloorNetGrid
		{
			get { return floorNetGrid; }
		}

		public FloorGenerator FloorGen
		{
			get { return floorGen; }
		}

		/// <summary>
		/// Divides world x and z by the first zone's size and truncates, so cells are counted from
		/// the world origin. Example: zones 20 wide, position (45, 0, 10) gives cell (2, 0). With
		/// no zones it returns (0, 0).
		/// </summary>
		private uint[] ConvertTo2dTilePos(Vector3 worldpos)
		{
			if (gameZones == null || gameZones.Length == 0) { return new uint[2]; }
			Vector3 zoneSize = gameZones[0].bounds.size;
			Vector2 bounds_size = new Vector2(zoneSize.x, zoneSize.z);
			Vector2 vec2dpos = new Vector2(worldpos.x / bounds_size.x, worldpos.z / bounds_size.y);
			return new uint[2] { (uint)vec2dpos.x, (uint)vec2dpos.y };
		}


		/// <summary>
		/// Sets InstanceManager.Ready to false while net links and waypoints are built, then sets
		/// it back to true and raises the level-init event.
		/// </summary>
		public void Generate()
		{
			if (InstanceManager.HasInstance()) {
				InstanceManager.instance.Ready = false;
			}
			InitNetGrid ();
			InitWayPoints();
			IsGenerated = true;

			if (InstanceManager.HasInstance()) {
				InstanceManager.instance.Ready = true;
			}
			GameEvents.TriggerLevelIsInit();
		}

		/// <summary>
		/// Only waits dt seconds, when dt is positive, and then ends.
		/// </summary>
		protected IEnumerator GenerateWithDelay(float dt = 0.0f)
		{
			if (dt > 0)
			{
				yield return new WaitForSeconds(dt);
			}
			yield break;
		}

		/// <summary>
		/// Destroys the zone objects at once with DestroyImmediate and empties every zone lookup,
		/// so any Hilbert-index lookup made afterwards finds no zone until CreateGameZones runs
		/// again.
		/// </summary>
		public void Clear()
		{
			IsGenerated = false;

			floorTiles = null;

			enemies.Clear();
			m_Jails.Clear();

			zones.Clear();
			hilbertZones = new GameZone[0];

			foreach (GameZone zone in gameZones)
			{
				if (zone != null)
				{
					DestroyImmediate(zone.gameObject);
				}
			}
			gameZones = new GameZone[0];

			if (floorNetGrid != null)
				floorNetGrid.Clear();
		}


		/// <summary>
		/// Half the zone count, at least 1: 16 zones give 8 main-path zones and 1 zone gives 1.
		/// </summary>
		public int GetMaxMainTileCount()
		{
			return Mathf.Max(1, (int)gameZoneCount / 2);
		}

		/// <summary>
		/// Returns a permutation of all Hilbert indices: first a chain of rising indices picked by
		/// walking Hilbert-grid neighbours, then every unpicked index in ascending order.
		/// CreateGameZones gives array position i the index stored at orderedIndices[i].
		/// </summary>
		protected uint[] BuildGameZonesIndice(int seed, uint side)
		{
			System.Random random = new System.Random(seed);
			uint i;

			int denominator = 4;
			
			int maxMainTileCount = GetMaxMainTileCount();
			int remainingMainTile = maxMainTileCount;

			bool[] visitedMap = new bool[gameZoneCount];
			uint[] invertedIndices = new uint[gameZoneCount];
			int invertedIndicesLength = 0;
			uint[] orderedIndices = new uint[gameZoneCount];
			int orderedIndicesLength = 0;

			for (i = 0; i < gameZoneCount; ++i)
			{
				// The chain starts at index 0, 1 or 3, with chances 1/3, then 1/2, then 1. Index 2
				// is skipped and never starts it.
				if (orderedIndicesLength == 0 && i != 2)
				{
					denominator--;
					if (random.NextDouble() <= 1.0f / Mathf.Max(1, denominator))
					{
						visitedMap[i] = true;						
						orderedIndices[orderedIndicesLength++] = i;						
						remainingMainTile--;
					}
					else
					{
						visitedMap[i] = false;
					}
				}

				if (visitedMap[i])
				{
					// Candidates must be above i and below gameZoneCount minus the tiles still
					// needed. Sorting them lets the chain only move forward along the curve.
					remainingMainTile = maxMainTileCount - orderedIndicesLength;
					uint[] index2d = HilbertCurve.Hilbert2dAxes(i, side);
					uint[] neighbors = HilbertCurve.HilbertGet2dNeighboursIndex(index2d, side);
					var distinctNeighbors =
							from x in neighbors.Distinct ()
							where x > i && x < (gameZoneCount - remainingMainTile)
							orderby x
							select x;

					neighbors = distinctNeighbors.ToArray ();

					for (int j = 0; j < neighbors.Length && remainingMainTile > 0; j++)
					{
						var neighbor = neighbors [j];
						// The chance is the larger of neighbour/remaining and (j+1)/count. The
						// last candidate always reaches 1, so the chain grows whenever a candidate
						// exists. Example: 3 tiles left and neighbour 5 give 5/3, so it is taken
						// at once.
						var maxNeighborDist = (float)neighbor / Mathf.Max(1, remainingMainTile);
						var indicePct = (float)(j + 1) / neighbors.Length;
						if (random.NextDouble() <= Mathf.Max (maxNeighborDist, indicePct))
						{
							// Indices jumped over between the last chain entry and the picked
							// neighbour are marked unvisited, so when the loop reaches them they
							// go to the trailing list.
							for (uint hole = orderedIndices [orderedIndicesLength - 1] + 1; hole < neighbor; ++hole) {
								visitedMap [hole] = false;
							}
							visitedMap[neighbor] = true;
							orderedIndices[orderedIndicesLength++] = neighbor;
							break;
						}
					}
				}
				else
				{
					invertedIndices[invertedIndicesLength++] = i;
				}
			}

			// Appends the unpicked indices after the chain. Together the two lists hold each index
			// exactly once.
			for (int h = 0; h < invertedIndicesLength; ++h)
			{
				orderedIndices[orderedIndicesLength++] = invertedIndices[h];
			}

			return orderedIndices;
		}

		/// <summary>
		/// Clears everything first, then rounds the zone count to a full square. With a count of 0
		/// it stops at once and leaves no zones.
		/// </summary>
		public IEnumerator CreateGameZones(int seed, float stepDelay=0.0f)
		{
			Clear();

			if (gameZoneCount == 0)
				yield break;

			// Example: a count of 10 becomes a side of 4 and 16 zones, and a count of 5 becomes a
			// side of 2 and 4 zones, so the count can grow or shrink.
			hilbertSide = (uint)(gameZoneCount == 0 ? 1 : Mathf.NextPowerOfTwo((int)Mathf.Sqrt(gameZoneCount)));
			gameZoneCount = hilbertSide * hilbertSide; // double check

			hilbertZones = new GameZone[gameZoneCount];
			gameZones = new GameZone[gameZoneCount];

			// Each cell covers 1/side of the surface on x and z and is 3 units tall. The offset
			// moves from a cell's corner to its centre.
			Vector3 cellZoneSize = new Vector3(surfaceRect.size.x / (float)hilbertSide, 3.0f, surfaceRect.size.y / (float)hilbertSide);
			Vector3 cellZoneCenterOffset = new Vector3(cellZoneSize.x*0.5f, 0.0f, cellZoneSize.z*0.5f);

			uint[] orderedIndices = BuildGameZonesIndice(seed, hilbertSide);
			
			GameZone prevZone = null;

			int maxMainTileCount = GetMaxMainTileCount();

			for (uint i = 0; i < gameZoneCount; i++)
			{
				uint hilbertIndex = orderedIndices[i];
				// Only the first maxMainTileCount positions are main path. Each one links to the
				// one before it, and non-main zones get no neighbours.
				GameZone zone = GameZone.Create(i, hilbertIndex, hilbertSide, cellZoneSize, cellZoneCenterOffset, this.transform, i < maxMainTileCount);

				// linked list stuff
				if (!zone.isMainPath)
				{
					prevZone = null;
				}
				else if (prevZone != null)
				{
					prevZone.nextZone = zone;			
				}
				zone.prevZone = prevZone;
				prevZone = zone;

				zone.order = (int)i;
				zone.HilbertIndex = hilbertIndex;
				// Stores the same zone by Hilbert index for position lookups and by order for
				// iteration.
				hilbertZones[hilbertIndex] = zone;
				gameZones[i] = zone;

				if (stepDelay > 0)
				{
					yield return new WaitForSeconds(stepDelay);
				}
			}

			prevZone = null;
			// zones keeps creation order, which the later stages and GetJail's order-based search
			// rely on.
			zones.AddRange(gameZones);
		}

		// use game zones to create gameplay path as a series of connected cells
		internal IEnumerator CreatePath(float stepDelay=0.0f)
		{
			// Looks up the generator on this object first, then on its parents. The calls to
			// floorGen below need one of them to exist.
			if (floorGen == null)
			{
				floorGen = GetComponent<FloorGenerator>();
			}
			if (floorGen == null)
			{
				floorGen = GetComponentInParent<FloorGenerator>();
			}

			GameQuarter prevQuarter = null;
			Cell prevCell = null;
			Cell outZoneCell = null;
			Cell curCell;

			foreach (GameZone zone in zones)
			{
				if (!zone || !zone.isMainPath) continue;

				// Each main zone starts from the cell reached in the previous zone's out quarter,
				// and that cell's room is flagged isOut.
				prevCell = outZoneCell;

				if (outZoneCell != null)
				{
					CellRoom outRoom = outZoneCell.instance.GetComponent<CellRoom>();
					if (outRoom)
					{
						outRoom.isOut = true;
					}
				}
				
				// The next non-empty quarter is read when no quarter has been seen yet; with none,
				// the ray has no direction and hits nothing.
				for (int i = 0; i < 4; i++)
				{
					// ignore empty quarter
					GameQuarter quarter = zone.quarters[i];
					if (!quarter) continue;

					Vector3 rayDir;
					if (prevQuarter == null) {
						rayDir = Vector3.zero;
						for (int k = i + 1; k < 4; k++)
						{
							if (zone.quarters[k]) { rayDir = zone.quarters[k].transform.position - quarter.transform.position; break; } // reversed !!
						}
					}
					else {
						rayDir = quarter.transform.position - prevQuarter.transform.position;
					}					

					// Once prevQuarter is this zone's out quarter it stops moving for the rest of
					// the zone, so later quarters aim their rays from the out quarter.
					if (prevQuarter != zone.outQuarter)
					{
						prevQuarter = quarter;
					}

					rayDir.Normalize();
					// The ray starts one unit up and one quarter-extent behind the centre, and it
					// is one extent long. Example: direction (1,0,0) and size (10,6) give a start
					// 10 units back and a length of 10.
					float rayOffset = Mathf.Abs(Vector3.Dot(rayDir, (Vector3)new Vector2XZ(quarter.surface.size)));
					float raySize = rayOffset;
					Vector3 rayStart = quarter.transform.position + Vector3.up - rayDir * rayOffset;

					if (stepDelay > 0.0f)
					{
						yield return new WaitForSeconds(stepDelay);
					}

					// If the ray hits no registered room, curCell stays the previous cell, and
					// that is what outZoneCell records.
					curCell = prevCell;

					// Hits are sorted by distance, so the portals chain the rooms in the order the
					// ray crosses them. Each result becomes prevCell for the next hit.
					RaycastHit[] hits = Physics.RaycastAll(new Ray(rayStart, rayDir), raySize, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide).OrderBy(h => h.distance).ToArray();
					for (int hitIndex = 0; hitIndex < hits.Length; ++hitIndex)
					{
						if (hits[hitIndex].collider == null || hits[hitIndex].collider.gameObject == null) continue;
						
						CellRoom curCellRoom = hits[hitIndex].collider.gameObject.GetComponent<CellRoom>();
						if (!curCellRoom) { continue; }
						curCell = floorGen.CellDatabase[curCellRoom.key];
						if (curCell == null)
						{
							continue;
						}

						yield return StartCoroutine(floorGen.GenCoroutine(floorGen.CreateMainPathCellPortals(curCell, curCellRoom, prevCell, zone, rayStart, rayDir,
						(result) =>
						{
							curCell = result;
						}, stepDelay)));

						prevCell = curCell;
					}

					if (quarter == zone.outQuarter)
					{
						outZoneCell = curCell;
					}
				}
			}
		}
		
		// creates the gameplay net grid of the zones
		public IEnumerator CreateGameplay(float stepDelay=0.0f)
		{
			if (floorTilesArray)
			{
				// Picks one tile description set per floor. CreateGameplayEnemySpawns reads it, so
				// this stage must run before the enemy spawns.
				floorTiles = floorTilesArray.floorTilesDesc[floorGen.Rng.RandomRange(0, floorTilesArray.floorTilesDesc.Length)];
			}

			// get or create net grid
			if (floorNetGrid == null)
			{
				floorNetGrid = gameObject.GetComponent<FloorNetGrid>();
			}
			if (floorNetGrid == null)
			{
				floorNetGrid = gameObject.AddComponent<FloorNetGrid>();
				floorNetGrid.Clear();
			}

			// The net grid must exist before the jail split, which uses each main zone's first
			// subspace.
			yield return StartCoroutine(floorGen.GenCoroutine(floorNetGrid.CreateNetGrid(zones.ToArray(), stepDelay)));

			if (stepDelay > 0.0f)
			{
				yield return new WaitForSeconds(stepDelay);
			}

			foreach (GameZone zone in zones)
			{
				if (zone == null || !zone.isMainPath || zone.subSpaces.Count == 0) continue;

				// Only the first subspace's spare room is used, and it is set to null afterwards,
				// whether or not a jail was split, so it is consumed once.
				CellRoom room = zone.subSpaces[0].spareRoom;
				if (room == null) continue;
				Cell cell = floorGen.CellDatabase[room.key];
				
				if(mustGenerateJail) {
					yield return StartCoroutine(floorGen.GenCoroutine(floorGen.SplitForJail(zone, cell, room, zone.subSpaces[0], zone.subSpaces[0].inRoom, stepDelay)));
				}

				zone.subSpaces[0].spareRoom = null;
			}
		}

		public IEnumerator CreateGameplayInstances(float stepDelay=0.0f)
		{
			// Spawn NetNode instances on top of netgrid
			yield return StartCoroutine(floorGen.GenCoroutine(CreateGameplayNetNodeSpawns()));

			if (stepDelay > 0.0f)
			{
				yield return new WaitForSeconds(stepDelay);
			}

			// When enemies are turned off the stage ends after the net node spawns.
			if(!generateEnemies)
				yield break;

			// Spawn enemies
			yield return StartCoroutine(floorGen.GenCoroutine(CreateGameplayEnemySpawns()));

			if (stepDelay > 0.0f)
			{
				yield return new WaitForSeconds(stepDelay);
			}
		}

		protected IEnumerator CreateGameplayNetNodeSpawns(float stepDelay=0.0f)
		{
			if (floorGen == null || (floorGen != null && floorGen.GetHall() == null)) yield break;
			if (floorNetGrid == null) yield break;
			Cell hall = null;
			if (floorGen != null)
				hall = floorGen.GetHall();

			if(hall != null && hall.instance != null)
			{
				CellRoom cellRoomHall = hall.instance.GetComponent<CellRoom>();
				if(cellRoomHall){
					Vector2 spawnDir = Vector2.zero;
					int spawnAxis = 1;
					// Spawns run along axis 0 when the hall's min x is above its min y, and along
					// axis 1 otherwise. They face along the other axis.
					if(hall.surface.min[0] > hall.surface.min[1])
					{
						spawnAxis = 0;
					}
					// Example: min (4,2) and centre (10,8) give axis 0, so the hacker spawn is at
					// (10,3) facing +y and the stealth spawn at (9,3), both on the XZ plane plus
					// the prefab's local position.
					Vector2 spawnPos = hall.surface.min;
					spawnDir[1-spawnAxis] = 1.0f;
					spawnPos[spawnAxis] = hall.surface.center[spawnAxis];
					spawnPos[1 - spawnAxis] = spawnPos[1 - spawnAxis] + 1.0f;
					if (hackerSpawn == null)
					{
						Quaternion spawnRotation = Quaternion.LookRotation((Vector3)new Vector2XZ(spawnDir), Vector3.up);
						hackerSpawn = InstanceManager.Spawn(hackerSpawnPrefab.transform, hackerSpawnPrefab.transform.localPosition + (Vector3)new Vector2XZ(spawnPos),
																spawnRotation,
																hackerSpawnPrefab.transform.localScale, cellRoomHall.key, "Modules".GetStableHashCode());
					}

					// The stealth spawn sits one unit from the hacker spawn along the spawn axis.
					// Existing spawns are kept, not spawned again.
					spawnPos[spawnAxis] = spawnPos[spawnAxis] - 1.0f;
					if (stealthSpawn == null)
					{
						stealthSpawn = InstanceManager.Spawn(stealthSpawnPrefab.transform, stealthSpawnPrefab.transform.localPosition + (Vector3)new Vector2XZ(spawnPos), 
						                                     stealthSpawnPrefab.transform.rotation, stealthSpawnPrefab.transform.localScale, 
						                                     cellRoomHall.key, "Modules".GetStableHashCode());
					}
				}
			}

			yield return StartCoroutine(floorGen.GenCoroutine(floorNetGrid.CreateNetNodeSpawnsOnGrids(zones.ToArray(), stepDelay)));

			if (stepDelay > 0.0f)
			{
				yield return new WaitForSeconds(stepDelay);
			}
		}

		protected IEnumerator CreateGameplayEnemySpawns(float stepDelay=0.0f)
		{
			// Guard enemies use the reality theme prefab in the zone itself, and scanner enemies
			// use the virtuality prefab on the zone's net grid.
			Transform prefabGuardEnemy = floorGen.Building.GetPrefabFromTheme(new Label("enemy"), new Label("reality"));
			Transform prefabScannerEnemy = floorGen.Building.GetPrefabFromTheme(new Label("enemy"), new Label("virtuality"));
			foreach (GameZone zone in zones)
			{
				if (!zone || !zone.isMainPath) continue;

				// floorTiles.tilesDesc is indexed by zone.order, so it needs an entry for each
				// main zone's order.
				yield return StartCoroutine(floorGen.GenCoroutine(zone.SpawnEnemies(prefabGuardEnemy, floorTiles.tilesDesc[zone.order], floorGen.Rng, stepDelay)));

				if (stepDelay > 0.0f)
				{
					yield return new WaitForSeconds(stepDelay);
				}

				if(zone.m_netGrid)
				{				
					yield return StartCoroutine(floorGen.GenCoroutine(zone.m_netGrid.SpawnEnemies(prefabScannerEnemy, floorTiles.tilesDesc[zone.order], floorGen.Rng, stepDelay)));

					if (stepDelay > 0.0f)
					{
						yield return new WaitForSeconds(stepDelay);
					}
				}
			}
		}

		/// <summary>
		/// Links NetNodes room by room. The in-portal node of each room is joined to its out-portal
		/// node, or to the room's firewall, and nodes are registered in the subgrids they connect.
		/// Nothing happens without a first net grid.
		/// </summary>
		public void InitNetGrid(float stepDelay=0.0f)
		{
			// Hack to resolve that fake GameZone detection XD
			if (!this.floorNetGrid || this.floorNetGrid.netGrids.Count == 0 || this.floorNetGrid.netGrids[0] == null)
			{
				return;
			}
	
			// Without a spawned hacker spawn, the spawn manager's hacker point is used. Its
			// NetNode, if any, starts the chain.
			if(hackerSpawn == null)
			{
				hackerSpawn = SpawnManager.HasInstance() && SpawnManager.instance.GetSpawnPoint(NetPlayer.PCRole.Hacker) ? SpawnManager.instance.GetSpawnPoint(NetPlayer.PCRole.Hacker).transform : null;
			}

			NetNode startGridNode = hackerSpawn ? hackerSpawn.GetComponent<NetNode>() : null;
			Vector3 offsetPos = Vector3.zero;
			
			NetNode additionalNode = null;
			NetSubGrid sharedGrid = this.floorNetGrid.netGrids[0] as NetSubGrid;
			foreach(GameZone zone in this.zones)
			{
				foreach (NetSubSpace subspace in zone.subSpaces)
				{
					// Subspaces without a NetSubGrid are skipped entirely, including their jail
					// room.
					sharedGrid = subspace.GetComponent<NetSubGrid>();					

					if (!sharedGrid) { continue; }

					foreach (CellRoom room in subspace.Rooms)
					{
						// if room contains sub net grid link all inner nodes to grid
						RoomGrid roomGrid = room.GetComponent<RoomGrid>();
						if (roomGrid)
							roomGrid.CreateNetLinks();

						RoomGrid nextRoomGrid = null;
						NetSubGrid nextSubGrid = sharedGrid;
						NetSubGrid registeredSubGrid = sharedGrid;

						Cell curCell = floorGen.CellDatabase[room.key];	

						// Only main-path cells are linked, and startGridNode and additionalNode
						// carry over from earlier rooms when a room has no portal node.
						if (!curCell.isMainPath) { continue; }	

						// find GridNode

						Cell prevCellInPortal = null;						
						if (room.hasInPortal)
						{
							Cell inPortalCell;
							if (!floorGen.CellDatabase.TryGetValue(room.portalInKey, out inPortalCell)) { Debug.Log("Cant get room.portalInKey " + room.portalInKey); }
							NetNode newNode = inPortalCell != null && inPortalCell.instance != null ? inPortalCell.instance.GetComponentInChildren<NetNode>() : null;
							if (newNode != null)
							{
								startGridNode = newNode;

								// prevent additionalNode to be parent of firstNode
								if (startGridNode == additionalNode) { additionalNode = null; }

								// The offset is the distance between the out-portal and in-portal
								// cell centres, passed to the link so the connection spans the
								// room.
								if (room.hasOutPortal)
								{
									if (!floorGen.CellDatabase.TryGetValue(room.portalOutKey, out prevCellInPortal)) { Debug.Log("Cant get room.portalOutKey " + room.portalOutKey); }
									if (prevCellInPortal != null && prevCellInPortal.instance != null)
										offsetPos = (Vector3)(new Vector2XZ(prevCellInPortal.surface.center) - new Vector2XZ(inPortalCell.surface.center));
									else
										offsetPos = Vector3.zero;
								}
							}
						}
						// The in-portal node is registered in the current subspace's grid.
						if (startGridNode) { registeredSubGrid.Register(startGridNode); }

						// for tricky navigation (netgrid solid part) add additional node

						if (room.hasOutPortal)
						{
							if (prevCellInPortal == null && !floorGen.CellDatabase.TryGetValue(room.portalOutKey, out prevCellInPortal)) { Debug.Log("Cant get room.portalOutKey " + room.portalOutKey); }
							NetNode newNode = prevCellInPortal != null && prevCellInPortal.instance != null ? prevCellInPortal.instance.GetComponentInChildren<NetNode>() : null;
							if (newNode != null)
							{
								additionalNode = newNode;

								// A portal cell has two neighbours. The one that is not this room
								// is the next room, and its RoomGrid's grid receives the out node
								// when it has one.
								int nextKey = prevCellInPortal.neighbors[0] == room.key ? prevCellInPortal.neighbors[1] : prevCellInPortal.neighbors[0];
								Cell nextCell;
								if (floorGen && floorGen.CellDatabase.TryGetValue(nextKey, out nextCell))
								{
									if (nextCell.instance)
									{
										nextRoomGrid = nextCell.instance.GetComponent<RoomGrid>();
										if (nextRoomGrid && nextRoomGrid.Grid != null)
										{
											nextSubGrid = nextRoomGrid.Grid as NetSubGrid;
										}
									}
								}
								// If the next room has no grid, the node goes into the current
								// subgrid.
								nextSubGrid.Register(newNode);
							}
						}



						if (additionalNode != null)
						{
							NetNode firewallNode = null;
							//Hack build a firewall node and try to link

							if (roomGrid && roomGrid.firewall)
							{
								firewallNode = roomGrid.firewall;
								NetLink firstLink = NetSubGrid.CreateNetLink(firewallNode, additionalNode, additionalNode.Grid as NetGrid, Vector3.zero);
								nextSubGrid.Register(firewallNode);
								additionalNode = firewallNode;
							}

							// When the out node belongs to another grid, it is registered there
							// and added as a neighbour of the current grid, which joins the two
							// grids.
							if (registeredSubGrid != nextSubGrid)
							{
								nextSubGrid.Register(additionalNode);
								registeredSubGrid.RegisterNeighbor(additionalNode);
							}
						}


						// The room grid connects the nodes itself when it can, and otherwise a
						// direct link is made. The offset is reset only after a link succeeds.
						bool connectedGridNodes = roomGrid && roomGrid.ConnectInOutNodes(startGridNode, additionalNode, offsetPos);
						// try to create link from inNode of curRoom to outNode of prevRoom
						if (connectedGridNodes)
						{
							offsetPos = Vector3.zero;
						}
						else
						{
							NetLink link = NetSubGrid.CreateNetLink(startGridNode, additionalNode, registeredSubGrid, offsetPos);
							if (link)
							{
								offsetPos = Vector3.zero;
							}
						}
					}

					// Each jail room's Jail is registered on its zone, and then, once per zone,
					// the jail is linked into the net grid.
					if (subspace.jailRoom)
						zone.RegisterJail(subspace.jailRoom.GetComponentInChildren<Jail>());
				}


				if (zone.jail)
					InitNetLinksToJail(zone.jail);
			}
		}


		protected void InitNetLinksToJail(Jail jail, float stepDelay=0.0f)
		{
			// The jail room needs an in-portal whose cell is a PortalCell with an instance. The
			// first Lockable becomes doorLock and all of them become doorLocks.
			if(!jail) return;
			CellRoom room = jail.GetComponentInParent<CellRoom>();
			if (!room.hasInPortal) return;
			PortalCell jailPortalCell = (PortalCell)floorGen.CellDatabase[room.portalInKey];
			if (!jailPortalCell.instance) return;
			
			// Door locks are set even when the portal has no NetNode. Only the net connection
			// needs the node.
			jail.doorLock = jailPortalCell.instance.GetComponentInChildren<Lockable>();
			jail.doorLocks = jailPortalCell.instance.GetComponentsInChildren<Lockable>();
			NetNode outGate = jailPortalCell.instance.GetComponentInChildren<NetNode>();
			if (!outGate) return;
			
			floorNetGrid.CreateRoomConnectionsToNetGrid(room, stepDelay);
		}


		public void InitWayPoints()
		{
			foreach (NPCAI enemy in enemies)
			{
				// A null entry ends the loop, so enemies after it get no waypoints.
				if (!enemy) return;

				ActorController controller = enemy.GetComponent<ActorController>();
				// Bit 0 of the dimension picks waypoints in the physical zone; otherwise the net
				// grid's waypoints are used.
				if (((int)controller.Interactions.dimension & 1) == 1)
				{
					GameZone.InitWaypoints(enemy);
				}
				else
				{
					NetGrid.InitWaypoints(enemy);
				}
			}
		}

		/// <summary>
		/// The edges of the halls (open rooms) registered in the zones, one array per hall and
		/// direction. Rooms are registered when their instances are made, so before that it is
		/// empty.
		/// </summary>
		public List<CellEdge[]> halledges
		{
			get
			{
				List<CellEdge[]> edges = new List<CellEdge[]>();
				foreach (GameZone zone in zones)
				{
					foreach (RoomGameZone hallZone in zone.halls)
					{
						Cell hall;
						if (hallZone.room && floorGen.CellDatabase.TryGetValue(hallZone.room.key, out hall))
						{
							for (int dir = 0; dir < (int)CellDirection.Count; ++dir)
								edges.Add(hall.GetEdges((CellDirection)dir));
						}
					}
				}
				return edges;
			}
		}

		/// <summary>
		/// The room zone on the instance of cell; null while the cell has no instance.
		/// </summary>
		public RoomGameZone SelectRoomFromCell(Cell cell)
		{
			return cell.instance ? cell.instance.GetComponent<RoomGameZone>() : null;
		}

		public void RegisterRoom(RoomGameZone roomZone)
		{
			if (roomZone == null) { return; }
			// The zone is found from the room's world position through the Hilbert index.
			GameZone zone = hilbertZones[GetHilbertIndex(roomZone.transform.position)];
			if (!zone) { return; }
			zone.RegisterRoom(roomZone);
		}

		public void UnregisterRoom(RoomGameZone roomZone)
		{
			if (roomZone == null) { return; }
			// The zone stored on the room is used first; its position is the fallback.
			if (roomZone.zone != null)
			{
				roomZone.zone.UnregisterRoom(roomZone);
			}
			else
			{
				hilbertZones[GetHilbertIndex(roomZone.transform.position)].UnregisterRoom(roomZone);
			}
		}

		public void RegisterDoor(Lockable door)
		{
			if (door == null) { return; }
			// Doors go to the zone under their position, and removal looks it up the same way, so
			// a door should not move between the two calls.
			hilbertZones[GetHilbertIndex(door.transform.position)].doors.Add(door);
		}

		public void UnregisterDoor(Lockable door)
		{
			if (door == null) { return; }
			hilbertZones[GetHilbertIndex(door.transform.position)].doors.Remove(door);
		}


		protected Jail currentJail;
		/// <summary>
		/// Keyed by zone order or by Hilbert index, depending on how RegisterJail was called.
		/// SortedList keeps the keys ascending.
		/// </summary>
		protected SortedList<uint, Jail> m_Jails = new SortedList<uint, Jail>();

		public void RegisterJail(Jail jail, GameZone zone = null)
		{
			Vector3 jailPosition = jail.transform.position;
			// With a zone, only the first jail for each order is kept. Without one, the key is a
			// Hilbert index, and Add throws if that key is already present.
			if (zone)
			{
				if (!m_Jails.ContainsKey((uint)zone.order))
				{
					m_Jails.Add((uint)zone.order, jail);
				}
				return;
			}

			uint[] vec2dpos = new uint[2];
			uint hilbertSideLen = 1;
			if (zones.Count != 0)
			{
				Vector3 zoneSize = zones[0].bounds.size;
				Vector2 bounds_size = new Vector2(zoneSize.x, zoneSize.z);
				Vector2 floatvec2dpos = new Vector2(jailPosition.x / bounds_size.x, jailPosition.z / bounds_size.y);
				vec2dpos = new uint[2] { (uint)floatvec2dpos.x, (uint)floatvec2dpos.y };
				hilbertSideLen = (uint)Mathf.NextPowerOfTwo((int)Mathf.Sqrt(zones.Count));
			}

			// The grid side here comes from zones.Count, not from hilbertSide. With no zones the
			// index is computed for cell (0,0) on a side of 1.
			uint index = HilbertCurve.Hilbert2dIndex(vec2dpos, hilbertSideLen);
			m_Jails.Add(index, jail);
		}

		public void UnregisterJail(Jail jail)
		{
			// Removes the entry whose key is the Hilbert index of the jail's current position.
			uint index = this.GetHilbertIndex(jail.transform.position);
			m_Jails.Remove(index);
		}

		/// <summary>
		/// Returns null when the computed index falls outside hilbertZones.
		/// </summary>
		public GameZone GetHilbertZone(Vector3 position)
		{
			GameZone gameZone = null;

			uint[] vec2dpos = new uint[2];
			uint hilbertSideLen = 1;
			if (zones.Count != 0)
			{
				Vector3 zoneSize = zones[0].bounds.size;
				Vector2 bounds_size = new Vector2(zoneSize.x, zoneSize.z);
				Vector2 floatvec2dpos = new Vector2(position.x / bounds_size.x, position.z / bounds_size.y);
				vec2dpos = new uint[2] { (uint)floatvec2dpos.x, (uint)floatvec2dpos.y };
				hilbertSideLen = (uint)Mathf.NextPowerOfTwo((int)Mathf.Sqrt(zones.Count));				
			}

			uint index = HilbertCurve.Hilbert2dIndex(vec2dpos, hilbertSideLen);
			if (index < hilbertZones.Length)
				gameZone = hilbertZones[index];
			return gameZone;
		}

		public Jail GetJail(Vector3 position)
		{
			GameZone curHilbertZone = GetHilbertZone(position);
			if(curHilbertZone && curHilbertZone.order >= 0) {

				Jail curJail = null;
				// Searches down from the zone's order for the nearest jail at or before it.
				// Example: jails at orders 0 and 3 and a position in zone 5 give the jail at 3.
				for(int i = curHilbertZone.order; i >= 0; --i){
					if(m_Jails.TryGetValue((uint)i, out curJail)) {
						break;
					}
				}
				// With no jail found, or outside any zone, the previously returned jail is kept
				// and returned again.
				if(curJail == null) {
					curJail = currentJail;
				}


				if (curJail != currentJail) {
					currentJail = curJail;
				}
			}


			return currentJail;
		}

		public NetNode GetVirtualJail(Vector3 position)
		{
			GameZone curHilbertZone = GetHilbertZone(position);
			if(curHilbertZone && curHilbertZone.order >= 0) {
				return curHilbertZone.IDS;
			}
			return null;
		}

		/// <summary>
		/// By default subspaces go to the zone at their Hilbert index. The flag makes that index
		/// point into the creation-ordered zones list instead.
		/// </summary>
		public void RegisterSubSpace(NetSubSpace subspace, bool useSerializedZones = false)
		{
			if (useSerializedZones)
			{
				Debug.LogError("Deprecated use of RegisterSubSpace, zones are no more hilbert curve ordered, need to update code if used.");
				RegisterSubSpace(subspace, zones.ToArray());
			}
			else
			{
				RegisterSubSpace(subspace, hilbertZones);
			}
		}

		private void RegisterSubSpace(NetSubSpace subspace, GameZone[] zoneArray)
		{
			if (subspace == null) { return; }
			// Absolute coordinates keep the cast to uint in ConvertTo2dTilePos from seeing
			// negative values, and the index is then clamped to the last zone.
			Vector3 positiveSSPos = new Vector3(Mathf.Abs(subspace.transform.position.x), Mathf.Abs(subspace.transform.position.y), Mathf.Abs(subspace.transform.position.z));
			uint index = GetHilbertIndex(positiveSSPos);
			index = (uint)Mathf.Min(Mathf.Max(0, (int)index), gameZones.Length - 1);
			GameZone zone = zoneArray[index];
			if (zone)
			{
				zone.RegisterSubSpace(subspace);
			}
		}

		public void UnregisterSubSpace(NetSubSpace subspace, bool useSerializedZones = false)
		{
			if (useSerializedZones)
			{
				Debug.LogError("Deprecated use of UnregisterSubSpace, zones are no more hilbert curve ordered, need to update code if used.");
				UnregisterSubSpace(subspace, zones.ToArray());
			}
			else
			{
				UnregisterSubSpace(subspace, hilbertZones);
			}
		}

		/// <summary>
		/// When the zone holds the subspace, it is removed and its zone link is cleared. Otherwise
		/// nothing changes.
		/// </summary>
		public void UnregisterSubSpace(NetSubSpace subspace, GameZone[] zoneArray)
		{
			if (subspace == null) { return; }
			Vector3 positiveSSPos = new Vector3(Mathf.Abs(subspace.transform.position.x), Mathf.Abs(subspace.transform.position.y), Mathf.Abs(subspace.transform.position.z));
			uint index = GetHilbertIndex(positiveSSPos);
			index = (uint)Mathf.Min(Mathf.Max(0, (int)index), gameZones.Length - 1);
			GameZone zone = zoneArray[index];
			if (zone && zone.subSpaces.Contains(subspace))
			{
				subspace.zone = null;
				zone.subSpaces.Remove(subspace);
			}
		}

		/// <summary>
		/// Uses the hilbertSide set by GameZoneCount or CreateGameZones.
		/// </summary>
		public uint GetHilbertIndex(Vector3 pos)
		{
			return HilbertCurve.Hilbert2dIndex(ConvertTo2dTilePos(pos), hilbertSide);
		}

		private void HandleGamePreInit()
		{
			if(zones.Count == 0) {
				Debug.LogError("No GameZones.");
				return;
			}
			// Generates only when no generation has run since the last Clear.
			if(!IsGenerated) {
				Generate();
			}
		}
		
		/// <summary>
		/// The jail with the lowest key becomes the starting current jail.
		/// </summary>
		private void HandleGameStart() {
			if (m_Jails.Count > 0)
			{
				currentJail = m_Jails.Values[0];
			}
		}

		private void HandleGameUnload() {
			zones.Clear();
		}

		private LootManager lootMgr;

		/// <summary>
		/// Subscribes to the game events. OnDestroy removes the same handlers and then calls Clear,
		/// which destroys the zone objects.
		/// </summary>
		protected void Awake()
		{
			floorNetGrid = GetComponent<FloorNetGrid>();
			
			lootMgr = LootManager.instance;

		    GameEvents.GamePreInit += HandleGamePreInit;
		    GameEvents.GameStarted += HandleGameStart;
			GameEvents.GameUnloading += HandleGameUnload;
		}

		protected void OnDestroy()
		{
			GameEvents.GameUnloading -= HandleGameUnload;
			GameEvents.GameStarted -= HandleGameStart;
			GameEvents.GamePreInit -= HandleGamePreInit;

			Clear();
		}
	}
}
