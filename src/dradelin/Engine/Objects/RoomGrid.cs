/*
 * Holds one room's network nodes as a sub-grid of a larger net grid and wires entry and exit nodes
 * into it. Registering a node records a Firewall device in a field. For an IDS device, it climbs
 * the chain of parent sub-grids to the outermost NetGrid and hands the node to that grid's
 * GameZone. ConnectInOutNodes attaches an entry node near the grid's hull and an exit node to the
 * nearest usable target, falling back through the firewall and the room's out-portal cell. Awake
 * caches the CellRoom that this out-portal fallback reads. Trigger callbacks report actors
 * entering and leaving the room grid.
 */
using UnityEngine;
using dradelin.Engine.Actors;
using dradelin.Engine.PCG;
using dradelin.Engine.Urbanize;
using dradelin.Engine.Level;

namespace dradelin.Engine.Objects
{
    [ExecuteInEditMode]
	[AddComponentMenu("xlDev/Objects/RoomGrid")]
    public class RoomGrid : NetSubGrid
    {
        /// <summary>
        /// Set by Register when a Firewall node arrives, reset by Clear, and used as the third
        /// fallback target for the out node.
        /// </summary>
        public NetNode firewall;

        /// <summary>
        /// Cached in Awake from the same GameObject; the out-portal fallback reads its hasOutPortal
        /// and portalOutKey.
        /// </summary>
        protected CellRoom room = null;

        public RoomGrid() : base() { }

        public CellRoom Room
        {
            get { return room; }
            set { room = value; }
        }

        [ContextMenu("Gather NetNodes")]
        public void GatherNetNodes()
        {
            // Each child node goes through Register, so firewall and IDS nodes are recorded as a
            // side effect.
            NetNode[] allNodes = GetComponentsInChildren<NetNode>();
            for (int i = 0; i < allNodes.Length; ++i)
            {
                Register(allNodes[i]);
            }
        }

        /// <summary>
        /// Returns true if at least one link was made on either the in side or the out side, and
        /// false at once when there is no netGrid; tryDir is used only in the empty-grid case.
        /// </summary>
        public bool ConnectInOutNodes(NetNode inNode, NetNode outNode, Vector3 tryDir = default(Vector3))
        {
            if (!netGrid)
            {
                return false;
            }
            // With no registered nodes, the in and out nodes are linked straight to each other; if
            // that link fails, the general path below still runs.
            if (nodes.Count == 0 && inNode != null && outNode != null)
            {
                NetLink netLink = CreateNetLink(inNode, outNode, netGrid, tryDir);
                if (netLink)
                {
                    return true; // with only 2 nodes, no need to worry about hull & size
                }
            }

            bool result = false;
            NetNode closestNode = null;
            NetLink closestLink = null;
            Vector3 lPos = Vector3.zero;
            if (inNode != null)
            {
                lPos = inNode.GetNetGridPosition();
                // The in node attaches to one end of the nearest hull link: first the end
                // FindNearestNodeIndex picks, then the other end if that link fails (1 - index
                // turns 0 into 1 and 1 into 0).
                NetLink nearestLink = FindNearestLinkOnHull(lPos);
                if (nearestLink)
                {
                    int nodeIndex = nearestLink.FindNearestNodeIndex(lPos, inNode);
                    if (nodeIndex >= 0)
                    {
                        closestNode = nearestLink.netNodes[nodeIndex];
                        closestLink = CreateNetLink(inNode, closestNode, netGrid);
                        nodeIndex = 1 - nodeIndex;
                    }
                    if (!closestLink && nodeIndex >= 0)
                    {
                        closestNode = nearestLink.netNodes[nodeIndex];
                        closestLink = CreateNetLink(inNode, closestNode, netGrid);
                    }
                }

                // If neither end linked, the nearest node overall is kept without a link yet, so
                // the out side can still reuse it.
                if (!closestLink)
                {
                    closestNode = FindNearestNode(lPos, inNode);
                }
            }

            if (outNode != null)
            {
                Vector3 bPos = outNode.GetNetGridPosition();
                // The out node's target is tried in this order: nearest hull node, nearest node,
                // the firewall, then the first NetNode in the instance of the out-portal cell from
                // the parent FloorGenerator's database.
                NetNode nearestNode = FindNearestNodeOnHull(bPos, outNode);
                if (!nearestNode)
                {
                    nearestNode = FindNearestNode(bPos, outNode);
                }
                if (!nearestNode)
                {
                    nearestNode = firewall;
                }
                if (!nearestNode && room.hasOutPortal)
                {
                    FloorGenerator floorGenerator = GetComponentInParent<FloorGenerator>();
                    Cell cell;
                    if (floorGenerator && floorGenerator.CellDatabase.TryGetValue(room.portalOutKey, out cell) && cell.instance)
                    {
                        nearestNode= cell.instance ? cell.instance.GetComponentInChildren<NetNode>() : null;
                    }
                }
                // A target equal to the out node itself is skipped, so a node never links to
                // itself.
                if (nearestNode && nearestNode != outNode)
                {
                    NetLink outLink = null;
                    // When in and out would attach to the same node, the three are chained by
                    // distance instead. With lPos (0,0,0) and aPos (4,0,0), aToLdist is 16. If
                    // bPos is (2,0,0), both 4<16 checks pass, so the links are in–out and
                    // out–shared. If bPos is (-3,0,0), 9<16 passes but 49 fails, so the links are
                    // in–shared and in–out.
                    if (closestNode && !closestLink && closestNode == nearestNode)
                    {
                        Vector3 aPos = closestNode.GetNetGridPosition();
                        float aToLdist = (aPos - lPos).sqrMagnitude;
                        if ((bPos - lPos).sqrMagnitude < aToLdist)
                        {
                            if ((bPos - aPos).sqrMagnitude < aToLdist)
                            {
                                closestLink = CreateNetLink(inNode, outNode, netGrid);
                                outLink = CreateNetLink(nearestNode, outNode, netGrid);
                            }
                            else
                            {
                                closestLink = CreateNetLink(inNode, closestNode, netGrid);
                                outLink = CreateNetLink(inNode, outNode, netGrid);
                            }
                        }
                    }

                    // Used when no chain was built or its second link failed.
                    if (!outLink)
                    {
                        outLink = CreateNetLink(nearestNode, outNode, netGrid);
                    }

                    if (outLink)
                    {
                        result = true;
                    }
                }
            }

            // The deferred in-side link from the nearest-node fallback is made here if the chain
            // above did not already set closestLink.
            if (closestNode && !closestLink)
            {
                closestLink = CreateNetLink(inNode, closestNode, netGrid);
            }

            if (closestLink)
            {
                result = true;
            }

            return result;
        }

