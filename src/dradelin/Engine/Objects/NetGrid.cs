/*
 * Keeps a network of nodes, links, neighbour nodes and child grids on a Unity object, draws it
 * with a LineRenderer, and switches its nodes on and off as the game state changes. Register and
 * Unregister keep each node and link in one grid at a time through their netGrid back reference,
 * and CreateNetLinks rebuilds the drawn line from the registered nodes, so it has to run after
 * registration. The Trigger methods run the enable and disable handlers directly while the game
 * initializes, and raise events during game start; Awake subscribes the same handlers to those
 * events. Static helpers build an NPC patrol route by walking the hull links of room grids, and
 * create pin markers; a coroutine spawns enemies in the rooms of child sub grids.
 */
using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Level;
using dradelin.Engine.Objects;
using dradelin.Engine.PCG;
using dradelin.Engine.Urbanize;
using dradelin.Game;
using dradelin.Game.AI.NPC;
using dradelin.Game.Level;
using dradelin.Game.Utility;

namespace dradelin.Engine.Objects
{
    /// <summary>
    /// Implements both INetGrid and NetPin, so a grid can itself be passed to another grid's
    /// Register, which records it as a child grid.
    /// </summary>
    [AddComponentMenu("xlDev/Objects/NetGrid")]
    public class NetGrid : MonoBehaviour, INetGrid, NetPin
    {
        public const float NETGRID_DISPLAY_LINEWIDTH = 0.05f;
		public const float NETGRID_DISPLAY_PINSIZE = 0.3f;
		/// <summary>
		/// Grid positions and drawn line points are flattened to this height, whatever the height
		/// of the node itself.
		/// </summary>
		public const float NETGRID_Y_POSITION = -0.5f;
		
        public delegate void AllNodesDelegateHandler();
        public delegate void NodeDelegateHandler(NetNode node);
        /// <summary>
        /// Awake subscribes this object's own handlers to these three events, so raising them
        /// during game start runs the same code that the Trigger methods call directly during
        /// initialization.
        /// </summary>
        public event AllNodesDelegateHandler OnEnableAllNodes;
        public event AllNodesDelegateHandler OnDisableAllNodes;
        public event NodeDelegateHandler OnEnableConnectedNodes;
		
		/// <summary>
		/// Register copies these down to child grids only when they are set here; CreateRenderer
		/// and CreateNetPinVisual use built-in objects when they are null.
		/// </summary>
		public GameObject netPinPrefab = null;
		public GameObject netLinkPrefab = null;
		public Transform netPinVisual = null;

        [SerializeField] private NetSubGrid firstSubNet;
        [SerializeField] protected LineRenderer lineRdr;

        /// <summary>
        /// Nodes owned by this grid; Register removes a node from its previous grid before adding
        /// it here and sets node.netGrid, so a node sits in only one grid's list.
        /// </summary>
        public List<NetNode> nodes = new List<NetNode>();
        public List<NetLink> links = new List<NetLink>();
        /// <summary>
        /// Neighbours are only referenced: their netGrid is never changed here, but their
        /// Connectable components are enabled and disabled along with the owned nodes.
        /// </summary>
        public List<NetNode> neighbors = new List<NetNode>();

        public List<NetNode> servers = new List<NetNode>();
	    /// <summary>
	    /// Child grids added through Register; the enable pass and SpawnEnemies walk this list.
	    /// </summary>
	    public List<NetGrid> netGrids = new List<NetGrid>();

        public NetGrid FirstNetSubGrid
        {
            get { return firstSubNet; }
        }
        /// <summary>
        /// The base grid accepts no type mask; a subclass has to override this to accept pins.
        /// </summary>
        public virtual bool IsCompatiblePin(uint typeMask)
        {
            return false;
        }
		public Transform NetPinVisual
		{
			get { return netPinVisual; }
			set { netPinVisual = value; }
		}
		
		/// <summary>
		/// Replaces the height with NETGRID_Y_POSITION before snapping to the world grid unit, so
		/// two objects at different heights over the same cell get the same grid position.
		/// </summary>
		public virtual Vector3 GetNetGridPosition()
        {
			Vector3 position = new Vector3(transform.position.x, NETGRID_Y_POSITION, transform.position.z);
            return position.Snap(FloorGenerator.WORLD_GRID_UNIT);
        }
		
