/*
 * Maintains a link between two NetNode objects on a NetGrid and draws it as a flat polyline with a
 * LineRenderer. The nested VisualLink builds that polyline as a straight, one-corner (Squared) or
 * two-corner (Bridged) shape. On success it records each node as the other's neighbor, along the
 * direction the line leaves that node. CreateNetLink builds the GameObject and registers the link
 * with both nodes; UpdateNetLink then attaches the grid, rebuilds the LineRenderer and writes its
 * vertices through UpdateRenderer. DestroyNetLink and OnDestroy undo the node and grid
 * registrations, and the other members answer geometric queries from the node positions and stored
 * points.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using dradelin.Core;
using dradelin.Engine.Geometry;
using dradelin.Game.Objects;


namespace dradelin.Engine.Objects
{
    /// <summary>
    /// Its Unity callbacks also run in the editor outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("xlDev/Objects/NetLink")]
    public class NetLink : MonoBehaviour,
        INetLink
    {
        /// <summary>
        /// Polyline of one to three segments between two nodes, plus the shape it was built as;
        /// serializable so the points are stored with the component.
        /// </summary>
        [Serializable]
        public class VisualLink : LineSegments
        {

            /// <summary>
            /// Tolerance for treating two coordinates as equal in TryCreateStraight, and the
            /// half-length of the vertex pair that UpdateRenderer writes around each point.
            /// </summary>
            public const float LINE_OFFSET_VALUE = 0.025f;

            /// <summary>
            /// Shape this line was built as; UpdateNetLink hands it back to Create as the preferred
            /// shape. Left at its default it reads Squared, the enum's zero value.
            /// </summary>
            public NetLink.LineSegmentsAngleType angleType;

            /// <summary>
            /// Leaves angleType at its default, so segment count and shape type can disagree, as
            /// with the three-segment line a new link starts with.
            /// </summary>
            public VisualLink(int segmentCount = 3, Vector3[] pointArray = null)
                : base(segmentCount, pointArray)
            { }

            /// <summary>
            /// Sets the segment count from the shape: Bridged 3, Squared 2, Straight 1, anything
            /// else 3; the builders below pass 4, 3 and 2 points to match.
            /// </summary>
            public VisualLink(NetLink.LineSegmentsAngleType lineType, Vector3[] pointArray = null) : base(3, null)
            {
                angleType = lineType;
                switch (angleType)
                {
                    case LineSegmentsAngleType.Bridged:
                        SegmentCount = 3; break;
                    case LineSegmentsAngleType.Squared:
                        SegmentCount = 2; break;
                    case LineSegmentsAngleType.Straight:
                        SegmentCount = 1; break;
                    default:
                        SegmentCount = 3; break;
                }
                // Reallocated after SegmentCount changes, using PointCount as read at this point,
                // then filled from pointArray.
                points = new Vector3[PointCount];
                CopyPointArray(pointArray);
            }
            /// <summary>
            /// Tries shapes in the order preferred, Straight, Squared, Bridged, skipping a shape
            /// already tried, and returns the first that fits or null. Example: preferring Bridged
            /// gives Bridged, Straight, Squared; NONE or Straight gives Straight, Squared, Bridged.
            /// A successful builder also registers each node as the other's neighbor, so a call
            /// changes both nodes.
            /// </summary>
            public static VisualLink Create(NetNode fromNode, NetNode towardNode, Vector3 tryDir = default(Vector3), LineSegmentsAngleType preferredType=LineSegmentsAngleType.NONE, bool checkNodePoles = true)
            {
                if (fromNode == null || towardNode == null)
                    return null;
                VisualLink createdLine;
                NetNode[] nodes = new NetNode[] { fromNode, towardNode };
                // Layout uses the nodes' grid positions, not their transforms.
                Vector3 fromPos = fromNode.GetNetGridPosition();
                Vector3 towardPos = towardNode.GetNetGridPosition();
                switch (preferredType)
                {
                    case LineSegmentsAngleType.Bridged:
                        createdLine = TryCreateBridged(nodes, fromPos, towardPos, tryDir, checkNodePoles);
                        if (createdLine != null)
                            return createdLine;
                        break;
                    case LineSegmentsAngleType.Squared:
                        createdLine = TryCreateSquared(nodes, fromPos, towardPos, tryDir, checkNodePoles);
                        if (createdLine != null)
                            return createdLine;
                        break;
                    // Straight and NONE fall through to the common order below.
                    default:
                        break;
                }

                createdLine = TryCreateStraight(nodes, fromPos, towardPos, tryDir, checkNodePoles);
                if (createdLine != null)
                    return createdLine;
                // Skips a second attempt at a shape already tried in the switch.
                if (preferredType!=LineSegmentsAngleType.Squared)
                {
                    createdLine = TryCreateSquared(nodes, fromPos, towardPos, tryDir, checkNodePoles);
                    if (createdLine != null)
                        return createdLine;
                }
                if (preferredType!=LineSegmentsAngleType.Bridged)
                {
                    createdLine = TryCreateBridged(nodes, fromPos, towardPos, tryDir, checkNodePoles);
                    if (createdLine != null)
                        return createdLine;
                }
                return null;
            }

            /// <summary>
            /// Only for nodes aligned on x or z within LINE_OFFSET_VALUE: (0,0,0) to (0.01,0,5)
            /// qualifies, while (1,0,0) to (3,0,4) returns null.
            /// </summary>
            protected static VisualLink TryCreateStraight(NetNode[] nodes, Vector3 fromPos, Vector3 towardPos, Vector3 tryDir = default(Vector3), bool checkNodePoles=true)
            {
                if (!FloatExtensions.Approximately(fromPos.x, towardPos.x, LINE_OFFSET_VALUE) &&
                    !FloatExtensions.Approximately(fromPos.z, towardPos.z, LINE_OFFSET_VALUE))
                    return null;
                Vector3 globalDir = (towardPos - fromPos).normalized;
                Vector3 correctDirFromA = globalDir;
                Vector3 correctDirFromB = -globalDir;
                // With pole checks, each node's free pole nearest the link direction must point at
                // least partly toward the other node (positive dot product); a perpendicular or
                // backward pole rejects this shape.
                if (checkNodePoles)
                {
                    correctDirFromA = nodes[0].GetFreeNeighborPoleForDir(globalDir);
                    if (Vector3.Dot(correctDirFromA, globalDir) <=0)
                    {
                        return null;
                    }
                    correctDirFromB = nodes[1].GetFreeNeighborPoleForDir(-globalDir);
                    if (Vector3.Dot(correctDirFromB,-globalDir)<=0)
                    {
                        return null;
                    }
                }
                // With checks on, neighbors are registered along the node's pole, so a link
                // off-axis within the tolerance is still recorded on the pole; with checks off,
                // the raw link direction is used.
                bool ok = nodes[0].RegisterNeighborNodeFromLink(nodes[1], correctDirFromA);
                bool ok2 = nodes[1].RegisterNeighborNodeFromLink(nodes[0], correctDirFromB);
                return new VisualLink(LineSegmentsAngleType.Straight,
                          new Vector3[] {
                                fromPos,
                                towardPos,
                            });
            }

            /// <summary>
            /// Builds a one-corner line from two axes derived from the link vector by xoo() and
            /// ooz(); by default the ooz() axis is tried first. A nonzero tryDir whose x magnitude
            /// is at least its z magnitude puts the xoo() axis first. If the first axis fails, the
            /// other is tried.
            /// </summary>
            protected static VisualLink TryCreateSquared(NetNode[] nodes, Vector3 fromPos, Vector3 towardPos, Vector3 tryDir = default(Vector3), bool checkNodePoles=true)
            {
                Vector3 globalDir = (towardPos - fromPos);
                Vector2XZ dir = globalDir;
                Vector2XZ axis1 = globalDir.xoo().normalized;
                Vector2XZ axis2 = globalDir.ooz().normalized;
                Vector2XZ axisX = axis2;
                Vector2XZ axisZ = axis1;
                if (tryDir != Vector3.zero)
                {
                    if (Vector3.Dot(tryDir, (Vector3)dir) < 0)
                        tryDir = -tryDir;
                    if (Mathf.Abs(tryDir.x) >= Mathf.Abs(tryDir.z))
                    {
                        axisX = axis1;
                        axisZ = axis2;
                    }
                }
                VisualLink ret = TryCreateSquaredWithAxis(nodes, fromPos, towardPos, axisX, checkNodePoles);
                if (ret != null)
                    return ret;
                return TryCreateSquaredWithAxis(nodes, fromPos, towardPos, axisZ, checkNodePoles);
            }

            /// <summary>
            /// Places the corner at fromPos plus the axis; a zero axis, as when the link has no
            /// extent along it, returns null.
            /// </summary>
            private static VisualLink TryCreateSquaredWithAxis(NetNode[] nodes, Vector3 fromPos, Vector3 towardPos, Vector2XZ axis, bool checkNodePoles = true)
            {

                if (axis.SqrMagnitude() == 0)
                    return null;
                // Halved when its squared length equals the link's: a length-1 axis on a link of
                // length 1 becomes 0.5.
                if (axis.SqrMagnitude() == (towardPos - fromPos).sqrMagnitude)
                    axis *= 0.5f;
                Vector3 midPos = fromPos + (Vector3)axis;
                var line = new VisualLink(LineSegmentsAngleType.Squared,
                                   new Vector3[] {
                                        fromPos,
                                        midPos,
                                        towardPos,
                                    });
                // Required directions are the first segment leaving A and the reversed last
                // segment, i.e. the direction leaving B.
                Vector3 correctDirFromA = line.GetDirFromSegmentIndex((0));
                Vector3 correctDirFromB = -line.GetDirFromSegmentIndex((line.SegmentCount - 1));
                // Unlike the straight case, the free pole must match the required direction under
                // Vector3 ==, not merely point the same general way.
                if (checkNodePoles)
                {
                    Vector3 tryDirFromA = nodes[0].GetFreeNeighborPoleForDir(correctDirFromA);
                    if (tryDirFromA != correctDirFromA)
                        return null;
                    Vector3 tryDirFromB = nodes[1].GetFreeNeighborPoleForDir(correctDirFromB);
                    if (tryDirFromB != correctDirFromB)
                        return null;
                }
                bool ok = nodes[0].RegisterNeighborNodeFromLink(nodes[1], correctDirFromA);
                bool ok2 = nodes[1].RegisterNeighborNodeFromLink(nodes[0], correctDirFromB);
                return line;
            }

            /// <summary>
            /// Builds a two-corner line with the same axis order as TryCreateSquared, except that
            /// without tryDir the axis with the larger dot product with the link vector goes first.
            /// Both axes are halved before use.
            /// </summary>
            protected static VisualLink TryCreateBridged(NetNode[] nodes, Vector3 fromPos, Vector3 towardPos, Vector3 tryDir = default(Vector3), bool checkNodePoles = true)
            {
                Vector3 globalDir = (towardPos - fromPos);
                Vector2XZ dir = globalDir;
                Vector2XZ axis1 = globalDir.xoo().normalized;
                Vector2XZ axis2 = globalDir.ooz().normalized;
                Vector2XZ axisX = axis2;
                Vector2XZ axisZ = axis1;
                if (tryDir != Vector3.zero)
                {
                    if (Vector3.Dot(tryDir, (Vector3)dir) < 0)
                        tryDir = -tryDir;
                    if (Mathf.Abs(tryDir.x) >= Mathf.Abs(tryDir.z))
                    {
                        axisX = axis1;
                        axisZ = axis2;
                    }

                }
                else
                {
                    float scoreAxis1 = Vector2XZ.Dot(axis1, dir);
                    float scoreAxis2 = Vector2XZ.Dot(axis2, dir);
                    if (scoreAxis1 > scoreAxis2)
                    {
                        axisX = axis1;
                        axisZ = axis2;
                    }
                }
                axisX *= 0.5f;
                axisZ *= 0.5f;                
                VisualLink ret = TryCreateBridgedWithAxis(nodes, fromPos, towardPos, axisX, checkNodePoles);
                if (ret != null)
                    return ret;
                return TryCreateBridgedWithAxis(nodes, fromPos, towardPos, axisZ, checkNodePoles);
            }

            /// <summary>
            /// Lays out fromPos, fromPos plus the axis, towardPos minus the axis, and towardPos, so
            /// both end segments run along the axis and the middle segment spans the rest.
            /// </summary>
            private static VisualLink TryCreateBridgedWithAxis(NetNode[] nodes, Vector3 fromPos, Vector3 towardPos, Vector2XZ axis, bool checkNodePoles = true)
            {

                if (axis.SqrMagnitude() == 0)
                    return null;
                // Same halving rule as the squared builder, applied to the already halved axis.
                if (axis.SqrMagnitude() == (towardPos - fromPos).sqrMagnitude)
                    axis *= 0.5f;
                Vector3 offSetPos = fromPos + axis.xyz;
                Vector3 midPos = towardPos - axis.xyz;
                var line = new VisualLink(LineSegmentsAngleType.Bridged,
                                   new Vector3[] {
                                        fromPos,
                                        offSetPos,
                                        midPos,
                                        towardPos,
                                    });
                Vector3 correctDirFromA = line.GetDirFromSegmentIndex((0));
                Vector3 correctDirFromB = -line.GetDirFromSegmentIndex((line.SegmentCount - 1));
                // End directions, exact pole matching and neighbor registration follow
                // TryCreateSquaredWithAxis.
                if (checkNodePoles)
                {
                    Vector3 tryDirFromA = nodes[0].GetFreeNeighborPoleForDir(correctDirFromA);
                    if (tryDirFromA != correctDirFromA)
                        return null;
                    Vector3 tryDirFromB = nodes[1].GetFreeNeighborPoleForDir(correctDirFromB);
                    if (tryDirFromB != correctDirFromB)
                        return null;
                }
                bool ok = nodes[0].RegisterNeighborNodeFromLink(nodes[1], correctDirFromA);
                bool ok2 = nodes[1].RegisterNeighborNodeFromLink(nodes[0], correctDirFromB);
                return line;
            }
        }

        /// <summary>
        /// Shape of a VisualLink. NONE means no preference in Create; Squared is the zero value, so
        /// unset fields read as Squared.
        /// </summary>
        public enum LineSegmentsAngleType
        {
            Squared = 0,
            Bridged,
            Straight,
            NONE

        }

        /// <summary>
        /// Set by UpdateNetLink(grid), which also reparents and registers the link there.
        /// </summary>
        public NetGrid netGrid;
        /// <summary>
        /// Backs IsHull; nothing in this class changes it.
        /// </summary>
        public bool isHull;

        /// <summary>
        /// Built by CreateRenderer, either on a child instantiated from the grid's prefab or on
        /// this object.
        /// </summary>
        [SerializeField]
        protected LineRenderer mLineRdr;
        /// <summary>
        /// Two endpoint slots; IsValid, Center and most queries expect both to be filled, but a
        /// one-ended link can exist.
        /// </summary>
        public NetNode[] netNodes = new NetNode[2];

        /// <summary>
        /// Three-segment line typed Squared until Create or UpdateNetLink replaces it.
        /// </summary>
        public VisualLink visualSegments = new VisualLink(3, null);

        public LineRenderer LineRdr { get { return mLineRdr; } }

        /// <summary>
        /// Halfway between the two nodes' grid positions, each passed through Vector2XZ; XZ (0,0)
        /// and (4,2) give XZ (2,1). A missing node is replaced by the other, yielding that node's
        /// position, and with neither the transform position is used.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                Vector3 firstVec;
                Vector3 secondVec;
                if (netNodes[0] != null)
                {
                    Vector2XZ tmp1 = (Vector2XZ)netNodes[0].GetNetGridPosition();
                    firstVec = tmp1.xyz;
                }
                else if (netNodes[1] != null)
                {
                    Vector2XZ tmp1 = (Vector2XZ)netNodes[1].GetNetGridPosition();
                    firstVec = tmp1.xyz;
                }
                else
                {
                    Vector2XZ tmp1 = (Vector2XZ)transform.position;
                    firstVec = tmp1.xyz;
                }
                if (netNodes[1] != null)
                {
                    Vector2XZ tmp2 = (Vector2XZ)netNodes[1].GetNetGridPosition();
                    secondVec = tmp2.xyz;
                }
                else if (netNodes[0] != null)
                {
                    Vector2XZ tmp2 = (Vector2XZ)netNodes[0].GetNetGridPosition();
                    secondVec = tmp2.xyz;
                }
                else
                {
                    Vector2XZ tmp2 = (Vector2XZ)transform.position;
                    secondVec = tmp2.xyz;
                }
                return (secondVec - firstVec) * 0.5f + firstVec;
            }
        }
         /// <summary>
         /// Unit vector from the given node toward the other end, from grid positions; zero for a
         /// null node, a link missing an end, or a node not on this link.
         /// </summary>
         public Vector3 GetLinkDirFrom(NetNode netNode)
         {
             if (netNode == null)
                {
                    return Vector3.zero;
                }
                if (netNodes[0] == null || netNodes[1] == null)
                {
                    return Vector3.zero;
                }
                if (netNode == netNodes[0])
                {
                    return (netNodes[1].GetNetGridPosition()-netNodes[0].GetNetGridPosition()).normalized;
                }
                else if (netNode == netNodes[1])
                {
                    return (netNodes[0].GetNetGridPosition()-netNodes[1].GetNetGridPosition()).normalized;
                }
                return Vector3.zero;
         }
         /// <summary>
         /// Direction the drawn line leaves the given node, skipping zero-length segments. The
         /// points may run in either direction, so the near-end segment is accepted only if it
         /// points toward the other node; otherwise the opposite end of the point list is read in
         /// reverse. Zero for a null node, a node not on the link, or all segments zero length.
         /// </summary>
         public Vector3 GetFirstSegmentDirFrom(NetNode netNode)
         {
             if (netNode == null)
             {
                 return Vector3.zero;
             }
             int testIndex = -1;
             Vector3 segmentDir = Vector3.zero;
             if (netNode == netNodes[0])
             {
                 Vector3 linkDir = (netNodes[1].GetNetGridPosition()-netNodes[0].GetNetGridPosition()).normalized;
                 testIndex = 0;
                 // Example: points (0,0,0),(2,0,0),(2,0,3), node 0 at the origin, node 1 at
                 // (2,0,3): the first segment gives (1,0,0), its dot with the link direction is
                 // positive, so it is returned.
                 segmentDir = (visualSegments.points[testIndex+1] - visualSegments.points[testIndex]).normalized;
                 while (segmentDir.sqrMagnitude==0 && testIndex<visualSegments.SegmentCount-1)
                 { 
                     testIndex++;
                     segmentDir = (visualSegments.points[testIndex+1] - visualSegments.points[testIndex]).normalized;
                 }
                 if (Vector3.Dot(linkDir, segmentDir)>0)
                 {
                     return segmentDir;
                 }
                 
                 // Reading the last segment backwards gives the direction leaving node 0 when the
                 // points start at node 1.
                 testIndex = visualSegments.SegmentCount-1;
                 segmentDir = (visualSegments.points[testIndex] - visualSegments.points[testIndex+1]).normalized;
                 while (segmentDir.sqrMagnitude==0 && testIndex> 0)
                 { 
                     testIndex--;
                     segmentDir = (visualSegments.points[testIndex] - visualSegments.points[testIndex+1]).normalized;
                 }
                 if (segmentDir.sqrMagnitude!=0)
                 {
                     return segmentDir;
                 }
             }
             else if (netNode == netNodes[1])
             {
                 // Mirror of the branch above: the end of the point list is tried first, then the
                 // start.
                 Vector3 linkDir = (netNodes[0].GetNetGridPosition()-netNodes[1].GetNetGridPosition()).normalized;
                 testIndex = visualSegments.SegmentCount-1;
                 segmentDir = (visualSegments.points[testIndex] - visualSegments.points[testIndex+1]).normalized;
                 while (segmentDir.sqrMagnitude==0 && testIndex> 0)
                 { 
                     testIndex--;
                     segmentDir = (visualSegments.points[testIndex] - visualSegments.points[testIndex+1]).normalized;
                 }
                 if (Vector3.Dot(linkDir, segmentDir)>0)
                 {
                     return segmentDir;
                 }
                 
                 testIndex = 0;
                 segmentDir = (visualSegments.points[testIndex+1] - visualSegments.points[testIndex]).normalized;
                 while (segmentDir.sqrMagnitude==0 && testIndex<visualSegments.SegmentCount-1)
                 { 
                     testIndex++;
                     segmentDir = (visualSegments.points[testIndex+1] - visualSegments.points[testIndex]).normalized;
                 }
                 if (segmentDir.sqrMagnitude!=0)
                 {
                     return segmentDir;
                 }
             }

             return Vector3.zero;
         }

         /// <summary>
         /// Returns the stored points in order away from startNode, or null if the link is invalid
         /// or startNode is not an end. The walk is forward when points[0] lies within 0.2 in XZ of
         /// the start pin's position, else backward. Points within 0.2 in XZ of the world origin or
         /// of the start pin are left out.
         /// </summary>
         public List<Vector3> GetPathFromNode(NetNode startNode)
         {
             if (!IsValid())
             {
                 return null;
             }
             if (netNodes[0]!=startNode && netNodes[1]!=startNode)
             {
                 return null;
             }
             List<Vector3> path = new List<Vector3>();
             if (Vector2XZ.Distance((Vector2XZ)visualSegments.points[0], (Vector2XZ)startNode.netPinVisual.position) < 0.2f)
             {
                 for (int i=1; i< visualSegments.points.Length; i++)
                 {
                     if (Vector2XZ.Distance((Vector2XZ)visualSegments.points[i], (Vector2XZ)Vector3.zero) < 0.2f ||
                         Vector2XZ.Distance((Vector2XZ)visualSegments.points[i], (Vector2XZ)startNode.netPinVisual.position) < 0.2f)
                                 continue;
                     path.Add(visualSegments.points[i]);
                 }
             }
             else
             {
                 // The backward walk includes index 0, kept unless it is near the origin or the
                 // pin.
                 for (int i=visualSegments.points.Length-1; i>=0; i--)
                 {
                     if (Vector2XZ.Distance((Vector2XZ)visualSegments.points[i], (Vector2XZ)Vector3.zero) < 0.2f ||
                         Vector2XZ.Distance((Vector2XZ)visualSegments.points[i], (Vector2XZ)startNode.netPinVisual.position) < 0.2f)
                                 continue;
                     path.Add(visualSegments.points[i]);
                 }
             }
             return path;
         }

        public bool IsHull { get { return isHull; } }

        /// <summary>
        /// Returns the live netNodes array itself, seen as NetPin items through array covariance.
        /// </summary>
        public IEnumerable<NetPin> Nodes
        {
            get
            {
                return netNodes;
            }
        }

        /// <summary>
        /// Guard used by GetPathFromNode, MidPoint and gizmo drawing.
        /// </summary>
        public bool IsValid()
        {
            return ((netNodes.Length == 2) &&
                     netNodes[0] != null &&
                     netNodes[1] != null);
        }

        public bool NodeIsFirst(NetNode node)
        {
            if ((netNodes != null) &&
                (node != null) &&
                (netNodes[0] == node))
                return true;
            return false;
        }

        /// <summary>
        /// Uses transform positions, unlike Center and the direction queries, which use grid
        /// positions; zero when either end is missing.
        /// </summary>
        public Vector3 MidPoint()
        {
            if (IsValid() == true)
            {
                return netNodes[1].transform.position + 
                (netNodes[0].transform.position - netNodes[1].transform.position) / 2;
            }
            return Vector3.zero;
        }

        public Vector3 GetPointAlong(float ratio)
        {
            return visualSegments.GetPointAlong(ratio);
        }

        /// <summary>
        /// Shared by all links and used only to give each new GameObject a distinct name.
        /// </summary>
        static int ms_netLinkCount = 0;

        /// <summary>
        /// The argument is only tested: when non-null, netGrid.netLinkPrefab is instantiated as a
        /// child with reset local transform and its LineRenderer taken. Otherwise a LineRenderer is
        /// added to this object with shadows, light probes and reflection probes off.
        /// </summary>
        protected void CreateLineRenderer(GameObject linePrefab)
        {
            if (linePrefab)
            {
                GameObject lineGO = UnityEngine.Object.Instantiate(netGrid.netLinkPrefab) as GameObject;
                if (lineGO)
                {
                    lineGO.transform.parent = this.transform;
                    lineGO.transform.localPosition = Vector3.zero;
                    lineGO.transform.localRotation = Quaternion.identity;
                    lineGO.transform.localScale = Vector3.one;

                    mLineRdr = lineGO.GetComponent<LineRenderer>();
                }
            }
            else
            {

                mLineRdr = gameObject.AddComponent<LineRenderer>();
                mLineRdr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mLineRdr.useLightProbes = false;
                mLineRdr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            }
        }

        /// <summary>
        /// Does nothing without a grid. Otherwise destroys every LineRenderer on this object and
        /// its children, creates a fresh one, sets its width and puts this object on the netgrid
        /// layer.
        /// </summary>
        public void CreateRenderer()
        {
            if (netGrid == null)
            {
                return;
            }
            mLineRdr = null;

            LineRenderer[] lineRdrs = GetComponentsInChildren<LineRenderer>();
            for (int i = 0; i < lineRdrs.Length; ++i)
            {
                GameObject previousLineGameObject = lineRdrs[i].gameObject;
                UnityEngine.Object.DestroyImmediate(lineRdrs[i]);
                // A child left with only its Transform is removed too; this object keeps at least
                // its NetLink, so it is never destroyed here.
                if (previousLineGameObject.GetComponents<Component>().Length == 1)
                {
                    UnityEngine.Object.DestroyImmediate(previousLineGameObject);
                }
            }
            CreateLineRenderer(netGrid.netLinkPrefab);
            mLineRdr.SetWidth(NetGrid.NETGRID_DISPLAY_LINEWIDTH, NetGrid.NETGRID_DISPLAY_LINEWIDTH);

            gameObject.layer = Singleton<Game.Utility.Layers>.instance.netgrid;
        }

        /// <summary>
        /// Editor action that regenerates the line between the current ends and refreshes the
        /// renderer; it logs an error and stops if the slot array is not two long, an end is
        /// missing, or both ends are the same node.
        /// </summary>
        [ContextMenu("UpdateNetLink")]
        void UpdateNetLink()
        {

            if ((netNodes == null) || (netNodes.Length != 2))
            {
                Debug.LogError("Invalid NetNode list (null or count) into NetLink " + name);
                return;
            }
            NetNode nd1 = netNodes[0];
            NetNode nd2 = netNodes[1];

            if (nd1 == null || nd2 == null)
            {
                Debug.LogError("Tried to connect NULL NetNode into NetLink " + name);
                return;
            }

            if (nd1 == nd2)
            {
                Debug.LogError("Tried to connect same node " + (nd1 ? nd1.name : "NULL") + "  into NetLink " + name);
                return;
            }
            // The current first segment direction and shape type guide the rebuild. Pole checks
            // are off, so only Straight's alignment test or a zero axis can fail. A success
            // re-registers the nodes as neighbors.
            VisualLink newLine = VisualLink.Create(nd1, nd2, visualSegments.GetDirFromSegmentIndex(0), visualSegments.angleType, false);
            if (newLine == null)
            {
                Debug.LogWarning("Can't generate segments for NetLink " + name);
            }
            else
            {                
                // On failure the previous segments are kept and still drawn.
                visualSegments = newLine;
            }
            // Passing the current grid skips re-registration and only rebuilds the renderer.
            UpdateNetLink(netGrid);
        }

        /// <summary>
        /// A different, non-null grid is adopted: the link is reparented under it and registered
        /// with it, while a null grid keeps the current one. The renderer is then rebuilt and its
        /// vertices rewritten.
        /// </summary>
        public void UpdateNetLink(NetGrid grid)
        {
            if (netGrid != grid && grid != null)
            {
                netGrid = grid;
                this.transform.parent = grid.transform;
                grid.Register(this);
            }
            CreateRenderer();
            UpdateRenderer();
        }

        /// <summary>
        /// Writes two vertices per point at NETGRID_Y_POSITION height, placed LINE_OFFSET_VALUE
        /// before and after the point along the direction from the previous point to the next;
        /// returns early without a renderer.
        /// </summary>
        [ContextMenu("UpdateRenderer")]
        public void UpdateRenderer()
        {
            if (!mLineRdr)
            {
                return;
            }

            int i;
            int pointCount = visualSegments.PointCount;
            int listCount = pointCount * 2;
            mLineRdr.SetVertexCount(listCount);

            Vector3 linePrev, lineCurr;
            Vector3 linePoint = new Vector3(visualSegments.points[0].x, NetGrid.NETGRID_Y_POSITION, visualSegments.points[0].z);

            linePrev = lineCurr = linePoint;
            Vector3 dir = Vector3.zero;
            int indexNext = 1;

            // Example with XZ points (0,0),(2,0),(2,3): point 0 uses (0,0)->(2,0), giving x -0.025
            // and 0.025; point 1 uses (0,0)->(2,3); for the last point linePoint stays at (2,3),
            // so it uses (2,0)->(2,3). Coincident points give a zero direction and two identical
            // vertices.
            for (i = 0; i < pointCount; i++, indexNext++)
            {
                lineCurr = linePoint;
                if (indexNext < pointCount)
                {
                    linePoint = new Vector3(visualSegments.points[indexNext].x, NetGrid.NETGRID_Y_POSITION, visualSegments.points[indexNext].z);
                }
                dir = (linePoint - linePrev).normalized;
                mLineRdr.SetPosition(i * 2, lineCurr - (dir * VisualLink.LINE_OFFSET_VALUE));
                mLineRdr.SetPosition(i * 2 + 1, lineCurr + (dir * VisualLink.LINE_OFFSET_VALUE));
                linePrev = lineCurr;
            }
        }

        /// <summary>
        /// Creates a GameObject under the grid with a NetLink, stores segments and nodes, and calls
        /// RegisterLink on each node. Without segments a line is generated with no preferred shape
        /// and pole checks on, also registering neighbors, and failure returns null before any
        /// object exists. node2 can be null only when segments are given, leaving a one-ended link.
        /// </summary>
        public static NetLink CreateNetLink(NetNode node, NetNode node2, NetGrid grid, VisualLink segments = null)
        {
            if (node == null || grid == null)
                return null;

            if (segments == null)
            {
                 segments = VisualLink.Create(node, node2, new Vector3(), LineSegmentsAngleType.NONE);
                if (segments == null)
                    return null;
            }

            GameObject go = new GameObject();
            if (go == null)
                return null;
            // Example: the fourth link made from a node named A is named NetLink3_A.
            go.name = "NetLink" + ms_netLinkCount++ + "_" + node.name;
            go.transform.parent = grid.transform;
            go.transform.position = grid.transform.position;
            go.transform.rotation = Quaternion.identity;
            go.layer = dradelin.Core.Singleton<dradelin.Game.Utility.Layers>.instance.netgrid;

            NetLink link = go.AddComponent<NetLink>();
            if (link == null)
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
            // Nothing here sets netGrid, registers with the grid or builds a renderer; a later
            // UpdateNetLink(grid) does all three, since the new link's netGrid is still null.
            link.visualSegments = segments; 
            link.netNodes[0] = node;
            INetNode netNode = link.netNodes[0];
            if (netNode != null) 
                netNode.RegisterLink(link);
            if (node2 != null)
            {
                link.netNodes[1] = node2;
                INetNode netNode2 = link.netNodes[1];
                if (netNode2 != null) 
                    netNode2.RegisterLink(link);
            }
            return link;
        }

        /// <summary>
        /// Unregisters from both nodes and clears the slots before destroying, so OnDestroy finds
        /// no nodes to unregister again and only removes the link from the grid's list.
        /// </summary>
        public static void DestroyNetLink(NetLink netLink)
        {
            if (netLink == null)
            {
                return;
            }
            if (netLink.netNodes[0] != null)
            {
                INetNode netNode = netLink.netNodes[0];
                netNode.UnregisterLink(netLink);
            }
            if (netLink.netNodes[1] != null)
            {
                INetNode netNode = netLink.netNodes[1];
                netNode.UnregisterLink(netLink);
            }
            netLink.netNodes[0] = netLink.netNodes[1] = null;

            UnityEngine.Object.DestroyImmediate(netLink.gameObject);
        }

        /// <summary>
        /// Show and Hide toggle only the renderer; the link and its node registrations stay.
        /// </summary>
        public void Show()
        {
            if (mLineRdr != null)
            {
                mLineRdr.enabled = true;
            }
        }
        public void Hide()
        {
            if (mLineRdr != null)
            {
                mLineRdr.enabled = false;
            }
        }
        public bool IsShown()
        {
            return mLineRdr.enabled;
        }

        /// <summary>
        /// Unregisters from any node still in a slot and removes the link from the grid's links
        /// list; cleared slots are skipped because casting null with as yields null.
        /// </summary>
        protected void OnDestroy()
        {
            foreach (NetPin pin in netNodes)
            {
                INetNode node = pin as INetNode;
                if (node != null)
                {
                    node.UnregisterLink(this);
                }
            }

            if (netGrid != null)
            { 
                netGrid.links.Remove(this); 
            }
        }

        /// <summary>
        /// Draws each segment as a green world-space line while selected, only for a link with both
        /// ends.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!IsValid())
                return;
            {
                Gizmos.color = Color.green;
                Gizmos.matrix = Matrix4x4.identity;
                int last = visualSegments.SegmentCount;
                for (int i = 0; i < last; i++)
                {
                    Gizmos.DrawLine(visualSegments.points[i],visualSegments.points[i+1]);
                }
            }
        }

        /// <summary>
        /// Returns the end whose grid position is nearest to position, or null if none qualifies.
        /// </summary>
        public NetNode FindNearestNode(Vector3 position, NetNode excludeNode = null)
        {
            int bestNodeIndex = FindNearestNodeIndex(position, excludeNode);

            if (bestNodeIndex >= 0)
            {
                return netNodes[bestNodeIndex];
            }
            return null;
        }

        /// <summary>
        /// sqrDist is both limit and result, so one variable can be carried across several links to
        /// find the overall nearest node.
        /// </summary>
        public NetNode FindNearestNode(Vector3 position, ref float sqrDist, NetNode excludeNode = null)
        {
            int bestNodeIndex = FindNearestNodeIndex(position, ref sqrDist, excludeNode);

            if (bestNodeIndex >= 0)
            {
                return netNodes[bestNodeIndex];
            }
            return null;

        }

        public int FindNearestNodeIndex(Vector3 position, NetNode excludeNode = null)
        {
            float tmpSqrDist = float.MaxValue;
            return FindNearestNodeIndex(position, ref tmpSqrDist, excludeNode);
        }

        /// <summary>
        /// Skips empty slots and excludeNode. Only nodes at or below the incoming sqrDist count,
        /// and sqrDist drops to each new best. Because the test is &lt;=, a tie goes to the later
        /// slot, so a point equidistant from both ends returns 1. Returns -1 when nothing
        /// qualifies.
        /// </summary>
        public int FindNearestNodeIndex(Vector3 position, ref float sqrDist, NetNode excludeNode = null)
        {
            int bestNodeIndex = -1;


            for (int i = 0, count = netNodes.Length; i < count; i++)
            {
                NetNode node = netNodes[i];
                // Unity's bool conversion also treats destroyed nodes as missing.
                if ((!node) || (node == excludeNode))
                    continue;
                float curSqrDist = (node.GetNetGridPosition() - position).sqrMagnitude;
                if (curSqrDist <= sqrDist)
                {
                    bestNodeIndex = i;
                    sqrDist = curSqrDist;
                }
            }

            return bestNodeIndex;
        }

        /// <summary>
        /// Only logs when a collider carrying NetLinkRadarDetection enters; nothing else reacts.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (!other)
            {
                return;
            }

            if (other.GetComponent<NetLinkRadarDetection>())
            {
                Debug.Log("Yeah Collision");
            }
        }

        #region INetLink

        /// <summary>
        /// Maps the interface name onto the Unity object name, so renaming through INetLink renames
        /// the GameObject.
        /// </summary>
        string INetLink.name
        {
            get { return name; }
            set { name = value; }
        }

        #endregion
    }

}
