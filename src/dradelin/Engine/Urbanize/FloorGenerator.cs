/*
 * Builds one floor of a building by cutting the floor rectangle into chunks, hallways, blocks,
 * rooms and one open hall, then turning those cells into scene objects. Generate clears all state,
 * finds the parent Building and starts GenerateWithDelay. That coroutine runs its steps in a fixed
 * order: game zones, chunk splitting, block splitting, hall expansion, hallway portals, room
 * linking, room instances, zone path and gameplay, portals and doors, and finally sector
 * registration. The steps share the hierarchy dictionary of cells and a set of key queues, and
 * each step drains the queues the one before it filled. Every random draw comes from one RNG
 * seeded by seed, so changing the number or order of draws changes the floor. The internal and
 * public coroutines near the middle (main-path portals, jail split, doors) work on cells that
 * already have instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;

using dradelin.Engine;
using dradelin.Game;
using dradelin.Game.Level;
using dradelin.Core;
using dradelin.Engine.Scene;
using dradelin.Engine.PCG;
using dradelin.Engine.Objects;
using dradelin.Engine.Utility;
using dradelin.Engine.Level;

using Label = dradelin.Engine.Utility.Label;

namespace dradelin.Engine.Urbanize
{
    /// <summary>
    /// Generates a floor of a building.
    /// </summary>
    [AddComponentMenu("evlaVex/Urbanize/FloorGenerator")]
    public class FloorGenerator : MonoBehaviour, IGeneratable
    {
        #region GENERATOR PARAMETERS
        /// <summary>
        /// Represent a 1x1x1 vector in meters in the world.
        /// </summary>
        public static Vector3 WORLD_GRID_UNIT = new Vector3(1, 1, 1);

        /// <summary>
        /// Percentage of the area to occupy with a valid hall.
        /// </summary>
        public static float K_PERCENT_AREA_VALID_HALL = 0.9f;

        /// <summary>
        /// The hierarchy is randomly generated given a randomly generated grid.
        /// The grid is a 2d representation of a floor. And its hierarchy is composed
        /// of CellNodes. isOpen=true for CellHalls and isOpen=false for CellRooms.
        /// </summary>
        public int seed = 42;

        /// <summary>
        /// Whether we are going to generate halls or not.
        /// </summary>
        public bool generateHall = true;
        
        /// <summary>
        /// Whether or not we are going to expand the hall's size.
        /// </summary>
        public bool expandHall = true;
        
        /// <summary>
        /// Whether or not to generate doors for each portal.
        /// </summary>
        public bool generateDoors = true;
        
        /// <summary>
        /// The unit, in meters, of the world.
        /// </summary>
        public float unitMeter = 1;

        /// <summary>
        /// The minimum size of the floor's gameZone.
        /// </summary>
        public uint gameZoneMinCount = 16;

        /// <summary>
        /// The size of the surface (a ceiling, or a room's floor) of this floor.
        /// </summary>
        /// <remarks>To be set by the building generator.</remarks>
        public Rect surfaceRect = new Rect();

        /// <summary>
        /// Height of the floor.
        /// </summary>
        [Range(1, 10)]      
        [ToolTip("Height of the floor.")]
        public float levelHeight = 3.0f;

        /// <summary>
        /// Rescaling coefficient of the hall, when the constraints cant be satisfied.
        /// </summary>
        [Range(0f, 0.9f)]
        [ToolTip("Hall rescale step factor.")]
        public float rescaleHallRatio = 0.9f;
        
        /// <summary>
        /// Minimum side-size of a room.
        /// </summary>
        [ToolTip("Minimum side size of a room.")]
        public float minRoomWidth = 3;
        
        /// <summary>
        /// Minimum size for the given room.
        /// </summary>
        [ToolTip("Minimum room area.")]
        public float minRoomArea = 8;
        
        /// <summary>
        /// Width of an hallway, when one is created with a cross-split.
        /// </summary>
        [ToolTip("Width of hallways.")]
        public float hallWidth = 4;
        
        /// <summary>
        /// Minimum side-size of a hall.
        /// </summary>
        [ToolTip("Minimum hall side.")]
        public float minHallSide;
        
        /// <summary>
        /// Maximum area of a hall.
        /// </summary>
        [ToolTip("Max hall area.")] 
        public float maxHallArea;

        /// <summary>
        /// Prefab que we are going to use to generate halls.
        /// </summary>
        [ToolTip("Prefab of hallways.")]
        public RoomGenerator hallwayGenerator;

        /// <summary>
        /// Prefab que we are going to use to generate halls.
        /// </summary>
        [ToolTip("Prefab of hall.")]
        public RoomGenerator hallGenerator;

        /// <summary>
        /// Ratio of halls in this floor.
        /// It is used to stop split hallways once
        /// we are past this ratio.
        /// </summary>
        [Range(0, 1)]
        [ToolTip("Ratio of halls on this floor.")]
        public float maxHallRate = 0.3f;

        /// <summary>
        /// Probability to split a cell in 3 (against 2).
        /// </summary>
        [Range(0, 1)]
        [ToolTip("Probablity to split a cell in 3 (against 2).")]
        public float splitIn3CellPbty = 0.9f;

        /// <summary>
        /// Probability of splitting rooms after generating.
        /// </summary>
        [Range(0, 1)]
        [ToolTip("Probability to split a room.")]
        public float splitRoomPbty = 0.8f;

        /// <summary>
        /// Prefab of rooms.
        /// </summary>
        [ToolTip("Prefab of rooms.")]
        public RoomGenerator roomGenerator;
        
        /// <summary>
        /// Library of room prefabs.
        /// </summary>
        [ToolTip("Library of room prefabs.")]
        public RoomLibrary roomLibrary;

        /// <summary>
        /// Library of room prefabs.
        /// </summary>
        [ToolTip("Library of room prefabs.")]
        public ModuleAssetDb roomAssetDb;

        /// <summary>
        /// Door prefab. Generate passes this field by reference to the building's theme lookup, so
        /// the value set in the inspector can be replaced there on each generation.
        /// </summary>
        public Transform door;

        /// <summary>
        /// Generator of the NetGrid.
        /// </summary>
        [ToolTip("Generator of the NetGrid.")]
        public FloorNetGrid netGridGenerator;

        /// <summary>
        /// Seconds to wait after each generation step and after each processed cell. Every wait is
        /// guarded by a "&gt; 0" test, so 0 runs the steps with no WaitForSeconds.
        /// </summary>
        [Range(0f, 1f)]
        public float m_GenerateStepDelay;
        #endregion
        #region MEMBER VARIABLES
        /// <summary>
        /// Collects the split data that SplitCell records for each chunk. Its grid sections and
        /// hallways are finalized only once, after the chunk loop in CellsToBlocks. Clear empties
        /// it.
        /// </summary>
        private BlockTree blockTree = new BlockTree();

        /// <summary>
        /// Keys of cells that were split. CreateRoomAndHallInstances turns each one into an empty
        /// grouping GameObject. Parents are always queued before their children, because a child
        /// can only be split after its parent's split created it.
        /// </summary>
        private Queue<int> clusters = new Queue<int>();                 // will be split to get blocks and roomsin thirds
        /// <summary>
        /// Cells still waiting to be cut by CellsToBlocks. Any left when the hall ratio stops that
        /// loop are turned into blocks.
        /// </summary>
        private Queue<int> chunks = new Queue<int>();                   // will be split to get blocks and rooms
        /// <summary>
        /// Open hallway cells. CarveHallwaysForPortals rebuilds this queue, and
        /// CreateRoomAndHallInstances drains it.
        /// </summary>
        private Queue<int> hallways = new Queue<int>();                 // will be split carved off blocks down the middle
        /// <summary>
        /// Input of BlocksToRooms. That step also refills it while it runs, with split halves and
        /// the pieces left around the hall.
        /// </summary>
        private Queue<int> blocks = new Queue<int>();                   // will be split to get rooms
        /// <summary>
        /// Closed leaf cells. After MakeRoomsReachable it holds only the rooms that got a portal,
        /// and room instancing drains it.
        /// </summary>
        private Queue<int> rooms = new Queue<int>();
        /// <summary>
        /// PortalCell keys added by AddPortalCellAgainstCell. CreateMeshInstances drains them into
        /// portal objects.
        /// </summary>
        private Queue<int> portals = new Queue<int>();
        /// <summary>
        /// Keys of room cells whose instance received a SimpleSector. CreateMeshInstances fills
        /// each sector's portal array from them.
        /// </summary>
        private Queue<int> sectors = new Queue<int>();
        /// <summary>
        /// Rooms that got no portal in the first pass of MakeRoomsReachable. They are retried there
        /// against any neighbour.
        /// </summary>
        private Queue<int> unreachable = new Queue<int>();
        /// <summary>
        /// Rooms that got at least one portal, in the order they were linked. The contents become
        /// the new rooms queue at the end of MakeRoomsReachable.
        /// </summary>
        private Queue<int> reachable = new Queue<int>();
        /// <summary>
        /// Created at the start of GenerateWithDelay from seed. It is null before the first
        /// generation, so the split helpers below only work inside that coroutine.
        /// </summary>
        private RNG rng;                                                // random generator for the whole process
        
        /// <summary>
        /// Sum of the hallway area reported by blockTree for each chunk split. CellsToBlocks stops
        /// splitting once this divided by the floor area reaches maxHallRate.
        /// </summary>
        private float TotalHallArea = 0;

        /// <summary>
        /// Every cell of the floor, keyed by its Key: chunks, blocks, rooms, halls, hallways and
        /// portals. A cell replaced by others (the block used for the hall, the cell split for a
        /// jail) is removed, so key lookups must tolerate missing entries.
        /// </summary>
        private Dictionary<int, Cell> hierarchy = new Dictionary<int,Cell>();
        /// <summary>
        /// The FloorGameZone on this GameObject, found or added in CreateGameZones. Until then it
        /// is null, and several steps skip their work on null.
        /// </summary>
        private FloorGameZone gameZone;
        private Building building;
        /// <summary>
        /// Built in Generate from unitMeter, minRoomWidth, levelHeight and minRoomArea. It is
        /// passed to every RoomGenerator.Create and UpdateSettings call.
        /// </summary>
        private RoomGenerator.RoomConstraints roomConstraints;
        /// <summary>
        /// Filled by CreateMeshInstances with the keys of portals that still exist in the
        /// hierarchy. It stays null until that step has run.
        /// </summary>
        private List<int> portalList;

        public RNG Rng { get { return rng; } }
        public Building Building { get { return building; } }
        public List<int> Portals { get { return portalList; } }

        /// <summary>
        /// The single open hall cell chosen by CandidateForHall. When a better candidate appears,
        /// the previous hall is turned back into a closed block and requeued.
        /// </summary>
        private Cell hall;

        public Cell GetHall() { return hall; }
        internal Dictionary<int, Cell> CellDatabase { get { return hierarchy; } }

        #endregion
        #region Class DoorWay
        /// <summary>
        /// A doorway contains information relative to the position and orientation
        /// of a door to_the given cells and its parent portal.
        /// </summary>
        public class DoorWay : Cell.PortalRoomPair
        {
            /// <summary>
            /// pKey is the portal cell's key and rKey is the cell on the far side.
            /// AddPortalCellAgainstCell creates one DoorWay for each side of a portal, with
            /// mirrored way values.
            /// </summary>
            public DoorWay(int pKey, int rKey, Vector2 center, Way _way = Way.None)
                : base(pKey, rKey) 
            {
                position = center;
                way = _way;
                return;
            }

            /// <summary>
            /// Marks which side of a portal is its front. Front on one side is always paired with
            /// Back on the other, and None with None.
            /// </summary>
            public enum Way
            {
                None = 0,
                Front = 1,
                Back = 2
            }

            /// <summary>
            /// Centre of the portal surface on the floor plane. PutBackDoor moves it on both sides
            /// whenever it moves a portal, and CreateMainPathCellPortals copies it into pathTo and
            /// pathFrom.
            /// </summary>
            public Vector2 position;

            public Way way;

        }
        #endregion

        /// <summary>
        /// Serialized so that a saved scene keeps the flag. HandleGameLoad then rebuilds
        /// CellDatabase from the existing children instead of generating again.
        /// </summary>
        [SerializeField]
        public bool m_isGenerated = false;

        #region MEmber PROPERTIES
        /// <summary>
        /// The setter is protected. It is set only by Clear (false) and at the end of
        /// GenerateWithDelay (true).
        /// </summary>
        public bool IsGenerated
        {
            get { return m_isGenerated; }
            protected set { m_isGenerated = value; }
        }
        #endregion
        #region Engine Behaviour

        /// <summary>
        /// Registers to game events.
        /// </summary>
        protected void Awake()
        {
            // Loading either generates the floor or restores minimal cell data. Initializing
            // registers sectors and rescans pathfinding. OnDestroy removes both handlers, so a
            // destroyed floor does not keep receiving these events.
            GameEvents.GameLoading += HandleGameLoad;
            GameEvents.GameInitializing += HandleGameInit;
        }

        /// <summary>
        /// Unregister from the game events.
        /// </summary>
        protected void OnDestroy()
        {
            GameEvents.GameInitializing -= HandleGameInit;
            GameEvents.GameLoading -= HandleGameLoad;
        }

        protected void OnEnable()
        {
        }

        protected void OnDisable()
        {
        }

        /// <summary>
        /// Generates a floor, or load the generator's informations from an already existing one.
        /// </summary>
        private void HandleGameLoad()
        {
            // On a fresh floor, InstanceManager is marked not ready here and set ready again at
            // the end of GenerateWithDelay. The level-loaded event fires from the coroutine, not
            // from this method.
            if(!IsGenerated)
            {
                if(InstanceManager.HasInstance())
                {
                    InstanceManager.instance.Ready = false;
                }

                Generate();
            }
            else
            {
                // Restores only what later lookups need. Each CellRoom child gets a Cell with its
                // key, name, surface and GameObject, and keys already present are kept. Edges,
                // doors and portals are not rebuilt on this path.
                CellRoom[] rooms = GetComponentsInChildren<CellRoom>();

                foreach(CellRoom cellRoom in rooms)
                {
                    Cell cell;

                    // The first test skips destroyed CellRoom components. The second keeps a cell
                    // already in the database from being added twice, which would make
                    // Dictionary.Add throw.
                    if(cellRoom && !CellDatabase.TryGetValue(cellRoom.key, out cell))
                    {
                        cell = new Cell(CellDatabase, cellRoom.key, cellRoom.name, cellRoom.surfaceRect);
                        cell.instance = cellRoom.gameObject;
                        CellDatabase.Add(cellRoom.key, cell);
                    }
                }

                // Notify that the level is loaded
                GameEvents.TriggerLevelIsLoaded();
            }
        }

        /// <summary>
        /// Update Sectors list for SceneMananagement
        /// </summary>
        private void HandleGameInit()
        {
            // Sectors and portals are registered before the A* scan. If the AstarPath object has a
            // TileHandlerHelper, it is forced to refresh after the scan.
            UpdateSectorsForSceneManagement();

            // Update AStar Graphs
            AstarPath.active.Scan();
            TileHandlerHelper direct = AstarPath.active.gameObject.GetComponent<TileHandlerHelper>();
            if (direct)
            {
                direct.ForceUpdate();
            }
        }
        #endregion
        #region AStar Pathfinding
        /// <summary>
        /// Update Astar Path if necessary.
        /// </summary>
        [ContextMenu("TestAStar")]
        public void TestAStar()
        {
            AstarPath.active.Scan();
        }
        #endregion
        #region ENGINE IGeneratable

        /// <summary>
        /// Clears the hierarchy and graphs so we can generate new one.
        /// </summary>
        [ContextMenu("Clear")]
        public void Clear() 
        {
            // Resets every piece of generation state so that a new run starts from empty queues,
            // an empty hierarchy and no hall.
            TotalHallArea = 0;

            blockTree.Clear();
            
            clusters.Clear();
            chunks.Clear();
            blocks.Clear();
            rooms.Clear();
            hallways.Clear();
            portals.Clear();
            sectors.Clear();
            hall = null;
            hierarchy.Clear();

            if(gameZone != null)
            {
                gameZone.Clear();
            }

            // The children are copied into an array first, because destroying them while
            // enumerating the transform would change the collection being iterated.
            // DestroyImmediate also works from the editor context menu, where Destroy is not
            // allowed.
            GameObject[] children = new GameObject[this.transform.childCount];
            int i = 0;
            foreach (Transform childTr in this.transform)
            {
                children[i++] = childTr.gameObject;
            }

            foreach (GameObject child in children)
            {
                DestroyImmediate(child);
            }
            children = null;

            // Marked not generated so that a later HandleGameLoad generates again.
            IsGenerated = false;
        }

        /// <summary>
        /// Generates a floor with a given given grid.
        /// This function call the coroutine which handle 
        /// steps of this generation.
        /// </summary>
        [ContextMenu("Generate")]
        public void Generate() 
        {
            // Clear runs before anything else, so a failed attempt still leaves an empty floor.
            Clear();

            // Without a parent Building there is no theme to take prefabs from. The method returns
            // before starting the coroutine and IsGenerated stays false.
            building = GetComponentInParent<Building>();
            if (building == null)
            {
                return;
            }

            building.GetPrefabFromTheme(ref door, true, new Label("Door"));
            roomConstraints = new RoomGenerator.RoomConstraints(unitMeter, minRoomWidth, levelHeight, minRoomArea);
            // GenCoroutine wraps the iterator so that the nested StartCoroutine calls inside it
            // can be waited on with yield return.
            StartCoroutine(GenCoroutine(GenerateWithDelay()));
        }

        /// <summary>
        /// Allows iterating as a coroutine iterator.
        /// </summary>
        internal IEnumerator GenCoroutine(IEnumerator coroutine)
        {
            // Steps the inner iterator by hand and yields each of its values. The outer
            // StartCoroutine therefore lasts exactly as long as the inner sequence, and finishes
            // when MoveNext returns false.
            do
            {
                if (!coroutine.MoveNext()) yield break;
                yield return coroutine.Current;
            } while (true);
        }

        /// <summary>
        /// Generate a floor from a given grid, entirely.
        /// This coroutine can be stepped and unstepped
        /// thanks to UNITY built-in coroutine framework.
        /// Reseting programmatically this coroutine with
        /// the same seed yields exactly the same floor.
        /// </summary>
        private IEnumerator GenerateWithDelay() 
        {
            // Resets the static RNG state and call counter, then makes the generator for this run.
            // Together with resetting Cell.uniqueId, this makes cell keys and random draws repeat
            // for the same seed.
            RNG.Reset();
            rng = new RNG(seed, 1024);

            // Keys restart from the same value on each run, so keys stored in scene objects match
            // across regenerations with the same seed.
            Cell.uniqueId = 0;

            #region CREATE THE HIERARCHY FROM THE GRID
            // The step order below matters. CellsToBlocks and BlocksToRooms read zones that
            // CreateGameZones made. ExpandHall reads the game zone's hall edges. Rooms must be
            // linked before they are instanced, and portals and doors read the room instances.
            float dt = m_GenerateStepDelay;
            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            // Creates or reuses the FloorGameZone and lets it divide the floor into zones with the
            // same seed.
            yield return StartCoroutine(GenCoroutine(CreateGameZones(dt)));

            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            // Splits the floor into chunks and hallways until the hall ratio is reached, then
            // turns the remaining chunks into blocks.
            yield return StartCoroutine(GenCoroutine(CellsToBlocks(dt)));

            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            // Splits blocks into rooms and carves the hall out of the block that falls in the
            // first game zone.
            yield return StartCoroutine(GenCoroutine(BlocksToRooms(dt)));

            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            // Runs before the hallway portals are carved, so cells it creates take part in the
            // later linking steps.
            yield return StartCoroutine(GenCoroutine(ExpandHall(dt)));
            yield return StartCoroutine(GenCoroutine(CarveHallwaysForPortals(dt)));

            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            // Gives each room a portal to an open neighbour, or else to any neighbour. The rooms
            // queue then holds only linked rooms.
            yield return StartCoroutine(GenCoroutine(MakeRoomsReachable(dt)));
            #endregion

            #region GENERATED DATA TO INSTANCES
            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            
            // Instancing order: grouping objects for split cells, then hallways, then the hall,
            // then rooms. Each CreateRoomInstance registers its room with the game zone.
            yield return StartCoroutine(GenCoroutine(CreateRoomAndHallInstances(dt)));

            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }

            // Path and gameplay creation need a FloorGameZone. The gameplay steps get a delay of 0
            // no matter what m_GenerateStepDelay is.
            if (gameZone)
            {
                yield return StartCoroutine(GenCoroutine(gameZone.CreatePath(dt)));
                
                if (dt > 0)
                {
                    yield return new WaitForSeconds(dt);
                }
            }

            if (gameZone)
            {
                yield return StartCoroutine(GenCoroutine(gameZone.CreateGameplay(0)));

                if (dt > 0)
                {
                    yield return new WaitForSeconds(dt);
                }
            }

            // Builds portal objects, front and back sectors, corners and room contents from the
            // cells and instances made above.
            yield return StartCoroutine(GenCoroutine(CreateMeshInstances(dt)));

            if (dt > 0)
            {
                yield return new WaitForSeconds(dt);
            }
            if (gameZone)
            {
                yield return StartCoroutine(GenCoroutine(gameZone.CreateGameplayInstances(0)));

                if (dt > 0)
                {
                    yield return new WaitForSeconds(dt);
                }
            }

            // Adding Generated scene managers to managers
            UpdateSectorsForSceneManagement();

            // Notify that the level is loaded
            IsGenerated = true;

            // IsGenerated is already true here, so handlers of the ready flag and of the
            // level-loaded event see a finished floor.
            if (InstanceManager.HasInstance())
            {
                InstanceManager.instance.Ready = true;
            }

            GameEvents.TriggerLevelIsLoaded();

            // RandomCallCount counts the draws since RNG.Reset. Equal counts across runs with the
            // same seed show that the draw sequence matched.
            Debug.Log("<color=green>level generation finished: READY, RANDOM COUNT= " + RNG.RandomCallCount + "</color>");
            #endregion
        }
        
        /// <summary>
        /// For each hall edge of the game zone that leads to a closed cell, takes the first sibling
        /// block of the edge's cell that overlaps or touches that closed cell. It creates a room
        /// over the edge's cell surface, moves the back door and links the new room to that
        /// sibling.
        /// </summary>
        private IEnumerator ExpandHall(float stepDelay)
        {
            // halledges holds one array of edges per direction, so the outer loop runs over
            // directions and the inner loop over edges.
            foreach (CellEdge[] edgeDirection in gameZone.halledges)
            {
                foreach (CellEdge edge in edgeDirection)
                {
                    if (edge.otherCell.isOpen)
                    {
                        continue;
                    }

                    // This local hall is the edge's closed other cell. It hides the hall field for
                    // the rest of the loop body.
                    Cell hall = edge.otherCell;
                    Cell block = edge.cell;
                    CellRoom prevCellRoom = gameZone.SelectRoomFromCell(block).GetComponent<CellRoom>();

                    // Siblings are the cells that share the block's parent. The list is copied
                    // with ToList because CreateCell adds to the hierarchy inside the loop.
                    List<Cell> cells = hierarchy.Values.Where(c => c.parent == block.parent).ToList();
                    
                    foreach (Cell sibling in cells)
                    {
                        // Only closed blocks other than the edge's own cell qualify.
                        if (sibling.isOpen || block.Key == sibling.Key || !sibling.isBlock)
                        {
                            continue;
                        }

                        if (!hall.surface.OverlapsOrTouches(sibling.surface))
                        {
                            continue;
                        }

                        Rect overlap = hall.surface.OverlappingRect(sibling.surface);

                        Rect centerToEdge = Rect.MinMaxRect(block.surface.center.x, block.surface.center.y,
                                                            overlap.center.x, overlap.center.y);

                        int fromCellCoordIndex = 1 - CellDirections.AxisCoord(edge.direction);
                        int roomSplitAxis = 0;
                        if (block.surface.size.y > block.surface.size.x)
                        {
                            roomSplitAxis = 1;
                        }

                        // The new room takes the block's whole surface. The rooms queue is handed
                        // to CreateCell together with the cell.
                        Cell cellFromHall = Cell.CreateCell(hierarchy, block.parent, "Room", true, false, block.surface, rooms);

                        // Moves the portal recorded as the previous room's out portal onto the
                        // cell's side, before its edges are copied to the new cell.
                        PutBackDoor(block, prevCellRoom.portalOutKey, edge.direction);
                        // Edges of the block in the edge direction and on its two sides go to the
                        // new room, so it sees the same neighbours.
                        edge.cell.CopyEdgesFromDirAndSidesTo(cellFromHall, edge.direction, true, true);

                        bool newEdge = CellEdge.CreateOppositeEdges(cellFromHall, sibling, edge.direction);

                        // Instances the new room right away. The break after this makes at most
                        // one room per hall edge.
                        yield return StartCoroutine(GenCoroutine(CreateRoomInstance(cellFromHall, stepDelay)));

                        break;
                    }
                }
            }

            yield break;
        }
        
        /// <summary>
        /// Does nothing when there is no PortalSceneManager singleton. It is called both at the end
        /// of generation and on game init, so the same sector or portal can be passed to Add more
        /// than once.
        /// </summary>
        private void UpdateSectorsForSceneManagement()
        {
            PortalSceneManager portalManager = Singleton<PortalSceneManager>.instance;

            if (portalManager == null)
            {
                return;
            }

            // Every sector and portal below this floor is collected, whether it was generated or
            // restored.
            SimpleSector[] sectors = this.gameObject.GetComponentsInChildren<SimpleSector>();
            for (int i = 0; i < sectors.Length; ++i)
            {
                portalManager.Add(sectors[i]);
            }

            SimplePortal[] portals = this.gameObject.GetComponentsInChildren<SimplePortal>();
            for (int i = 0; i < portals.Length; ++i)
            {
                portalManager.Add(portals[i]);
            }
        }

        /// <summary>
        /// Launch gamezone preconfiguration and geeration.
        /// </summary>
        private IEnumerator CreateGameZones(float stepDelay = 0f)
        {
            // A FloorGameZone already on the object is reused, so its settings survive
            // regeneration. Otherwise one is added.
            gameZone = GetComponent<FloorGameZone>();

            if (gameZone == null)
            {
                gameZone = this.gameObject.AddComponent<FloorGameZone>();
            }

            // If AddComponent fails too, the step ends quietly and the later steps run with a null
            // gameZone.
            if (gameZone == null)
            {
                yield break;
            }

            // The zone gets the floor surface and the minimum zone count before it creates its
            // zones.
            gameZone.surfaceRect = surfaceRect;
            gameZone.GameZoneCount = gameZoneMinCount;

            yield return StartCoroutine(GenCoroutine(gameZone.CreateGameZones(seed, stepDelay)));
        }

        /// <summary>
        /// Sets up clusterInstance and recursively sets up its parents or returns a parent
        /// </summary>
        private Transform CreateClusterInstance(ref Cell cluster, Transform defaultTransform)
        {
            // A null cluster maps to defaultTransform. An already instanced cluster returns its
            // own transform, so calling this twice never makes two objects.
            if (cluster == null)
            {
                return defaultTransform;
            }

            if (cluster.instance != null)
            {
                return cluster.instance.transform;
            }

            // The cluster object sits at its surface centre. Rect x maps to world x, Rect y to
            // world z, and the height is 0.
            GameObject clusterInstance = new GameObject(cluster.name);
            clusterInstance.transform.position = new Vector3(cluster.surface.center.x, 0, cluster.surface.center.y);
            cluster.instance = clusterInstance;

            // GetParentTransform falls back to this floor's transform. Parents are instanced first
            // because the clusters queue holds parents before children.
            Transform parentTransform = cluster.GetParentTransform(this.transform);

            clusterInstance.transform.parent = parentTransform;
            return clusterInstance.transform;
        }

        private IEnumerator CreateRoomAndHallInstances(float stepDelay = 0f) 
        {
            // Drains clusters. Keys removed from the hierarchy in earlier steps are skipped.
            while (clusters.Count > 0) 
            {
                int clusterKey = clusters.Dequeue();
                Cell cluster = null;
                
                if(!hierarchy.TryGetValue(clusterKey, out cluster)){
                    continue;
                }

                CreateClusterInstance(ref cluster, this.transform);

                if (stepDelay > 0) 
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }

            // BlocksToRooms drains blocks, so any key left here means a step added blocks after
            // it. The warning does not stop generation.
            if (blocks.Count > 0)
            {
                Debug.LogWarning("All blocks should have been split into rooms.");
            }

            // The hall is in no queue (CandidateForHall only adds it to the hierarchy), so it is
            // instanced on its own between hallways and rooms.
            yield return StartCoroutine(GenCoroutine(CreateRoomInstances(hallways, roomConstraints, stepDelay)));
            if (hall != null)
                yield return StartCoroutine(GenCoroutine(CreateRoomInstance(hall, stepDelay)));
            yield return StartCoroutine(GenCoroutine(CreateRoomInstances(rooms, roomConstraints, stepDelay)));
        }

        /// <summary>
        /// Moves an existing portal of curCell that sits on a side of alongDir. It looks first on
        /// one side, then on the opposite one, recomputes the portal rectangle against the room
        /// behind it and updates both doorways. Returns null when no such portal exists or no
        /// surface fits.
        /// </summary>
        private DoorWay PutBackDoor(Cell curCell, int portalKey, CellDirection alongDir)
        {
            // The same breadth 1 and minimum 3 used by the other portal calls, passed in
            // ComputeDoorSurface's parameter order.
            const float minDoorBreadth = 1;
            const float doorMinBreadth = 3;

            // The back door lies across the split direction, so the search starts on the side of
            // alongDir.
            CellDirection backRoomDirection = CellDirections.Side(alongDir);
            DoorWay backRoomDoorWay = (DoorWay)curCell.FindDoorFromDir(portalKey, backRoomDirection);

            if(backRoomDoorWay == null)
            {
                backRoomDirection = CellDirections.Opposite(backRoomDirection);
                backRoomDoorWay = (DoorWay)curCell.FindDoorFromDir(portalKey, backRoomDirection);
            }

            if(backRoomDoorWay == null)
            {
                return null;
            }
            
            // The doorway's roomKey is the cell on the far side of the portal.
            Cell backRoom = hierarchy[backRoomDoorWay.roomKey];

            Rect backRoomDoorSurface;

            // Between two open cells the surface is computed in its pushed-back form, matching how
            // AddPortalCellAgainstCell marks portals between open cells as open.
            bool wantsPushBackDoor = curCell.isOpen && backRoom.isOpen;

            // On failure the portal keeps its old surface and doorway positions.
            if(!curCell.ComputeDoorSurface(backRoom, backRoomDirection, wantsPushBackDoor, minDoorBreadth, doorMinBreadth, unitMeter, out backRoomDoorSurface))
            {
                return null;
            }

            // The portal cell and the far room's doorway are updated together, so both sides
            // report the same position.
            PortalCell oldBackDoor = (PortalCell)hierarchy[backRoomDoorWay.portalKey];
            DoorWay curCellDoorWay = (DoorWay)backRoom.FindDoorFromDir(portalKey, CellDirections.Opposite(backRoomDirection));
            
            oldBackDoor.surface = backRoomDoorSurface;
            backRoomDoorWay.position = curCellDoorWay.position = backRoomDoorSurface.center;

            return backRoomDoorWay;
        }

        /// <summary>
        /// Cuts an open curCell across the travel direction where it meets the previous room.
        /// curCell keeps the part on the side of pathTo, and a new hallway gets the rest. The
        /// callback receives the new hallway when the ray no longer crosses the shrunk cell.
        /// </summary>
        private IEnumerator SplitMainPathHallway(Vector3 rayStart, Vector3 rayDir, GameZone zone, Cell curCell, CellRoom curCellRoom, CellRoom prevCellRoom, Action<Cell> newCellCallback, float stepDelay = 0f)
        {
            if (curCell == null)
            {
                yield break;
            }

            // The ray direction is snapped to the closest cell direction before any axis is
            // chosen.
            CellDirection toDir = CellDirections.ToClosestDirection(new Vector2XZ(rayDir));               
            
            // The cut is placed at an end of the strip shared with the previous room.
            Rect overlapping = curCell.surface.OverlappingRect(prevCellRoom.surfaceRect);

            // When IsXAligned(toDir) is true the cut runs on y (index 1), otherwise on x.
            int axisCoord = CellDirections.IsXAligned(toDir) ? 1 : 0;
            Vector2 arcMinCell = overlapping.center;
            Vector2 minHall, min;
            minHall = min = curCell.surface.min;
            Vector2 maxHall, max;
            maxHall = max = curCell.surface.max;

            Vector2 dir = Vector2.zero;

            // Example: curCell spans y 0..20, the overlap spans y 8..12 and pathTo.y is 3. Since 3
            // < 10 the cut is at 8, curCell keeps 0..8 and the new hallway gets 8..20, with dir
            // +y.
            if (curCell.pathTo[axisCoord] < arcMinCell[axisCoord])
            {
                arcMinCell[axisCoord] = overlapping.min[axisCoord];
                minHall[axisCoord] = max[axisCoord] = arcMinCell[axisCoord];
                dir[axisCoord] = 1;
            }
            else
            {
                // pathTo lies at or beyond the overlap centre, so the cut is at the overlap's far
                // end and the new hallway takes the low part.
                arcMinCell[axisCoord] = overlapping.max[axisCoord];
                maxHall[axisCoord] = min[axisCoord] = arcMinCell[axisCoord];
                dir[axisCoord] = -1;
            }

            // The shrunk surface is written back and the room component is updated before the new
            // hallway is made.
            curCell.surface = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            curCellRoom.UpdateSettings(curCell, roomConstraints);
            
            // The new hallway is open and not a block. The hallways queue is handed to CreateCell
            // with it.
            Cell cellFromHall = Cell.CreateCell(hierarchy, curCell.parent, "Hallway", false, true, Rect.MinMaxRect(minHall.x, minHall.y, maxHall.x, maxHall.y), hallways);
            // Edges in the direction of the cut and on its sides move to the new hallway, so it
            // keeps the neighbours beyond the cut.
            curCell.CopyEdgesFromDirAndSidesTo(cellFromHall, CellDirections.ToClosestDirection(dir), true, true);

            yield return StartCoroutine(GenCoroutine(CreateRoomInstance(cellFromHall, stepDelay)));

            // The ray position is checked on the coordinate across the travel direction.
            int fixedCoordIndex = 1 - CellDirections.AxisCoord(toDir);

            Vector2 rayPos = new Vector2XZ(rayStart).xz;
            // If the ray start falls outside the shrunk cell, the path continues through the new
            // hallway, so the caller is told to switch to it.
            if (rayPos[fixedCoordIndex] > curCell.surface.max[fixedCoordIndex] || 
                rayPos[fixedCoordIndex] < curCell.surface.min[fixedCoordIndex])
            {
                if (newCellCallback != null && cellFromHall != null)
                {
                    newCellCallback.Invoke(cellFromHall);
                }
            }
        }  

        /// <summary>
        /// Replaces a cell with two rooms, IDS and Jail, split along the cell's longer side. It
        /// connects the neighbouring room to IDS and IDS to Jail with front doors, registers both
        /// rooms with zone, and stores the jail room in subnet.
        /// </summary>
        public IEnumerator SplitForJail(GameZone zone, Cell cell, CellRoom cellRoom, NetSubSpace subnet, CellRoom cellRoomTo, float stepDelay = 0f)
        {
            if (cell == null)
            {
                yield break;
            }

            // The cell's old doors are removed first, because the cell itself is about to leave
            // the hierarchy.
            cell.RemoveDoors();

            // The connection is made from the room given by cellRoomTo, if it touches the cell.
            Cell fromCell = hierarchy[cellRoomTo.key];
            Rect overlap = fromCell.surface.OverlappingRect(cell.surface);

            // An inverted or zero-size overlap means cellRoomTo does not touch the cell. The other
            // neighbour of its out portal is tried instead, and cellRoomTo is replaced by that
            // neighbour's room.
            if (overlap.IsInversed() || (overlap.size.x == 0 && overlap.size.y == 0))
            {
                // A portal's neighbors hold exactly the two cells it joins, as set in
                // AddPortalCellAgainstCell.
                int[] neighbors = CellDatabase[cellRoomTo.portalOutKey].neighbors.ToArray();

                fromCell = neighbors[0] == fromCell.Key ? CellDatabase[neighbors[1]] : CellDatabase[neighbors[0]];
                cellRoomTo = fromCell.instance.GetComponent<CellRoom>();

                overlap = fromCell.surface.OverlappingRect(cell.surface);
            }

            // If neither candidate touches the cell, nothing is split and the cell keeps its
            // doorless state.
            if (overlap.IsInversed() || (overlap.size.x == 0 && overlap.size.y == 0))
            {
                yield break;
            }

            // A thin overlap is long along the shared wall, so its normalized size points along
            // the wall. The side of that direction points across it, toward the cell.
            Vector2 fromSide = overlap.size.normalized;
            CellDirection connectDir = CellDirections.Side(CellDirections.ToClosestDirection(fromSide));
            // If no edge is found in that direction, the opposite direction is tried. The
            // resulting direction is the one used for the IDS portal below.
            CellEdge connectedEdge = fromCell.FindEdge(cell, connectDir);

            if (connectedEdge == null)
            {
                connectDir = CellDirections.Opposite(connectDir);
                connectedEdge = fromCell.FindEdge(cell, connectDir);
            }

            // Splits along the longer side. A square cell splits on x (index 0).
            int splitAlongAxis = 0;
            if (cell.surface.size.y > cell.surface.size.x)
            {
                splitAlongAxis = 1;
            }

            Vector2 splitAlongVec = Vector2.zero;
            splitAlongVec[splitAlongAxis] = 1;
            CellDirection splitAlongDir = CellDirections.ToClosestDirection(splitAlongVec);

            // IDS takes the low part of the split axis and Jail the high part.
            Rect totalSurface = cell.surface;

            // fill ids
            Vector2 IDSmin = totalSurface.min;
            Vector2 IDSsize = totalSurface.size;
            Vector2 IDSsize2 = totalSurface.size;

            // fill jail
            Vector2 jailmin = totalSurface.min;

            // IDS gets half the length snapped to unitMeter, and Jail the rest.
            IDSsize[splitAlongAxis] = (IDSsize[splitAlongAxis] * 0.5f).Snap(this.unitMeter);
            IDSsize2[splitAlongAxis] = totalSurface.size[splitAlongAxis] - IDSsize[splitAlongAxis];

            // Jail is kept at least 3 long. Example: a side of 4 gives IDS 2 and Jail 2, so Jail
            // becomes 3 and IDS 1. A side under 3 leaves IDS with a zero or negative size.
            const float minSideForJail = 3;
            if (IDSsize2[splitAlongAxis] < minSideForJail)
            {
                IDSsize2[splitAlongAxis] = minSideForJail;
                IDSsize[splitAlongAxis] = totalSurface.size[splitAlongAxis] - IDSsize2[splitAlongAxis];
            }

            // Jail starts where IDS ends, so the two rectangles share one wall.
            jailmin[splitAlongAxis] = IDSmin[splitAlongAxis] + IDSsize[splitAlongAxis];

            Rect rectIDS = Rect.MinMaxRect(IDSmin.x, IDSmin.y, IDSmin.x + IDSsize.x, IDSmin.y + IDSsize.y);
            Cell cellIDS = Cell.CreateCell(hierarchy, cell.parent, "IDS", true, false, rectIDS);

            Rect rectJail = Rect.MinMaxRect(jailmin.x, jailmin.y, jailmin.x + IDSsize2.x, jailmin.y + IDSsize2.y);
            Cell cellJail = Cell.CreateCell(hierarchy, cell.parent, "Jail", true, false, rectJail);
           
            // Edges of the old cell are divided between the two new cells along the split
            // direction.
            cell.CopyEdgesToSplitCells(cellIDS, null, cellJail, splitAlongDir);

            // The old instance is unregistered from the game zone and then destroyed. Destroy is
            // deferred to the end of the frame, while the removal from the hierarchy below takes
            // effect at once.
            if (cell.instance)
            {
                gameZone.UnregisterRoom(cellRoom.GetComponent<RoomGameZone>());
                Destroy(cell.instance);
            }

            // After this, lookups of the old key fail, and later steps that use TryGetValue skip
            // it.
            hierarchy.Remove(cell.Key);

            // The labels go to RoomGenerator.Create, so the two rooms can be built from different
            // prefabs.
            yield return StartCoroutine(GenCoroutine(CreateRoomInstance(cellIDS, stepDelay, new Label("IDS"))));
            yield return StartCoroutine(GenCoroutine(CreateRoomInstance(cellJail, stepDelay, new Label("Jail"))));

            // Both rooms are registered with the given zone and moved under its transform.
            RoomGameZone roomIDS = cellIDS.instance.GetComponent<RoomGameZone>();

            zone.RegisterRoom(roomIDS);
            roomIDS.transform.parent = zone.transform;

            RoomGameZone roomJail = cellJail.instance.GetComponent<RoomGameZone>();
            zone.RegisterRoom(roomJail);

            // The jail room component is stored on the subnet.
            subnet.jailRoom = roomJail.room;

            roomJail.transform.parent = zone.transform;

            float doorBreadth = 1f;
            float minDoorBreadth = 3f;

            // Portal from IDS to Jail with way Front, so IDS is its front cell.
            DoorWay jailWay = AddPortalCellAgainstCell(cellIDS, cellJail, splitAlongDir, doorBreadth, minDoorBreadth, DoorWay.Way.Front);

            // The jail room records the portal as its in portal and gets a themed jail door
            // prefab, which InstantiateDoor uses over any other choice.
            if (jailWay != null && roomJail.room)
            {
                roomJail.room.hasInPortal = true;
                roomJail.room.portalInKey = jailWay.portalKey;

                PortalCell jailPortal = (PortalCell)hierarchy[jailWay.portalKey];

                if (jailPortal != null)
                {
                    jailPortal.prefabDoor = building.GetPrefabFromTheme(new Label("Door"), new Label("Jail"));
                }
            }

            // Portal from the neighbouring room into IDS, also Front, so the neighbour is its
            // front cell.
            DoorWay idsWay = AddPortalCellAgainstCell(fromCell, cellIDS, connectDir, doorBreadth, minDoorBreadth, DoorWay.Way.Front);

            if (idsWay != null)
            {
                roomIDS.room.hasInPortal = true;
                roomIDS.room.portalInKey = idsWay.portalKey;

                // If the jail portal exists, IDS uses it as its out portal, so IDS sits between
                // the neighbour and the jail.
                if (jailWay != null)
                {
                    roomIDS.room.hasOutPortal = true;
                    roomIDS.room.portalOutKey = jailWay.portalKey;
                }

                PortalCell idsPortal = 
                    (PortalCell)hierarchy[idsWay.portalKey];

                if (idsPortal != null)
                {
                    idsPortal.prefabDoor = building.GetPrefabFromTheme(new Label("Door"), new Label("IDS"));
                }
            }
        }

        /// <summary>
        /// Cuts a closed main-path room in two along a direction mixed from the room's entry and
        /// the target zone. If the ray no longer crosses the kept part, the main-path role and all
        /// portal keys move to the new room; otherwise the caller is told to continue with the new
        /// room.
        /// </summary>
        private IEnumerator SplitMainPathRoom(Vector3 rayStart, Vector3 rayDir, GameZone zone, Cell curCell, CellRoom curCellRoom, CellRoom prevCellRoom, Action<Cell> newCellCallback, float stepDelay = 0f)
        {
            if (curCell == null)
            {
                yield break;
            }

            CellDirection toDir = CellDirections.ToClosestDirection(new Vector2XZ(rayDir));
            RoomGameZone curRoomZone = curCellRoom.GetComponent<RoomGameZone>();

            // Computes the plane along which to_split the given cell to_generate a CORNER. (Approximation by averaging)
            Vector2 cToR0_cNorm = curCellRoom.surfaceRect.center - hierarchy[curCellRoom.portalInKey].surface.center;
            // Unit vector from the room's in-portal centre to the room centre.
            cToR0_cNorm = cToR0_cNorm.normalized;

            // Unit vector from the room's current zone to the target zone. It has twice the weight
            // of the entry vector below.
            Vector2 zToC_zNorm = zone.surface.center - curRoomZone.zone.surface.center;
            zToC_zNorm = zToC_zNorm.normalized;

            // Example: an entry vector of (1,0) and a zone vector of (0,1) give (0.5,1), which
            // normalizes to about (0.45,0.89) and snaps to the +y direction.
            Vector2 splitAlongVec = cToR0_cNorm * 0.5f + zToC_zNorm;
            splitAlongVec = splitAlongVec.normalized;

            CellDirection splitAlongDir = CellDirections.ToClosestDirection(splitAlongVec);
                           
            Vector2 min, max, minNew, maxNew;
            min = minNew = curCell.surface.min;
            max = maxNew = curCell.surface.max;

            // The split happens on the coordinate given by AxisCoord for that direction.
            int splitAlongDirAxis = CellDirections.AxisCoord(splitAlongDir);

            Vector2 minRoom, maxRoom;
            minRoom = Vector2.zero;
            maxRoom = Vector2.zero;

            // Only the chosen axis is filled, so min2Max points along that axis from the room's
            // min side to its max side.
            minRoom[splitAlongDirAxis] = curCellRoom.surfaceRect.min[splitAlongDirAxis];
            maxRoom[splitAlongDirAxis] = curCellRoom.surfaceRect.max[splitAlongDirAxis];
            Vector2 min2Max = maxRoom - minRoom;

            min2Max = min2Max.normalized;

            // A positive dot means the split vector points toward the max side. In that case the
            // old room keeps the low part and the new room takes the high part.
            if (Vector2.Dot(min2Max, splitAlongVec) > 0)
            {
                if (prevCellRoom != null)
                {
                    // The cut is aligned with the previous room's near edge.
                    minNew[splitAlongDirAxis] = max[splitAlongDirAxis] = prevCellRoom.surfaceRect.min[splitAlongDirAxis];
                }

                // Example: minRoomWidth 3, room min 0 and previous room min 2 would leave a width
                // of 2, so the cut moves to 3.
                if (max[splitAlongDirAxis] - min[splitAlongDirAxis] < minRoomWidth)
                {
                    minNew[splitAlongDirAxis] = max[splitAlongDirAxis] = min[splitAlongDirAxis] + minRoomWidth;
                }
            }
            else
            {
                // Mirror case: the old room keeps the high part from the previous room's max, and
                // the new room gets the low part.
                if (prevCellRoom != null)
                {
                    maxNew[splitAlongDirAxis] = min[splitAlongDirAxis] = prevCellRoom.surfaceRect.max[splitAlongDirAxis];
                }

                if (max[splitAlongDirAxis] - min[splitAlongDirAxis] < minRoomWidth)
                {
                    maxNew[splitAlongDirAxis] = min[splitAlongDirAxis] = max[splitAlongDirAxis] - minRoomWidth;
                }
            }

            // The shrunk surface is written back and the room's settings are refreshed before the
            // new room cell is made.
            curCell.surface = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            curCellRoom.UpdateSettings(curCell, roomConstraints);

            // The new room is closed and not a block. The rooms queue is handed to CreateCell with
            // it.
            Cell cellFromRoom = Cell.CreateCell(hierarchy, curCell.parent, "Room", true, false, Rect.MinMaxRect(minNew.x, minNew.y, maxNew.x, maxNew.y), rooms);
            
            // The ray start is tested on the coordinate across the travel direction, as in
            // SplitMainPathHallway.
            int fixedCoordIndex = 1 - CellDirections.AxisCoord(toDir);
            Vector2 rayPos = new Vector2XZ(rayStart).xz;

            bool isRayInCell = !(rayPos[fixedCoordIndex] > curCell.surface.max[fixedCoordIndex] ||
                rayPos[fixedCoordIndex] < curCell.surface.min[fixedCoordIndex]);

            // The back door is moved before the edges are copied, so it is recomputed against the
            // cell's final surface.
            PutBackDoor(curCell, curCellRoom.portalOutKey, splitAlongDir);
            curCell.CopyEdgesFromDirAndSidesTo(cellFromRoom, splitAlongDir, true, true);
            CellEdge.CreateOppositeEdges(curCell, cellFromRoom, splitAlongDir);

            // The new room is instanced at once, because the portal hand-over below reads its
            // components.
            yield return StartCoroutine(GenCoroutine(CreateRoomInstance(cellFromRoom, stepDelay)));

            // Move the in and out portals of the room to the new room.
            if (!isRayInCell)
            {
                // The ray now runs through the new room, so the main path continues there.
                curCell.isMainPath = false;
                cellFromRoom.isMainPath = true;

                RoomGameZone newRoomGameZone = cellFromRoom.instance.GetComponent<RoomGameZone>();
                CellRoom newCellRoom = newRoomGameZone.room;

                // All three portal slots move to the new room, and the old room is left with none.
                newCellRoom.hasInPortal = curCellRoom.hasInPortal;
                newCellRoom.portalInKey = curCellRoom.portalInKey;

                newCellRoom.hasOutPortal = curCellRoom.hasOutPortal;
                newCellRoom.portalOutKey = curCellRoom.portalOutKey;
                             
                newCellRoom.hasSecondaryPortal = curCellRoom.hasSecondaryPortal;
                newCellRoom.portalSecondaryKey = curCellRoom.portalSecondaryKey;

                // Keys are reset to 0 together with their flags.
                curCellRoom.hasInPortal = curCellRoom.hasOutPortal = curCellRoom.hasSecondaryPortal = false;
                curCellRoom.portalInKey = curCellRoom.portalOutKey = curCellRoom.portalSecondaryKey = 0;
                     
                // The new room is taken out of any other zone and placed in the target zone,
                // unless it is already there.
                if (newRoomGameZone.zone != null && newRoomGameZone.zone != zone)
                {
                    newRoomGameZone.zone.UnregisterRoom(newRoomGameZone);
                }

                if (newRoomGameZone.zone != zone)
                {
                    zone.RegisterRoom(newRoomGameZone);
                }

                // The new room takes the old room's place in the zone's room order.
                zone.SwapRoomsOrder(curRoomZone, newRoomGameZone);   
            }
            else if (newCellCallback != null && cellFromRoom != null)
            {
                // Otherwise the old room stays on the path, and the caller continues with the new
                // room.
                newCellCallback.Invoke(cellFromRoom);
            }
        }     
        
        /// <summary>
        /// Adds one step of the main path, from prevCell to curCell, along rayDir. It may first
        /// split curCell, then registers curCell's room with zone and creates or finds the portal
        /// from the previous cell. Last, it sets the in, out and secondary portal keys and the path
        /// points.
        /// </summary>
        internal IEnumerator CreateMainPathCellPortals(Cell curCell, CellRoom curCellRoom, Cell prevCell, GameZone zone, Vector3 rayStart, Vector3 rayDir, Action<Cell> newCellCallback, float stepDelay = 0f)
        {
            if (curCell == null)
            {
                yield break;
            }

            RoomGameZone curRoomZone = curCellRoom.GetComponent<RoomGameZone>();
            // prevCell must already have an instance when it is given.
            CellRoom prevCellRoom = prevCell == null ? null : prevCell.instance.GetComponent<CellRoom>();
            
            // Only a cell already on the main path is split. The hall is never split.
            if (prevCell != null && curCell.isMainPath && curCell != hall)
            {
                // An open cell entered from a closed one is cut as a hallway. An open cell entered
                // from an open one is not split.
                if (curCell.isOpen && !prevCell.isOpen)
                {
                    // The callback swaps the captured locals to the new cell before the nested
                    // coroutine returns, so the steps after the yield work on the replacement.
                    yield return StartCoroutine(GenCoroutine(SplitMainPathHallway(rayStart, rayDir, zone, curCell, curCellRoom, prevCellRoom, (Cell result) =>
                    {
                        curCell = result;
                        curRoomZone = (result.instance == null ? null : result.instance.GetComponent<RoomGameZone>());
                        curCellRoom = (result.instance == null ? null : result.instance.GetComponent<CellRoom>());

                        if (newCellCallback != null)
                        {
                            newCellCallback.Invoke(result);
                        }
                    }, stepDelay)));
                }
                else if (!curCell.isOpen)
                {                    
                    // A closed cell is cut as a room, with the same swap of locals when the split
                    // reports a new cell.
                    yield return StartCoroutine(GenCoroutine(SplitMainPathRoom(rayStart, rayDir, zone, curCell, curCellRoom, prevCellRoom, (Cell result) =>
                    {
                        curCell = result;
                        curRoomZone = (result.instance == null ? null : result.instance.GetComponent<RoomGameZone>());
                        curCellRoom = (result.instance == null ? null : result.instance.GetComponent<CellRoom>());

                        if (newCellCallback != null)
                        {
                            newCellCallback.Invoke(result);
                        }
                    }, stepDelay)));
                }
            }

            // The room is moved from any other zone into this one.
            if (curRoomZone.zone != null && (curRoomZone.zone != zone))
            {
                curRoomZone.zone.UnregisterRoom(curRoomZone); 
            }
            if (curRoomZone.zone != zone)
            {
                zone.RegisterRoom(curRoomZone);     
            }
            // A cell joining the main path for the first time gets its place in the zone order
            // adjusted.
            if (!curCell.isMainPath)
            {
                if (curRoomZone.zone != null)
                {
                    curRoomZone.zone.ReorderRoomAndIncrement(curRoomZone); 
                }
                else
                {
                    zone.ReorderRoomAndIncrement(curRoomZone);
                }     
            }

            // Set after the zone handling above, so that handling sees whether the cell was on the
            // path before.
            curCell.isMainPath = true;
            
            if (prevCell != null)
            {
                // The same snapped direction used by the splits.
                CellDirection toDir = CellDirections.ToClosestDirection(new Vector2XZ(rayDir));
                DoorWay prevDoorWay = null;

                // If either side is closed, a portal is created or reused. Between two open cells
                // the portal has to exist already from the hallway carving.
                if (!curCell.isOpen || !prevCell.isOpen)
                {
                    const float doorBreadth = 1;
                    const float minDoorBreadth = 3;
                    // Way Back makes curCell the portal's front cell, facing the path's direction
                    // of travel.
                    prevDoorWay = AddPortalCellAgainstCell(prevCell, curCell, toDir, doorBreadth, minDoorBreadth, DoorWay.Way.Back);

                    // When no direct portal fits, the path goes through a side cell that touches
                    // both.
                    if (prevDoorWay == null)
                    {
                        Cell middleCell = null;
                        // The side-cell search sets middleCell when it makes the first of the two
                        // portals.
                        prevDoorWay = FindSideCellToAddDoors(prevCell, curCell, toDir, doorBreadth, minDoorBreadth, ref middleCell, DoorWay.Way.Back);

                        if (prevDoorWay != null)
                        {
                            // The middle cell is processed as a path step of its own, with no
                            // callback. The door step below then starts from the middle cell.
                            if (middleCell != null && middleCell.instance != null)
                            {
                                yield return StartCoroutine(GenCoroutine(CreateMainPathCellPortals(middleCell, middleCell.instance.GetComponent<CellRoom>(), prevCell, zone, rayStart, rayDir, null, stepDelay)));

                                // The middle cell is now the previous cell, so the out portal and
                                // pathTo below go to it.
                                prevCell = middleCell;
                                prevCellRoom = middleCell.instance.GetComponent<CellRoom>();
                            }
                        }
                        else
                        {
                            Debug.LogError("Cant add a door along main path from " + prevCell.name + " to " + curCell.name);
                        }
                    }
                }
                else
                {
                    // Same door size constants as the closed case. Between open cells nothing new
                    // is built.
                    const float doorBreadth = 1;
                    const float minDoorBreadth = 3;
                    prevDoorWay = FindPortalCellAgainstCell(prevCell, curCell, toDir, doorBreadth, minDoorBreadth, DoorWay.Way.Back);
                   
                    if (prevDoorWay == null)
                    {
                        Debug.LogError("Cant find a doorway along main path from " + prevCell.name + " to " + curCell.name);
                    }
                }

                // On success curCell records the portal as its in portal.
                if (prevDoorWay != null)
                {
                    curCellRoom.hasInPortal = true;
                    curCellRoom.portalInKey = prevDoorWay.portalKey;

                    // The previous room's old out portal, if any, is kept as its secondary portal
                    // before being replaced.
                    if (prevCellRoom != null)
                    {
                        if (prevCellRoom.hasOutPortal)
                        {
                            prevCellRoom.hasSecondaryPortal = true;
                            prevCellRoom.portalSecondaryKey = prevCellRoom.portalOutKey;
                        }

                        prevCellRoom.hasOutPortal = true;
                        prevCellRoom.portalOutKey = prevDoorWay.portalKey;
                    }

                    // pathTo and pathFrom are the door position. SplitMainPathHallway compares
                    // pathTo against the overlap centre to choose the cut.
                    prevCell.pathTo = prevDoorWay.position;
                    curCell.pathFrom = prevDoorWay.position;
                }
            }
        }

        /// <summary>
        /// Looks for a third cell next to prevCell in toDir that also touches curCell. It builds
        /// portals prev to side to cur, trying the turn on both legs, and returns the portal into
        /// curCell.
        /// </summary>
        private DoorWay FindSideCellToAddDoors(Cell prevCell, Cell curCell, CellDirection toDir, float doorBreadth, float minDoorBreadth, 
            ref Cell middleCell, DoorWay.Way way = DoorWay.Way.None)
        {
            if (curCell == null || prevCell == null)
            {
                Debug.LogError("Problem with the generation, null cells.");
                return null;
            }

            // The direct edge is used only to learn which side of prevCell the connection lies on.
            CellEdge connectEdge = prevCell.FindEdge(curCell, toDir);

            if (connectEdge == null)
            {
                Debug.LogError("Problem with the generation, null cellEdge.");
                return null;
            }

            // sideDir is the sign of the edge position relative to prevCell's centre, on the axis
            // where toDir is zero.
            Vector2 dirV = CellDirections.ToVector2(toDir);
            Vector2 epos2center = connectEdge.position - prevCell.surface.center;
            
            // Example: toDir vector (1,0) and an edge offset from the centre of (3,-2) give
            // (0,-1), so the side cell is searched toward -y.
            Vector2 epos2centerInSideDir = new Vector2(Mathf.Approximately(0, dirV.x) ? Mathf.Sign(epos2center.x) : 0, Mathf.Approximately(0, dirV.y) ? Mathf.Sign(epos2center.y) : 0);
            CellDirection sideDir = CellDirections.ToClosestDirection(epos2centerInSideDir);

            DoorWay doorWay = null;
            // Candidates are the other neighbours of prevCell in toDir. curCell itself is skipped.
            foreach (CellEdge edge in prevCell.edges[(int)toDir])
            {
                Cell sideCell = edge.otherCell;
                if (curCell == sideCell)
                {
                    continue;
                }

                // First try: prev to side along toDir, then side to cur along sideDir.
                if(doorWay == null)
                {
                    doorWay = AddDoorsBySideCell(prevCell, curCell, toDir, sideDir, sideCell, doorBreadth, minDoorBreadth, ref middleCell, way);
                }

                // Second try with the two directions swapped.
                if (doorWay == null)
                {
                    doorWay = AddDoorsBySideCell(prevCell, curCell, sideDir, toDir, sideCell, doorBreadth, minDoorBreadth, ref middleCell, way);
                }

                if (doorWay != null)
                {
                    break;
                }
            }

            return doorWay;
        }

        /// <summary>
        /// Requires an edge from sideCell to curCell in sideDir. It then builds the portal from
        /// prevCell to sideCell, and after that the portal from sideCell to curCell.
        /// </summary>
        private DoorWay AddDoorsBySideCell(Cell prevCell, Cell curCell, CellDirection toDir, CellDirection sideDir, Cell sideCell, float doorBreadth, float minDoorBreadth, 
            ref Cell middleCell, DoorWay.Way way = DoorWay.Way.None)
        {
            DoorWay doorWay = null;

            CellEdge middleEdge = sideCell.FindEdge(curCell, sideDir);

            if (middleEdge != null)
            {
                DoorWay frontDoorWay = AddPortalCellAgainstCell(prevCell, sideCell, toDir, doorBreadth, minDoorBreadth, way);

                if (frontDoorWay != null)
                {
                    // middleCell is set as soon as the first portal exists. The returned value is
                    // the second portal, or null.
                    middleCell = sideCell;
                    doorWay = AddPortalCellAgainstCell(sideCell, curCell, sideDir, doorBreadth, minDoorBreadth, way);
                }
            }

            return doorWay;
        }

        /// <summary>
        /// Resolves the portal's two neighbour cells by key. A missing key leaves null, which the
        /// next overload looks up once more before it gives up.
        /// </summary>
        internal void InstantiateDoor(int portalKey)
        {
            PortalCell cell = (PortalCell)hierarchy[portalKey];
            Cell neighbour0 = null, neighbour1 = null;
            hierarchy.TryGetValue(cell.neighbors[0], out neighbour0);
            hierarchy.TryGetValue(cell.neighbors[1], out neighbour1);
            InstantiateDoor(cell, neighbour0, neighbour1);
        }

        /// <summary>
        /// Gives up when either neighbour is missing. Otherwise it reads the CellRoom components
        /// from their instances.
        /// </summary>
        internal void InstantiateDoor(PortalCell portal, Cell neighbour0, Cell neighbour1)
        {
            if (neighbour0 == null && !hierarchy.TryGetValue(portal.neighbors[0], out neighbour0))
            {
                return;
            }

            if (neighbour1 == null && !hierarchy.TryGetValue(portal.neighbors[1], out neighbour1))
            {
                return;
            }

            CellRoom cellRoom0 = neighbour0.instance.GetComponent<CellRoom>(), cellRoom1 = neighbour1.instance.GetComponent<CellRoom>();

            InstantiateDoor(portal, cellRoom0, cellRoom1, null);
        }

        /// <summary>
        /// Places at most one door object in a portal and marks it with hasDoor. It also fixes the
        /// portal's front direction when none was set, and registers the door as a Lockable with
        /// the game zone.
        /// </summary>
        internal void InstantiateDoor(PortalCell portal, CellRoom cellRoom0, CellRoom cellRoom1, Transform prefabDoor = null)
        {
            // A portal with no instance yet is skipped, so doors can only be placed after
            // CreateMeshInstances.
            if (portal == null || !portal.instance || portal.hasDoor || cellRoom0 == null || cellRoom1 == null)
            {
                return;
            }

            CellDirection doorDir;
            // CellDirection.Count marks an unset front. When a front is set, the door faces across
            // it.
            if (portal.frontDir != CellDirection.Count)
            {
                doorDir = CellDirections.Side(portal.frontDir);
            }
            else
            {
                // The door direction comes from the portal's longer side. Example: a surface of 3
                // by 0 gives (1,0), so the door runs along x.
                Vector2XZ v2DoorDir = new Vector2XZ(portal.surface.size);
                Vector2 doorDirVec = v2DoorDir.normalized.xz;
                doorDir = CellDirections.ToClosestDirection(doorDirVec);

                // The front is across the door. The flips below make it point toward neighbors[0],
                // which matches how AddPortalCellAgainstCell sets frontDir for a Front portal.
                portal.frontDir = CellDirections.Side(doorDir);
                Vector2 centerTocenter = cellRoom0.surfaceRect.center - portal.surface.center;

                // When cellRoom0 lies in the front direction, the front is flipped only if
                // cellRoom0 is not neighbors[0]. Otherwise the same test is made with cellRoom1.
                if (Vector2.Dot(centerTocenter, CellDirections.ToVector2(portal.frontDir)) > 0)
                {
                    if (cellRoom0.key != portal.neighbors[0])
                    {
                        portal.frontDir = CellDirections.Opposite(portal.frontDir);
                    }
                }
                else
                {
                    if (cellRoom1.key != portal.neighbors[0])
                    {
                        portal.frontDir = CellDirections.Opposite(portal.frontDir);
                    }
                }

                // neighbors[0] is always taken as the front cell on this path.
                portal.frontCell = portal.neighbors[0];
            }

            GameObject newDoor = null;

            // With generateDoors off, no door or door wall is placed, but the front direction
            // above is still set.
            if (generateDoors)
            {
                if (prefabDoor == null)
                {
                    // Between two open rooms a door is placed only when they belong to different
                    // zones. In the same zone prefabDoor stays null, so useDoor becomes false.
                    if (cellRoom0.isOpen && cellRoom1.isOpen)
                    {
                        RoomGameZone gameZone0 = cellRoom0.GetComponent<RoomGameZone>();
                        RoomGameZone gameZone1 = cellRoom1.GetComponent<RoomGameZone>();

                        if (gameZone0 && gameZone1 && gameZone0.zone != gameZone1.zone)
                        {
                            prefabDoor = building.GetPrefabFromTheme(new Label("door"), new Label("hall2hall"));
                        }
                    }
                    else
                    {
                        prefabDoor = building.GetPrefabFromTheme(true, new Label("door"));
                    }
                }

                // A prefab stored on the portal (jail and IDS doors) wins over both the argument
                // and the theme choice.
                prefabDoor = portal.prefabDoor ? portal.prefabDoor : prefabDoor;
                bool useDoor = false, useDoorWay = false;

                // useDoor and useDoorWay become true if any neighbour's generator asks for them.
                foreach (int neighbourKey in portal.neighbors)
                {
                    Cell cell = null;
                    if (!hierarchy.TryGetValue(neighbourKey, out cell))
                    {
                        continue;
                    }

                    RoomGenerator roomGenerator = cell.instance.GetComponent<RoomGenerator>();
                    if (roomGenerator)
                    {
                        useDoor |= roomGenerator.generateDoors;
                        useDoorWay |= roomGenerator.generateDoorWall;
                    }
                }

                RoomGenerator generator0 = cellRoom0.GetComponent<RoomGenerator>(), generator1 = cellRoom1.GetComponent<RoomGenerator>();

                useDoor = prefabDoor && (useDoor || ((generator0 && generator0.generateDoors) || (generator1 && generator1.generateDoors)));

                // A door-wall tile is placed under a neighbour's "Walls" child only when that
                // neighbour has a door-wall prefab, does not build door walls itself, and the two
                // rooms are not both open.
                if (useDoorWay)
                {
                    Transform prefabDoorWay = null;
                    for (int l = 0; l < 2; ++l)
                    {
                        RoomGenerator neighbourGenerator = hierarchy[portal.neighbors[l]].instance.GetComponent<RoomGenerator>();
                        prefabDoorWay = neighbourGenerator.prefabDoorWall;

                        if (prefabDoorWay == null)
                        {
                            continue;
                        }

                        if (neighbourGenerator.generateDoorWall || (cellRoom0.isOpen && cellRoom1.isOpen))
                        {
                            continue;
                        }

                        // The tile is keyed by the neighbour room's key and a stable hash of
                        // "Walls".
                        RoomGenerator.InstantiateWallTile(
                            prefabDoorWay.name, prefabDoorWay, portal.surface.center, Vector2.one,
                            doorDir, unitMeter, neighbourGenerator.transform.Find("Walls"),
                            neighbourGenerator.room.key, "Walls".GetStableHashCode());
                    }
                }

                // The new door is parented to the portal object and keyed by the portal key, and
                // hasDoor blocks a second door in the same portal.
                if (useDoor && !portal.hasDoor)
                {
                    newDoor = RoomGenerator.InstantiateWallTile(
                        "GenDoor", prefabDoor, portal.surface.center, Vector2.one, doorDir,
                        unitMeter, portal.instance.transform, portal.Key, 0);

                    portal.hasDoor = true;
                }
            }

            // The door is registered only if one was made and a game zone exists.
            if (gameZone != null && newDoor != null) 
            {
                gameZone.RegisterDoor(newDoor.GetComponent<Lockable>());
            }
        }

        /// <summary>
        /// Runs in three passes. First, each remaining portal becomes a SimplePortal object with
        /// front and back sectors. Next, every hall and closed room in each zone builds its doors
        /// and contents. Last, each sector gets the portal list gathered on its cell.
        /// </summary>
        private IEnumerator CreateMeshInstances(float stepDelay = 0f)
        {
            // portalList is rebuilt on each run and keeps only keys still found in the hierarchy.
            portalList = new List<int>(portals.Count);
            while (portals.Count > 0)
            {
                int portalKey = portals.Dequeue();
                Cell portal = null;

                if (!hierarchy.TryGetValue(portalKey, out portal))
                {
                    continue;
                }

                portalList.Add(portalKey);

                // The portal object goes under its cell's parent object, or under this floor.
                Transform parent = portal.GetParentTransform(this.transform);

                GameObject go = new GameObject(portal.name, typeof(SimplePortal));
                go.name = portal.name;
                SimplePortal goPortal = go.GetComponent<SimplePortal>();

                // Get the direction of the portal compared to_its center.
                Vector2XZ v2 = new Vector2XZ(portal.surface.size).normalized;
                // Portal surfaces are thin along one axis, so the normalized size points along the
                // portal.
                CellDirection portalDir = CellDirections.ToClosestDirection(v2);

                // Compute the position of the sector, in the middle of the portal.
                Vector3 pos = new Vector3(portal.surface.center.x, levelHeight * 0.5f, portal.surface.center.y);
                // Centred on the portal surface, halfway up the floor.
                go.transform.position = pos;

                // Compute the rotation and set the scale, according to the direction of the door
                Quaternion rot = Quaternion.FromToRotation(Vector3.right, (Vector3)v2);
                // Turns world right onto the portal's long axis. Example: a surface of 0 by 3
                // gives (0,1), a 90 degree turn.
                go.transform.rotation = rot;

                // After a turn the x and z sizes are swapped so that local x still spans the
                // portal. Each side is at least 1, so a zero-thickness portal still has volume.
                if (Quaternion.Angle(Quaternion.identity, rot) > 0)
                {
                    go.transform.localScale =
                        new Vector3(Mathf.Max(portal.surface.size.y, 1), levelHeight, Mathf.Max(portal.surface.size.x, 1));
                }
                else
                {
                    go.transform.localScale =
                        new Vector3(Mathf.Max(portal.surface.size.x, 1), levelHeight, Mathf.Max(portal.surface.size.y, 1));
                }
                
                go.transform.parent = parent;
                portal.instance = go;

                // Both neighbours must exist in the hierarchy, because the sectors are read from
                // their instances.
                Cell cell0 = hierarchy[portal.neighbors[0]];
                Cell cell1 = hierarchy[portal.neighbors[1]];

                // Compute front and back
                Vector3[] vertices = goPortal.hullMesh.vertices;
                Matrix4x4 worldV = go.transform.localToWorldMatrix;
                // The plane is built from the first three hull vertices in world space, so its
                // normal is the portal's facing.
                Plane plane = new Plane(worldV.MultiplyPoint3x4(vertices[0]),
                    worldV.MultiplyPoint3x4(vertices[1]),
                    worldV.MultiplyPoint3x4(vertices[2]));

                Vector3 neighbourpos0 = new Vector3(cell0.surface.center.x, 0, cell0.surface.center.y);
                Cell frontCell = null;
                Cell backCell = null;
                // The neighbour whose centre lies on the positive side of the plane is the front.
                // Only cell0 is tested, and cell1 takes the other role.
                if (Vector3.Dot(neighbourpos0 - pos, plane.normal) > 0)
                {
                    frontCell = cell0;
                    backCell = cell1;
                }
                else
                {
                    frontCell = cell1;
                    backCell = cell0;
                }

                // Corner pieces are added only for open portals. The front and back cells decide
                // where they go.
                InstantiateOutCorners(portal, portalDir, new Vector2XZ(plane.normal).xz, frontCell, backCell);

                SimpleSector frontSector = frontCell.instance.GetComponent<SimpleSector>();
                SimpleSector backSector = backCell.instance.GetComponent<SimpleSector>();

                goPortal.front = frontSector;
                goPortal.back = backSector;

                // A portal between two open cells is not added to the cells' portal lists, so it
                // does not appear in their sectors' portal arrays.
                if (!frontCell.isOpen || !backCell.isOpen)
                {
                    frontCell.portals.Add(goPortal);
                    backCell.portals.Add(goPortal);
                }

                if (stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }                
            }

            // Instanciating from hall should be in this loop.            
            foreach (GameZone zone in gameZone.zones)
            {
                foreach (RoomGameZone hall in zone.halls)
                {
                    // Halls and rooms run only after the portals exist, because
                    // CreateDoorsFromCell reads the cell's doors.
                    if (hall == null || hall.room == null)
                    {
                        continue;
                    }

                    RoomGenerator curGenerator = hall.GetComponent<RoomGenerator>();
                    if (curGenerator == null)
                    {
                        continue;
                    }

                    curGenerator.CreateDoorsFromCell(hierarchy[hall.room.key]);

                    // Rooms in zones off the main path keep their doors but do not generate
                    // modules.
                    if (!zone.isMainPath)
                    {
                        curGenerator.generateModules = false;   
                    }

                    curGenerator.Generate();
                }

                // Open rooms are skipped here, so only closed rooms are generated in this loop.
                foreach (RoomGameZone cur in zone.rooms)
                {
                    if (cur.room == null || cur.room.isOpen)
                    {
                        continue;
                    }

                    RoomGenerator curGenerator = cur.GetComponent<RoomGenerator>();
                    if (curGenerator == null)
                    {
                        continue;
                    }

                    curGenerator.CreateDoorsFromCell(hierarchy[cur.room.key]);

                    if (!zone.isMainPath)
                    {
                        curGenerator.generateModules = false;
                    }
                    curGenerator.Generate();
                }
            }

            // The sectors queue holds room keys, even though the local variable is named portal.
            while (sectors.Count > 0)
            {
                int sectorKey = sectors.Dequeue();
                Cell portal = null;

                if (!hierarchy.TryGetValue(sectorKey, out portal))
                {
                    continue;
                }

                // The array is copied from the cell's portal list, which was filled in the first
                // pass.
                SimpleSector sector = portal.instance.GetComponent<SimpleSector>();
                sector.portals = portal.portals.ToArray();

                if (stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }
        }

        /// <summary>
        /// Places outer corner pieces at the ends of an open portal, where the front and back cells
        /// do not line up. Nothing is placed without a specific theme or an OuterCorner prefab.
        /// </summary>
        private void InstantiateOutCorners(
            Cell portal,
            CellDirection sideDirection, Vector2 portalNormal,
            Cell frontCell, Cell backCell)
        {
            if (!portal.isOpen)
            {
                return;
            }

            if(building.specificTheme == null)
            {
                return;
            }

            Transform OuterCorner = building.GetPrefabFromTheme(
                new Label("OuterCorner"));

            if (OuterCorner == null)
            {
                return;
            }

            // min and max are the portal's two ends in world XZ, built from its centre and half
            // its size.
            Vector2XZ min = new Vector2XZ(portal.surface.center) - new Vector2XZ(portal.surface.size * 0.5f);
            Vector2XZ max = new Vector2XZ(portal.surface.center) + new Vector2XZ(portal.surface.size * 0.5f);

            // Each difference shows how far a cell's edge extends past the portal end along the
            // side axis.
            Vector2 minfr = portal.surface.min - frontCell.surface.min;
            Vector2 minba = portal.surface.min - backCell.surface.min;
            Vector2 maxfr = portal.surface.max - frontCell.surface.max;
            Vector2 maxba = portal.surface.max - backCell.surface.max;

            // Portals in either cell that overlap this one on the side axis, in both directions,
            // are gathered here.
            List<Rect> adjacency = new List<Rect>();
            frontCell.FindAdjacentOverlappingPortals(portal.surface, sideDirection, adjacency);
            backCell.FindAdjacentOverlappingPortals(portal.surface, sideDirection, adjacency);
            frontCell.FindAdjacentOverlappingPortals(portal.surface, CellDirections.Opposite(sideDirection), adjacency);
            backCell.FindAdjacentOverlappingPortals(portal.surface, CellDirections.Opposite(sideDirection), adjacency);

            bool hasAdjacentOnMin = false;
            bool hasAdjacentOnMax = false;

            for (int i = 0, count = adjacency.Count; i < count; ++i)
            {
                Rect overlappingRect = adjacency[i];

                // A neighbouring portal that shares this portal's min or max corner already covers
                // that end, so no corner is placed there.
                if (portal.surface.min == overlappingRect.min)
                {
                    hasAdjacentOnMin = true;
                }

                if (portal.surface.max == overlappingRect.max)
                {
                    hasAdjacentOnMax = true;
                }
            }

            // Only the component along sideDirection matters for the comparison.
            Vector2 sideVector = CellDirections.ToVector2(sideDirection);
            float dotfrontUsedToCenter = Vector2.Dot(minfr, sideVector);
            float dotbacckUsedFromCenter = Vector2.Dot(minba, sideVector);

            // Example: on the side axis the portal min is 5, the front min is 5 and the back min
            // is 0. That gives 0 for front and 5 for back, so the back cell reaches further and
            // the corner faces against the normal. Equal reach places no corner.
            if (!hasAdjacentOnMin)
            {
                if (dotfrontUsedToCenter < dotbacckUsedFromCenter)
                {
                    CellDirection doorOrthoDir = CellDirections.ToClosestDirection(-portalNormal);
                    RoomGenerator.InstantiateWallTile("GenOuterCorner", OuterCorner, min.xz, Vector2.zero, doorOrthoDir, unitMeter, frontCell.instance.transform, frontCell.Key, "Walls".GetStableHashCode());
                }
                else if (dotfrontUsedToCenter > dotbacckUsedFromCenter)
                {
                    CellDirection doorOrthoDir = CellDirections.Side(CellDirections.ToClosestDirection(-portalNormal));
                    RoomGenerator.InstantiateWallTile("GenOuterCorner", OuterCorner, min.xz, Vector2.zero, doorOrthoDir, unitMeter, frontCell.instance.transform, frontCell.Key, "Walls".GetStableHashCode());
                }
            }

            // The same test at the max end, with the comparisons and facings mirrored.
            float dotfrontUsedToCenterMax = Vector2.Dot(maxfr, sideVector);
            float dotbackUsedFromCenterMax = Vector2.Dot(maxba, sideVector);

            if (!hasAdjacentOnMax)
            {
                if (dotfrontUsedToCenterMax > dotbackUsedFromCenterMax)
                {
                    CellDirection doorOrthoDir = CellDirections.Side(CellDirections.ToClosestDirection(portalNormal));
                    RoomGenerator.InstantiateWallTile("GenOuterCorner", OuterCorner, max.xz, Vector2.zero, doorOrthoDir, unitMeter, frontCell.instance.transform, frontCell.Key, "Walls".GetStableHashCode());
                }
                else if (dotfrontUsedToCenterMax < dotbackUsedFromCenterMax)
                {
                    CellDirection doorOrthoDir = CellDirections.ToClosestDirection(portalNormal);
                    RoomGenerator.InstantiateWallTile("GenOuterCorner", OuterCorner, max.xz, Vector2.zero, doorOrthoDir, unitMeter, frontCell.instance.transform, frontCell.Key, "Walls".GetStableHashCode());
                }
            }

            // Extra corners where the portal's min is flush with a cell's min on the side axis and
            // touches that cell's min or max on the other axis. Each is placed only if a
            // perpendicular portal is found in that direction.
            int axisIndex = CellDirections.AxisCoord(sideDirection);
            int otherAxisIndex = 1 - axisIndex;
            if (portal.surface.min[axisIndex] == frontCell.surface.min[axisIndex])
            {
                Vector2 sideSearch = Vector2.zero;
                if (portal.surface.min[otherAxisIndex] == frontCell.surface.min[otherAxisIndex] ||
                    portal.surface.min[otherAxisIndex] == frontCell.surface.max[otherAxisIndex])
                {
                    sideSearch[axisIndex] = -1;
                    CellDirection sideSearchDir = CellDirections.ToClosestDirection(sideSearch);

                    if (frontCell.FindPerpendicularOverlappingPortals(portal.surface, sideSearchDir))
                    {
                        RoomGenerator.InstantiateWallTile("GenOuterCorner", OuterCorner, min.xz,
                            Vector2.zero,
                            CellDirections.Opposite(sideSearchDir),
                            unitMeter,
                            frontCell.instance.transform,
                            frontCell.Key,
                            "Walls".GetStableHashCode());
                    }
                }
            }

            // The back-cell case searches toward +side and places the corner at max, but it is
            // still parented to the front cell and keyed by it.
            if (portal.surface.min[axisIndex] == backCell.surface.min[axisIndex])
            {
                Vector2 sideSearch = Vector2.zero;
                if (portal.surface.min[otherAxisIndex] == backCell.surface.min[otherAxisIndex] ||
                    portal.surface.min[otherAxisIndex] == backCell.surface.max[otherAxisIndex])
                {
                    sideSearch[axisIndex] = 1;
                    CellDirection sideSearchDir = CellDirections.ToClosestDirection(sideSearch);

                    if (backCell.FindPerpendicularOverlappingPortals(portal.surface, sideSearchDir))
                    {
                        RoomGenerator.InstantiateWallTile("GenOuterCorner", OuterCorner, max.xz,
                            Vector2.zero,
                            CellDirections.Opposite(sideSearchDir),
                            unitMeter,
                            frontCell.instance.transform,
                            frontCell.Key,
                            "Walls".GetStableHashCode());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the scene object for one cell. It picks the generator, wires the room components
        /// to each other, adds a trigger box and sector, and registers the room with the game zone.
        /// If no generator or CellRoom results, the cell's instance stays unset.
        /// </summary>
        protected IEnumerator CreateRoomInstance(Cell room, float stepDelay = 0f, params Label[] labels)
        {                            
            // Closed rooms use the room generator and the asset database.
            ModuleAssetDb _roomLib = roomAssetDb;
            RoomGenerator _roomGen = roomGenerator;

            // Open cells get no asset database. The hall uses hallGenerator and other open cells
            // use hallwayGenerator, each only when assigned, or else the room generator.
            if (room.isOpen)
            {
                _roomLib = null;

                if (room == hall && hallGenerator != null)
                {
                    _roomGen = hallGenerator;
                }
                else if (hallwayGenerator != null)
                {
                    _roomGen = hallwayGenerator;
                }
            }
            
            // Labels are passed through, so callers such as SplitForJail can ask for themed rooms.
            RoomGenerator newRoomGen = RoomGenerator.Create(room, roomConstraints, _roomLib, _roomGen, this, labels);
            if (!newRoomGen)
            {
                yield break;
            }

            CellRoom cellRoom = newRoomGen.GetComponent<CellRoom>();
            if (!cellRoom)
            {
                yield break;
            }

            // The generated object must carry RoomGrid and RoomGameZone next to CellRoom. They are
            // read without null checks.
            RoomGrid roomGrid = cellRoom.GetComponent<RoomGrid>();
            roomGrid.Room = cellRoom;

            RoomGameZone roomZone = (cellRoom.GetComponent<RoomGameZone>());
            roomZone.room = cellRoom;

            // The instance is set before the bounds are computed, and other steps use
            // cell.instance to reach the room.
            room.instance = newRoomGen.gameObject;

            // The trigger box uses the bounds as computed, with no offset.
            Bounds roomBounds = cellRoom.ComputeBounds();
            cellRoom.AddTriggerBox(roomBounds);

            // The sector bounds are shifted by the floor surface's min.
            roomBounds.SetMinMax(roomBounds.min - (Vector3)new Vector2XZ(surfaceRect.min),
                 roomBounds.max - (Vector3)new Vector2XZ(surfaceRect.min));

            // Only rooms that actually got a sector are queued, so the last pass of
            // CreateMeshInstances does not look for missing components.
            SimpleSector sector = cellRoom.AddSector(roomBounds);
            if (sector)
            {
                sectors.Enqueue(cellRoom.key);
            }

            // Registration is skipped without a game zone, so the room has no zone.
            if (gameZone != null)
            {
                gameZone.RegisterRoom(roomZone);
            }

            if (stepDelay > 0)
            {
                yield return new WaitForSeconds(stepDelay);
            }
        }

        /// <summary>
        /// Drains the given queue, so it is empty afterward. Keys no longer in the hierarchy are
        /// skipped.
        /// </summary>
        protected IEnumerator CreateRoomInstances(Queue<int> _rooms, RoomGenerator.RoomConstraints roomConstraints, float stepDelay = 0f)
        {
            while (_rooms.Count > 0)
            {
                int roomKey = _rooms.Dequeue();
                Cell room = null;

                if (!hierarchy.TryGetValue(roomKey, out room))
                {
                    continue;
                }
                
                yield return StartCoroutine(GenCoroutine(CreateRoomInstance(room, stepDelay)));
            }
        }

        /// <summary>
        /// Adds a NetSubSpace only to block cells. Other cells get null and go will not carry the
        /// component.
        /// </summary>
        public NetSubSpace AddSubNet(GameObject go, Cell room)
        {
            if (!room.isBlock)
            {
                return null;
            }

            NetSubSpace subnet = go.AddComponent<NetSubSpace>();

            return subnet;
        }

        #endregion
        #region BSP ALGO
        /// <summary>
        /// Returns true with probability splitIn3CellPbty. Each call draws one random value, so
        /// calling it in a different place shifts every later draw.
        /// </summary>
        private bool WantSplitCellIn3Or2()
        {
            if (rng.RandomValue < splitIn3CellPbty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Split a block, to_create sub-blocks or/and sub-rooms.
        /// </summary>
        private bool WantSplitBlock(ref Cell block)
        {
            // Open cells are never split again.
            if(block.isOpen)
                return false;

            // always split if too_big
            if (block.surface.Area() < minRoomArea * 2 ||
                minRoomWidth * 2 > block.surface.size.x && minRoomWidth * 2 > block.surface.size.y)
                return false;

            // Example, with minRoomArea 8 and minRoomWidth 3: 5x3 has area 15, under 16, so it is
            // kept. 6x5 has area 30 and a side not under 6, so it goes on. A block wider or longer
            // than the first zone always splits, and no random value is drawn.
            GameZone firstZone = gameZone != null ? gameZone.FirstGameZone : null;
            if (firstZone != null)
            {
                if (block.surface.size.x > firstZone.surface.size.x ||
                    block.surface.size.y > firstZone.surface.size.y)
                {
                    return true;
                }
            }

            // The random draw happens only when no rule above decided. It splits with probability
            // splitRoomPbty.
            if (rng.RandomValue > splitRoomPbty)
                return false;
            return true;
        }

        /// <summary>
        /// Decide whether or not a cell should start off as a hall
        /// and, if so, returns the generated hall.
        /// Suppose we are before the portal generation and suppose
        /// things have been made reachable.
        /// </summary>
        private bool CandidateForHall(Queue<int> blocks, ref Cell block)
        {
            // Tries to carve the floor's open hall out of this block. If it succeeds, it removes
            // the block from the hierarchy and queues the pieces around the hall as new blocks.
            if (!generateHall || gameZone == null)
            {
                // Dont want hall.
                return false;
            }

            // Only a block whose centre maps to the first zone's Hilbert index can hold the hall.
            GameZone firstZone = gameZone.FirstGameZone;

            if (firstZone == null || gameZone.GetHilbertIndex(new Vector2XZ(block.surface.center)) != firstZone.HilbertIndex)
            {
                return false;
            }

            // Initialize hall with a zone or with the block's surface.
            Rect hallblock = firstZone.surface;

            // Clamp the block with the firstZone
            hallblock = block.surface.Clamped(firstZone.surface) ;

            // GetSplitAxisIndex chooses the axis along which the later margin checks work. The
            // other axis is trimmed for area and room width.
            int splitAlongAxis = block.GetSplitAxisIndex();
            int notSplitAlongAxis = 1 - splitAlongAxis;

            // A later candidate replaces the current hall only if it lies in the zone, has its min
            // at 0 on x or y, and is not smaller.
            if (hall != null)
            {
                if (!firstZone.surface.Contains(hallblock.center) ||
                    (!Mathf.Approximately(0, hallblock.min.x) && !Mathf.Approximately(0, hallblock.min.y)) ||
                    hallblock.Area() < hall.surface.Area())
                {
                    // Already got one with big surface from this gamezone.
                    // and the hall does not snap to the corner of the gamezone.
                    return false;
                }
            }

            // The trims below change only hallblock. The block itself is not touched until the
            // end.
            float hallsurfacearea = hallblock.Area();

            // if too_large
            if (maxHallArea > 0 && hallsurfacearea > maxHallArea)
            {
                Vector2 hallsize = Vector2.zero;
                // Example: a hallblock 10 long on the split axis and 8 across, with maxHallArea
                // 40, becomes 4 across (Ceil of 40/10), so 10 by 4.
                hallsize[notSplitAlongAxis] = Mathf.Ceil(maxHallArea / hallblock.size[splitAlongAxis]);
                hallsize[splitAlongAxis] = hallblock.size[splitAlongAxis];

                Vector2 min1 = hallblock.position;
                // The trimmed hall stays at the end nearer the block centre. When the centre is
                // below it, the hall is anchored to its max.
                float dist = block.surface.center[notSplitAlongAxis] - hallblock.center[notSplitAlongAxis];

                if (dist < 0)
                {
                    min1[notSplitAlongAxis] = hallblock.max[notSplitAlongAxis] - hallsize[notSplitAlongAxis];
                }

                hallblock = new Rect(min1, hallsize);
            }

            // A leftover strip across the non-split axis that is too thin for a room is given to
            // the hall.
            if (minRoomWidth > 0 && !Mathf.Approximately(0, block.surface.size[notSplitAlongAxis] - hallblock.size[notSplitAlongAxis]))
            {
                if (block.surface.size[notSplitAlongAxis] - hallblock.size[notSplitAlongAxis] < minRoomWidth)
                {
                    Vector2 hallsize = hallblock.size;
                    // Example: the block is 10 across, the hall 8 and minRoomWidth 3. The leftover
                    // of 2 is below 3, so the hall becomes Min(10, Max(minHallSide, 10 - 3)) = 7
                    // if minHallSide is 7 or less.
                    hallsize[notSplitAlongAxis] = Mathf.Min(block.surface.size[notSplitAlongAxis],
                        Mathf.Max(minHallSide, block.surface.size[notSplitAlongAxis] - Mathf.Floor(minRoomWidth)));

                    Vector2 min2 = hallblock.position;
                    float dist = block.surface.center[notSplitAlongAxis] - hallblock.center[notSplitAlongAxis];

                    if (dist < 0)
                    {
                        min2[notSplitAlongAxis] = hallblock.max[notSplitAlongAxis] - hallsize[notSplitAlongAxis];
                    }

                    hallblock = new Rect(min2, hallsize);
                }
            }

            if (minHallSide > 0 && !Mathf.Approximately(0, block.surface.size[notSplitAlongAxis] - hallblock.size[notSplitAlongAxis]))
            {
                // Widens a hall thinner than minHallSide, but never past the block.
                if (hallblock.size[notSplitAlongAxis] < minHallSide)
                {
                    Vector2 hallsize = hallblock.size;
                    hallsize[notSplitAlongAxis] = Mathf.Min(minHallSide, block.surface.size[notSplitAlongAxis]);

                    Vector2 min2 = hallblock.position;
                    float dist = block.surface.center[notSplitAlongAxis] - hallblock.center[notSplitAlongAxis];

                    if (dist < 0)
                    {
                        min2[notSplitAlongAxis] = hallblock.max[notSplitAlongAxis] - hallsize[notSplitAlongAxis];
                    }

                    hallblock = new Rect(min2, hallsize);
                }
            }

            // Adjust changes that will occur on the split axis.
            float hallSpaceOnMin = block.surface.min[splitAlongAxis] - hallblock.min[splitAlongAxis];

            // Along the split axis, a gap below minRoomWidth at the min end is widened to
            // minRoomWidth by moving the hall's start. Example: block min 0 and hall min 1 give a
            // gap of -1, so the hall starts at 3 and loses 2 in length.
            if (!Mathf.Approximately(0, hallSpaceOnMin) &&
                Mathf.Abs(hallSpaceOnMin) < minRoomWidth)
            {
                // Reminder that hallSpaceOnMin can be a negative value
                Vector2 hallpos = hallblock.position;
                hallpos[splitAlongAxis] = block.surface.min[splitAlongAxis] + minRoomWidth;
                Vector2 hallsize = hallblock.size;
                hallsize[splitAlongAxis] = hallblock.size[splitAlongAxis] -
                    (minRoomWidth - Mathf.Abs(hallSpaceOnMin));

                hallblock = new Rect(hallpos, hallsize);
            }

            float hallSpaceOnMax = block.surface.max[splitAlongAxis] - hallblock.max[splitAlongAxis];

            // At the max end the hall is shortened so the gap becomes minRoomWidth. Its position
            // stays the same.
            if (!Mathf.Approximately(0, hallSpaceOnMax) &&
                hallSpaceOnMax < minRoomWidth)
            {
                Vector2 hallpos = hallblock.position;

                Vector2 hallsize = hallblock.size;
                hallsize[splitAlongAxis] = hallblock.size[splitAlongAxis] -
                    (minRoomWidth - hallSpaceOnMax);

                hallblock = new Rect(hallpos, hallsize);
            }

            // Rejects a hall with no area or one that the margins shrank under minHallSide.
            if (Mathf.Approximately(hallblock.Area(), 0) || (minHallSide > 0 &&
                (hallblock.size.x < minHallSide || hallblock.size.y < minHallSide)))
            {
                return false;
            }

            Rect newRect;
            // Substract5 returns the hall rectangle in newRect and the pieces of the block around
            // it.
            Rect[] remainingRect = block.surface.Substract5(hallblock, out newRect);
            if (Mathf.Approximately(newRect.Area(), 0))
            {
                return false;
            }

            // The hall must fit inside the block. A hall larger than the block means the
            // subtraction failed.
            if (newRect.Area() > block.surface.Area())
            {
                return false;
            }

            // The old hall becomes a closed block again and is requeued, so BlocksToRooms splits
            // it or turns it into a room.
            if (hall != null)
            {
                hall.isBlock = true;
                hall.isOpen = false;
                blocks.Enqueue(hall.Key);
            }

            // The new hall is open and not a block. It is added only to the hierarchy, not to any
            // queue.
            hall = new Cell(hierarchy, block.parent, "Hall");
            hall.isBlock = false;
            hall.isOpen = true;


            hall.surface = newRect;
            hierarchy.Add(hall.Key, hall);

            // The hall takes over all of the block's neighbours.
            for (int edgedir = 0; edgedir < CellDirections.Count; ++edgedir)
            {
                CellDirection edgeAlongDir = (CellDirection)edgedir;
                CellEdge[] curEdges = block.GetEdges(edgeAlongDir);
                foreach (CellEdge edge in curEdges)
                {
                    CellEdge.CreateOppositeEdges(hall, edge.otherCell, edgeAlongDir);
                }
            }

            // Pieces with no area are dropped. The others become closed blocks in the blocks
            // queue.
            for (int i = 0, rectCount = remainingRect.Length; i < rectCount; ++i)
            {
                if (Mathf.Approximately(remainingRect[i].Area(), 0))
                {
                    continue;
                }

                Cell hallNeighbor = new Cell(hierarchy, block.parent, "Block");
                hallNeighbor.isBlock = true;
                hallNeighbor.isOpen = false;
                hallNeighbor.surface = remainingRect[i];
                hierarchy.Add(hallNeighbor.Key, hallNeighbor);
                blocks.Enqueue(hallNeighbor.Key);

                // The direction from the hall centre to the piece's centre gives the edge between
                // them.
                Vector2 relativeDir = (remainingRect[i].center - newRect.center).normalized;
                CellDirection hallDir = CellDirections.ToClosestDirection(relativeDir);
                bool newEdge = CellEdge.CreateOppositeEdges(hall, hallNeighbor, hallDir);

                // Each piece also inherits the block's outer neighbours, except the new hall that
                // was just linked.
                for (int edgedir = 0; edgedir < CellDirections.Count; ++edgedir)
                {
                    CellDirection edgeAlongDir = (CellDirection)edgedir;

                    CellEdge[] curEdges = block.GetEdges(edgeAlongDir);
                    foreach (CellEdge edge in curEdges)
                    {
                        if (edge.otherCell == hall)
                        {
                            continue;
                        }

                        bool newEdge2 = CellEdge.CreateOppositeEdges(hallNeighbor, edge.otherCell, edgeAlongDir);
                    }
                }
            }

            // After this the block has no edges and no hierarchy entry. BlocksToRooms may still
            // queue its key into rooms, and later consumers skip it because the key is missing.
            block.RemoveAllEdges();
            Debug.Log("remove block used for hall: " + block.name);
            hierarchy.Remove(block.Key);

            return true;
        }

        /// <summary>
        /// Recursively splits the floor rectangle into chunks separated by hallways, until the hall
        /// area reaches maxHallRate or nothing can be split. Then it finalizes the block tree's
        /// hallways and turns the remaining chunks into blocks.
        /// </summary>
        private IEnumerator CellsToBlocks(float stepDelay = 0f)
        {
            // A floor with zero width or depth creates no cells, so every later queue stays empty.
            if (surfaceRect.size.x == 0 || surfaceRect.size.y == 0)
            {
                yield break;
            }

            // The root cell covers the whole surfaceRect and is the first chunk.
            Cell rootCell = new Cell(hierarchy, surfaceRect);

            int rootKey = rootCell.Key;
            hierarchy.Add(rootKey, rootCell);
            chunks.Enqueue(rootKey);

            // The ratio is checked before each chunk, so the last split can push it past
            // maxHallRate.
            while (chunks.Count > 0 &&
                surfaceRect.Area() > 0 && (TotalHallArea / surfaceRect.Area()) < maxHallRate)
            {
                int chunkKey = chunks.Dequeue();
                Cell chunk = null;
                if (!hierarchy.TryGetValue(chunkKey, out chunk))
                {
                    continue;
                }

                // Example: with minRoomWidth 3 and hallWidth 4, a side must be over 10 to fit two
                // rooms and a hallway, and the area must be over twice minRoomArea.
                bool hasSurfaceConstraint = chunk.surface.Area() > minRoomArea * 2;
                bool hasRoomHallSize = chunk.surface.size[0] > 2 * minRoomWidth + hallWidth;
                bool hasRoomHallSize2 = chunk.surface.size[1] > 2 * minRoomWidth + hallWidth;
                bool canSplit = hasSurfaceConstraint && (hasRoomHallSize || hasRoomHallSize2);

                // The three-way draw happens only when the chunk can be split at all, so chunks
                // that cannot split use no random value.
                bool isSplitIn3 = canSplit && WantSplitCellIn3Or2();
                bool canSplitIn2 = canSplit && !isSplitIn3;

                // The axis index is cast straight to a direction value.
                int splitDirIndex = chunk.GetSplitAxisIndex();
                CellDirection splitAlongDir = (CellDirection)splitDirIndex;

                if (canSplitIn2)
                {
                    // A two-way split needs an edge that has no hallway yet. The direction may be
                    // changed through the reference, and the result decides whether the split
                    // happens.
                    canSplit = chunk.FindEdgeWithoutHallway(ref splitAlongDir);
                }

                // A split chunk becomes a cluster (a grouping object later). A chunk that was not
                // split becomes a block.
                if (canSplit)
                {
                    SplitCell(chunk, isSplitIn3, splitAlongDir);
                    clusters.Enqueue(chunkKey);
                }
                else
                {
                    chunk.isBlock = true;
                    blocks.Enqueue(chunkKey);
                }
                if(stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }

            // Grid sections based on the first zone's size are added before the block tree's
            // hallways are split and registered.
            if (gameZone && gameZone.zones != null && gameZone.zones[0] != null)
            {
                Rect firstCellRect = new Rect(0, 0, gameZone.zones[0].surface.size.x, gameZone.zones[0].surface.size.y);

                blockTree.AddGridSections(surfaceRect, firstCellRect, 0);
            }

            blockTree.SplitAndRegisterHallways(hierarchy, hallways);

            // Chunks left when the hall ratio stopped the loop become blocks without further
            // splitting.
            while (chunks.Count > 0)
            {
                int blockKey = chunks.Dequeue();

                Cell block = null;
                if (!hierarchy.TryGetValue(blockKey, out block))
                {
                    continue;
                }

                block.isBlock = true;
                blocks.Enqueue(blockKey);

                if (stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }
        }

        /// <summary>
        /// Drains blocks, which also grows while this runs. CandidateForHall and SplitBlock add new
        /// blocks, so the loop ends only when every block became a room, the hall or a split
        /// parent.
        /// </summary>
        private IEnumerator BlocksToRooms(float stepDelay)
        {
            while (blocks.Count > 0)
            {
                int blockKey = blocks.Dequeue();

                Cell block = null;
                if (!hierarchy.TryGetValue(blockKey, out block))
                {
                    continue;
                }

                // The hall check runs for every block. A block that became the hall is not split.
                bool isCandidateForHall = CandidateForHall(blocks, ref block);
                // The same size test as in WantSplitBlock. A small block is not split and becomes
                // a room.
                bool isTooSmall = block.surface.Area() < minRoomArea * 2 ||
                    minRoomWidth * 2 > block.surface.size.x && minRoomWidth * 2 > block.surface.size.y;

                bool canSplit = !isCandidateForHall && !isTooSmall;

                // Blocks are only ever split in two here.
                bool isSplitIn3 = false;
                bool canSplitIn2 = canSplit && WantSplitBlock(ref block);

                int splitDirIndex = block.GetSplitAxisIndex();
                CellDirection splitAlongDir = (CellDirection)splitDirIndex;

                // A split block becomes a cluster, and its halves are queued as blocks or as a
                // room by SplitBlock.
                if (canSplitIn2)
                {
                    SplitBlock(block, isSplitIn3, splitAlongDir);
                    clusters.Enqueue(blockKey);
                }
                else if (!block.isOpen)
                {
                    // An open cell is never queued as a room.
                    rooms.Enqueue(blockKey);
                }

                if (stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }
        }

        #endregion
        #region Cell portals
        /// <summary>
        /// Creates portals from room to its neighbours in every direction, starting from a random
        /// direction. Without isRoom only open neighbours are used. Closed cells stop after
        /// portalMax new portals. Returns true and queues the room into reachable when it has at
        /// least one portal.
        /// </summary>
        private bool CreatePortalsInCellAgainstCells(Cell room, ref Queue<int> chunks, ref Queue<int> reachable, bool isRoom, int portalMax)
        {
            bool found = false;
            int Counter = 0;

            // iterate over cells that are open neighbors, or over
            // every neighbor when connecting rooms
            int firstDirection = rng.RandomRange(0, CellDirections.Count);
            // Example: with a first direction of 2 out of 4, the order is 2, 3, 0, 1.
            for (int j = 0; j < CellDirections.Count; ++j)
            {
                CellDirection roomToOtherDir = (CellDirection)((firstDirection + j) % CellDirections.Count);
                CellEdge[] curRoomCellEdges = room.GetEdges(roomToOtherDir);

                foreach (CellEdge edge in curRoomCellEdges)
                {
                    Cell otherCell = edge.otherCell;

                    if (!isRoom && !otherCell.isOpen)
                        continue;

                    // Neighbours that neither overlap nor touch cannot share a portal.
                    if (!room.surface.OverlapsOrTouches(otherCell.surface))
                    {
                        continue;
                    }

                    // An existing door counts as a connection, but not toward portalMax.
                    if (room.HasDoorConnectedTo(otherCell.Key, roomToOtherDir))
                    {
                        found = true;
                        continue;
                    }

                    const float doorBreadth = 1f;
                    const float minDoorBreadth = 3;

                    // Uses the shared door breadth of 1 and minimum of 3.
                    DoorWay newDoorWay = AddPortalCellAgainstCell(room, otherCell, roomToOtherDir, doorBreadth, minDoorBreadth);

                    found = found || (newDoorWay != null);

                    if (newDoorWay != null)
                    {
                        found = true;

                        // only limit the portal count for rooms
                        if (room.isOpen)
                        {
                            // Open cells connect to every neighbour. The limit applies only to
                            // closed rooms, so the portalMax given for hallways does not cap them.
                            continue;
                        }

                        // The counter rises only for new portals. With portalMax 1 a room gets at
                        // most one new door.
                        Counter++;

                        if (Counter == portalMax)
                        {
                            break;
                        }
                    }
                }
                // Stops the direction loop as well once a closed room has reached its limit.
                if (!room.isOpen && Counter == portalMax)
                {
                    break;
                }
            }

            // Rooms whose only links were already there are queued as reachable too.
            if (found)
            {
                reachable.Enqueue(room.Key);
            }

            return found;
        }

        /// <summary>
        /// Returns the existing doorway from cell to otherCell in that direction, after updating
        /// its way. Otherwise it builds a portal cell between them with mirrored doorways,
        /// neighbour links and front data, and queues it in portals. Returns null when no door
        /// surface fits.
        /// </summary>
        private DoorWay AddPortalCellAgainstCell(Cell cell, Cell otherCell, CellDirection dirRoomToOther, float doorBreadth,
            float minDoorBreadth = 3, DoorWay.Way way = DoorWay.Way.None)
        {
            DoorWay existingDoorWay = FindPortalCellAgainstCell(cell, otherCell, dirRoomToOther, doorBreadth, minDoorBreadth, way);
            if (existingDoorWay != null)
            {
                return existingDoorWay;
            }

            // A portal between two open cells is itself open, which lets InstantiateOutCorners
            // place corners for it.
            bool newPortalIsOpen = cell.isOpen && otherCell.isOpen;
            Rect newPortalSurface;

            if (!cell.ComputeDoorSurface(otherCell, dirRoomToOther, newPortalIsOpen, doorBreadth, minDoorBreadth, unitMeter, out newPortalSurface))
            {
                return null;
            }

            // The portal shares cell's parent, so its object is later placed under the same
            // grouping object.
            PortalCell portalCell = new PortalCell(hierarchy, cell.parent, "Portal");
            portalCell.isOpen = newPortalIsOpen;
            int portalKey = portalCell.Key;

            // neighbors is cleared and set to exactly two keys, cell first. Other code reads
            // neighbors[0] and [1].
            portalCell.neighbors.Clear();
            portalCell.neighbors.AddRange(new int[2] { cell.Key, otherCell.Key });

            // The far cell stores its doorway under the opposite direction.
            CellDirection otherSideFromPortal = CellDirections.Opposite(dirRoomToOther);

            DoorWay doorPair = new DoorWay(portalKey, otherCell.Key, newPortalSurface.center, way);
            // The far side gets the mirrored way: Front becomes Back, Back becomes Front, and None
            // stays None.
            DoorWay doorPairOther = new DoorWay(portalKey, cell.Key, newPortalSurface.center,
                (way == DoorWay.Way.None) ? way : way == DoorWay.Way.Front ? DoorWay.Way.Back : DoorWay.Way.Front);

            // Doorways are indexed by direction, which is how FindDoor and FindDoorFromDir find
            // them later.
            cell.doors[(int)dirRoomToOther].Add(doorPair);
            otherCell.doors[(int)otherSideFromPortal].Add(doorPairOther);

            cell.neighbors.Add(otherCell.Key);
            otherCell.neighbors.Add(cell.Key);

            // Surface of this portal.
            portalCell.surface = newPortalSurface;

            // Front makes cell the front, facing back toward it. Back makes otherCell the front,
            // facing along the direction.
            if (way != DoorWay.Way.None)
            {
                if (way == DoorWay.Way.Front)
                {
                    portalCell.frontCell = cell.Key;
                    portalCell.frontDir = otherSideFromPortal;
                }
                else
                {
                    portalCell.frontCell = otherCell.Key;
                    portalCell.frontDir = dirRoomToOther;
                }
            }

            // The portal is added to the hierarchy and the portals queue, so CreateMeshInstances
            // builds its object.
            hierarchy.Add(portalKey, portalCell);
            portals.Enqueue(portalKey);

            // Mark as reachable
            cell.isReachable = true;
            // Both cells count as reachable once any portal links them.
            otherCell.isReachable = true;

            // The returned doorway is the one stored on cell, whose roomKey is otherCell.
            return doorPair;
        }

        /// <summary>
        /// Returns the existing doorway from cell to otherCell in that direction, or null. If the
        /// stored way differs from the requested one, it rewrites both doorways and the portal's
        /// front data to match.
        /// </summary>
        private DoorWay FindPortalCellAgainstCell(Cell cell, Cell otherCell, CellDirection dirRoomToOther, float doorBreadth,
            float minDoorBreadth = 3, DoorWay.Way way = DoorWay.Way.None)
        {
            DoorWay existingDoorWay = (DoorWay)cell.FindDoor(otherCell, dirRoomToOther);
            
            if (existingDoorWay != null)
            {
                // A doorway only counts when the far cell holds the matching one. Without it, null
                // is returned and the caller builds a new portal.
                DoorWay otherDoorWay = (DoorWay)otherCell.FindDoor(cell, CellDirections.Opposite(dirRoomToOther));

                if (otherDoorWay == null)
                {
                    // This is an error but handle it so issue doesnt persist.
                    return null;
                }
                else if (existingDoorWay.way != way)
                {
                    // Both sides are rewritten together, so they stay mirrored.
                    existingDoorWay.way = way;
                    otherDoorWay.way = (way == DoorWay.Way.None) ? way : way == DoorWay.Way.Front ? DoorWay.Way.Back : DoorWay.Way.Front;

                    // Setting the way to None leaves the portal's earlier front cell and direction
                    // as they were.
                    if (way != DoorWay.Way.None)
                    {
                        PortalCell portalCell = (PortalCell)hierarchy[existingDoorWay.portalKey];

                        if (way == DoorWay.Way.Front)
                        {
                            portalCell.frontCell = cell.Key;
                            portalCell.frontDir = CellDirections.Opposite(dirRoomToOther);
                        }
                        else
                        {
                            portalCell.frontCell = otherCell.Key;
                            portalCell.frontDir = dirRoomToOther;
                        }
                    }
                }
            }

            return existingDoorWay;
        }
        #endregion
        #region Algorithm

        /// <summary>
        /// Gives each hallway portals to all of its open neighbours. Afterwards the hallways queue
        /// holds the hallways with no neighbours first and the connected ones after them.
        /// </summary>
        private IEnumerator CarveHallwaysForPortals(float stepDelay)
        {
            Queue<int> carved = new Queue<int>();
            Queue<int> noneighbors = new Queue<int>();
            // Drains hallways. Keys missing from the hierarchy are skipped.
            while (hallways.Count > 0)
            {
                int hallwayKey = hallways.Dequeue();

                Cell hallway = null;
                if (!hierarchy.TryGetValue(hallwayKey, out hallway))
                {
                    continue;
                }

                // Connected hallways go into carved, the local reachable queue for this pass.
                bool found = CreatePortalsInCellAgainstCells(hallway, ref hallways, ref carved, false, hallways.Count);

                if (!found)
                {
                    noneighbors.Enqueue(hallwayKey);
                }

                if (stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }

            // The field is replaced by a new queue. The next steps that instance hallways read
            // this order.
            hallways = noneighbors;
            while (carved.Count > 0)
            {
                hallways.Enqueue(carved.Dequeue());
            }
        }

        /// <summary>
        /// Links every room to the rest of the floor. First it tries one portal to an open
        /// neighbour. Rooms with none are then retried one at a time against any neighbour,
        /// including other rooms, so they can attach to an already linked room.
        /// </summary>
        private IEnumerator MakeRoomsReachable(float stepDelay)
        {

            int lastNotFoundRoomKey = 0;
            HashSet<int> failedRoomKeys = new HashSet<int>();
            // First pass: each room may get one portal, to a hallway or the hall only.
            while (rooms.Count > 0)
            {
                int roomKey = rooms.Dequeue();

                Cell room = null;
                if (!hierarchy.TryGetValue(roomKey, out room))
                {
                    continue;
                }
                // The hallways queue is handed in by reference.
                bool found = CreatePortalsInCellAgainstCells(room, ref hallways, ref reachable, false, 1);

                if (!found)
                {
                    unreachable.Enqueue(roomKey);
                }

                if (stepDelay > 0)
                {
                    yield return new WaitForSeconds(stepDelay);
                }
            }
            if (reachable.Count > 0)
            {
                lastNotFoundRoomKey = reachable.Peek();
            }

            // Second pass: the unreachable rooms are fed into rooms one at a time, so each retry
            // can use the links made just before it.
            if (unreachable.Count > 0)
            {
                rooms.Enqueue(unreachable.Dequeue());

                do
                {
                    int roomKey = rooms.Dequeue();

                    Cell room = null;
                    if (!hierarchy.TryGetValue(roomKey, out room))
                    {
                        continue;
                    }

                    // isRoom true allows closed neighbours, and linked rooms are queued into
                    // reachable.
                    bool found = CreatePortalsInCellAgainstCells(room, ref reachable, ref reachable, true, 1);

                    // The next unreachable room is queued after the current one is handled, before
                    // its result is checked.
                    if (unreachable.Count > 0)
                    {
                        rooms.Enqueue(unreachable.Dequeue());
                    }

                    // A room that fails is put back once. If the same room fails again before
                    // any room is linked, it is logged and dropped.
                    if (!found)
                    {
                        if (!failedRoomKeys.Add(roomKey))
                        {
                            Debug.LogError("completely unreachable room: " + room.name);
                        }
                        else
                        {
                            lastNotFoundRoomKey = roomKey;
                            rooms.Enqueue(roomKey);
                        }
                    }
                    else
                    {
                        failedRoomKeys.Clear();
                    }

                    if (stepDelay > 0)
                    {
                        yield return new WaitForSeconds(stepDelay);
                    }
                } while (rooms.Count > 0);
            }

            // rooms now holds the linked rooms in the order they were linked. Rooms dropped as
            // unreachable are not in it and get no instance.
            rooms = new Queue<int>(reachable);
            reachable.Clear();

            // Any key still in unreachable here is only logged.
            if (unreachable.Count > 0)
            {
                Debug.LogError("There shouldnt be any unreachable room left");
            }
        }

        /// <summary>
        /// Hands the split to blockTree. A random value is drawn only for three-way splits, and 0
        /// is passed otherwise. The reported hallway area is added to the running total.
        /// </summary>
        private void SplitCell(Cell curCell, bool wantSplitCellIn3, CellDirection splitAlongDir)
        {
            float hallArea;

            blockTree.Add(new BlockTree.BlockData(hierarchy, curCell, splitAlongDir,
                wantSplitCellIn3 ? GetRandomForCellSplit3(curCell, splitAlongDir) : 0, hallWidth, minRoomWidth, 1), 
                hierarchy, chunks, hallways, out hallArea);

            // CellsToBlocks compares this total with the floor area to decide when to stop.
            TotalHallArea += hallArea;
        }

        // Splits the given parent into blocks. For blocks that are to_be rooms
        // the close off the block with doors rather than having the
        // rooms off opposite sides of the same block be the same room.
        private Cell SplitBlock(Cell block, bool wantSplitCellIn3, CellDirection splitAlongDir)
        {
            // Both halves are children of block.
            Cell blockA = new Cell(hierarchy, block, "Block");
            Cell blockB = new Cell(hierarchy, block, "Block");
            // One half can end up with no area when it was too small and was merged into the
            // other.
            RandomBlockSplit(block, ref blockA, ref blockB, splitAlongDir);

            // blockFinal is A unless A is empty. blockRemove is B unless B is empty. When one half
            // is empty, both names refer to the same cell.
            Cell blockFinal = blockA.surface.Area() > 0 ? blockA : blockB;
            Cell blockRemove = blockB.surface.Area() > 0 ? blockB : blockA;

            // The parent's edges are handed to the halves, and then the parent's edges in each
            // direction are removed.
            for (int edgedir = 0; edgedir < CellDirections.Count; ++edgedir)
            {
                CellDirection edgeAlongDir = (CellDirection)edgedir;

                CellEdge[] curCellEdges = block.GetEdges(edgeAlongDir);

                // Neighbours in the split direction go to blockRemove, neighbours in the opposite
                // direction to blockFinal, and neighbours on the sides to both.
                if (edgeAlongDir == splitAlongDir)
                {
                    foreach (CellEdge edge in curCellEdges)
                    {
                        CellEdge.CreateOppositeEdges(blockRemove, edge.otherCell, edgeAlongDir);
                    }
                }
                else if (edgeAlongDir == CellDirections.Opposite(splitAlongDir))
                {
                    foreach (CellEdge edge in curCellEdges)
                    {
                        CellEdge.CreateOppositeEdges(blockFinal, edge.otherCell, edgeAlongDir);
                    }
                }
                else
                {
                    foreach (CellEdge edge in curCellEdges)
                    {
                        CellEdge.CreateOppositeEdges(blockFinal, edge.otherCell, edgeAlongDir);
                        CellEdge.CreateOppositeEdges(blockRemove, edge.otherCell, edgeAlongDir);
                    }
                }

                block.RemoveEdges(edgeAlongDir);
            }

            // Only create a door if both cells are not one big cell.
            // That is to_say if we needed to_split the cell into
            // two block to_get a portal, i.e., a door.
            if(blockFinal != blockRemove)
            {
                // Two real halves are linked to each other in the split direction, so a portal can
                // be placed between them later.
                bool frontEdge = CellEdge.CreateOppositeEdges(blockFinal, blockRemove, splitAlongDir);
            }
            
            // The parent stays in the hierarchy and only its children are added, which is why it
            // can later become a grouping object.
            int finalKey = blockFinal.Key;
            hierarchy.Add(finalKey, blockFinal);

            // Two halves go back into blocks for another split. A single merged half goes straight
            // to rooms.
            if (blockFinal != blockRemove)
            {
                blocks.Enqueue(finalKey);

                int removedKey = blockRemove.Key;
                hierarchy.Add(removedKey, blockRemove);
                blocks.Enqueue(removedKey);
            }
            else
            {
                rooms.Enqueue(finalKey);
            }

            // Returns the parent, not either half.
            return block;
        }

        /// <summary>
        /// Moves hallMin so a new hallway of the given width avoids partly overlapping open
        /// neighbours of the same width in splitDir. Each such neighbour may push hallMin to one of
        /// its sides. Always returns true.
        /// </summary>
        private bool SnapHallwayPlacement(Cell curCell, CellDirection splitDir, ref float hallMin, float width)
        {
            // if split is left right we snap horizontally, on the min.max coordinate
            int splitCoord = 1 - (int)splitDir % 2;

            // Half the width is the distance within which hallMin is pulled to a neighbour's edge.
            float halfWidth = width * 0.5f;

            List<CellEdge> curCellEdges = curCell.edges[(int)splitDir];
            foreach (CellEdge edge in curCellEdges)
            {
                if (!edge.otherCell.isOpen)
                {
                    continue;
                }

                Cell hallCell = edge.otherCell;
                // Only open neighbours whose span on splitCoord equals width are compared.
                if (!Mathf.Approximately(hallCell.surface.max[splitCoord] - hallCell.surface.min[splitCoord], width) ||
                    ((hallMin + width) <= hallCell.surface.min[splitCoord] &&
                    (hallMin >= hallCell.surface.max[splitCoord])))
                {
                    continue;
                }

                // A start within half a width past the neighbour's min is moved a full width
                // before the neighbour. If that leaves the cell, it goes to the neighbour's max
                // instead.
                if (hallMin > hallCell.surface.min[splitCoord])
                {
                    if (hallMin <= hallCell.surface.min[splitCoord] + halfWidth)
                    {
                        hallMin = hallCell.surface.min[splitCoord] - width;

                        if ((hallMin) < curCell.surface.min[splitCoord])
                        {
                            hallMin = hallCell.surface.max[splitCoord];
                        }
                    }
                }

                // A start past the neighbour's middle but inside it moves to the neighbour's max.
                if (hallMin > hallCell.surface.min[splitCoord] + halfWidth)
                {
                    if (hallMin < hallCell.surface.max[splitCoord])
                    {
                        hallMin = hallCell.surface.max[splitCoord];
                    }
                }

                // A start that would leave the cell's max end is pulled back inside the neighbour.
                if (hallMin + halfWidth > curCell.surface.max[splitCoord])
                {
                    hallMin = hallCell.surface.min[splitCoord] + halfWidth;
                }
            }

            return true;
        }

        /// <summary>
        /// Cuts open neighbours in splitDir that are long across splitCoord, no wider than width on
        /// it, and cross the strip from hallMin to hallMin + width. The cut pieces before and after
        /// the strip become new hallways.
        /// </summary>
        private void SplitCrossedHallway(Cell curCell, CellDirection splitDir, float hallMin, float width)
        {
            int splitCoord = 1 - (int)splitDir % 2;

            CellEdge[] curEdges = curCell.GetEdges(splitDir);
            foreach (CellEdge edge in curEdges)
            {
                if (!edge.otherCell.isOpen)
                {
                    continue;
                }

                Cell curHallCell = edge.otherCell;
                // All four tests must hold for a neighbour to be cut.
                if (curHallCell.surface.size[1 - splitCoord] > width  && 
                    curHallCell.surface.size[splitCoord] <= width  && 
                    curHallCell.surface.max[1 - splitCoord] > hallMin &&
                    curHallCell.surface.min[1 - splitCoord] < (hallMin + width))
                {

                    Cell tmpCurCell = curCell;

                    Vector2 splitAlongVec = Vector2.zero;
                    splitAlongVec[splitCoord] = 1;

                    Vector2 min, min2, max, max2;
                    min = min2 = curHallCell.surface.min;
                    max = max2 = curHallCell.surface.max;

                    min2[splitCoord] = max[splitCoord] = hallMin;

                    if (min[splitCoord] < hallMin)
                    {
                        curCell.surface = Rect.MinMaxRect(min.x, min.y, max.x, max.y);

                        tmpCurCell = Cell.CreateCell(hierarchy, curCell.parent, "Hallway", false, true, Rect.MinMaxRect(min2.x, min2.y, max2.x, max2.y), hallways);
                        curCell.CopyEdgesFromDirAndSidesTo(tmpCurCell, CellDirections.ToClosestDirection(splitAlongVec), false, true);
                        bool newEdge = CellEdge.CreateOppositeEdges(curCell, tmpCurCell, new Vector2XZ(splitAlongVec));

                        min2 = min = tmpCurCell.surface.min;
                        max2 = max = tmpCurCell.surface.max;
                    }

                    min2[splitCoord] = max[splitCoord] = hallMin + width;
                    if (max[splitCoord] > (hallMin + width))
                    {
                        tmpCurCell.surface = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
                        Cell symCurCellRemainder = Cell.CreateCell(hierarchy, curCell.parent, "Hallway", false, true, Rect.MinMaxRect(min2.x, min2.y, max2.x, max2.y), hallways);

                        curCell.CopyEdgesFromDirAndSidesTo(symCurCellRemainder, CellDirections.ToClosestDirection(splitAlongVec), false, true);
                        bool newEdge = CellEdge.CreateOppositeEdges(tmpCurCell, symCurCellRemainder, new Vector2XZ(splitAlongVec));
                    }
                }
            }
        }

        /// <summary>
        /// A three-way split draws exactly one random value, even though the cell and direction are
        /// not used.
        /// </summary>
        private float GetRandomForCellSplit3(Cell curCell, CellDirection splitAlongDir)
        {
            return rng.RandomValue;
        }

        /// <summary>
        /// Draws the split position and passes it to the overload below.
        /// </summary>
        private void RandomCellSplit3(Cell curCell, ref Cell chunkA, ref Cell hallway, ref Cell chunkB, CellDirection splitAlongDir)
        {
            float randValue = rng.RandomValue;
            RandomCellSplit3(curCell, ref chunkA, ref hallway, ref chunkB, splitAlongDir, randValue);
        }

        private void RandomCellSplit3(Cell curCell, ref Cell chunkA, ref Cell hallway, ref Cell chunkB, CellDirection splitAlongDir, float randValue)
        {
            // Maps [0,1] onto [0.25,0.75], so the hallway stays near the middle. Example: 0 gives
            // 0.25 and 1 gives 0.75.
            randValue = 0.5f + (randValue - 0.5f) * 0.5f;

            Vector2[] splitAlongVec = new Vector2[2] { Vector2.right, Vector2.up };
            // Directions 0 and 2 split on y (index 1), and directions 1 and 3 on x (index 0).
            int splitAlongAxisIndex = 1 - (int)splitAlongDir % 2;
            int otherAxisIndex = (splitAlongAxisIndex + 1) % 2;

            Vector2 v1 = splitAlongVec[splitAlongAxisIndex];
            Vector2 v2 = splitAlongVec[otherAxisIndex];
            
            float min = curCell.surface.min[splitAlongAxisIndex];
            float max = curCell.surface.max[splitAlongAxisIndex];
            float totallength = max - min;

            // Example: a length of 20, hallWidth 4 and value 0.5 give first = 10 - 2 = 8, then
            // third = 20 - 8 - 4 = 8.
            float first = (totallength * randValue - hallWidth * 0.5f).Snap(unitMeter);
            float third = totallength - first - hallWidth;

            // Each outer piece is held to minRoomWidth. The second check wins if the length cannot
            // fit both pieces and the hallway.
            if (first < minRoomWidth) 
            {
                first = minRoomWidth;
                third = totallength - first - hallWidth;
            }

            if (third < minRoomWidth) 
            {
                third = minRoomWidth;
                first = totallength - third - hallWidth;
            }

            // For directions up to 2, chunkA is the low piece and chunkB the high piece. The
            // hallway always starts at min + first.
            if (2 >= (int)splitAlongDir)
            {
                hallway.surface.min = v1 * (min + first) + v2 * curCell.surface.min[otherAxisIndex];
                hallway.surface.max = v1 * (min + first + hallWidth) + v2 * curCell.surface.max[otherAxisIndex];
                chunkA.surface.min = v1 * min + v2 * curCell.surface.min[otherAxisIndex];
                chunkA.surface.max = v1 * (min + first) + v2 * curCell.surface.max[otherAxisIndex];
                chunkB.surface.max = v1 * max + v2 * curCell.surface.max[otherAxisIndex];
                chunkB.surface.min = v1 * (max - third) + v2 * curCell.surface.min[otherAxisIndex];
            }
            else
            {
                // For higher directions chunkA and chunkB trade places, and the hallway stays in
                // the same spot.
                hallway.surface.min = v1 * (min + first) + v2 * curCell.surface.min[otherAxisIndex];
                hallway.surface.max = v1 * (min + first + hallWidth) + v2 * curCell.surface.max[otherAxisIndex];
                chunkB.surface.min = v1 * min + v2 * curCell.surface.min[otherAxisIndex];
                chunkB.surface.max = v1 * (min + first) + v2 * curCell.surface.max[otherAxisIndex];
                chunkA.surface.max = v1 * max + v2 * curCell.surface.max[otherAxisIndex];
                chunkA.surface.min = v1 * (max - third) + v2 * curCell.surface.min[otherAxisIndex];
            }
        }

        /// <summary>
        /// Takes a hallway of hallWidth off one end of the cell, and chunkA gets the rest. Example:
        /// a length of 20 with hallWidth 4 gives a chunk of 16 and a hallway of 4.
        /// </summary>
        private void RandomCellSplit2(Cell curCell, ref Cell chunkA, ref Cell hallway, CellDirection splitAlongDir)
        {
            Vector2[] splitAlongVec = new Vector2[2] { Vector2.right, Vector2.up };
            int splitAlongAxisIndex = 1 - (int)splitAlongDir % 2;
            int otherAxisIndex = (splitAlongAxisIndex + 1) % 2;

            Vector2 v1 = splitAlongVec[splitAlongAxisIndex];
            Vector2 v2 = splitAlongVec[otherAxisIndex];

            float min = curCell.surface.min[splitAlongAxisIndex];
            float max = curCell.surface.max[splitAlongAxisIndex];
            float totallength = max - min;

            float first = totallength - hallWidth;
            float second = hallWidth;

            // For directions up to 2 the hallway is at the max end, otherwise at the min end.
            if (2 >= (int)splitAlongDir)
            {
                hallway.surface.max = v1 * max + v2 * curCell.surface.max[otherAxisIndex];
                hallway.surface.min = v1 * (max - second) + v2 * curCell.surface.min[otherAxisIndex];
                chunkA.surface.min = v1 * min + v2 * curCell.surface.min[otherAxisIndex];
                chunkA.surface.max = v1 * (min + first) + v2 * curCell.surface.max[otherAxisIndex];
            }
            else 
            {
                chunkA.surface.max = v1 * max + v2 * curCell.surface.max[otherAxisIndex];
                chunkA.surface.min = v1 * (max - first) + v2 * curCell.surface.min[otherAxisIndex];
                hallway.surface.min = v1 * min + v2 * curCell.surface.min[otherAxisIndex];
                hallway.surface.max = v1 * (min + second) + v2 * curCell.surface.max[otherAxisIndex];
            }
        }
        
        /// <summary>
        /// Cuts the cell in two at a snapped random point between 25% and 75% of its length. Each
        /// half is kept at least minRoomWidth long, and a half smaller than minRoomArea is merged
        /// into the other.
        /// </summary>
        private void RandomBlockSplit(Cell curCell, ref Cell chunkA, ref Cell chunkB, CellDirection splitAlongDir)
        {
            Vector2[] splitAlongVec = new Vector2[2] { Vector2.right, Vector2.up };
            int splitAlongAxisIndex = 1 - (int)splitAlongDir % 2;
            int otherAxisIndex = (splitAlongAxisIndex + 1) % 2;

            Vector2 v1 = splitAlongVec[splitAlongAxisIndex];
            Vector2 v2 = splitAlongVec[otherAxisIndex];

            float min = curCell.surface.min[splitAlongAxisIndex];
            float max = curCell.surface.max[splitAlongAxisIndex];
            float totallength = max - min;

            // One random draw per call. The remap to [0.25,0.75] matches RandomCellSplit3.
            float first = (totallength * (0.5f + (rng.RandomValue - 0.5f) * 0.5f)).Snap(unitMeter);
            float third = totallength - first ;

            // Example: a length of 8, minRoomWidth 3 and a draw of 0 give first = 2, which is
            // raised to 3, so third becomes 5.
            if (first < minRoomWidth)
            {
                first = minRoomWidth;
                third = totallength - first;
            }

            if (third < minRoomWidth)
            {
                third = minRoomWidth;
                first = totallength - third;
            }

            // chunkA is the low part and chunkB the high part on the split axis. Both span the
            // full cell on the other axis.
            chunkA.surface.min = v1 * min + v2 * curCell.surface.min[otherAxisIndex];
            chunkA.surface.max = v1 * (min + first) + v2 * curCell.surface.max[otherAxisIndex];
            chunkB.surface.max = v1 * max + v2 * curCell.surface.max[otherAxisIndex];
            chunkB.surface.min = v1 * (max - third) + v2 * curCell.surface.min[otherAxisIndex];
            
            // Avoid generation of too small rooms. Merge Up or Down the too small block into its sibling block.
            if (chunkA.surface.Area() < minRoomArea)
            {
                // Example: with minRoomArea 8 and a cell 2 deep, a 3-long chunkA has area 6, so
                // chunkB grows to cover both pieces.
                chunkB.surface.min = Vector2.Min(chunkA.surface.min, chunkB.surface.min);
                chunkB.surface.max = Vector2.Max(chunkA.surface.max, chunkB.surface.max);
                
                // The merged half collapses to a zero-size rectangle at the other half's min,
                // which SplitBlock reads as no area.
                chunkA.surface = Rect.MinMaxRect(chunkB.surface.min.x, chunkB.surface.min.y, chunkB.surface.min.x, chunkB.surface.min.y);
            }

            // Checked after the first merge. If chunkA has already taken everything, chunkB is
            // empty here and gets merged back into chunkA.
            if (chunkB.surface.Area() < minRoomArea)
            {
                chunkA.surface.min = Vector2.Min(chunkA.surface.min, chunkB.surface.min);
                chunkA.surface.max = Vector2.Max(chunkA.surface.max, chunkB.surface.max);

                chunkB.surface = Rect.MinMaxRect(chunkA.surface.min.x, chunkA.surface.min.y, chunkA.surface.min.x, chunkA.surface.min.y);
            }
        }
        #endregion
    }
}
