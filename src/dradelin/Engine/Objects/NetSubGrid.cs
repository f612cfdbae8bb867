/*
 * NetSubGrid is a NetGrid that also acts as a single INetNode in a parent grid, positioned at the
 * center of its node bounds. ComputeNetPivot snaps the visual pins of PC and Server nodes and
 * records their bounds. CreateNetLinks reads those bounds to decide whether to close the hull, so
 * ComputeNetPivot should run first. Links are built by walking around the node positions: start at
 * the pin with the smallest X, then keep turning by the smallest angle. The first hullNodeCount
 * links are flagged isHull, and nodes left inside are chained on as plain links. The hull queries
 * then search only the isHull links.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using dradelin.Core;

using dradelin.Engine.Urbanize;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("evlaVex/Objects/NetSubGrid")]
    public class NetSubGrid : NetGrid, INetNode
    {

        /// <summary>
        /// Snap step passed to SnapExpand when the node bounds are expanded.
        /// </summary>
        public static Vector3 SNAP_GRID_UNIT = new Vector3(2f, 2f, 2f);

        /// <summary>
        /// Bounds of the snapped pin positions, written by ComputeNetPivot. Its center is the
        /// pivot, and its X and Z size decides whether CreateNetLinks closes the hull.
        /// </summary>
        public Bounds netNodesBounds;
        public NetSubSpace subnet = null;

        // cache
        [UnityEngine.SerializeField] protected NetGrid netGrid;
        [UnityEngine.SerializeField] protected FloorNetGrid netGridGenerator;
        [UnityEngine.SerializeField] protected List<NetLink> connections = new List<NetLink>(2);

        #region PIVOT

        [ContextMenu("ComputePivot")]
        public Vector3 ComputeNetPivot()
        {
            // Works on a copy of nodes, so the grid's own list is not changed.
            NetNode[] allNodes = nodes.ToArray();
            return ComputeNetPivot(allNodes, SNAP_GRID_UNIT, dradelin.Engine.Urbanize.FloorGenerator.WORLD_GRID_UNIT);
        }

        public Vector3 ComputeNetPivot(NetNode[] allNodes, Vector3 snapGridUnit, Vector3 worldGridUnit)
        {

            bool nodeBoundsSet = false;

            // Set sub net Bounds
            netNodesBounds = new Bounds(transform.position, Vector3.zero);
            // Only PC and Server nodes move the bounds, and the first one resets them to a
            // zero-size box at its own point. If no node qualifies, the bounds stay as a zero-size
            // box at this transform.
            foreach (NetNode node in allNodes)
            {
                if (node == null)
                    continue;

                // GameNodeOnly
                if (!(node.deviceType == NetDeviceType.PC || node.deviceType == NetDeviceType.Server))
                    continue;

                // Compute snapped position from netnode GetInteractivePosition
                // (note: not using visual net pin)
                Vector3 posDebug = node.GetInteractivePosition();
                // Adds half a unit on each axis, then snaps X and Z to the world grid. Y comes
                // from the node's pin visual, so every qualifying node needs a netPinVisual.
                Vector3 gridPointPos = node.GetInteractivePosition() + Vector3.one * 0.5f;

                // Snapping
                gridPointPos = new Vector3(gridPointPos.x.Snap(dradelin.Engine.Urbanize.FloorGenerator.WORLD_GRID_UNIT.x),
                                            node.netPinVisual.transform.position.y,
                                            gridPointPos.z.Snap(dradelin.Engine.Urbanize.FloorGenerator.WORLD_GRID_UNIT.z));

                if (!nodeBoundsSet)
                {
                    netNodesBounds = new Bounds(gridPointPos, Vector3.zero);
                }
                else
                {
                    netNodesBounds.Encapsulate(gridPointPos);
                }

                // Update Visual net node position
                if (node.netPinVisual)
                {
                    // Moves the visual pin onto the snapped point, so the pins line up with the
                    // bounds being built.
                    node.netPinVisual.transform.position = gridPointPos;
                }

                nodeBoundsSet = true;
            }

            if (nodeBoundsSet)
            {
                // Expansion happens only after at least one node was included.
                netNodesBounds = netNodesBounds.SnapExpand(worldGridUnit, snapGridUnit);
            }

            return GetPivot();
        }

        #endregion

        #region LINKS

        /// <summary>
        /// Returns null for a null node, for the same node twice, or when firstNode already holds
        /// secondNode in a neighbor slot. Otherwise it builds a visual link, creates the NetLink
        /// and attaches it to grid.
        /// </summary>
        public static NetLink CreateNetLink(NetNode firstNode, NetNode secondNode, NetGrid grid, Vector3 tryDir = new Vector3())
        {
            // Don't even try to create the link if one of the node is null
            if (firstNode == null || secondNode == null)
            {
                return null;
            }

            if (firstNode == secondNode)
            {
                Debug.LogError("Tried to connect same node " + firstNode.name + " into a NetLink");
                return null;
            }

            // Don't create any link if same nodes already linked (smallest links list is used)
            if (firstNode.IsConnectedTo(secondNode))
            {
                return null;
            }

            // Create the visual link as a subbject of node[0]
            NetLink.VisualLink viLink = NetLink.VisualLink.Create(firstNode, secondNode, tryDir, NetLink.LineSegmentsAngleType.NONE, true);
            if (viLink == null)
            {
                return null;
            }

            NetLink netLink = NetLink.CreateNetLink(firstNode, secondNode, grid, viLink);
            UpdateNetLink(netLink, grid);

            return netLink;
        }

        /// <summary>
        /// Parents the link under the grid's transform, creates its renderer, refreshes color and
        /// width, and registers it with the grid.
        /// </summary>
        public static void UpdateNetLink(NetLink link, NetGrid grid)
        {
            if (link == null)
            {
                return;
            }

            // Set grid information
            link.netGrid = grid;

            link.transform.parent = grid.transform;


            // Create renderer if none already exist
            link.CreateRenderer();

            // Update color and width
            link.UpdateRenderer();

            grid.Register(link);
        }

        public override void Clear()
        {
            // Drops the parent grid reference before the base class clears the rest.
            netGrid = null;
            base.Clear();
        }

        #endregion

        #region HULL

        /// <summary>
        /// Turns the ordered node list from SelectNodesForHull into links between consecutive
        /// nodes. Consecutive pairs with an index below hullNodeCount are flagged isHull, and later
        /// pairs link nodes left inside the hull. With removeFirst and closedHull, an extra hull
        /// link joins the last hull node back to the first. Fewer than two nodes gives an empty
        /// list.
        /// </summary>
        static List<NetLink> NodesHull(List<NetPin> nodes, NetGrid netGrid, bool removeFirst, bool closedHull, uint pinFilterMask = 0xFFFFFFFF)
        {

            int netNodeCount = nodes.Count;
            List<NetLink> nodeLinks = new List<NetLink>( (netNodeCount>1) ? netNodeCount-1 : 1);
            
            // No need to compute links for 0 or 1 node
            if (netNodeCount < 2)
            {
                return nodeLinks;
            }

            // Compute ALL hull NETNODE LIST
            int hullNodeCount;
            // SelectNodesForHull removes entries from the nodes list it is given, so callers pass
            // a copy.
            List<NetPin> netHullNodes = SelectNodesForHull(nodes, removeFirst, out hullNodeCount, pinFilterMask);

            if (netHullNodes == null || netHullNodes.Count==0 || hullNodeCount == 0)
            {
                return nodeLinks;
            }

            // Compute ALL hull LINKS (first and last already used, removed from the list)
            NetPin prevNode = netHullNodes[0];

            // This closing link is added before the loop, so it comes first in the result and
            // starts at the last hull node.
            if ( removeFirst && closedHull )
            {
                NetNode lastNode = netHullNodes[hullNodeCount - 1] as NetNode;
                NetLink.VisualLink viLink = NetLink.VisualLink.Create(lastNode, prevNode as NetNode, new Vector3(), NetLink.LineSegmentsAngleType.NONE, true);
                if (viLink != null)
                {
                    NetLink link = NetLink.CreateNetLink(lastNode, prevNode as NetNode, netGrid, viLink);
                    link.isHull = true;
                    link.netGrid = netGrid;
                    nodeLinks.Add(link);
                }
            }

            for (int i = 1; i < netHullNodes.Count; ++i)
            {
                NetPin currNode = netHullNodes[i];

                // Generate link between currNode and prevNode
                NetLink.VisualLink viLink = NetLink.VisualLink.Create(prevNode as NetNode, currNode as NetNode, new Vector3(), NetLink.LineSegmentsAngleType.NONE, true);
                if (viLink != null)
                {
                    NetLink link = NetLink.CreateNetLink(prevNode as NetNode, currNode as NetNode, netGrid, viLink);
                    // Invalid links are dropped, but prevNode still advances, so the next link
                    // starts from currNode.
                    if (link != null && link.IsValid())
                    {
                        if (i < hullNodeCount)
                        {
                            link.isHull = true;
                        }
                        link.netGrid = netGrid;
                        nodeLinks.Add(link);
                    }
                }

                prevNode = currNode;
            }

            return nodeLinks;
        }

        /// <summary>
        /// Walks the hull by repeated NodesHullStep calls and removes each visited node from the
        /// list. Each chosen node is renamed with its two-digit hull index, so the first node
        /// becomes "&lt;name&gt; 00". With removeFirst, reaching the start node removes it and the
        /// same step is retried. After that hullNodeCount stops growing and the walk goes on
        /// through the remaining nodes.
        /// </summary>
        static List<NetPin> SelectNodesForHull(List<NetPin> nodes, bool removeFirst, out int hullNodeCount, uint pinFilterMask)
        {

            hullNodeCount = 0;
            int nodeCount = nodes.Count;

            if (nodeCount == 0)
                return null;
        
            List<NetPin> netHullNodes = new List<NetPin>(nodeCount) ;

            // Init at the west-most compatible pin
            NetPin firstNode = NodesHullInit(nodes, pinFilterMask);
            if (firstNode == null)
            {
                return null;
            }
            netHullNodes.Add(firstNode);
            // hullNodeCount is still 0 here, so the first node gets the " 00" suffix.
            firstNode.name = (string.Format("{0}", firstNode.name) + string.Format(" {0:D2}", hullNodeCount));
            hullNodeCount = 1;

            if ( nodeCount == 1 ) // special case
            {
                return netHullNodes;
            }

            NetPin currNode = firstNode;
            NetPin nextNode = null;
            bool incrementHullNodeCount = true;
            float currentAngle = 0f;

            do
            {
                float previousAngle  = currentAngle;
                nextNode = NodesHullStep(currNode, nodes, ref currentAngle, pinFilterMask);

                // Reaching the start node again means the hull is closed. The angle is rolled back
                // so the retry turns from the same heading as the step that found the start.
                if (removeFirst  && (object) nextNode == (object) firstNode)
                {
                    nodes.Remove(firstNode);
                    currentAngle = previousAngle;
                    nextNode = NodesHullStep(currNode, nodes, ref currentAngle, pinFilterMask);
                    incrementHullNodeCount = false;
                }

                // First iteration stored
                if ((object) currNode != (object) firstNode)
                {
                    // The start node stays in the list during the walk so the step can return to
                    // it and close the hull.
                    nodes.Remove(currNode);
                }

                // Add to hull candidate list
                if (nextNode != null)
                {
                    netHullNodes.Add(nextNode);
                    nextNode.name = (string.Format("{0}", nextNode.name) + string.Format(" {0:D2}", hullNodeCount));

                    if (incrementHullNodeCount)
                    {
                        hullNodeCount += 1;
                    }

                    currNode = nextNode;
                }
            } while (nodes.Count > 0 && (nextNode != null && (object) nextNode != (object) firstNode));

            nodes.Remove(firstNode);

            return netHullNodes;
        }

        /// <summary>
        /// Returns the compatible pin with the smallest X grid position. On a tie, the earlier one
        /// in the list wins. If no pin is compatible, it returns null.
        /// </summary>
        static NetPin NodesHullInit(List<NetPin> nodes, uint pinFilterMask)
        {
            NetPin bestInitNode = null;
            Vector2XZ bestPosition = new Vector2XZ(float.MaxValue,float.MaxValue);

            // ! Pick first compatible pin
            int i = 0;
            int n = nodes.Count;
            for (; i < n ; i++)
            {
                if (nodes[i] == null || (!nodes[i].IsCompatiblePin(pinFilterMask)))
                    continue;

                bestInitNode = nodes[i];
                bestPosition = bestInitNode.GetNetGridPosition();
                break;
            }

            float bestX = bestPosition.xz.x;

            // Keep searching from where we have stopped
            for (; i < n; i++)
            {
                if (nodes[i] == null || (!nodes[i].IsCompatiblePin(pinFilterMask)))
                    continue;

                bestPosition = nodes[i].GetNetGridPosition();
                float x = bestPosition.xz.x;

                if (x < bestX)
                {
                    bestInitNode = nodes[i];
                    bestX = x;
                }
            }

            return bestInitNode;
        }

        /// <summary>
        /// rot is the heading of the previous step in radians, from 0 to 2π. For each compatible
        /// candidate, the heading from the current pin is found, and angleDif becomes (heading −
        /// rot) wrapped into [0, 2π). The candidate with the smallest turn wins; on an equal turn,
        /// the nearer one wins. rot is then updated to the winner's heading.
        /// </summary>
        static NetPin NodesHullStep(NetPin currentNode, List<NetPin> nodes, ref float rot, uint pinFilterMask)
        {
            float angle, angleDif;

            float PI = Mathf.PI;
            float PI2 = PI*2f;

            float minAngle = PI2;
            // Starts above any possible turn (below 2π), so the first compatible candidate is
            // always taken.
            float minAngleLength = PI2 * 2f;
            float currLength = float.MaxValue, bestLength = float.MaxValue;
            NetPin bestNode = null;

            Vector2XZ P = currentNode.GetNetGridPosition();

            foreach (NetPin node in nodes)
            {

                if (node == null || node == currentNode || (!node.IsCompatiblePin(pinFilterMask)))
                    continue;

                Vector2XZ Pi = node.GetNetGridPosition();
                Vector2XZ currDir = (Pi - P);
                currLength = currDir.SqrMagnitude();

                float xValueInCircleRadians = Vector2XZ.Angle(currDir, Vector2XZ.up) * Mathf.Deg2Rad;
                angle = xValueInCircleRadians; // direction angle in world space
                // Angle alone gives 0 to 180 degrees. The sign of the cross product's Y picks the
                // side, which gives a full turn from 0 to 2π.
                if (Vector3.Cross(currDir, Vector2XZ.up).y > 0)
                {
                    angle = PI2 - angle;
                }

                // Worked example: rot = 0 and heading = π/2 gives 2π − (0 − π/2) = 2.5π, which
                // wraps to π/2. A heading equal to rot gives exactly 2π, which wraps to 0.
                angleDif = PI2 - (rot - angle); // find shortest rotation

                // Nearest rotation to ...
                if (angleDif >= PI2)
                {
                    angleDif -= PI2;
                }

                if (angleDif < minAngleLength || (angleDif == minAngleLength && currLength < bestLength))
                {
                    minAngleLength = angleDif;
                    minAngle = angle;
                    bestLength = currLength;
                    bestNode = node;
                }
            }

            rot = minAngle;

            return bestNode;
        }

        #endregion

        #region NETNODE

        /// <summary>
        /// When used as a node, the sub grid sits at its pivot.
        /// </summary>
        public override Vector3 GetNetGridPosition()
        {
            return GetPivot();
        }

        public ObjectHudIcon hudIcon
        {
            get
            {
                return null;
            }
        }

        public NetDeviceType Device { get { return NetDeviceType.SubGrid; } }

        /// <summary>
        /// Unlike NetNode, changing this grid does not remove the sub grid from the old grid's node
        /// list.
        /// </summary>
        public INetGrid Grid
        {
            get
            {
                return netGrid;
            }
            set
            {
                netGrid = (value as NetGrid);
            }
        }

        public IEnumerable<INetLink> Connections
        {
            get
            {
                return connections;
            }
        }

        public int GetConnectionCount()
        {
            return connections.Count;
        }

        public bool HasConnection()
        {
            return (connections.Count > 0);
        }

        /// <summary>
        /// Only NetLink instances are stored, and duplicates are not filtered.
        /// </summary>
        public void RegisterLink(INetLink ilink)
        {
            NetLink link = ilink as NetLink;
            if (link != null)
            {
                connections.Add(link);
            }
        }

        public void UnregisterLink(NetLink netLink)
        {
            if (netLink != null)
            {
                connections.Remove(netLink);
            }
        }

        #endregion

        [ContextMenu("Create NetLinks")]
        public override void CreateNetLinks()
        {
            // if we have size 
            bool useHull = (netNodesBounds.size.x > 0f && netNodesBounds.size.z > 0f);

            // Bitmask passed to IsCompatiblePin. Pins whose device-type bit is clear are left out
            // of the hull walk and the starting pick.
            uint netFilterMask = 0xFFFFFEEFu;

            // WARNING some node are null
            links = NodesHull(new List<NetPin>(nodes.ToArray()), this, true, useHull, netFilterMask);
            if (links.Count == 0)
                return;

            int index = 0;

            // The first link's start gets a pin here, and each link then adds a pin at its end.
            NetNode firstNode = links[index].netNodes[0];
            NetNode prevNode = firstNode;

            Vector3 firstNodePosition = firstNode.GetNetGridPosition();
            Vector3 firstPosition = new Vector3(firstNodePosition.x, NETGRID_Y_POSITION, firstNodePosition.z);

            Vector3 prevPosition = firstPosition;

            // Create NetNode pins
            NetGrid.CreateNetPinVisual(firstPosition, firstNode, netPinPrefab, true);

            for (; index < links.Count; index++)
            {
                // Consecutive links are expected to chain end to start. A break only logs a
                // warning and processing continues.
                if (links[index].netNodes[0] != prevNode)
                {
                    Debug.LogWarning("gap in links");
                }

                NetLink netLink = links[index];
                NetNode currNode = links[index].netNodes[0];
                NetNode nextNode = links[index].netNodes[1];

                Vector3 currPos = currNode.GetNetGridPosition();
                Vector3 nextPos = nextNode.GetNetGridPosition();

                netLink.UpdateNetLink(this);

                // Create NetNode pins
                NetGrid.CreateNetPinVisual(nextPos, nextNode, netPinPrefab, true);

                prevNode = nextNode;
            }
        }

        /// <summary>
        /// Falls back to this transform's position when the bounds have a negative X or Z size.
        /// </summary>
        public override UnityEngine.Vector3 GetPivot()
        {
            if (netNodesBounds.size.x >= 0f && netNodesBounds.size.z >= 0f)
            {
                return netNodesBounds.center;
            }

            return transform.position;
        }

        public override void Register(NetPin pin)
        {
            // A RoomGrid pin also adds its room to the subnet, when a subnet is set, before the
            // normal registration.
            RoomGrid roomGrid = pin as RoomGrid;
            if (roomGrid && subnet)
            {
                subnet.Add(roomGrid.Room);
            }

            base.Register(pin);
        }

        /// <summary>
        /// True as soon as any non-null link is flagged as hull.
        /// </summary>
        public bool HasLinkHull()
        {
            int n = links.Count;
            for (int i = 0; i < n; ++i)
            {
                NetLink link = links[i];
                if (link == null ||!link.IsHull)
                    continue;

                return true;
            }

            return false;
        }

        public NetLink FindNearestLinkOnHull(Vector3 position)
        {
            int outIndex;
            return FindNearestLinkOnHull(position, out outIndex);
        }

        /// <summary>
        /// Compares link midpoints by squared distance, looking only at hull links. The comparison
        /// is &lt;=, so on a tie the later link wins. nearestLinkIndex is the position in links, or
        /// -1 when no hull link exists.
        /// </summary>
        public NetLink FindNearestLinkOnHull(Vector3 position, out int nearestLinkIndex)
        {
            NetLink link = null;
            nearestLinkIndex = -1;

            float sqrDist = float.MaxValue;

            int n = links.Count;
            for (int i = 0; i < n; ++i )
            {
                NetLink linkCheck = links[i];
                if (linkCheck == null || !linkCheck.IsHull)
                    continue;

                float sqrDistCheck = (linkCheck.MidPoint() - position).sqrMagnitude;
                if (sqrDistCheck <= sqrDist)
                {
                    link = linkCheck;
                    nearestLinkIndex = i;
                    sqrDist = sqrDistCheck;
                }
            }

            return link;
        }

        public NetNode FindNearestNodeOnHull(NetNode otherNode)
        {
            if (otherNode == null)
                return null;

            return FindNearestNodeOnHull(otherNode.GetNetGridPosition(), otherNode);
        }

        /// <summary>
        /// One sqrDist is passed by ref through every hull link's FindNearestNode. A non-null
        /// result replaces the current best, and otherNode is passed so each link can exclude it.
        /// </summary>
        public NetNode FindNearestNodeOnHull(Vector3 position, NetNode otherNode = null)
        {
            NetNode node = null;

            float sqrDist = float.MaxValue;

            int n = links.Count;
            for (int i = 0; i < n; ++i)
            {
                NetLink linkCheck = links[i];
                if (linkCheck == null || !linkCheck.IsHull)
                    continue;

                NetNode nodeCheck = linkCheck.FindNearestNode(position, ref sqrDist, otherNode);
                if (nodeCheck != null)
                {
                    node = nodeCheck;
                }
            }

            return node;
        }

        public NetNode FindNearestNode(NetNode otherNode)
        {
            if (otherNode == null)
                return null;

            return FindNearestNode(otherNode.GetNetGridPosition(), otherNode);
        }

        /// <summary>
        /// Searches every node, not just hull nodes, and skips otherNode so a node never finds
        /// itself. The comparison is &lt;=, so on a tie the later node in the list wins.
        /// </summary>
        public NetNode FindNearestNode(Vector3 position, NetNode otherNode = null)
        {
            NetNode node = null;

            float sqrDist = float.MaxValue;

            int n = nodes.Count;
            for (int i = 0; i < n; ++i)
            {
                NetNode nodeCheck = nodes[i];
                if (nodeCheck == null || nodeCheck == otherNode)
                    continue;

                float sqrDistCheck = (nodeCheck.GetNetGridPosition()-position).sqrMagnitude;
                if (sqrDistCheck <= sqrDist)
                {
                    node = nodeCheck;
                    sqrDist = sqrDistCheck;
                }
            }

            return node;
        }

        /// <summary>
        /// Explicit interface members forward to the Component's name and transform.
        /// </summary>
        string INetNode.name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        UnityEngine.Transform INetNode.transform
        {
            get
            {
                return transform;
            }
        }
    }
}