        /// <summary>
        /// The grid branch and the node branch are checked separately, so a pin is handled by
        /// whichever cast succeeds.
        /// </summary>
        public virtual void Register(NetPin pin)
        {
			NetGrid net = pin as NetGrid;
            if (net)
			{
				// Only prefabs that are set here overwrite the child's, so a child keeps its own
				// prefab when this grid has none.
				if (netPinPrefab)
				{
					net.netPinPrefab = netPinPrefab;
				}
				if (netLinkPrefab)
				{
					net.netLinkPrefab = netLinkPrefab;
				}
				netGrids.Add(net); 

                NetSubGrid subGrid = net as NetSubGrid;
                if (subGrid)
                {
                    // Gives the sub grid its parent reference; FindRoomGridWithHull later compares
                    // a room grid's Grid with the expected parent grid.
                    subGrid.Grid = this;
                }

            }
			
            NetNode node = pin as NetNode;
            // Null pins, pins that are not nodes and nodes already listed here stop at this point,
            // so registering twice changes nothing.
            if (!node || nodes.Contains(node)) return;

            // A node owned by another grid is first unregistered there, which keeps ownership
            // single.
            if (node.netGrid && node.netGrid != this)
            {
                node.netGrid.Unregister(pin);
            }
            nodes.Add(node);
            node.netGrid = this;
        }

        /// <summary>
        /// Does nothing when the node is not in the list; the back reference is cleared only while
        /// it still points here, so a node already taken by another grid keeps that owner.
        /// </summary>
        public virtual void Unregister(NetPin pin)
        {
            NetNode node = pin as NetNode;
            int idx = nodes.FindIndex(elem => elem == node);
            if (idx < 0) return;

            nodes.RemoveAt(idx);
            if (node && node.netGrid == this)
            {
                node.netGrid = null;
            }
        }

        /// <summary>
        /// Neighbours are kept free of duplicates but are not owned, so no back reference is set.
        /// </summary>
        public virtual void RegisterNeighbor(NetPin pin)
        {
            NetNode node = pin as NetNode;
            if (!node || neighbors.Contains(node)) return;

            neighbors.Add(node);
        }

        public virtual void UnregisterNeighbor(NetPin pin)
        {
            NetNode node = pin as NetNode;
            // List.Remove simply returns false when the node is absent.
            neighbors.Remove(node);
        }

        /// <summary>
        /// Same ownership rule as for nodes: a link in another grid is unregistered there first,
        /// then listed here with its netGrid set to this grid.
        /// </summary>
        public virtual void Register(INetLink link)
        {
            NetLink netLink = link as NetLink;
            if (!netLink || links.Contains(netLink)) return;

            if (netLink.netGrid && netLink.netGrid != this)
            {
                netLink.netGrid.Unregister(link);
            }
            links.Add(netLink);
            netLink.netGrid = this;
        }

        public virtual void Unregister(INetLink link)
        {
            NetLink netLink = link as NetLink;
            int idx = links.FindIndex(elem => elem == netLink);
            if (idx < 0) return;

            links.RemoveAt(idx);

            if (netLink.netGrid == this)
            {
                netLink.netGrid = null;
            }
        }

        /// <summary>
        /// Returns the live lists rather than copies, so callers see later registrations.
        /// </summary>
        public IEnumerable<NetPin> Nodes
        {
            get { return nodes; }
        }

        public IEnumerable<INetLink> Links
        {
            get { return links; }
        }

        public IEnumerable<NetPin> Neighbors
        {
            get { return neighbors; }
        }
		
		/// <summary>
		/// Empties the lists only; the netGrid references on nodes and links and the servers list
		/// are left as they are.
		/// </summary>
		public virtual void Clear()
		{
			netGrids.Clear();
			nodes.Clear();
            links.Clear();
			neighbors.Clear();
		}
		
		/// <summary>
		/// Unlike GetNetGridPosition, this keeps the height and is not snapped.
		/// </summary>
		public virtual Vector3 GetPivot()
		{
			return transform.position;
		}