        protected override void Awake()
        {
            // Caches the CellRoom on this GameObject, then runs the base initialisation.
            room = GetComponent<CellRoom>();

            base.Awake();
        }

        [ContextMenu("Clear")]
        public override void Clear()
        {
            firewall = null;

            base.Clear();
        }

        public override void CreateNetLinks()
        {
            // The net pivot is computed before the base class builds its links.
            ComputeNetPivot();
            base.CreateNetLinks();
        }

        public override void Register(NetPin pin)
        {
            // Null pins are ignored; any other pin reaches base.Register after the device
            // handling.
            if (pin == null)
            {
                return;
            }

            NetNode node = pin as NetNode;
            if (node)
            {
                switch (node.Device)
                {
                    case NetDeviceType.Firewall:
                        firewall = node;
                        break;
                    case NetDeviceType.IDS:
                        GameZone gameZone = null;

                        // Walks up nested sub-grids until the parent is not a NetSubGrid, so the
                        // IDS goes to the outermost grid's GameZone.
                        INetGrid iGrid = Grid;
                        NetSubGrid subGrid = iGrid as NetSubGrid;
                        while (subGrid != null)
                        {
                            iGrid = subGrid.Grid;
                            subGrid = iGrid as NetSubGrid;
                        }
                        NetGrid grid = iGrid as NetGrid;
                        if (grid)
                        {
                            gameZone = grid.GetComponent<GameZone>();
                        }

                        // Falls back to a GameZone on this object or a parent if the outermost
                        // grid has none.
                        if (!gameZone)
                        {
                            gameZone = GetComponentInParent<GameZone>();
                        }

                        if (gameZone)
                        {
                            // This replaces any IDS set earlier, so the last registered IDS node
                            // wins.
                            gameZone.IDS = node;
                        }
                        break;
                    default:
                        break;
                }
            }

            base.Register(pin);
        }

        public override void Unregister(NetPin pin)
        {
            if (pin == null)
                return;

            base.Unregister(pin);
        }

        protected void OnTriggerEnter(Collider other)
        {
            // Only capsule colliders with an ActorInteraction on the same object count; that actor
            // is told it entered this room grid.
            if (!other)
                return;

            CapsuleCollider coll = other as CapsuleCollider;
            if (!coll)
                return;

            ActorInteraction actorInter = coll.GetComponent<ActorInteraction>();
            if (!actorInter)
                return;

            actorInter.EnterRoomGrid(this);
        }

        protected void OnTriggerExit(Collider other)
        {
            // Uses the same filters as OnTriggerEnter and reports the exit.
            if (!other)
                return;

            CapsuleCollider coll = other as CapsuleCollider;
            if (!coll)
                return;

            ActorInteraction actorInter = coll.GetComponent<ActorInteraction>();
            if (!actorInter)
                return;

            actorInter.ExitRoomGrid(this);
        }
    }
}
