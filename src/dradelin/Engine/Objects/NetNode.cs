/*
 * NetNode is a networked device on a net grid. It holds the NetLinks that touch it and four
 * compass neighbor slots (North, East, South, West), each with the dot-product score that won it.
 * Awake finds the Floor-tagged zone, joins the floor net grid if no grid is preset, picks the
 * trigger sphere collider and subscribes to the game events. On GameInitializing it clears the
 * slots and refills them from each link's direction. OnInstanceSpawnFinished reparents the node
 * into its generated cell and registers it with the nearest parent RoomGrid. OnDestroy
 * unsubscribes and leaves the grid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Networking;
using System;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Game.Actors.PC;
using System.Linq;

namespace dradelin.Engine.Objects
{
    [ExecuteInEditMode]
    [AddComponentMenu("evlaVex/Objects/NetNode")]
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetNode : NetBehaviour, INetNode, NetPin
    {
        /// <summary>
        /// Pole values double as indexes into neighbors, neighborsDot and NeighborDirection, and
        /// COUNT gives the size of those arrays.
        /// </summary>
        public enum NeighborPole
        {
            North = 0, //      Z
            East = 1, //      |
                      //      |
            South = 2, // -----+------ X
                       //      |
            West = 3, //       |
                      //       Z

            COUNT = 4,
        }

        /// <summary>
        /// Unit vectors in NeighborPole order: North is +Z and East is +X. Every pole score is a
        /// dot product against one of these vectors.
        /// </summary>
        public static Vector3[] NeighborDirection = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

        /// <summary>
        /// Tests the bit at this node's device type value against the mask. For example, a type
        /// value of 3 tests bit 1&lt;&lt;3 = 8. Unknown is rejected whatever the mask.
        /// </summary>
        public virtual bool IsCompatiblePin(uint typeMask)
        {
            if (deviceType == NetDeviceType.Unknown)
                return false;
            return (((1 << (int) deviceType) & typeMask) != 0);
        }

        /// <summary>
        /// Owning grid. Assign it through Grid so that the old grid's node list is updated.
        /// </summary>
        public NetGrid netGrid;

        public NetDeviceType deviceType = NetDeviceType.Unknown;

        /// <summary>
        /// Links that touch this node. Entries can be null, and every loop here skips them.
        /// </summary>
        public List<NetLink> connections = new List<NetLink>();

        public UnityEngine.Transform netPinVisual;

        protected dradelin.Engine.Level.FloorGameZone floorZone;
        protected ObjectHudIcon mHudIcon;

        /// <summary>
        /// One neighbor per pole, indexed by NeighborPole. An empty slot is null.
        /// </summary>
        protected NetNode[] neighbors = new NetNode[4];
        /// <summary>
        /// Score that won each slot. -1 marks a free slot, so any positive dot product can claim
        /// it.
        /// </summary>
        protected float[] neighborsDot = new float[] {-1f,-1f,-1f,-1f};


        /// <summary>
        /// Set in Awake to the last trigger SphereCollider on this object.
        /// </summary>
        protected UnityEngine.SphereCollider interactiveTrigger;

        public UnityEngine.Transform NetPinVisual
        {
            get { return netPinVisual; }
            set { netPinVisual = value; }
        }

        /// <summary>
        /// Position comes from the first source that exists: the pin visual, then the HUD icon
        /// offset, then the interactive position. Y is forced to NETGRID_Y_POSITION so all grid
        /// geometry lies on one plane.
        /// </summary>
        public virtual UnityEngine.Vector3 GetNetGridPosition()
        {
            UnityEngine.Vector3 pos = transform.position;

            if (netPinVisual != null)
            {
                pos = netPinVisual.transform.position;
            }
            else if (hudIcon != null)
            {
                pos = hudIcon.GetPositionWithOffset();
            } else
            {
                pos = GetInteractivePosition();
            }

            return new UnityEngine.Vector3(pos.x, NetGrid.NETGRID_Y_POSITION, pos.z);
        }

        /// <summary>
        /// Returns the first non-null link whose Nodes contain both this node and destination, or
        /// null if there is none.
        /// </summary>
        public NetLink GetLinkFromNeighbor(NetNode destination)
        {
            for (int i = 0; i < connections.Count; ++i)
            {
                if (connections[i] == null)
                    continue;

                if (connections[i].Nodes.Contains(destination)
                    && connections[i].Nodes.Contains(this))
                {
                    return connections[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Index is not range-checked here, so it must be 0 to 3.
        /// </summary>
        public NetNode GetNeighbor(int index)
        {
            return neighbors[index];
        }

        /// <summary>
        /// Returns the neighbor in this slot only if it shares a link object with this node and
        /// that link IsShown. A bad index, an empty slot or a hidden or absent link gives null.
        /// </summary>
        public NetNode GetLinkedNeighbor(int index)
        {
            if (neighbors == null || index < 0 || neighbors.Length <= index || neighbors[index] == null)
            {
                return null;
            }

            foreach (NetLink checkLink in neighbors[index].connections)
            {
                if (checkLink == null)
                    continue;

                foreach (NetLink neighborLink in connections)
                {
                    if (neighborLink == null)
                        continue;

                    if (checkLink == neighborLink)
                    {
                        if (checkLink.IsShown())
                            return neighbors[index];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only the four neighbor slots are checked. A linked node that never won a pole counts as
        /// not connected.
        /// </summary>
        public bool IsConnectedTo(NetNode secondNode)
        {
            if (!secondNode || neighbors == null || neighbors.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < (int) NeighborPole.COUNT; ++i)
            {
                if (neighbors[i] == secondNode)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs only on a client that has a local Hacker-role controller. It calls SelectNetNode
        /// only when this node is not already selected, so clicking the same node twice does
        /// nothing.
        /// </summary>
        public void Select()
        {
            if (!isClient)
            {
                return;
            }

            PCController playerPC = PlayerData.GetLocalPlayerControllerByRole(NetPlayer.PCRole.Hacker);
            if (!playerPC)
            {
                return;
            }

            // Select only if the selected node has changed
            PCHackerAction hackerAction = playerPC.actions as PCHackerAction;
            if (hackerAction && hackerAction.SelectedNode != this)
            {
                hackerAction.SelectNetNode(this);
                return;
            }
        }

        /// <summary>
        /// The trigger center is in local space, so it goes through TransformPoint to include the
        /// object's position, rotation and scale.
        /// </summary>
        public UnityEngine.Vector3 GetInteractivePosition()
        {
            if (interactiveTrigger)
            {
                return transform.TransformPoint(interactiveTrigger.center);
            }
            else
            {
                return transform.position;
            }
        }

        /// <summary>
        /// Editor action that needs netGrid, because the pin prefab comes from the grid.
        /// </summary>
        [ContextMenu("CreateNetPinVisual")]
        public void CreateNetPinVisual()
        {
            if (netGrid == null)
            {
                return;
            }

            UnityEngine.Vector3 pos = GetNetGridPosition();
            NetGrid.CreateNetPinVisual(pos, this, netGrid.netPinPrefab, true);
        }

        public void EnableNetGrid()
        {
            if (netGrid != null)
            {
                netGrid.TriggerEnableAllNodes();
            }
        }

        public void DisableNetGrid()
        {
            if (netGrid != null)
            {
                netGrid.TriggerDisableAllNodes();
            }
        }

        #region SpawnMessages

        /// <summary>
        /// Expects args[0] to be the cell id and args[1] the connector id, both boxed ints. Any
        /// other type makes the cast throw.
        /// </summary>
        public void OnInstanceSpawnFinished(object[] args)
        {
            int cellIID = (int) args[0];
            int connectorIID = (int) args[1];

            // Check level is up to date
            if (!floorZone)
            {
                // Without a floor zone there is no cell database, so neither reparenting nor
                // RoomGrid registration happens.
                return;
            }

            // Update node parenting
            dradelin.Engine.PCG.Cell cell = null;
            if (floorZone.FloorGen.CellDatabase.TryGetValue(cellIID, out cell))
            {
                UnityEngine.Transform cellT = cell.instance?cell.instance.transform:null;

                if (cellT)
                {
                    UnityEngine.Transform connectorT = (cellT) ? cellT.Find(connectorIID) : null;
                    if (connectorT)
                    {
                        // The node is placed under the named connector if it exists, otherwise
                        // under the cell. If the cell id is unknown, the parent stays as it was.
                        transform.parent = connectorT;
                    } else
                    {
                        transform.parent = cellT;
                    }
                }
            }

            // Register to your own root grid
            RoomGrid roomGrid = GetComponentInParent<RoomGrid>();
            if (roomGrid)
            {
                roomGrid.Register(this);
            }
        }
        #endregion

        #region INetNode

        /// <summary>
        /// Looks up ObjectHudIcon once and caches it in mHudIcon.
        /// </summary>
        public ObjectHudIcon hudIcon
        {
            get
            {
                if (mHudIcon == null)
                {
                    mHudIcon = GetComponent<ObjectHudIcon>();
                }
                return mHudIcon;
            }
        }

        public NetDeviceType Device { get { return deviceType; } }

        public INetGrid Grid
        {
            get { return netGrid; }
            // Assigning a different grid removes this node from the old grid's nodes, but does not
            // add it to the new one. An INetGrid that is not a NetGrid is stored as null.
            set
            {
                if (((object)value) != netGrid && netGrid != null)
                {
                    netGrid.nodes.Remove(this);
                }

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
        /// Only NetLink instances are kept, and duplicates are not filtered.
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
                // Finds the link's other end and clears every pole that points at it, so no
                // neighbor slot outlives the link. The link is expected to have two nodes.
                NetNode OtherNode = netLink.netNodes[0] == this ? netLink.netNodes[1] : netLink.netNodes[0];
                for (int i = 0; i < (int)NeighborPole.COUNT; ++i)
                {
                    if (neighbors[i] == OtherNode)
                    {
                        ResetNeighborInfo((NeighborPole) i);
                    }
                }
                connections.Remove(netLink);
            }
        }

        #endregion

        #region UNITY_MESSAGES

        /// <summary>
        /// Explicit interface members forward to the Component's transform and name, so NetPin and
        /// INetNode callers see the same object.
        /// </summary>
        UnityEngine.Transform NetPin.transform
        {
            get
            {
                return transform;
            }
        }

        string NetPin.name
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

        /// <summary>
        /// With no Floor-tagged object, Awake returns before the trigger lookup and the event
        /// subscriptions. A grid set beforehand is kept instead of registering with the floor grid.
        /// </summary>
        protected void Awake()
        {
            if (deviceType == NetDeviceType.Unknown)
            {
                Debug.LogWarning("Device type unknown for object'" + name + "(IID:" + GetInstanceID() + ")', forgot to define it ?");
            }

            // Get floor and level configuration
            GameObject floor = GameObject.FindGameObjectWithTag("Floor");
            if (!floor)
            {
                return;
            }

            floorZone = floor.GetComponent<dradelin.Engine.Level.FloorGameZone>();
            if (floorZone != null
                && floorZone.FloorNetGrid != null
                && netGrid == null)
            {
                floorZone.FloorNetGrid.Register(this);
            }

            // Get interactive trigger among collider
            UnityEngine.SphereCollider[] colliders = GetComponents<UnityEngine.SphereCollider>();
            foreach (UnityEngine.SphereCollider collider in colliders)
            {
                if (collider.isTrigger)
                {
                    interactiveTrigger = collider;
                }
            }

            GameEvents.GameLoading += GameEvents_GameLoading;
            GameEvents.GameInitializing += GameEvents_GameInitializing;
        }

        /// <summary>
        /// Setting Grid to null takes this node out of the grid's node list through the setter. The
        /// handlers are removed so the static events stop calling into this node.
        /// </summary>
        protected void OnDestroy()
        {
            connections.Clear();
            Grid = null;

            GameEvents.GameInitializing -= GameEvents_GameInitializing;
            GameEvents.GameLoading -= GameEvents_GameLoading;
        }

        /// <summary>
        /// Retries the floor lookup in case the Floor object did not exist yet when Awake ran.
        /// </summary>
        private void GameEvents_GameLoading()
        {
            if (floorZone == null)
            {
                // Get floor configuration
                GameObject floor = GameObject.FindGameObjectWithTag("Floor");

                if (!floor)
                {
                    return;
                }

                floorZone = floor.GetComponent<dradelin.Engine.Level.FloorGameZone>();
            }
        }

        public void ResetNeighborInfo(NeighborPole pole)
        {
            neighbors[(int)pole] = null;
            neighborsDot[(int)pole] = -1f;
        }

        public void ResetNeighborsInfo()
        {
            // Replaces both arrays and restores every score to -1, which frees all four poles.
            neighbors = new NetNode[(int)NeighborPole.COUNT];
            neighborsDot = new float[4] { -1f, -1f, -1f, -1f };
        }

        /// <summary>
        /// The floor check only disables the component, and the neighbor rebuild still runs.
        /// </summary>
        private void GameEvents_GameInitializing()
        {
            // Check level is up to date
            if (floorZone == null || floorZone.FloorNetGrid == null)
            {
                enabled = false;
            }

            // Reset neighbors ref
            ResetNeighborsInfo();

            // For each usable link, the direction of its first segment is the main direction and
            // the overall link direction is the fallback. Links with a missing end or a
            // zero-length direction are skipped.
            foreach(NetLink link in connections)
            {
                if (link == null)
                    continue;

                if (link.netNodes[0] == null || link.netNodes[1] == null)
                    continue;

                Vector3 linkDir = link.GetLinkDirFrom(this);
                if (linkDir.sqrMagnitude == 0f)
                    continue;

                Vector3 segmentDir = link.GetFirstSegmentDirFrom(this);
                if (segmentDir.sqrMagnitude == 0f)
                    continue;

                RegisterNeighborNodeFromLink(link.netNodes, segmentDir, linkDir);
            }
        }

        /// <summary>
        /// Returns the pole direction that best matches poleDir, among poles whose dot is at least
        /// dotRefValue and strictly beats the stored score. For example, with (1,0,1) and all poles
        /// free, North and East both score 1; North is found first and the equal East score does
        /// not replace it, so forward is returned. If no pole qualifies, the result is
        /// Vector3.zero.
        /// </summary>
        public UnityEngine.Vector3 GetFreeNeighborPoleForDir(UnityEngine.Vector3 poleDir, float dotRefValue = 0f)
        {
            float bestDot = -1f;
            Vector3 bestNeighborDir = Vector3.zero;
            for (int i = 0; i < (int)NeighborPole.COUNT; ++i)
            {
                float dot = Vector3.Dot(poleDir, NeighborDirection[i]);
                if (dot >= dotRefValue)
                {
                    if (dot > neighborsDot[i])
                    {
                        if (dot > bestDot)
                        {
                            bestDot = dot;
                            bestNeighborDir = NeighborDirection[i];
                        }
                    }
                }
            }

            return bestNeighborDir;
        }

        public bool RegisterNeighborNodeFromLink(NetNode[] netNodes, UnityEngine.Vector3 mainDir, UnityEngine.Vector3 secondaryDir = new Vector3(), float dotRefValue = 0f)
        {
            // Picks whichever of the two link ends is not this node.
            NetNode OtherNode = netNodes[0] == this ? netNodes[1] : netNodes[0];

            return RegisterNeighborNodeFromLink(OtherNode, mainDir, secondaryDir, dotRefValue);
        }

        /// <summary>
        /// Each pole is tested on its own, so one node can fill several slots and can replace a
        /// weaker neighbor. With mainDir (1,0,1) and free poles, North and East both score 1 &gt; 0
        /// and both take the node. The secondary direction is tried only on poles the main
        /// direction failed. Returns true if any slot changed.
        /// </summary>
        public bool RegisterNeighborNodeFromLink(NetNode netNode, UnityEngine.Vector3 mainDir, UnityEngine.Vector3 secondaryDir = new Vector3(), float dotRefValue = 0f)
        {
            bool hasSecondaryDir = (secondaryDir != Vector3.zero && secondaryDir.sqrMagnitude > 0);
            bool useThis = false;

            // Test all neighbour pole
            for (int i = 0; i < (int)NeighborPole.COUNT; ++i)
            {
                float dotProduct = Vector3.Dot(mainDir, NeighborDirection[i]);
                if (dotProduct > dotRefValue
                    && dotProduct > neighborsDot[i])
                {
                    neighbors[i] = netNode;
                    neighborsDot[i] = dotProduct;

                    useThis = true;
                } else if (hasSecondaryDir)
                {
                    float dotProduct2 = Vector3.Dot(secondaryDir, NeighborDirection[i]);
                    if (dotProduct2 > dotRefValue
                        && dotProduct2 > neighborsDot[i])
                    {
                        neighbors[i] = netNode;
                        neighborsDot[i] = dotProduct2;

                        useThis = true;
                    }
                }
            }

            return useThis;
        }

        public bool IsNeighbor(NetNode node)
        {
            // Uses Unity's null check, so a destroyed node or target returns false.
            if (this == null || node == null)
                return false;

            for (int i = 0; i < neighbors.Length; ++i)
            {
                if (neighbors[i] == node)
                    return true;
            }

            return false;
        }

        #endregion
    }
}