        /// <summary>
        /// Rebuilds the renderer and sets one line vertex per entry of nodes, in list order, and
        /// passes node pairs to NetLink to create link objects; the links list is not cleared here,
        /// so earlier links stay in it.
        /// </summary>
        public virtual void CreateNetLinks()
        {
            CreateRenderer();

            int nbNodes = nodes.Count;
            // With fewer than two nodes there is nothing to draw, so the line is emptied and no
            // link is made.
            if (nbNodes < 2)
            {
                lineRdr.SetVertexCount(0);            
                return;
            }

            lineRdr.SetVertexCount(nbNodes);

            NetNode prevNode = null;
            NetNode node = null;
            for (int i = 0; i < nbNodes; ++i)
            {
                node = nodes[i];
                // A destroyed or null entry is skipped, and vertex i keeps whatever value it
                // already has.
                if (node == null)
                    continue;

                Vector3 center = node.transform.position;
                if (prevNode != null)
                {
                    center += (prevNode.transform.position -
                        node.transform.position) / 2;
                }

                // Create link
                NetNode left = prevNode;
                NetNode right = node;
                // Vertex i uses the node's x and z at the fixed grid height, so the line lies flat
                // regardless of node heights.
                lineRdr.SetPosition(i, new Vector3(right.transform.position.x, NETGRID_Y_POSITION, right.transform.position.z));

                // A link needs both ends; when either is missing the vertex is still set but no
                // link is created.
                if (left == null || right == null)
                    continue;

                var link = NetLink.VisualLink.Create(left, right, default(Vector3), 
                    NetLink.LineSegmentsAngleType.NONE, true);
                if (link != null)
                {
                    var netLink = NetLink.CreateNetLink(left, right, this, link);
                    if (netLink != null)
                    {
                        if (!netLink.IsValid())
                        {
                            // invalid net link, no edges were found
                            Object.DestroyImmediate(netLink.gameObject);
                        }
                        links.Add(netLink);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every LineRenderer on this object before making a new one, so repeated calls do
        /// not stack renderers. Object.DestroyImmediate removes them at once, so the new one can be added.
        /// </summary>
        protected void CreateRenderer()
        {
            // Cleared first so the field never refers to a renderer that the loop below destroys.
            lineRdr = null;

            var lineRdrs = GetComponents<LineRenderer>();
            for (int i = 0; i < lineRdrs.Length; ++i)
            {
                Object.DestroyImmediate(lineRdrs[i]);
            }

            if (netLinkPrefab)
            {
                var go = GameObject.Instantiate(netLinkPrefab);
                if (go)
                {
                    // Resets the local transform so the prefab's line lines up with this grid's
                    // origin.
                    go.transform.parent = transform;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;
                    lineRdr = go.GetComponent<LineRenderer>();
                }
            }
            else
            {
                // Without a prefab the renderer goes on this object, with shadows, light probes
                // and reflection probes turned off.
                lineRdr = gameObject.AddComponent<LineRenderer>();
                lineRdr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lineRdr.useLightProbes = false;
                lineRdr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            }

            lineRdr.SetWidth(NETGRID_DISPLAY_LINEWIDTH, NETGRID_DISPLAY_LINEWIDTH);
            // Moves this object to the netgrid layer, which OnTriggerEnter requires before it
            // hands this grid to a scanner NPC.
            gameObject.layer = Singleton<Layers>.instance.netgrid;
        }

        /// <summary>
        /// Runs on GameEvents.GameInitializing, through the Awake subscription: it hides the line
        /// and every link and disables the component until an enable pass sets enabled again.
        /// </summary>
        private void HandleGameInit()
        {
            if(lineRdr != null)
            {
                lineRdr.enabled = false;
            }

            foreach (var link in links)
            {
                if (link != null)
                    link.Hide();
            }

            enabled = false;
        }

        /// <summary>
        /// Acts in two states only: during initialization it runs the handler on this grid
        /// directly; during game start it raises the event, which reaches this grid's handler
        /// through the Awake subscription and any other subscribers. In every other state it does
        /// nothing.
        /// </summary>
        public void TriggerEnableAllNodes()
        {
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameInitialize)
            {
                HandleEnableAllNodes();
            }
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameStart)
            {
                if (OnEnableAllNodes != null)
                    OnEnableAllNodes.Invoke();
            }
        }

        /// <summary>
        /// Same state rule as TriggerEnableAllNodes, for the disable handler.
        /// </summary>
        public void TriggerDisableAllNodes()
        {
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameInitialize)
            {
                HandleDisableAllNodes();
            }
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameStart)
            {
                if (OnDisableAllNodes != null)
                    OnDisableAllNodes.Invoke();
            }
        }

