/*
 * Keeps a vertical stack of HUD panels for captured network nodes, drawn from a pool built once in
 * Start. m_hudNodeList holds panelNumber panels. m_nodeNumber counts the filled ones and is also
 * the slot where an uncaptured current node is previewed, while m_onTopNode is an extra panel
 * above a full stack. HUDStartAddNode starts a grab animation, HUDStopAddNode ends it, and
 * HUDAddNode fills the next slot or, when the stack is full, drops the oldest. Releases wait 1.5
 * seconds before freeing their panel, and adds wait until no release is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using dradelin.Engine.Objects;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HUDHackerNodeHandler")]
    public class HUDHackerNodeHandler : MonoBehaviour
    {
        public GameObject hudNodePrefab;
        /// <summary>
        /// Number of panels Init takes from the pool. Values above maxNodeInPool leave null
        /// entries, because TakeNodeFromPool returns null once the pool is empty.
        /// </summary>
        public int panelNumber = 4;
        /// <summary>
        /// Number of panels instantiated in Start, and also the cap FreeNode applies when returning
        /// panels to the pool.
        /// </summary>
        public int maxNodeInPool = 8;

        /// <summary>
        /// Per-second easing factor for LateUpdate. At 20 and 60 frames per second, each frame
        /// covers about a third of the remaining distance.
        /// </summary>
        public float speed = 20f;

        public HUDHackerNodePower hudNodePower;

        public Color defaultColor = Color.blue;
        public Color idleColor = Color.red;
        public Color selectedColor = Color.green;
        public Color hackedColor = Color.gray;

        /// <summary>
        /// Count of filled slots, kept between 0 and panelNumber; it also gives the index of the
        /// first empty slot.
        /// </summary>
        private int m_nodeNumber = 0;
        /// <summary>
        /// Index in m_hudNodeList of the selected panel, or -1 when the current node is not in the
        /// stack.
        /// </summary>
        private int m_selectedNode = -1;

        private List<HUDHackerNode> m_hudNodeList = new List<HUDHackerNode>();
        private List<HUDHackerNode> m_freeNodePool = new List<HUDHackerNode>();

        /// <summary>
        /// Extra panel shown above the stack for the current node when every slot is filled and
        /// that node is not in the stack.
        /// </summary>
        private HUDHackerNode m_onTopNode = null;
        private NetNode m_currentNode = null;

        private RectTransform parentRect;

        /// <summary>
        /// isGrabbing is set while a grab animation plays and lets HUDStopAddNode act. isReleasing
        /// is set during a release wait and holds back coroutineHUDAddNode.
        /// </summary>
        private bool isGrabbing;
        private bool isReleasing;

        /// <summary>
        /// Nodes whose release is still in its 1.5 second wait; a second HUDReleaseNode for one of
        /// them is ignored.
        /// </summary>
        private List<NetNode> currentyReleasedNode = new List<NetNode>();

        // Use this for initialization
        void Start()
        {
            if (hudNodePrefab == null)
                return;

            // Init and LateUpdate position panels from this object's own anchored position.
            parentRect = this.transform as RectTransform;
            
            for(int i = 0; i < maxNodeInPool; ++i)
            {
                GameObject go = GameObject.Instantiate(hudNodePrefab);

                if (go.GetComponentInChildren<HUDHackerNode>() == null)
                    return;
                RectTransform rt = go.transform as RectTransform;
                rt.transform.SetParent(this.transform);
                rt.transform.localScale = Vector3.one;
                rt.transform.localPosition = Vector3.zero;
                rt.anchoredPosition = Vector3.zero;
                rt.sizeDelta = Vector2.zero;

                rt.anchoredPosition3D = new Vector3(parentRect.anchoredPosition.x, parentRect.anchoredPosition.y, parentRect.anchoredPosition3D.z);
                // The pool stores the HUDHackerNode component, but the rest of the class moves,
                // shows and hides that component's parent rather than its own object.
                m_freeNodePool.Add(go.GetComponentInChildren<HUDHackerNode>());
            }

            for (int i = 0; i < m_freeNodePool.Count; i++)
            {
                m_freeNodePool[i].defaultColor = defaultColor;
                m_freeNodePool[i].idleColor = idleColor;
                m_freeNodePool[i].selectedColor = selectedColor;
                m_freeNodePool[i].hackedColor = hackedColor;
                // Colors are copied before Node is cleared because the setter tints the icon with
                // defaultColor.
                m_freeNodePool[i].Node = null;

                // The setter does not hide the panel, so pooled panels are hidden here.
                m_freeNodePool[i].transform.parent.gameObject.SetActive(false);
            }
            Init();
        }

        private void Init()
        {
            // Clear only forgets the panels. ChangePanelNumber frees them to the pool before
            // calling this.
            if (m_hudNodeList == null)
                m_hudNodeList = new List<HUDHackerNode>();
            else
                m_hudNodeList.Clear();

            for (int i = 0; i < panelNumber; ++i)
            {
                m_hudNodeList.Add(TakeNodeFromPool());
            }

            // Snaps each panel's parent straight to its slot. With panels 50 units high at scale
            // 1, the offsets are 0, 50, 100 and 150 above the handler's anchored position.
            float h = 0;

            for (int i = 0; i < m_hudNodeList.Count; i++)
            {
                RectTransform Rt = m_hudNodeList[i].transform as RectTransform;
                RectTransform rt = Rt.transform.parent.transform as RectTransform;
                rt.transform.localScale = Vector3.one;
                rt.transform.localPosition = Vector3.zero;
                rt.anchoredPosition = Vector3.zero;
                rt.sizeDelta = Vector2.zero;

                rt.anchoredPosition = new Vector2(parentRect.anchoredPosition.x, parentRect.anchoredPosition.y + h);
                h += (Rt.rect.height * Rt.transform.localScale.y);
            }
        }

        void LateUpdate()
        {
            // Recomputes the same slot offsets as Init every frame and moves each panel part of
            // the way there, so panels slide after the list is reordered.
            float h = 0;
            for (int i = 0; i < m_hudNodeList.Count; i++)
            {
                RectTransform Rt = m_hudNodeList[i].transform as RectTransform;
                RectTransform rt = Rt.transform.parent.transform as RectTransform;
                Vector3 lPos = rt.anchoredPosition;
                rt.anchoredPosition = new Vector2(parentRect.anchoredPosition.x, parentRect.anchoredPosition.y + h);
                // Lerp clamps speed × deltaTime to 1. At speed 20, below 20 frames per second a
                // panel jumps straight to its target.
                rt.anchoredPosition = Vector3.Lerp(lPos, rt.anchoredPosition, speed * Time.deltaTime);
                h += (Rt.rect.height * Rt.transform.localScale.y);
            }

            // The on-top panel goes one slot above the last stack panel, using the height the loop
            // accumulated.
            if (m_onTopNode != null)
            {
                RectTransform Rt = m_onTopNode.transform as RectTransform;
                RectTransform rt = Rt.transform.parent.transform as RectTransform;
                Vector3 lPos = rt.anchoredPosition;
                rt.anchoredPosition = new Vector2(parentRect.anchoredPosition.x, parentRect.anchoredPosition.y + h);
                rt.anchoredPosition = Vector3.Lerp(lPos, rt.anchoredPosition, speed * Time.deltaTime);
            }
        }

        public void ChangePanelNumber(int newValue)
        {
            panelNumber = newValue;
            // Frees from the end because FreeNode removes each panel from m_hudNodeList. Captured
            // nodes lose their panels, while m_nodeNumber, m_selectedNode and m_onTopNode keep
            // their values.
            for (int i = m_hudNodeList.Count - 1; i >= 0; --i)
                FreeNode(m_hudNodeList[i]);
            Init();
        }

        /// <summary>
        /// Plays the grab on the stack panel already showing the node, otherwise on the on-top
        /// panel. With neither, nothing plays and isGrabbing is unchanged. delay is passed on as
        /// the grab duration.
        /// </summary>
        public void HUDStartAddNode(NetNode addedNode, float delay)
        {
            if (addedNode == null)
                return;

            foreach(var n in m_hudNodeList)
            {
                if(n != null && n.Node == addedNode)
                {
                    isGrabbing = true;
                    n.GrabbAnim(delay);
                    return;
                }
            }
            
            if(m_onTopNode != null)
            {
                isGrabbing = true;
                m_onTopNode.GrabbAnim(delay);
            }
        }

        public System.Collections.IEnumerator stopGrabbingNextFrame()
        {
            yield return null;
            isGrabbing = true;
        }

        public void HUDStopAddNode(NetNode addedNode)
        {
            // Does nothing unless a grab was started, and it finds the panel in the same order as
            // HUDStartAddNode.
            if (addedNode == null || !isGrabbing)
                return;
            
            foreach (var n in m_hudNodeList)
            {
                if (n != null && n.Node == addedNode)
                {
                    isGrabbing = false;
                    n.StopGrabbAnim();
                    return;
                }
            }

            if (m_onTopNode != null)
            {
                isGrabbing = false;
                m_onTopNode.StopGrabbAnim();
            }
        }

        public void HUDAddNode(NetNode addedNode)
        {
            // StartCoroutine fails on an inactive object, so the add is dropped while the handler
            // is disabled or inactive.
            if(this.isActiveAndEnabled)
                StartCoroutine(coroutineHUDAddNode(addedNode));
        }

        public System.Collections.IEnumerator coroutineHUDAddNode(NetNode addedNode)
        {
            if (addedNode == null)
            {
                yield break;
            }

            // A release frees a panel and refills the list only after its wait, so the add waits
            // for that and keeps isGrabbing false meanwhile.
            while (isReleasing)
            {
                isGrabbing = false;
                yield return null;
            }

            // With a free slot and no on-top panel, the node goes into slot m_nodeNumber, the same
            // slot NotifyMovement uses for a preview.
            if (m_hudNodeList != null && m_onTopNode == null && m_nodeNumber != panelNumber)
            {
                if (m_nodeNumber > m_hudNodeList.Count)
                {
                    yield break;
                }

                isGrabbing = false;

                // With panelNumber 4 and two nodes held, the node fills slot 2, the count becomes
                // 3 and the power gauge shows 3 of 4.
                m_hudNodeList[m_nodeNumber].Node = addedNode;
                m_hudNodeList[m_nodeNumber].CaptureTrigger();
                m_nodeNumber++;

                if (m_nodeNumber > panelNumber)
                    m_nodeNumber = panelNumber;

                if (hudNodePower != null)
                    hudNodePower.UpdatePower(m_nodeNumber, panelNumber);
                
                // Re-runs selection with the stored current node. If that node is now in the
                // stack, the preview in the next empty slot is cleared and the on-top panel is
                // freed.
                NotifyMovement(null, m_currentNode, true);
            }
            else if (m_onTopNode != null || m_nodeNumber == panelNumber)
            {
                //add to the last fix panel node, remove the oldest node and put it on top
                isGrabbing = false;
                // FreeNode removes the oldest panel at index 0, and the new one is appended.
                // A,B,C,D plus E becomes B,C,D,E, while m_nodeNumber stays at panelNumber.
                FreeNode(m_hudNodeList[0]);
                // m_onTopNode is taken from the pool here when the stack is full but no node has
                // been shown on top yet.
                if (m_onTopNode == null)
                    m_onTopNode = TakeNodeFromPool();
                m_onTopNode.Node = addedNode;
                m_onTopNode.CaptureTrigger();
                m_hudNodeList.Add(m_onTopNode);
                m_onTopNode = new HUDHackerNode();
                m_onTopNode = null;
                
                NotifyMovement(null, m_currentNode, true);
            }
        }

        /// <summary>
        /// A node that is already releasing is ignored. A null node starts a coroutine that ends at
        /// once.
        /// </summary>
        public void HUDReleaseNode(NetNode releasedNode)
        {            
            if (currentyReleasedNode.Contains(releasedNode))
                return;
            StartCoroutine(HUDReleaseNodeCoroutine(releasedNode));
        }

        private System.Collections.IEnumerator HUDReleaseNodeCoroutine(NetNode releasedNode)
        {
            if (releasedNode == null)
            {
                yield break;
            }
            // Only the first panel showing the node is released, because of the break at the end.
            for (int i = 0; i < m_hudNodeList.Count; ++i)
            {
                if (releasedNode == m_hudNodeList[i].Node)
                {
                    HUDHackerNode tempNode = m_hudNodeList[i];
                    tempNode.SetRelease();
                    // The node is marked before the wait, so repeat calls during the animation are
                    // ignored.
                    currentyReleasedNode.Add(releasedNode);
                    isReleasing = true;

                    yield return new WaitForSeconds(1.5f);
                    currentyReleasedNode.Remove(releasedNode);
                    isReleasing = false;
                    FreeNode(tempNode);
                    
                    // FreeNode shrank the list, so a pool panel is appended to keep panelNumber
                    // slots. Releasing B from A,B,C,D leaves A,C,D plus an empty slot, and
                    // m_nodeNumber drops from 4 to 3.
                    if (m_hudNodeList.Count < panelNumber)
                        m_hudNodeList.Add(TakeNodeFromPool());

                    // A full stack now has an open slot, so the on-top panel goes back to the
                    // pool.
                    if (m_onTopNode != null && m_nodeNumber == panelNumber)
                    {
                        FreeNode(m_onTopNode);
                        m_onTopNode = null;
                    }

                    m_nodeNumber--;

                    if (m_nodeNumber < 0)
                        m_nodeNumber = 0;

                    if (hudNodePower != null)
                        hudNodePower.UpdatePower(m_nodeNumber, panelNumber);

                    if (m_currentNode == releasedNode)
                    {
                        // m_currentNode is kept. The released node is no longer in the stack, so
                        // it is previewed in slot m_nodeNumber.
                        NotifyMovement(null, m_currentNode, false);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Each coroutine runs up to its wait at once, so every panel starts releasing in the same
        /// frame. Panels with no node start coroutines that end immediately.
        /// </summary>
        public void HUDReleaseAllNodes()
        {
            for (int i = m_hudNodeList.Count - 1; i >= 0; --i)
            {
                if (m_hudNodeList[i] != null)
                {
                    HUDReleaseNode(m_hudNodeList[i].Node);
                }
            }
        }

        public void NotifyMovement(NetNode oldNode, NetNode currentNode, bool changeCurrentNode = true)
        {
            // A null current node only clears the selection; m_currentNode is not changed.
            if (currentNode == null)
            {
                m_selectedNode = -1;
                return;
            }
            // Passing false refreshes the display without replacing the remembered node.
            if (changeCurrentNode)
                m_currentNode = currentNode;

            if (m_hudNodeList != null)
            {
                for (int i = 0; i < m_hudNodeList.Count; i++)
                {
                    // If the node is already in the stack, its panel is selected, any preview in
                    // the first empty slot is cleared and the on-top panel is freed.
                    if (m_hudNodeList[i].Node == currentNode)
                    {
                        m_selectedNode = i;
                        IdleAllNodeExcept(m_hudNodeList[i]);

                        if (m_nodeNumber < m_hudNodeList.Count)
                            m_hudNodeList[m_nodeNumber].Node = null;

                        if (m_onTopNode != null)
                        {
                            FreeNode(m_onTopNode);
                            m_onTopNode = null;
                        }

                        return;
                    }
                }
            }

            // The node is not in the stack, so nothing is selected and GetSelectedNode returns
            // null.
            m_selectedNode = -1;

            if (m_hudNodeList != null && m_nodeNumber < panelNumber)
            {                
                // With a free slot, the node is previewed in slot m_nodeNumber and the on-top
                // reference is dropped.
                m_onTopNode = null;
                if (m_hudNodeList[m_nodeNumber] != null)
                {
                    m_hudNodeList[m_nodeNumber].Node = currentNode;
                    IdleAllNodeExcept(m_hudNodeList[m_nodeNumber]);
                }
            }
            else
            {
                if (m_hudNodeList != null && m_nodeNumber >= panelNumber && m_onTopNode == null)
                {
                    // With a full stack, an on-top panel is taken from the pool the first time and
                    // reused for later moves.
                    m_onTopNode = TakeNodeFromPool();
                    m_onTopNode.Node = currentNode;
                    IdleAllNodeExcept(m_onTopNode);
                }
                else
                {
                    // Reached when m_onTopNode already exists. It is null only if the list is
                    // null.
                    m_onTopNode.Node = currentNode;
                    IdleAllNodeExcept(m_onTopNode);
                }
            }
        }

        /// <summary>
        /// Return selected node well currently visible, otherwise return null
        /// </summary>
        /// <returns>NetNode or null</returns>
        public NetNode GetSelectedNode()
        {
            // Also returns null while no node is captured, even if an index is set.
            if (m_hudNodeList == null
                || m_selectedNode < 0
                || m_hudNodeList.Count <= m_selectedNode
                || m_nodeNumber < 1)
                return null;

            return m_hudNodeList[m_selectedNode].Node;
        }

        /// <summary>
        /// Moves to the next filled slot, and wraps to slot 0 after the last one or when nothing is
        /// selected. With 3 captured and slot 2 selected, slot 0 is chosen.
        /// </summary>
        public NetNode SelectNextNodePanel()
        {
            if (m_hudNodeList == null || m_nodeNumber < 1)
                return null;

            if (m_selectedNode != -1 && (m_selectedNode < m_nodeNumber - 1)
                && m_hudNodeList[m_selectedNode + 1] != null
                && m_hudNodeList[m_selectedNode + 1].Node != null)
            {
                NotifyMovement(null, m_hudNodeList[m_selectedNode + 1].Node, true);
                // NotifyMovement has already advanced m_selectedNode, so this returns the newly
                // selected node.
                return m_hudNodeList[m_selectedNode].Node;
            }
            else
            {
                NotifyMovement(null, m_hudNodeList[0].Node, true);
                return m_hudNodeList[0].Node;
            }
        }

        /// <summary>
        /// Moves to the previous slot. From slot 0, or with no selection, it wraps to the last
        /// filled slot, m_nodeNumber - 1.
        /// </summary>
        public NetNode SelectPreviousNodePanel()
        {
            if (m_hudNodeList == null || m_nodeNumber < 1)
                return null;

            if (m_selectedNode > 0
                && m_hudNodeList[m_selectedNode - 1] != null
                && m_hudNodeList[m_selectedNode - 1].Node != null)
            {
                NotifyMovement(null, m_hudNodeList[m_selectedNode - 1].Node, true);
                // As in SelectNextNodePanel, m_selectedNode already points at the new panel.
                return m_hudNodeList[m_selectedNode].Node;
            }
            else
            {
                NotifyMovement(null, m_hudNodeList[m_nodeNumber - 1].Node, true);
                return m_hudNodeList[m_nodeNumber - 1].Node;
            }
        }

        /// <summary>
        /// Plays the alert on every stack panel showing the node; the on-top panel is not checked.
        /// </summary>
        public void NotifyNetNodeDanger(NetNode node)
        {
            if (node == null)
                return;

            foreach (var n in m_hudNodeList)
            {
                if (n.Node != null && n.Node == node)
                {
                    n.Notifydanger();
                }
            }
        }

        /// <summary>
        /// Takes the oldest pooled panel and shows it, or returns null when the pool is empty.
        /// </summary>
        private HUDHackerNode TakeNodeFromPool()
        {
            if (m_freeNodePool != null && m_freeNodePool.Count > 0)
            {
                HUDHackerNode tmp = m_freeNodePool[0];
                m_freeNodePool.RemoveAt(0);
                tmp.transform.parent.gameObject.SetActive(true);
                return tmp;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Hides the panel, clears its node and removes it from the stack if present. It goes back
        /// to the pool only while the pool stays within maxNodeInPool; otherwise it stays hidden
        /// outside the pool.
        /// </summary>
        private void FreeNode(HUDHackerNode node)
        {
            if (node == null)
                return;

            node.transform.parent.gameObject.SetActive(false);
            node.Node = null;
            m_hudNodeList.Remove(node);

            if (m_freeNodePool.Count + 1 <= maxNodeInPool)
                m_freeNodePool.Add(node);
        }

        private bool NodeInList(NetNode N)
        {
            if (N == null)
                return false;

            for (int i = 0; i < m_hudNodeList.Count; ++i)
                if (m_hudNodeList[i].Node == N)
                    return true;

            return false;
        }

        private void IdleAllNodeExcept(HUDHackerNode node)
        {
            foreach (var T in m_hudNodeList)
            {
                if (T == node)
                    T.SetSelected();
                else
                    T.SetIdle();
            }
            // The on-top panel is handled separately because it is not in m_hudNodeList.
            if (m_onTopNode != null)
            {
                if (m_onTopNode == node)
                    m_onTopNode.SetSelected();
                else
                    m_onTopNode.SetIdle();
            }
        }
    }
}