        /// <summary>
        /// Same state rule as TriggerEnableAllNodes, passing the entry node through to the handler
        /// or the event.
        /// </summary>
        public void TriggerEnableConnectedNodes(NetNode entry)
        {
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameInitialize)
            {
                HandleEnableConnectedNodes(entry);
            }
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameStart)
            {
                if (OnEnableConnectedNodes != null)
                    OnEnableConnectedNodes.Invoke(entry);
            }
        }

        /// <summary>
        /// Shows a link only when both of its end nodes exist and neither is an alarm device, so
        /// links that touch an alarm stay hidden; then it turns the line back on.
        /// </summary>
        void HandleEnableAllNodes()
        {
            foreach (var link in links)
            {
                if (link && link.netNodes[0] != null && link.netNodes[0].deviceType != NetDeviceType.Alarm &&
                    link.netNodes[1] != null && link.netNodes[1].deviceType != NetDeviceType.Alarm )
                {
                    link.Show();
                }
            }

            if (lineRdr != null)
            {
                lineRdr.enabled = true;
            }

            // EnableNetSubGrid calls TriggerEnableAllNodes on each child, so the enable pass
            // reaches the whole tree of child grids before this grid's own Connectables are turned
            // on.
            EnableNetSubGrid();
            EnableAllNodes();
        }

        /// <summary>
        /// Hides every link whatever its end devices, turns the line off and disables the nodes;
        /// child grids are not visited here.
        /// </summary>
        void HandleDisableAllNodes()
        {
            foreach (var link in links)
            {
                if (link)
                   link.Hide();
            }

            if(lineRdr != null)
            {
                lineRdr.enabled = false;
            }

            DisableAllNodes();
        }

        void HandleEnableConnectedNodes(NetNode entry)
        {
        }

        protected virtual void Awake()
		{
            // GameEvents.GameInitializing is reached through the type rather than an instance, so
            // OnDestroy has to remove this handler again or it would go on being called after this
            // object is gone.
            GameEvents.GameInitializing += HandleGameInit;
            OnEnableAllNodes += HandleEnableAllNodes;
            OnDisableAllNodes += HandleDisableAllNodes;
            OnEnableConnectedNodes += HandleEnableConnectedNodes;
		}

        /// <summary>
        /// Removes each subscription added in Awake, in reverse order.
        /// </summary>
        protected virtual void OnDestroy()
        {
            OnEnableConnectedNodes -= HandleEnableConnectedNodes;
            OnDisableAllNodes -= HandleDisableAllNodes;
            OnEnableAllNodes -= HandleEnableAllNodes;
            GameEvents.GameInitializing -= HandleGameInit;
        }

        public void Update()
        {

        }

        /// <summary>
        /// Reacts only to capsule colliders on the virtualEnemy layer, and only while this grid is
        /// on the netgrid layer that CreateRenderer sets; a matching NPCScannerAI records this grid
        /// as its current one, and a later entry replaces an earlier one.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject == null)
                return;

            if (!(other is CapsuleCollider))
                return;

            NPCScannerAI exploreAI = null;
            if (gameObject)
            {
                // Also checks that the Layers singleton exists before reading its layer numbers.
                if (Singleton<Layers>.instance &&
                    gameObject.layer == Singleton<Layers>.instance.netgrid)
                {
                    if (other.gameObject.layer == Singleton<Layers>.instance.virtualEnemy)
                    {
                        exploreAI = other.gameObject.GetComponent<NPCScannerAI>();
                        if (exploreAI != null)
                            exploreAI.currentNetGrid = this;
                    }
                }
            }
        }

        /// <summary>
        /// Sets enabled first, then asks each child grid to enable; during initialization this runs
        /// at once down the whole tree.
        /// </summary>
        protected void EnableNetSubGrid()
        {
            enabled = true;

            foreach (NetGrid net in netGrids)
            {
                if (net == null)
                    continue;

                net.TriggerEnableAllNodes();
            }
        }

        /// <summary>
        /// Turns on a node's Connectable only if it is off and its dimension flags include the Real
        /// bit; a Connectable whose flags lack that bit stays off even during the enable pass.
        /// </summary>
        protected void EnableAllNodes()
        {
            enabled = true;
            foreach (NetNode node in nodes)
            {
                if (node == null)
                    continue;

                var connectable = node.GetComponent<Connectable>();
                if (connectable != null && (connectable.dimension & GameTypes.GameSpaceEnum.Real) == GameTypes.GameSpaceEnum.Real && !connectable.enabled)
                {
                    connectable.Enable();
                }
            }

            // Neighbours follow the same rule as owned nodes.
            foreach (NetNode neighbor in neighbors)
            {
                if (neighbor == null)
                    continue;
                var connectable = neighbor.GetComponent<Connectable>();
                if (connectable != null && (connectable.dimension & GameTypes.GameSpaceEnum.Real) == GameTypes.GameSpaceEnum.Real && !connectable.enabled)
                {
                    connectable.Enable();
                }
            }
        }
		
		/// <summary>
		/// Not the mirror of EnableAllNodes: an owned node's Connectable is disabled only in the
		/// debug state and never for an entry point, while any grabbable on an enabled node is
		/// dropped in every state, with the hacker's object or null when there is no hacker.
		/// Neighbours are always disabled, and dimension flags are not checked.
		/// </summary>
		protected void DisableAllNodes()
		{
			enabled = false;
			foreach (NetNode node in nodes)
			{
                if (node == null)
                    continue;

                var connectable = node.GetComponent<Connectable>();
                var grabbable = node.GetComponent<Grabbable>();

				if (connectable != null && connectable.enabled)
				{
				    if (Singleton<DebugManager>.instance.state == DebugManager.EDebugState.eDebug && node.deviceType != NetDeviceType.EntryPoint)
				    {
				        connectable.Disable();
				    }
				    if (grabbable)
				    {
				        grabbable.Drop(PlayerData.hacker ? PlayerData.hacker.gameObject : null);
				    }
				}
			}

			foreach (NetNode neighbor in neighbors)
			{
                if (neighbor == null)
                    continue;

                var connectable = neighbor.GetComponent<Connectable>();
				if (connectable != null && connectable.enabled)
				{
					connectable.Disable();
				}
			}
		}

        /// <summary>
        /// Builds an NPC's patrol route by following its room's subnet from room to room: rooms
        /// without a hull add one point each, and each room grid with a hull adds the nodes of its
        /// hull loop. Waypoint objects are created under the subnet and the NPC is moved to the
        /// first one.
        /// </summary>
        public static void InitWaypoints(NPCAI npcAI)
        {
            // Limit on patrol points: the hull walk stops once the list holds this many, and the
            // room loop stops once it holds more.
            const int wayPointMaxCount = 12;
            var roomGameZone = npcAI.GetComponentInParent<RoomGameZone>();
            // Without a room zone, its zone and its floor zone there is no waypoint prefab, so the
            // NPC keeps its current waypoints.
            if (!roomGameZone || !roomGameZone.zone || !roomGameZone.zone.floorZone)
                return;
            Transform waypointPrefab = roomGameZone.zone.floorZone.waypointPrefab.transform;
            if (!waypointPrefab)
                return;

            // The route is limited to rooms whose RoomGrid reports this subnet's NetSubGrid as its
            // parent; without one no route is built.
            INetGrid parentGrid = null;
            if (roomGameZone.subnet)
            {
                parentGrid = roomGameZone.subnet.GetComponent<NetSubGrid>();
            }

            if (parentGrid == null)
                return;

            RoomGrid curRoomGrid = null; // last encountered room grid with link hulls
            RoomGrid prevRoomGrid = null; // previously encountered room grid with link hulls
            Vector3 curWaypoint = npcAI.transform.position;
            RoomGameZone nextRoom = roomGameZone;
            // The direction is chosen once: in the subnet's out room the walk follows inRoom
            // links, in its in room it follows outRoom links. If neither holds, both flags are
            // false and FindRoomGridWithHull returns null at once.
            bool goToInRoom = nextRoom && nextRoom.room == roomGameZone.subnet.outRoom && nextRoom.inRoom;
            bool goToOutRoom = nextRoom && nextRoom.room == roomGameZone.subnet.inRoom && nextRoom.outRoom;
            var patrolWayPoints = new List<Transform>();
            var posWaypoints = new List<Vector3>();
            int prevWaypointCount = 0;

            // nextRoom and both flags are passed by ref, so each call to FindRoomGridWithHull
            // carries on from the room where the previous call stopped.
            do
            {
                prevRoomGrid = FindRoomGridWithHull(parentGrid, posWaypoints, ref nextRoom, ref goToInRoom, ref goToOutRoom);
                // Finding the same grid as the last pass means no progress. On the first pass
                // curRoomGrid is null, so a null result ends the route here before any waypoint is
                // made.
                if (prevRoomGrid == curRoomGrid)
                    break;

                // FindRoomGridWithHull may have added points for rooms without a hull; only the
                // newest gets a waypoint object, and curWaypoint moves there so the hull search
                // starts from it.
                if (prevWaypointCount < posWaypoints.Count)
                {
                    curWaypoint = posWaypoints[posWaypoints.Count - 1];
                    var element = (Transform)Instantiate(waypointPrefab, curWaypoint, Quaternion.identity);
                    element.parent = roomGameZone.subnet.transform;
                    patrolWayPoints.Add(element);
                    prevWaypointCount = posWaypoints.Count;
                }

                if (prevRoomGrid == null)
                    break;

                // By default this hull's points are appended at the end of the route.
                int prevSegWaypointIdx = posWaypoints.Count;
                // The walk starts on the hull link nearest the current point, and its center
                // becomes the reference point.
                NetLink startLink = prevRoomGrid.FindNearestLinkOnHull(curWaypoint);
                curWaypoint = startLink.Center;

                // From the second room on, the insertion index moves to just after the existing
                // point nearest the start link's center. Example: with points P0, P1 and P2 and P1
                // nearest, the index becomes 2, so the new hull points go between P1 and P2.
                if (curRoomGrid != null)
                {
                    float minDistSqr = float.MaxValue;
                    for (int i = 0; i < prevWaypointCount; ++i)
                    {
                        float sqrDist = (curWaypoint - posWaypoints[i]).sqrMagnitude;
                        if (sqrDist < minDistSqr)
                        {
                            minDistSqr = sqrDist;
                            prevSegWaypointIdx = i + 1;
                        }
                    }
                }

                // curLink is the hull link being walked and the two nodes are its ends;
                // netNodes[1] is tried first.
                NetLink curLink = startLink;
                NetNode nextNode = startLink.netNodes[1];
                NetNode nextNode2 = startLink.netNodes[0];

                do
                {
                    // When the first end is missing, the walk carries on from the other end.
                    if (!nextNode)
                    {
                        nextNode = nextNode2;
                        nextNode2 = null;
                    }

                    NetLink nextLink = null;
                    // Scans this node's connections from the end for a hull link other than
                    // curLink; when one is found curLink becomes that link, which now equals
                    // nextLink and ends the scan.
                    for (int j = nextNode.connections.Count - 1; nextNode != null && (j >= 0 && curLink != nextLink); --j)
                    {
                        if (nextNode.connections[j] != curLink)
                        {
                            nextLink = nextNode.connections[j];
                        }

                        if (nextLink && nextLink.isHull && nextLink != curLink)
                        {
                            curLink = nextLink;
                        }
                    }

                    // No hull link leads on from this end, so both ends of the current link are
                    // added as waypoints and the search is tried again from the other end.
                    if (curLink != nextLink)
                    {
                        if (nextNode)
                        {
                            // Skips a point equal to the one just before the insertion index, so a
                            // node shared by consecutive links is not added twice in a row.
                            if (posWaypoints.Count == 0 || prevSegWaypointIdx == 0 ||
                                posWaypoints[prevSegWaypointIdx - 1] != (Vector3)new Vector2XZ(nextNode.GetNetGridPosition()))
                            {
                                curWaypoint = (Vector3)new Vector2XZ(nextNode.GetNetGridPosition());
                                var element = (Transform)Instantiate(waypointPrefab, curWaypoint, Quaternion.identity);
                                element.parent = roomGameZone.subnet.transform;
                                patrolWayPoints.Insert(prevSegWaypointIdx, element);
                                posWaypoints.Insert(prevSegWaypointIdx++, curWaypoint);
                                prevWaypointCount = posWaypoints.Count;
                            }
                        }

                        if (nextNode2)
                        {
                            if (posWaypoints.Count == 0 || prevSegWaypointIdx == 0 ||
                                posWaypoints[prevSegWaypointIdx - 1] != (Vector3)new Vector2XZ(nextNode2.GetNetGridPosition()))
                            {
                                curWaypoint = (Vector3)new Vector2XZ(nextNode2.GetNetGridPosition());
                                var element = (Transform)Instantiate(waypointPrefab, curWaypoint, Quaternion.identity);
                                element.parent = roomGameZone.subnet.transform;
                                patrolWayPoints.Insert(prevSegWaypointIdx, element);
                                posWaypoints.Insert(prevSegWaypointIdx++, curWaypoint);
                                prevWaypointCount = posWaypoints.Count;
                            }
                        }

                        // Retries from the other end with a forward scan; when that end is null
                        // the scan does not run.
                        nextNode = nextNode2;
                        nextNode2 = null;
                        nextLink = null;
                        for (int j = 0; nextNode != null && (j < nextNode.connections.Count && curLink != nextLink); ++j)
                        {
                            if (nextNode.connections[j] != curLink)
                            {
                                nextLink = nextNode.connections[j];
                            }

                            if (nextLink && nextLink.isHull && nextLink != curLink)
                            {
                                curLink = nextLink;
                            }
                        }
                    }

                    // A hull link was found, so the walk crosses it: the end that is not nextNode
                    // becomes the next node and the near end is kept as nextNode2.
                    if (curLink == nextLink)
                    {
                        int nodeIdx = curLink.netNodes[0] == nextNode ? 1 : 0;
                        nextNode = curLink.netNodes[nodeIdx];
                        nextNode2 = curLink.netNodes[1 - nodeIdx];
                    }

                    // Adds the node reached as a waypoint; reaching the cap clears nextNode, which
                    // ends the hull walk.
                    if (nextNode)
                    {
                        curWaypoint = (Vector3)new Vector2XZ(nextNode.GetNetGridPosition());
                        var element = (Transform)Instantiate(waypointPrefab, curWaypoint, Quaternion.identity);
                        element.parent = roomGameZone.subnet.transform;
                        patrolWayPoints.Insert(prevSegWaypointIdx, element);
                        if (patrolWayPoints.Count >= wayPointMaxCount)
                            nextNode = null;
                        posWaypoints.Insert(prevSegWaypointIdx++, curWaypoint);
                        prevWaypointCount = posWaypoints.Count;
                    }
                }
                while (startLink != curLink && nextNode);

                // The hull walk has ended, either back at the start link or without a next node;
                // this grid becomes the reference for the next room's no-progress check and
                // insertion point.
                curRoomGrid = prevRoomGrid;
            }
            while (prevRoomGrid != null && patrolWayPoints.Count <= wayPointMaxCount);

            // The NPC is moved onto the first waypoint only when the route has at least one.
            npcAI.patrolWayPoints = patrolWayPoints.ToArray();
            if(npcAI.patrolWayPoints.Length > 0)
                npcAI.transform.position = npcAI.patrolWayPoints[0].position;
        }

        /// <summary>
        /// Steps through inRoom or outRoom links until it finds a RoomGrid with a link hull.
        /// Returns null when the direction flags are both false, when a grid belongs to a different
        /// parent grid, or when the chain ends or comes back to a room it passed.
        /// </summary>
        static RoomGrid FindRoomGridWithHull(INetGrid parentGrid, List<Vector3> posWaypoints, 
            ref RoomGameZone nextRoom, ref bool goToInRoom, ref bool goToOutRoom)
        {
            // With both direction flags false or no start room there is nowhere to go.
            if (parentGrid == null || (!goToInRoom && !goToOutRoom) || nextRoom == null)
                return null;

            RoomGrid roomGrid = null;
            // The start room is in the set from the beginning, so a chain that leads back to it
            // also ends the search.
            HashSet<RoomGameZone> passedRooms = new HashSet<RoomGameZone> { nextRoom };
            do
            {
                // If both flags are set, outRoom is applied after inRoom in the same step.
                if (goToInRoom)
                {
                    nextRoom = nextRoom.inRoom;
                }

                if (goToOutRoom)
                {
                    nextRoom = nextRoom.outRoom;
                }

                // Rooms without a RoomGrid add no point and are simply passed through.
                roomGrid = nextRoom.GetComponent<RoomGrid>();
                if (roomGrid)
                {
                    if (roomGrid.Grid != parentGrid)
                        return null;

                    if (!roomGrid.HasLinkHull())
                    {
                        // A room grid without a hull adds its first node's position as one route
                        // point, and the search goes on to the next room.
                        if (roomGrid.nodes.Count > 0 &&
                            roomGrid.nodes[0] != null)
                        {
                            posWaypoints.Add((Vector3)new Vector2XZ(roomGrid.nodes[0].GetNetGridPosition()));
                        }
                        roomGrid = null;
                    }
                }

                // Each flag stays set only while the next room in that direction exists, which is
                // what ends the loop at the chain's end; a room passed before ends it where the chain
                // comes back on itself.
                goToInRoom = goToInRoom && nextRoom && nextRoom.inRoom;
                goToOutRoom = goToOutRoom && nextRoom && nextRoom.outRoom;
            }
            while (roomGrid == null && (goToInRoom || goToOutRoom) && passedRooms.Add(nextRoom));

            return roomGrid;
        }


        /// <summary>
        /// Reuses the pin's existing visual; otherwise it builds one under the pin's transform and,
        /// when attachToNode is true, stores it on the pin so the next call reuses it. With
        /// attachToNode false every call creates a new object.
        /// </summary>
        public static Transform CreateNetPinVisual(Vector3 position, NetPin netPin = null,
            GameObject netPinPrefab = null, bool attachToNode = true)
        {
            Transform instance = null;
            if (netPin != null && netPin.NetPinVisual != null)
            {
                instance = netPin.NetPinVisual;
            }
            else
            {
                instance = CreateNetPinVisual(position, netPin != null ? netPin.transform : null,
                    netPinPrefab);

                if (netPin != null && attachToNode)
                {
                    netPin.NetPinVisual = instance;
                }
            }
            return instance;
        }

        /// <summary>
        /// Uses the prefab when one is given, otherwise a sphere scaled to NETGRID_DISPLAY_PINSIZE.
        /// </summary>
        public static Transform CreateNetPinVisual(Vector3 position, Transform parent = null,
            GameObject netPinPrefab = null)
        {
            GameObject pinObject = null;
            if (netPinPrefab != null)
            {
                pinObject = Object.Instantiate(netPinPrefab);
            }
            else
            {
                pinObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                pinObject.transform.localScale = new Vector3(NETGRID_DISPLAY_PINSIZE,
                    NETGRID_DISPLAY_PINSIZE, NETGRID_DISPLAY_PINSIZE);
            }

            // The parent is set before the position, and assigning transform.position sets a world
            // position, so the marker lands on the given point whatever the parent's transform.
            pinObject.transform.parent = parent;
            pinObject.transform.position = position;
            // Puts the marker on the netgrid layer, like the grid object itself.
            pinObject.layer = Singleton<Layers>.instance.netgrid;
            return pinObject.transform;
        }

        /// <summary>
        /// Coroutine that spawns enemies in the out rooms and in rooms of child sub grids; nothing
        /// happens without a prefab, a tile description or child grids.
        /// </summary>
        internal System.Collections.IEnumerator SpawnEnemies(Transform prefabEnemy, GameTileDesc gameTileDesc, RNG rng, float stepDelay)
        {
            if (prefabEnemy == null || gameTileDesc == null)
                yield break;
            if (netGrids.Count == 0)
                yield break;

            var htgTileDesc = (HacktagGameTileDesc) gameTileDesc;
            int hacker = 1;
            // The count is enemyCount plus or minus enemyDeviation, clamped at zero from below.
            // Example: count 5 and deviation 2 give a minimum of 3 and a maximum of 7; count 1 and
            // deviation 3 give 0 and 4. When both bounds are equal the RNG is not used.
            int enemyMinCount = Mathf.Max(0, htgTileDesc.roleTileDesc[hacker].enemyCount - htgTileDesc.roleTileDesc[hacker].enemyDeviation);
            int enemyMaxCount = htgTileDesc.roleTileDesc[hacker].enemyCount + htgTileDesc.roleTileDesc[hacker].enemyDeviation;
            int enemyCount = enemyMinCount == enemyMaxCount ? enemyMinCount : rng.RandomRange(enemyMinCount, enemyMaxCount + 1);
            int enemyToSpawn = enemyCount;
            // The loop runs until the count is used up. If no child has a usable room with a
            // RoomGrid, a pass spawns nothing and the coroutine ends. stepDelay is unused and
            // the loop never yields.
            while (enemyToSpawn > 0 && netGrids.Count > 0)
            {
                int enemyToSpawnBefore = enemyToSpawn;
                // Each pass first places one enemy in the out room of each child sub grid that has
                // a RoomGrid, starting from the last child, then does the same for in rooms,
                // stopping as soon as the count is used up.
                for (int i = netGrids.Count - 1; i >= 0 && enemyToSpawn > 0; --i)
                {
                    var subGrid = netGrids[i] as NetSubGrid;
                    if (!subGrid)
                        continue;
                
                    var subSpace = subGrid.GetComponent<NetSubSpace>();
                    if (!subSpace || !subSpace.outRoom)
                        continue;

                    CellRoom cellRoom = subSpace.outRoom;
                    RoomGrid roomGrid = cellRoom.GetComponent<RoomGrid>();
                    if (!roomGrid)
                        continue;

                    // The enemy is placed at the center of the room's surfaceRect, converted
                    // through Vector2XZ, and receives the room's key.
                    var spawnedEnemy = InstanceManager.Spawn(prefabEnemy, 
                        (Vector3)(new Vector2XZ(cellRoom.surfaceRect.center)), Quaternion.identity, Vector3.one, cellRoom.key);
                    if (spawnedEnemy)
                    {
                        spawnedEnemy.parent = cellRoom.transform;
                    }
                    // The count goes down even when Spawn returns nothing, so a failed spawn still
                    // uses up one enemy.
                    --enemyToSpawn;
                }

                for (int i = netGrids.Count - 1; i >= 0 && enemyToSpawn > 0; --i)
                {
                    var subGrid = netGrids[i] as NetSubGrid;
                    if (!subGrid)
                        continue;

                    var subSpace = subGrid.GetComponent<NetSubSpace>();
                    if (!subSpace || !subSpace.inRoom)
                        continue;

                    CellRoom cellRoom = subSpace.inRoom;
                    RoomGrid roomGrid = cellRoom.GetComponent<RoomGrid>();
                    if (!roomGrid)
                        continue;

                    var spawnedEnemy = InstanceManager.Spawn(prefabEnemy, 
                        (Vector3)(new Vector2XZ(cellRoom.surfaceRect.center)), Quaternion.identity, Vector3.one, cellRoom.key);
                    if (spawnedEnemy)
                    {
                        spawnedEnemy.parent = cellRoom.transform;
                    }
                    --enemyToSpawn;
                }

                if (enemyToSpawn == enemyToSpawnBefore)
                    yield break;
            }
        }

        #region Explicit NetPin Implementation
        /// <summary>
        /// The NetPin and INetGrid members map to this component's transform and name; setting the
        /// name through either interface renames the GameObject.
        /// </summary>
        Transform NetPin.transform
        {
            get { return transform; }
        }
        string NetPin.name
        {
            get { return name; }
            set { name = value; }
        }
        #endregion

        #region Explicit INetGrid Implementation
        string INetGrid.name
        {
            get { return name; }
            set { name = value; }
        }
        #endregion
    }
}
