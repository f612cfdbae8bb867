/*
 * Drives the hacker player on the node network. In Update, mouse-edge and stick input become one
 * of four grid axes; the selection steps to the linked neighbor on that axis, and coroutines move
 * the hacker along the NetLink using the shared MovementData state. While a node is selected,
 * Update also sends the use, force-use and cancel buttons to that node's TriggerActions, and
 * UpdateActionPanel redraws the HUD action panel from what those actions allow. Node selection,
 * hack stops, medal notifications and spawning go through Command/ClientRpc pairs; their Call and
 * Invoke helpers serialize the arguments and are registered by id in the static constructor.
 * Grabbed nodes are marked with pooled PCNodeHolder objects, and a fast-move path lets the
 * left/right buttons pick a node from the HUD list and teleport there after a delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Engine.Objects;
using dradelin.Core;
using dradelin.Game.Utility;
using dradelin.Game.Inputs;
using dradelin.Game.Actors;
using dradelin.Game.Actors.Obstacle;
using dradelin.Game.GUI;
using dradelin.Game.Objects;
using dradelin.Engine.Actors;
using dradelin.Game.FX;

namespace dradelin.Game.Actors.PC
{
    /// <summary>
    /// Hacker Action: Handle HUD and actions from Inputs
    /// </summary>
    [AddComponentMenu("xlDev/Actors/PC/Hacker Action")]
    public class PCHackerAction : PCAction
    {
        #region Variables definition
        /// <summary>
        /// Movement state shared by StartMoving, MoveToNode, CancelInitiatedMovement and the charge
        /// and move coroutines. Awake creates the single instance and the coroutines read its
        /// fields live, so a change made here is seen on their next frame.
        /// </summary>
        public class MovementData 
		{
			/// <summary>
			/// Endpoints of the move in progress. fromNode also decides which end of currentLink
			/// the ratio starts from and which way MoveToNode runs.
			/// </summary>
			public NetNode fromNode;
			public NetNode toNode;
			public NetLink currentLink;
			/// <summary>
			/// Kept so that a new move or a cancel can stop the running move or charge before
			/// starting another.
			/// </summary>
			public Coroutine moveCoroutine;
			public Coroutine chargeCoroutine;

			/// <summary>
			/// True while the assisted charge feedback runs. StartMoving combines it with direction
			/// to refuse a repeated request along the same segment, and MoveCoroutine keeps the
			/// hacker FX off while it is set in assisted mode.
			/// </summary>
			public bool chargingMove;
			public Vector3 direction;
			/// <summary>
			/// Position along currentLink, from 0 at the link's first node to 1 at its second.
			/// OnDestinationReached sets -1 to mark that no move is under way.
			/// </summary>
			public float currentRatio = -1f;
			
        }
        /// <summary>
        /// Plain pair of a node and the transform that holds it.
        /// </summary>
        public class TakenNode
        {
            public NetNode node = null;
            public Transform nodeHolder = null;

            public TakenNode(NetNode _node, Transform _nodeHolder)
            {
                node = _node;
                nodeHolder = _nodeHolder;
            }
        }

        /// <summary>
        /// Number of holders CmdSpawnNodeHolders instantiates, and the initial capacity of both
        /// holder collections. Once every pooled holder is in use, GrabNetNode gets no free holder
        /// and grabs nothing.
        /// </summary>
        public const int MAX_NODES_TAKEN = 16;
        /// <summary>
        /// When set and a mouse is present, placing the mouse near the edge of this player's camera
        /// rect adds to the stick axes in Update.
        /// </summary>
        public bool useMouseMovement;
        /// <summary>
        /// Minimum seconds between two accepted move inputs, compared against selectTimer in both
        /// the forward and the reverse branch of Update.
        /// </summary>
        public float selectMinTime = 0.5f;
        public float selectDeadZone = 0.01f;

        /// <summary>
        /// The server instantiates these prefabs in CmdSpawnNodeSelector and CmdSpawnNodeHolders;
        /// while a prefab is null, its command returns without spawning anything.
        /// </summary>
        public GameObject prefabNodeSelector = null;
        public GameObject prefabNodeHolder = null;
         
        /// <summary>
        /// Chooses between the assisted move, which has a cancellable charge phase, and the direct
        /// move. Update, StartMoving and MoveCoroutine all branch on it.
        /// </summary>
        [Header("Movement Values")]
        public MovementType movementType;
        /// <summary>
        /// Adds a one-frame wait before the charge starts and at both the start and the end of
        /// MoveCoroutine.
        /// </summary>
        public bool movementStopOnNode = false;
        /// <summary>
        /// Charge indicator. Awake unparents it, and StartMoveCoroutine rotates it toward the move
        /// and places it on the nearest end of the link. Without it, StartMoveCoroutine ends the
        /// charge at once.
        /// </summary>
        public HackerMovementFeedback moveFeedback;
        /// <summary>
        /// Distance the charge counts at walkSpeed before it ends; with the default of 1 and a
        /// walkSpeed of 4, the charge lasts about 0.25 s.
        /// </summary>
        public float moveFeedbackDistance = 1f;

        [Header("Fast Move Values")]
        public float fastMoveSelectionTimer = 0.5f;
        /// <summary>
        /// How long StartFastMove waits, with fastMoveStartFX shown, before the teleport starts.
        /// </summary>
        public float timeBeforeFastMove = 1f;
        /// <summary>
        /// How long fastMoveEndFX stays on after the teleport, and the delay before the hacker FX
        /// come back on; a value of zero or less skips both waits.
        /// </summary>
        public float timeAfterFastMove = 0.5f;
        public GameObject fastMoveStartFX;
        public GameObject fastMoveEndFX;

        // AI
        protected PCHackerAI m_pcAI = null;

        // Controller & movement
        protected PCController m_hackerCtrl = null;
        protected ActorMovement m_hackerMovement = null;
        /// <summary>
        /// Effect component switched on while the hacker travels a link, and off on arrival and
        /// during the fast-move wait.
        /// </summary>
        protected PCHackerFX m_hackerFX = null;
        /// <summary>
        /// Seconds since the last accepted move. It starts at float.MaxValue so the first input is
        /// accepted at once, and adding deltaTime leaves it at that value until a move resets it to
        /// 0.
        /// </summary>
        protected float selectTimer = float.MaxValue;
        /// <summary>
        /// Maps a grabbed node to the holder marking it. RemoveTakenNodeHolder keeps the key but
        /// stores null, which IsNodeTaken reads as not taken.
        /// </summary>
        protected Dictionary<NetNode, PCNodeHolder> m_TakenNodes = new Dictionary<NetNode, PCNodeHolder>(128);
        /// <summary>
        /// Holder pool. GetFreeNodeHolder moves a holder from this stack into m_UsedNodeHolders,
        /// and ReleaseNodeHolder and FreeAllNodeHolders move holders back.
        /// </summary>
        protected Stack<PCNodeHolder> m_FreeNodeHolders = new Stack<PCNodeHolder>(MAX_NODES_TAKEN);
        protected List<PCNodeHolder> m_UsedNodeHolders = new List<PCNodeHolder>(MAX_NODES_TAKEN);

        // Hud
        protected HUD m_Hud = null;
        /// <summary>
        /// Set in HandleGameStart. AddInventorySlot waits for it, and HandleFastMovement does
        /// nothing until it is set.
        /// </summary>
        protected HUDHackerNodeHandler m_HudNodeSelection = null;
        protected HudActionPanel m_HUDActionPanel = null;
        /// <summary>
        /// m_currentNode is the node last entered through a trigger, m_targetNode the node a move
        /// heads for, and m_previousNode the node it left. OnTriggerEnter clears m_previousNode,
        /// and the reverse branch of Update needs it set.
        /// </summary>
        protected NetNode m_SelectedNode = null;
        protected NetNode m_previousNode = null;
        protected NetNode m_currentNode = null;
        protected NetNode m_targetNode = null;
        protected float timeOnANode = 0;
        /// <summary>
        /// The running minigame coroutine. While it is non-null, DoTriggerMinigame starts nothing;
        /// MinigameStartCoroutine clears it as its last step.
        /// </summary>
        protected Coroutine InputComboCR = null;
        /// <summary>
        /// StartFastMove while it waits before the teleport. It is cleared once the teleport
        /// coroutine starts, so the cancel button and StopFastMoveTimer can no longer stop it after
        /// that.
        /// </summary>
        protected Coroutine m_initFastMoveCR = null;
        /// <summary>
        /// Seconds since the last left/right selection press, or -1 when no fast-move choice is
        /// pending.
        /// </summary>
        protected float currentSelectionFastMove = -1f;
        
        /// <summary>
        /// RpcStopHackNetNode sets this to 0; Update then adds deltaTime each frame. Past 1.5 s it
        /// goes back to -1 and clears forceOpenActionPanel, which until then makes
        /// UpdateActionPanel show the A button.
        /// </summary>
        protected float forceOpenActionPanelTimer = -1f;
        protected bool forceOpenActionPanel = false;

        // Inventory items
        public IInventory m_Inv { get; set; }

        // Progress Bar
        public HudMedalProgressBar hudMedalProgress { get; set; }
        /// <summary>
        /// Latest WaitBeforeProgressBar coroutine, kept so StopHackNetNode and StopGrabNetNode can
        /// stop it before its bar appears.
        /// </summary>
        protected Coroutine m_waitBeforeProgressRoutine = null;

        /// <summary>
        /// Set while use or force-use is held after its action fired. Each flag blocks the other
        /// button in Update, and it keeps its own button and label live even if canAction turns
        /// false mid-action.
        /// </summary>
        protected bool triggeringSimpleAction = false;
        protected bool triggeringSpecialAction = false;

        protected MovementData m_movementData = null;
        /// <summary>
        /// Axis (0-3) of the last forward move, compared against in the reverse branch of Update;
        /// -1 before any move.
        /// </summary>
        protected int m_previousAxis = -1;

        // Node selector
        public PCNodeSelector NodeSelector { get; set; }

        // Passive Upgrades
        public PassiveHackerSkillUpgrade passiveSkillUpgrade { get; set; }

        /// <summary>
        /// Assisted moves run a charge phase that is cancelled by releasing the input; NotAssisted
        /// moves start along the link with no charge.
        /// </summary>
        public enum MovementType
        {
            Assisted,
            NotAssisted
        }
        #endregion

        #region Actions/Events
        /// <summary>
        /// Gets the current node.
        /// </summary>
        /// <value>
        /// The current node.
        /// </value>
        public NetNode CurrentNode { get { return m_currentNode; } }

        /// <summary>
        /// Gets the target node.
        /// </summary>
        /// <value>
        /// The target node.
        /// </value>
        public NetNode TargetNode { get { return m_targetNode; } }

        /// <summary>
        /// Gets or sets the selected node.
        /// </summary>
        /// <value>
        /// The selected node.
        /// </value>
        public NetNode SelectedNode
        {
            get { return m_SelectedNode; }
            // Assigning a node moves and activates the selector and selects the node's HUD icon.
            // Assigning null resets timeOnANode, hides the selector, clears the EventSystem
            // selection and schedules the panel close.
            set
            {
                m_SelectedNode = value;
                if (m_SelectedNode)
                {
                    if (NodeSelector)
                    {
                        NodeSelector.MoveTo(m_SelectedNode);
                        NodeSelector.Activate();
                        if (m_SelectedNode.hudIcon)
                            SelectedNode.hudIcon.Select();
                    }

                }
                else
                {
                    timeOnANode = 0;
                    if (NodeSelector)
                    {
                        NodeSelector.Deactivate();
                        EventSystem.current.SetSelectedGameObject(null);
                    }

                    // The panel closes 0.2 s later only if nothing has been selected in the
                    // meantime, so passing straight from one node into the next keeps it open.
                    StartCoroutine(WaitBeforeClosePanel());

                }
            }
        }

        /// <summary>
        /// Determines whether the specified node is taken.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if the specified node is taken; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNodeTaken(NetNode node)
        {
            PCNodeHolder nodeHolder = null;
            // A missing key and a key left with a null holder both count as not taken.
            bool SearchSucess = m_TakenNodes.TryGetValue(node, out nodeHolder);
            return SearchSucess && nodeHolder != null;
        }

        /// <summary>
        /// Gets the taken node holder.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public PCNodeHolder GetTakenNodeHolder(NetNode node)
        {
            return null;
        }

        /// <summary>
        /// Removes the taken node holder.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public PCNodeHolder RemoveTakenNodeHolder(NetNode node)
        {
            PCNodeHolder nodeHolder = null;
            // The entry is set to null instead of removed, so the key stays in the dictionary. The
            // holder is returned for the caller to release; a node that was not held gives null.
            bool SearchSucess = m_TakenNodes.TryGetValue(node, out nodeHolder);
            if (SearchSucess && nodeHolder != null)
            {
                m_TakenNodes[node] = null;
            }
            return nodeHolder;
        }

        /// <summary>
        /// Adds the taken node holder.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nodeHolder">The node holder.</param>
        public void AddTakenNodeHolder(NetNode node, PCNodeHolder nodeHolder)
        {
            // Replaces any holder already mapped to the node without releasing the old one.
            m_TakenNodes[node] = nodeHolder;
        }
        #endregion

        #region Mouse movement
        /// <summary>
        /// Computes the axis from mouse.
        /// </summary>
        /// <param name="initX">The initialize x.</param>
        /// <param name="maxX">The maximum x.</param>
        /// <param name="normalizedThresholdFromCenterX">The normalized threshold from center x.</param>
        /// <returns></returns>
        static private float ComputeAxisFromMouse(float initX, float maxX, float normalizedThresholdFromCenterX)
        {
            // Maps an offset from the viewport center to an axis value that is 0 in the inner zone
            // and ramps to ±1 at the edge. With maxX 0.5 and a threshold of 0.9, an offset of
            // 0.475 gives 0.95, then (0.95-0.9)/0.1 = 0.5. An offset of -0.3 gives 0.6, which is
            // below the threshold, so the result is 0. An offset larger than maxX, outside this
            // player's half of the rect, is forced to 0.
            float absInitX = Mathf.Abs(initX) / maxX;
            if (absInitX > 1f)
                absInitX = 0f;
            float normalizedAbsInitX = (absInitX - normalizedThresholdFromCenterX) / (1f - normalizedThresholdFromCenterX);
            if (normalizedAbsInitX > 0f)
                return normalizedAbsInitX * Mathf.Sign(initX);
            return 0f;
        }
        #endregion
		
		#region Hudnodehandler
		
		/// <summary>
        /// Add a slot to the inventory
        /// </summary>
		/// <param name="slotToAdd">The slot to be adde</param>
		/// <returns></returns>
		protected IEnumerator AddInventorySlot(int slotToAdd)
		{
			// Wait for hudnodehandler
			while (m_HudNodeSelection == null)
			{
				// Polls once per frame until HandleGameStart has found the node handler, so an
				// upgrade applied before that point still adds its slots later.
				yield return null;
			}
			if (!m_pcCtrl)
				yield break;
			// Raises the item limit of the inventory from GetInventory(2) and the HUD panel count
			// by the same amount; with a panelNumber of 4 and slotToAdd 2, the handler is set to
			// 6.
			Inventory inv = m_pcCtrl.GetInventory(2).ThisInventory;
			inv.m_itemsMaxCount += slotToAdd;
			m_HudNodeSelection.ChangePanelNumber(m_HudNodeSelection.panelNumber + slotToAdd);
		}

		#endregion

        #region Node taking/dropping

        /// <summary>
        /// Frees all node holders.
        /// </summary>
        protected void FreeAllNodeHolders()
        {
            // Moves every used holder back onto the free stack without deactivating or moving it,
            // and without touching m_TakenNodes.
            foreach (var nodeHolder in m_UsedNodeHolders)
            {
                m_FreeNodeHolders.Push(nodeHolder);
            }
            m_UsedNodeHolders.Clear();
        }

        /// <summary>
        /// Gets the free node holder.
        /// </summary>
        /// <value>
        /// The free node holder.
        /// </value>
        protected PCNodeHolder GetFreeNodeHolder()
        {
            // Returns null when the pool is empty, for example once every spawned holder is in
            // use, so callers must check the result.
            if (m_FreeNodeHolders.Count > 0)
            {
                PCNodeHolder nodeHolder = m_FreeNodeHolders.Pop();
                m_UsedNodeHolders.Add(nodeHolder);
                return nodeHolder;
            }
            return null;
        }

        /// <summary>
        /// Releases the node holder.
        /// </summary>
        /// <param name="nodeHolder">The node holder.</param>
        protected void ReleaseNodeHolder(PCNodeHolder nodeHolder)
        {
            // Ignores null; otherwise moves the holder from the used list back onto the free
            // stack.
            if (nodeHolder == null)
            {
                return;
            }
            m_UsedNodeHolders.Remove(nodeHolder);
            m_FreeNodeHolders.Push(nodeHolder);
        }

        /// <summary>
        /// Registers the node holder.
        /// </summary>
        /// <param name="nodeHolder">The node holder.</param>
        public void RegisterNodeHolder(PCNodeHolder nodeHolder)
        {
            // Holders enter the pool through this method; CmdSpawnNodeHolders spawns them but
            // pushes none.
            if (nodeHolder == null)
                return;
            m_FreeNodeHolders.Push(nodeHolder);
        }
        #endregion

        #region Minigame
        /// <summary>
        /// Call minigame waiting behaviour (called by network)
        /// </summary>
        /// <param name="waiting">if set to <c>true</c> activate the waiting behaviour, else desactivate it</param>
        public void DoTriggerMinigameWaiting(bool waiting)
        {
            // Only the local player's copy reacts. It sets disabled, which makes Update return
            // early until DoTriggerStopMinigameWaiting clears it.
            if (!isLocalPlayer)
                return;
            // Desactivate the actions
            disabled = true;
        }

        /// <summary>
        /// Call the end of the minigame waiting behaviour (called by network)
        /// </summary>
        /// <param name="waiting">if set to <c>true</c> activate the waiting behaviour, else desactivate it</param>
        public void DoTriggerStopMinigameWaiting(bool waiting)
        {
            // Counterpart of DoTriggerMinigameWaiting for the local player; clearing disabled lets
            // Update read input again.
            if (!isLocalPlayer)
                return;
            // Reactivate the actions
            disabled = false;
        }

        /// <summary>
        /// Call minigame (called by network)
        /// </summary>
        /// <param name="messageParameter">The minigame selection.</param>
        public void DoTriggerMinigame(MinigameSelection messageParameter)
        {
            if (!isLocalPlayer)
                return;
            // A trigger that arrives while InputComboCR is still running is ignored.
            if (InputComboCR == null)
            {
                InputComboCR = StartCoroutine(MinigameStartCoroutine(messageParameter));
            }
        }

        /// <summary>
        /// Minigame start coroutine
        /// </summary>
        /// <param name="messageParameter"></param>
        /// <returns></returns>
        protected IEnumerator MinigameStartCoroutine(MinigameSelection messageParameter)
        {
            if (!isLocalPlayer)
                yield break;

            // Get the player's hud
            if (PlayerData.IsPlayer1(m_pcCtrl))
            {
                // The HudHacker is searched for only while currentPlayerHUD is unset, under
                // HudPlayer1Parent or HudPlayer2Parent according to which slot this controller
                // holds.
                if (!currentPlayerHUD && GUIManager.instance && GUIManager.instance.HUD)
                {
                    if (GUIManager.instance.HUD.GetComponent<HUD>())
                        currentPlayerHUD = GUIManager.instance.HUD.GetComponent<HUD>().HudPlayer1Parent.GetComponentInChildren<HudHacker>();
                }
            }
            else
            {
                if (!currentPlayerHUD && GUIManager.instance && GUIManager.instance.HUD)
                {
                    if (GUIManager.instance.HUD.GetComponent<HUD>())
                        currentPlayerHUD = GUIManager.instance.HUD.GetComponent<HUD>().HudPlayer2Parent.GetComponentInChildren<HudHacker>();
                }
            }

            // disabled stays set for the whole minigame, so Update ignores movement and action
            // input until the minigame coroutine returns.
            disabled = true;

            // Start minigame
            if (!messageParameter.syncMinigame)
            {
                if (m_HUDActionPanel)
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.MinigameState);
                // Waits for the solo minigame to finish, then redraws the panel for the current
                // node in its minigame-end form.
                yield return StartCoroutine(m_minigameHandler.MinigameCoroutine(messageParameter, currentPlayerHUD));
                UpdateActionPanel(m_currentNode, true);
            }
            else
            {
                if (m_HUDActionPanel)
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.MinigameState);
                // syncMinigame selects the coop minigame; what happens after it is the same as in
                // the solo branch.
                yield return StartCoroutine(m_minigameHandler.CoopMinigameCoroutine(messageParameter, currentPlayerHUD));
                UpdateActionPanel(CurrentNode, true);
            }
			
            // Reset triggering
			
            triggeringSimpleAction = false;
            // The flag is cleared before InputComboCR; clearing InputComboCR last lets the next
            // DoTriggerMinigame start a new run.
            disabled = false;

            // Reset minigame coroutine
            InputComboCR = null;
        }
        #endregion

        #region computeValues

        private bool IsOppositeAxis(int a,int b)
        {
            // Axes are numbered around the compass, so two are opposite when they differ by
            // exactly 2 (0 and 2, 1 and 3). For example, a=3 and b=1 gives true; a=3 and b=0 gives
            // false.
            if (a == b + 2 || a == b - 2)
                return true;
            return false;
        }
        #endregion

        #region HUD Control Methods

        /// <summary>
        /// On caught event
        /// </summary>
        public void OnCaught()
        {
            // Runs once per capture: the caught flag makes later calls return until
            // HandlePlayerEscaped or RpcNotifyHackerFree clears it.
            HUD gameHud = GUIManager.instance.HUD.GetComponent<HUD>();
            if (gameHud == null || caught)
                return;

            // playerId indexes the per-player HUD arrays: 0 when the hacker is player 1, otherwise
            // 1.
            int playerId = PlayerData.IsPlayer1(PlayerData.hacker) ? 0 : 1;
            caught = true;

            if (CurrentNode)
            {
                // Stops any grab and hack in progress on the current node, and any pending fast
                // move, before the HUD changes.
                StopGrabNetNode(CurrentNode);
                StopHackNetNode(CurrentNode);
            }
            StopFastMoveTimer();

            // Alert hud
            if (isLocalPlayer)
            {
                // The caught notice and the panel close are for the local player only; the alarm
                // and the jail manager update run on every copy.
                if (gameHud.hudNotificationText != null)
                    gameHud.hudNotificationText[playerId].SetCaught();
            }
            if (m_HUDActionPanel && isLocalPlayer)
            {
                m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close);
            }
            if (gameHud.hudAlert != null && gameHud.hudAlert[playerId] != null)
            {
                gameHud.hudAlert[playerId].SetAlarm(true);
            }

            if (m_JailMgr)
            {
                m_JailMgr.HackerCaught(transform);
            }
        }

        /// <summary>
        /// On controlled event
        /// </summary>
        public void OnControlled()
        {
            // Clears the local player's notice text and turns off the alarm for the hacker's slot.
            if (m_Hud == null)
                return;

            int playerId = PlayerData.IsPlayer1(PlayerData.hacker) ? 0 : 1;

            // Alert hud
            if (isLocalPlayer)
            {
                if (m_Hud.hudNotificationText != null)
                    m_Hud.hudNotificationText[playerId].SetEmpty();
            }

            if (m_Hud.hudAlert != null && m_Hud.hudAlert[playerId] != null)
            {
                m_Hud.hudAlert[playerId].SetAlarm(false);
            }
        }

        /// <summary>
        /// Handles the player escaped event.
        /// </summary>
        /// <param name="pcCtrl">The pc controller.</param>
        private void HandlePlayerEscaped(PCController pcCtrl)
        {
            // Handles any player's escape, but acts only when the escaped player has the Hacker
            // role. After clearing caught, it reselects the current node one frame later through
            // SelectCurrentNode.
            if (pcCtrl.actions != null && pcCtrl.actions.role == NetPlayer.PCRole.Hacker)
            {
                caught = false;

                if (m_JailMgr != null)
                    m_JailMgr.HackerUncaught(transform);

                StartCoroutine(SelectCurrentNode());
            }
        }

        /// <summary>
        /// Subscribed to both EndMissionDialog and GameEnded in Awake; turns the hacker's alarm
        /// off.
        /// </summary>
        private void HandleGameEnded()
        {
            if (m_Hud == null)
                return;

            int playerId = PlayerData.IsPlayer1(PlayerData.hacker) ? 0 : 1;

            if (m_Hud.hudAlert != null && m_Hud.hudAlert[playerId] != null)
            {
                m_Hud.hudAlert[playerId].SetAlarm(false);
            }
        }

        /// <summary>
        /// Makes the hacker select the node he's currently on at the end of exfil and at the start of the game (2nd round for exfil)
        /// </summary>
        /// <returns></returns>
        private IEnumerator SelectCurrentNode() {
            // The assignment happens one frame after the coroutine starts. It goes through the
            // SelectedNode setter, so a null current node deselects and schedules the panel close.
            yield return null;
            SelectedNode = m_currentNode;
        }

        /// <summary>
        /// Handles the player in jail event. Update the jail manager.
        /// </summary>
        /// <param name="pcCtrl">The pc controller.</param>
        private void HandlePlayerInJail(PCController pcCtrl)
        {
            // Only a Hacker-role player starts the jail timer, and only when a jail manager
            // exists.
            if (pcCtrl.actions != null && pcCtrl.actions.role == NetPlayer.PCRole.Hacker && m_JailMgr != null)
                m_JailMgr.StartHackerTimer();
        }

        /// <summary>
        /// Handle player in sight event. Set the hud alert.
        /// </summary>
        /// <param name="pcCtrl">The pc controller.</param>
        private void HandlePlayerInSight(PCController pcCtrl)
        {
            // Only the event for this instance's own controller raises the alarm.
            if (pcCtrl != null && pcCtrl.actions == this)
            {
                int playerId = PlayerData.IsPlayer1(PlayerData.hacker) ? 0 : 1;

                if (m_Hud != null && m_Hud.hudAlert != null && m_Hud.hudAlert[playerId] != null)
                {
                    m_Hud.hudAlert[playerId].SetAlarm(true);
                }

            }
        }
        #endregion

        #region PCAction methods

        /// <summary>
        /// Starts the game.
        /// </summary>
        protected override void HandleGameStart()
        {
            // While the game runs, EventSystem navigation events and the StandaloneInputModule are
            // turned off. HandleGameUnload turns both back on, so the two blocks must stay
            // matched.
            base.HandleGameStart();
            EventSystem eventSystem = EventSystem.current;
            eventSystem.sendNavigationEvents = false;
            StandaloneInputModule standAloneModule = eventSystem.gameObject.GetComponent<StandaloneInputModule>();
            standAloneModule.DeactivateModule();
            standAloneModule.enabled = false;
            m_hackerCtrl = GetComponent<PCController>();
            m_hackerFX = GetComponent<PCHackerFX>();
            // Only the owning local player picks its start: the NetNode on its role's spawn point
            // is selected through the network path and the hacker is placed on that node's grid
            // position. A spawn point without a NetNode leaves both unchanged.
            if (isLocalPlayer && hasAuthority)
            {
                SpawnPoint spawnPoint = SpawnManager.instance.GetSpawnPoint(role);
                NetNode node = spawnPoint.GetComponent<NetNode>();
                if (node != null)
                {
                    SelectNetNode(node);
                    transform.position = node.GetNetGridPosition();
                }
            }

            // Get the player's hud
            if (!m_Hud && GUIManager.instance != null && GUIManager.instance.HUD.GetComponent<HUD>() != null)
            {
                m_Hud = GUIManager.instance.HUD.GetComponent<HUD>();
            }

            // The hacker HUD is searched for under the player 1 or player 2 parent, including
            // inactive children, according to which slot this controller holds.
            if (PlayerData.IsPlayer1(m_pcCtrl))
            {
                if (!currentPlayerHUD && m_Hud)
                {
                    currentPlayerHUD = m_Hud.HudPlayer1Parent.GetComponentInChildren<HudHacker>(true);
                }
            }
            else
            {
                if (!currentPlayerHUD && m_Hud)
                {
                    currentPlayerHUD = m_Hud.HudPlayer2Parent.GetComponentInChildren<HudHacker>(true);
                }
            }

            if (m_Hud)
            {
                int playerId = PlayerData.IsPlayer1(PlayerData.hacker) ? 0 : 1;

                // The action panel array is indexed by the same 0/1 player slot used for alerts.
                m_HUDActionPanel = m_Hud.hudActionPanel[playerId];
            }
            if (currentPlayerHUD)
            {
                // Setting m_HudNodeSelection here releases any AddInventorySlot coroutine that is
                // waiting for it.
                m_HudNodeSelection = currentPlayerHUD.GetComponentInChildren<HUDHackerNodeHandler>(true);
            }
        }

        /// <summary>
        /// Handles the game unload.
        /// </summary>
        protected override void HandleGameUnload()
        {
            // The server copy destroys the node selector on all clients and locally, then drops
            // the reference.
            if (isServer)
            {
                if (NodeSelector)
                {
                    GameObject selectorGO = NodeSelector.gameObject;
                    NetworkServer.Destroy(selectorGO);
                    Destroy(selectorGO);
                    NodeSelector = null;
                }
            }
            EventSystem eventSystem = EventSystem.current;
            eventSystem.sendNavigationEvents = true;
            StandaloneInputModule standAloneModule = eventSystem.gameObject.GetComponent<StandaloneInputModule>();
            standAloneModule.ActivateModule();
            standAloneModule.enabled = true;
        }

        /// <summary>
        /// Handles the player caught.
        /// </summary>
        /// <param name="pcCtrl">The pc controller.</param>
        /// <param name="npcCtrl">The npc controller.</param>
        protected void HandlePlayerCaught(PCController pcCtrl, ActorController npcCtrl)
        {
            // Runs for every caught player. A caught Stealth teammate only shows a notice on the
            // local hacker's HUD; any other role clears the selection and drops every held node.
            if (pcCtrl == null || pcCtrl.actions == null)
                return;

            if (pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
            {

                int playerId = PlayerData.IsPlayer1(PlayerData.hacker) ? 0 : 1;

                if (isLocalPlayer && m_Hud)
                {
                    if (m_Hud.hudNotificationText != null)
                        m_Hud.hudNotificationText[playerId].SetMateCaught();
                }

            }
            else
            {
                SelectedNode = null;
                DropAllNetNodes();
            }
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            // Each handler subscribed here is removed in OnDestroy. Adding one without its
            // matching removal would leave the static event holding this component after it is
            // destroyed.
            base.Awake();
            GameEvents.ResumePlayerCtrl += HandleResumePlayerCtrl;
            GameEvents.PausePlayerCtrl += HandlePausePlayerCtrl;

            GameEvents.PlayerCaught += HandlePlayerCaught;
            GameEvents.PlayerEscaped += HandlePlayerEscaped;
            GameEvents.PlayerInJail += HandlePlayerInJail;
            GameEvents.PlayerInSight += HandlePlayerInSight;
            GameEvents.EndMissionDialog += HandleGameEnded;
            GameEvents.GameEnded += HandleGameEnded;

            passiveSkillUpgrade = new PassiveHackerSkillUpgrade();

            // MovementData is created here so that StartMoving, MoveToNode and the coroutines find
            // it in place; each of them still checks for null.
            m_movementData = new MovementData();
            if (moveFeedback)
            {
                // moveFeedback becomes a root object, so it no longer follows the hacker's
                // transform; StartMoveCoroutine positions it explicitly.
                moveFeedback.transform.SetParent(null);
            }
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        protected override void OnDestroy()
        {
            // Unsubscribes the Awake handlers in reverse order before the base cleanup.
            GameEvents.GameEnded -= HandleGameEnded;
            GameEvents.EndMissionDialog -= HandleGameEnded;
            GameEvents.PlayerInSight -= HandlePlayerInSight;
            GameEvents.PlayerInJail -= HandlePlayerInJail;
            GameEvents.PlayerEscaped -= HandlePlayerEscaped;
            GameEvents.PlayerCaught -= HandlePlayerCaught;
            GameEvents.PausePlayerCtrl -= HandlePausePlayerCtrl;
            GameEvents.ResumePlayerCtrl -= HandleResumePlayerCtrl;
            base.OnDestroy();
        }

        private void HandlePausePlayerCtrl()
        {
            // The stealth tutorial ignores pause requests; otherwise pausedDisabled makes Update
            // return early until HandleResumePlayerCtrl clears it.
            if (PlayerAccount.IsStealthTutorial())
                return;
            pausedDisabled = true;
        }

        private void HandleResumePlayerCtrl()
        {
            pausedDisabled = false;
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // Caches the AI, the inventory found in children and the HUD; HandleGameStart looks
            // the HUD up again if none was found here.
            m_pcAI = GetComponent<PCHackerAI>();
            m_Inv = GetComponentInChildren<IInventory>();

            if (GUIManager.instance != null && GUIManager.instance.HUD.GetComponent<HUD>() != null)
            {
                m_Hud = GUIManager.instance.HUD.GetComponent<HUD>();
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // Input is read only for the local player's copy, while its AI is in the Controlled
            // state, a camera exists, actions are neither disabled nor paused, and the stealth
            // tutorial is not running.
            if (!m_pcAI || !m_pcCtrl || !m_pcCtrl.MainCamera || m_pcAI.ActionState != PCHackerAI.AIState.Controlled) return;
            if (!isLocalPlayer) return;
            if (disabled || pausedDisabled) return;
            if (PlayerAccount.IsStealthTutorial()) return;

            // Forced-open window: -1 means idle. Once started, it grows by deltaTime and resets
            // after 1.5 s, which removes the forced A button from the panel.
            if (forceOpenActionPanelTimer >= 0f)
            {
                forceOpenActionPanelTimer += Time.deltaTime;
            }
            if (forceOpenActionPanelTimer > 1.5)
            {
				forceOpenActionPanelTimer = -1f;
				forceOpenActionPanel = false;
			}

            // Compute movements
            float mouseAxisX = 0f;
            float mouseAxisY = 0f;
            string inputStr = string.Empty;
            if (Input.mousePresent && useMouseMovement)
            {
                // The offset is measured in normalized screen space from the center of this player's
                // camera rect, which allows a split-screen viewport.
                Vector3 center = new Vector3(m_pcCtrl.MainCamera.rect.center.x, m_pcCtrl.MainCamera.rect.center.y, 0f);
                Vector3 offset = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0f) - center;
                float normalizedThresholdX = 0.9f;
                float normalizedThresholdY = 0.9f;
                // Both axes use 90% of the half-extent as a dead zone, so only the outer tenth of
                // each side of this player's camera rect moves the hacker.
                mouseAxisX = ComputeAxisFromMouse(offset.x, m_pcCtrl.MainCamera.rect.max.x - m_pcCtrl.MainCamera.rect.center.x, normalizedThresholdX);
                mouseAxisY = ComputeAxisFromMouse(offset.y, m_pcCtrl.MainCamera.rect.max.y - m_pcCtrl.MainCamera.rect.center.y, normalizedThresholdY);
            }
            // Stick axes are added on top of the mouse values, so both inputs combine before
            // normalization.
            if (m_pcCtrl.inputHandler.horizontal != null)
                mouseAxisX += InputInterface.instance.GetAxis(m_pcCtrl.inputHandler.horizontal);
            if (m_pcCtrl.inputHandler.vertical != null)
                mouseAxisY += InputInterface.instance.GetAxis(m_pcCtrl.inputHandler.vertical);
            // Screen axes become a ground-plane vector: vertical input goes to world X and
            // horizontal input to negative world Z. Normalizing keeps only the direction, so a
            // small stick tilt counts the same as full tilt.
            var movementAccumulated = new Vector3(mouseAxisY, 0, -mouseAxisX);

            Vector3 movementVector = movementAccumulated.normalized;
			
			// In assisted mode, releasing all input while the charge runs cancels it and sends the
			// hacker back along the link.
			if (movementVector.magnitude == 0 && movementType == MovementType.Assisted)
			{
					CancelInitiatedMovement();
			}

            // A forward move needs a selected node, meaning the hacker stands on one, and at least
            // selectMinTime since the last accepted move.
            if (movementVector.magnitude > 0 && SelectedNode != null && selectTimer > selectMinTime)
            {
                NetNode selectedNode = null;
                // normalizedDirectionX holds the Z component and normalizedDirectionZ the X
                // component. The larger magnitude picks the axis: +Z gives 0, -Z gives 2, +X gives
                // 1 and -X gives 3. On a tie the X branch wins; for example, (0.707, 0, 0.707)
                // gives axis 1.
                float normalizedDirectionX = Vector3.Dot(Vector3.forward, movementVector);
                float normalizedDirectionZ = Vector3.Dot(Vector3.right, movementVector);
                int currentAxis = 0;
                if (Mathf.Abs(normalizedDirectionX) > Mathf.Abs(normalizedDirectionZ))
                {
                    if (normalizedDirectionX > 0)
                    {
                        currentAxis = 0;
                        selectedNode = SelectedNode.GetLinkedNeighbor(currentAxis);
                    }
                    else
                    {
                        currentAxis = 2;
                        selectedNode = SelectedNode.GetLinkedNeighbor(currentAxis);
                    }
                }
                else
                {
                    if (normalizedDirectionZ > 0)
                    {
                        currentAxis = 1;
                        selectedNode = SelectedNode.GetLinkedNeighbor(currentAxis);
                    }
                    else
                    {
                        currentAxis = 3;
                        selectedNode = SelectedNode.GetLinkedNeighbor(currentAxis);
                    }
                }
                // Recorded even when no neighbor exists on that axis.
                m_previousAxis = currentAxis;

                // The move is accepted only toward an existing neighbor whose Connectable is
                // enabled; otherwise the input is ignored and the timers keep running.
                if (selectedNode != null)
                {
                    Connectable connectable = selectedNode.GetComponent<Connectable>();
                    if (connectable && connectable.enabled)
                    {
                        // Player not on a link
                        selectTimer = 0f;
                        StopFastMoveTimer();
                        StopGrabNetNode(SelectedNode);
                        StopHackNetNode(SelectedNode);
                        if (m_HudNodeSelection != null)
                            m_HudNodeSelection.NotifyMovement(SelectedNode, selectedNode);
                        m_previousNode = SelectedNode;
                        m_targetNode = selectedNode;

                        // Assisted: the move starts only when StartMoving accepts it, and
                        // StartMoving refuses a repeat along the same segment while charging.
                        // NotAssisted: MoveToNode runs after StartMoving whatever it returned.
                        if (movementType == MovementType.Assisted)
                            if (StartMoving(m_previousNode, m_targetNode))
                                MoveToNode(true);

                        if (movementType == MovementType.NotAssisted)
                        {
                            StartMoving(m_previousNode, m_targetNode);
                            MoveToNode(true);
                        }
                        // Returning here skips the rest of Update for this frame, including the
                        // action buttons, fast move and the panel refresh.
                        return;
                    }
                }
            }

            //reverse
            else if (movementVector.magnitude > 0 && SelectedNode == null && m_previousNode != null && selectTimer > selectMinTime)
            {
                NetNode selectedNode = null;
                float normalizedDirectionX = Vector3.Dot(Vector3.forward, movementVector);
                float normalizedDirectionZ = Vector3.Dot(Vector3.right, movementVector);
                int currentAxis;
                if (Mathf.Abs(normalizedDirectionX) > Mathf.Abs(normalizedDirectionZ))
                {
                    if (normalizedDirectionX > 0)
                    {
                        currentAxis = 0;
                        // A neighbor qualifies only when it is the node just left, meaning the
                        // input points back down the link.
                        if (TargetNode.GetLinkedNeighbor(currentAxis) == m_previousNode)
                            selectedNode = TargetNode.GetLinkedNeighbor(currentAxis);
                    }
                    else
                    {
                        currentAxis = 2;
                        if (TargetNode.GetLinkedNeighbor(currentAxis) == m_previousNode)
                            selectedNode = TargetNode.GetLinkedNeighbor(currentAxis);
                    }
                }
                else
                {
                    if (normalizedDirectionZ > 0)
                    {
                        currentAxis = 1;
                        if (TargetNode.GetLinkedNeighbor(currentAxis) == m_previousNode)
                            selectedNode = TargetNode.GetLinkedNeighbor(currentAxis);

                    }
                    else
                    {
                        currentAxis = 3;
                        if (TargetNode.GetLinkedNeighbor(currentAxis) == m_previousNode)
                            selectedNode = TargetNode.GetLinkedNeighbor(currentAxis);

                    }
                }
                if (selectedNode != null)
                {
                    // The new axis must also be the opposite of the axis that started the move;
                    // this is the same test IsOppositeAxis performs.
                    if ((m_previousAxis == 1 && currentAxis == 3) ||
                        (m_previousAxis == 3 && currentAxis == 1) ||
                        (m_previousAxis == 0 && currentAxis == 2) ||
                        (m_previousAxis == 2 && currentAxis == 0))
                    {
                        // Player not on a link
                        selectTimer = 0f;
                        StopFastMoveTimer();
                        if (m_HudNodeSelection != null)
                            m_HudNodeSelection.NotifyMovement(null, m_previousNode);

                        // MoveToNode(false) runs the current link backward from the hacker's
                        // position. The field swap then turns the move around: moving from A to B
                        // (previous A, target B) becomes previous B, target A, current null.
                        MoveToNode(false);
                        Debug.Log("--- REVERSE MOVE INPUT");
                        m_currentNode = m_targetNode;
                        m_targetNode = m_previousNode;
                        m_previousNode = CurrentNode;
                        m_currentNode = null;
                    }
                }
            }

            // The cooldown advances on every frame that reaches this point; timeOnANode resets
            // whenever nothing is selected.
            selectTimer += Time.deltaTime;
            if (SelectedNode == null)
            {
                timeOnANode = 0;
            }
            else
            {
                timeOnANode += Time.deltaTime;
            }

            // On netnode selected panel
            if (SelectedNode != null && SelectedNode.hudIcon && SelectedNode.hudIcon.NetActions)
            {
                // Actions movements
                TriggerAction simpleAction = SelectedNode.hudIcon.NetActions.SimpleAction;
                // Use drives the simple action. Pressing fires it and sets the held flag;
                // releasing calls StopHackNetNode, which clears both flags. Up is tested before
                // down, so in a frame that reports both, only the stop runs.
                if (simpleAction != null && !triggeringSpecialAction)
                {
                    UnityEngine.Events.UnityAction refAction = simpleAction.action;
                    if (refAction != null)
                    {
                        inputStr = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.use : string.Empty;
                        if (inputStr != null && inputStr != string.Empty)
                        {
                            // The held flag keeps the button live after canAction turns false, so
                            // the release still reaches the stop call.
                            if (simpleAction.canAction() || triggeringSimpleAction)
                            {
                                if (InputInterface.instance.GetButtonUp(inputStr))
                                {
                                    StopHackNetNode(SelectedNode);
                                    triggeringSimpleAction = false;
                                }
                                else if (InputInterface.instance.GetButtonDown(inputStr))
                                {
                                    refAction();
                                    triggeringSimpleAction = true;
                                }
                            }
                        }
                    }
                }

                // Force-use mirrors the use button for the special action and stops through
                // StopGrabNetNode; each action is skipped while the other one is held.
                TriggerAction specialAction = SelectedNode.hudIcon.NetActions.SpecialAction;
                if (specialAction != null && !triggeringSimpleAction)
                {
                    UnityEngine.Events.UnityAction refAction = specialAction.action;
                    if (refAction != null)
                    {
                        inputStr = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.forceUse : string.Empty;
                        if (inputStr != null && inputStr != string.Empty)
                        {
                            if (specialAction.canAction() || triggeringSpecialAction)
                            {
                                if (InputInterface.instance.GetButtonUp(inputStr))
                                {
                                    StopGrabNetNode(SelectedNode);
                                    triggeringSpecialAction = false;

                                    Debug.Log("STOP ACT 2");
                                }
                                else if (InputInterface.instance.GetButtonDown(inputStr))
                                {
                                    refAction();
                                    triggeringSpecialAction = true;

                                    Debug.Log("STOP ACT 1");
                                }
                            }
                        }
                    }
                }

                // Cancel hacking or cancel hacksharding action
                inputStr = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.cancel : string.Empty;

                // Cancel first aborts a pending fast move, whether the selection timer is running
                // or StartFastMove is waiting, and notifies the node handler. Only when no fast
                // move is pending does it fire the node's stop action.
                if (m_initFastMoveCR != null || currentSelectionFastMove >= 0)
                {
                    if (InputInterface.instance.GetButtonDown(inputStr))
                    {
                        StopFastMoveTimer();

                        if (m_HudNodeSelection != null)
                            m_HudNodeSelection.NotifyMovement(null, SelectedNode);
                    }
                }
                else
                {
                    TriggerAction stopAction = SelectedNode.hudIcon.NetActions.StopAction;
                    if (stopAction != null)
                    {
                        UnityEngine.Events.UnityAction refAction = stopAction.action;
                        if (refAction != null)
                        {
                            if (inputStr != null && inputStr != string.Empty)
                            {
                                if (InputInterface.instance.GetButtonDown(inputStr))
                                {
                                    refAction();
                                }
                            }
                        }
                    }
                }
            }

            // Update "fast" movement
            // ---------------------------------
            HandleFastMovement();

            // Show/Hide action panel
            if (SelectedNode)
            {
                // The panel is redrawn every frame a node stays selected, so labels and button
                // states follow changes in canAction.
                UpdateActionPanel(SelectedNode);
            }
        }

        /// <summary>
        /// Called when the local player starts: spawns the node selector and the node holders.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            if (isLocalPlayer && hasAuthority)
            {
                // Only the owning client with authority asks the server to spawn its selector and
                // its pool of node holders.
                CallCmdSpawnNodeSelector();
                CallCmdSpawnNodeHolders();
            }
        }
        #endregion

        #region Movement

        /// <summary>
        /// Start the moving of the hacker, containing the inital charge phase of the movement
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
		protected bool StartMoving(NetNode from, NetNode to)
		{
            // Returns false without any side effect when movement data or either node is missing.
            if (m_movementData == null || !from || !to)
                return false;

            // While charging, a request whose first segment points the same way as the current
            // charge is refused, so holding the input does not restart it.
            if (m_movementData.chargingMove && m_movementData.direction == from.GetLinkFromNeighbor(to).GetFirstSegmentDirFrom(from))
                return false;
			
			if (movementType == MovementType.Assisted)
			{
			    // Assisted mode cancels any charge in progress first; the reverse move that cancel
			    // may start is stopped a few lines below, once the new link is set.
			    CancelInitiatedMovement();
			    m_movementData.chargingMove = true;
			}
			
            m_movementData.currentLink = from.GetLinkFromNeighbor(to);
            m_movementData.fromNode = from;
            m_movementData.toNode = to;

            // The ratio starts at fromNode's end of the link: 0 when fromNode is the link's first
            // node, otherwise 1.
            m_movementData.currentRatio = (m_movementData.currentLink.NodeIsFirst(m_movementData.fromNode) ? 0 : 1);
            // Any move still running is stopped here; the caller starts the new one through
            // MoveToNode.
            if (m_movementData.moveCoroutine != null)
                StopCoroutine(m_movementData.moveCoroutine);
            m_movementData.moveCoroutine = null;

            // Getting direction
            m_movementData.direction = m_movementData.currentLink.GetFirstSegmentDirFrom(m_movementData.fromNode);
			// Only assisted mode runs the charge coroutine; NotAssisted leaves chargingMove
			// unchanged.
			if (movementType == MovementType.Assisted)
			
                m_movementData.chargeCoroutine = StartCoroutine(StartMoveCoroutine());
			
            return true;
        }

        /// <summary>
        /// Coroutine called during the initial phase of the hacker movement (UI while the player hasn't left the node)
        /// </summary>
        /// <returns></returns>
        private IEnumerator StartMoveCoroutine()
        {
            // Without a feedback object there is no charge, so chargingMove is cleared at once.
            if (!moveFeedback)
            {
                m_movementData.chargingMove = false;
                yield break;
            }
            if (movementStopOnNode)
                yield return null;

            m_movementData.chargingMove = true;
            moveFeedback.gameObject.SetActive(true);

            float angle = 0f;
            // The nearest cardinal direction, found by a dot product above 0.5, picks the yaw:
            // back gives 90, left 180, forward 270, and anything else 0.
            if (Vector3.Dot(m_movementData.direction, Vector3.back) > 0.5f)
                angle = 90.0f;
            else if (Vector3.Dot(m_movementData.direction, Vector3.left) > 0.5f)
                angle = 180.0f;
            else if (Vector3.Dot(m_movementData.direction, Vector3.forward) > 0.5f)
                angle = 270.0f;

            moveFeedback.transform.localEulerAngles = new Vector3(moveFeedback.transform.localEulerAngles.x, angle, moveFeedback.transform.localEulerAngles.x);

            // Charge progress counts distance at walkSpeed, separately from the actual move; with
            // a walkSpeed of 4 and moveFeedbackDistance 1, the bar fills in about 0.25 s. Each
            // frame the feedback is placed on the end of the link nearest the hacker.
            float traveledDistance = 0f;
            while (traveledDistance < moveFeedbackDistance)
            {
                traveledDistance += m_pcCtrl.walkSpeed * Time.deltaTime;
                moveFeedback.SetProgress(traveledDistance / moveFeedbackDistance);
                moveFeedback.transform.position = NearestNodePosition();
                yield return null;
            }

            // A charge that runs to completion ends itself through OnEndCharging.
            OnEndCharging();
        }

        /// <summary>
        /// Ends the charging.
        /// </summary>
        protected void OnEndCharging()
        {
            // Called both at the normal end of the charge and from CancelInitiatedMovement. It
            // clears the charge flag, hides the feedback, resets its progress and stops the charge
            // coroutine.
            if (!moveFeedback || m_movementData == null)
                return;

            m_movementData.chargingMove = false;
            moveFeedback.gameObject.SetActive(false);
            moveFeedback.SetProgress(0f);

            if (m_movementData.chargeCoroutine != null)
                StopCoroutine(m_movementData.chargeCoroutine);
            m_movementData.chargeCoroutine = null;
        }

        /// <summary>
        /// Cancel the charging
        /// </summary>
        protected void CancelInitiatedMovement()
        {
            if (m_movementData == null)
                return;

            // Acts only while charging: it stops the forward move, ends the charge and starts
            // MoveToNode(false), which runs the same link back toward fromNode from the current
            // ratio.
            if (m_movementData.chargingMove)
            {
                if (m_movementData.moveCoroutine != null)
                    StopCoroutine(m_movementData.moveCoroutine);
                OnEndCharging();
                SelectCurrentNode();
                MoveToNode(false);
            }
        }

        /// <summary>
        /// Move the hacker to its destination node, based on the charging time
        /// </summary>
        /// <param name="positiveMove"></param>
        protected void MoveToNode(bool positiveMove)
        {
            // Does nothing without movement data or a current link.
            if (m_movementData == null || !m_movementData.currentLink)
                return;

            // The running move is stopped first so two move coroutines do not compete for the
            // position.
            if (m_movementData.moveCoroutine != null)
                StopCoroutine(m_movementData.moveCoroutine);
            // positiveDirection is true when fromNode is the link's first node, so the ratio grows
            // toward toNode. positiveMove true keeps that sense and false flips it, so
            // MoveToNode(false) heads back toward fromNode. Example: with fromNode second on the
            // link, the ratio starts at 1; MoveToNode(true) passes false and the ratio falls
            // toward 0.
            bool positiveDirection = m_movementData.currentLink.NodeIsFirst(m_movementData.fromNode);
            m_movementData.moveCoroutine = StartCoroutine(MoveCoroutine(positiveMove ? positiveDirection : !positiveDirection));
        }

        /// <summary>
        /// Coroutine called to move the hacker between two netnodes if he hacks them
        /// </summary>
        /// <param name="positiveMove"></param>
        /// <returns></returns>
        private IEnumerator MoveCoroutine(bool positiveMove)
        {
            if (movementStopOnNode)
                yield return null;

            // Each frame the ratio changes by deltaTime × walkSpeed / link length, so speed is
            // constant in world units: walkSpeed 4 on an 8-unit link adds 0.5 per second and takes
            // 2 s. The loop ends once the ratio leaves [0, 1].
            while (m_movementData.currentRatio <= 1 && m_movementData.currentRatio >= 0)
            {
                if (positiveMove)
                    m_movementData.currentRatio += Time.deltaTime * (m_pcCtrl.walkSpeed / m_movementData.currentLink.visualSegments.Magnitude);
                else
                    m_movementData.currentRatio -= Time.deltaTime * (m_pcCtrl.walkSpeed / m_movementData.currentLink.visualSegments.Magnitude);
                // The hacker FX switch on during the move, except while an assisted charge is
                // still running.
                if (!m_movementData.chargingMove || movementType != MovementType.Assisted)
                {
                    if (m_hackerFX)
                        m_hackerFX.enabled = true;
                }

                transform.position = new Vector2XZ(m_movementData.currentLink.visualSegments.GetPointAlongNoSqr(m_movementData.currentRatio));
                yield return null;
            }

            // Final placement at the ratio that ended the loop, just past 0 or 1.
            transform.position = new Vector2XZ(m_movementData.currentLink.visualSegments.GetPointAlongNoSqr(m_movementData.currentRatio));

            if (movementStopOnNode)
                yield return null;

            // OnDestinationReached resets the ratio to -1 and turns the FX off.
            OnDestinationReached();
        }

        /// <summary>
        /// Called on destination reached.
        /// </summary>
        private void OnDestinationReached()
        {
            // -1 is the idle value that NearestNodePosition reads as the first end of the link.
            m_movementData.currentRatio = -1;
            if (m_hackerFX)
                m_hackerFX.enabled = false;
        }

        /// <summary>
        /// Move the hacker to no nearest netnode
        /// </summary>
        private void MoveToNearestNode()
        {
            // Snaps the hacker onto the nearest end of the current link.
            transform.position = NearestNodePosition();
        }

        /// <summary>
        /// Gets the nearest netnode position
        /// </summary>
        /// <returns>The nearest node position</returns>
        private Vector2XZ NearestNodePosition()
        {
            // Picks whichever end of the current link is closer by ratio: the second end above
            // 0.5, otherwise the first, including the idle value -1. Returns the zero vector when
            // no link is set.
            if (m_movementData == null || !m_movementData.currentLink || m_movementData.currentLink.visualSegments == null)
                return Vector2XZ.zero;

            return new Vector2XZ(m_movementData.currentLink.visualSegments.GetPointAlongNoSqr(m_movementData.currentRatio > 0.5f ? 1 : 0));
        }
        #endregion
		
        #region Fast Movement
        /// <summary>
        /// Handles the fast movement.
        /// </summary>
        protected void HandleFastMovement()
        {
            // Needs the HUD node handler; until HandleGameStart finds it, fast move is off.
            if (!m_HudNodeSelection)
                return;

            // Left and right are read only on button-down, so each press moves the highlight by
            // one step.
            string inputStr = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.rightButton : string.Empty;
            bool isRightButton = false;
            if (inputStr != null && inputStr != string.Empty)
                isRightButton = InputInterface.instance.GetButtonDown(inputStr);
            inputStr = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.leftButton : string.Empty;
            bool isLeftButton = false;
            if (inputStr != null && inputStr != string.Empty)
                isLeftButton = InputInterface.instance.GetButtonDown(inputStr);

            // -1 means no choice is pending; any other value grows each frame.
            if (currentSelectionFastMove != -1)
                currentSelectionFastMove += Time.deltaTime;

            NetNode node = null;
            if (isRightButton)
            {
                // Right steps the HUD list forward: the old highlight's icon is hidden, the new
                // one is shown and clamped, and the choice timer restarts at 0. A null result
                // returns at once, skipping the left button and the timeout check for this frame.
                HideNodeIcon(m_HudNodeSelection.GetSelectedNode());
                node = m_HudNodeSelection.SelectNextNodePanel();
                if (!node)
                {
                    Debug.LogFormat("Nextnode is null");
                    return;
                }
                ShowNodeIcon(node);

                StartFastMoveTimer();
            }
            // Left does the same backward; if both buttons are pressed in one frame, both steps
            // run.
            if (isLeftButton)
            {
                node = null;
                HideNodeIcon(m_HudNodeSelection.GetSelectedNode());
                node = m_HudNodeSelection.SelectPreviousNodePanel();
                if (!node)
                {
                    Debug.LogFormat("Nextnode is null");
                    return;
                }
                ShowNodeIcon(node);

                StartFastMoveTimer();
            }

            // After fastMoveSelectionTimer seconds with no new press, the choice is committed.
            // With 0.5, a press at t=0 commits at about 0.5 s; another press at 0.3 s moves that
            // to 0.8 s. The move starts only when the chosen node is not the one already selected.
            if (currentSelectionFastMove > fastMoveSelectionTimer)
            {
                StopFastMoveTimer();
                if (m_HudNodeSelection.GetSelectedNode() != SelectedNode)
                {
                    m_initFastMoveCR = StartCoroutine(StartFastMove(m_HudNodeSelection.GetSelectedNode()));
                }
            }
        }

        protected void ShowNodeIcon(NetNode node)
        {
            if (!node)
                return;
            // Shows the node's ObjectHudIcon, kept within the screen, when the node has one; null
            // nodes are ignored.
            ObjectHudIcon hudIcon = node.GetComponent<ObjectHudIcon>();
            if (hudIcon)
            {
                hudIcon.ShowAndClamp();
            }
        }

        protected void HideNodeIcon(NetNode node)
        {
            if (!node)
                return;
            // Hides the node's ObjectHudIcon when it has one; null nodes are ignored.
            if (node.GetComponent<ObjectHudIcon>())
            {
                node.GetComponent<ObjectHudIcon>().Hide();
            }
        }

        protected void StartFastMoveTimer()
        {
            // Restarting at 0 means every left/right press postpones the commit by a full
            // fastMoveSelectionTimer.
            currentSelectionFastMove = 0f;
        }

        protected void StopFastMoveTimer()
        {
            // Clears the pending choice, hides the highlighted node's icon, stops StartFastMove if
            // it is still waiting, and hides both fast-move effects. Called on cancel, on any
            // accepted move, on capture and before a committed fast move starts.
            currentSelectionFastMove = -1f;
            if (m_HudNodeSelection)
            {
                HideNodeIcon(m_HudNodeSelection.GetSelectedNode());
            }
            if (m_initFastMoveCR != null)
            {
                StopCoroutine(m_initFastMoveCR);
                m_initFastMoveCR = null;
            }
            if (fastMoveStartFX)
            {
                fastMoveStartFX.SetActive(false);
            }
            if (fastMoveEndFX)
            {
                fastMoveEndFX.SetActive(false);
            }
        }

        protected IEnumerator StartFastMove(NetNode nextNode)
        {
            // Shows the start effect and turns the hacker FX off, waits timeBeforeFastMove (1 s by
            // default), then launches the teleport and clears m_initFastMoveCR so that cancel no
            // longer reaches it.
            float timer = 0f;
			
            if (fastMoveStartFX)
            {
                fastMoveStartFX.SetActive(true);
            }
            if (m_hackerFX)
            {
                m_hackerFX.enabled = false;
            }
            while (timer < timeBeforeFastMove)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            StartCoroutine(FastMoveToSelectedNode(nextNode));
            m_initFastMoveCR = null;
        }

        protected IEnumerator FastMoveToSelectedNode(NetNode nextNode)
        {
            if (!nextNode)
                yield break;
            // The teleport happens only to a node whose Connectable is enabled.
            Connectable connectable = nextNode.GetComponent<Connectable>();

            if (connectable && connectable.enabled)
            {
                // Grab and hack on the node being left stop first. Target and previous both point
                // at the destination, the transform jumps there, and DoActionMove is sent to the
                // hacker's components with the destination's grid position.
                StopGrabNetNode(SelectedNode);
                StopHackNetNode(SelectedNode);
                m_targetNode = nextNode;
                m_previousNode = nextNode;
                transform.position = new Vector2XZ(nextNode.transform.position);
                transform.SendMessage("DoActionMove", new MoveActionParams(new Vector2XZ(nextNode.GetNetGridPosition()), 1000f, 0f));
                if (fastMoveStartFX)
                {
                    fastMoveStartFX.SetActive(false);
                }
                // The end effect runs in its own coroutine for timeAfterFastMove, while this
                // coroutine waits the same time before turning the hacker FX back on.
                StartCoroutine(FastMoveEndAnim());
                if (timeAfterFastMove > 0f)
                {
                    yield return new WaitForSeconds(timeAfterFastMove);
                }

                if (m_hackerFX)
                {
                    m_hackerFX.enabled = true;
                }
            }
        }

        private IEnumerator FastMoveEndAnim()
        {
            // Shows fastMoveEndFX for timeAfterFastMove seconds, or switches it straight back off
            // when that time is zero or less.
            if (fastMoveEndFX)
            {
                fastMoveEndFX.SetActive(true);
            }
            if (timeAfterFastMove > 0f)
            {
                yield return new WaitForSeconds(timeAfterFastMove);
            }
            if (fastMoveEndFX)
            {
                fastMoveEndFX.SetActive(false);
            }
        }

        #endregion
		
        #region Hud Action

        /// <summary>
        /// Update action panel
        /// </summary>
        /// <param name="node">The node.</param>
        protected void UpdateActionPanel(NetNode node, bool minigameEnd = false)
        {
            // Runs for the local player only and needs a panel and a node. A caught hacker always
            // gets a closed panel.
            if (!isLocalPlayer)
                return;
            if (m_HUDActionPanel == null || node == null)
                return;
            if (caught)
            {
                m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close);
                return;
            }

            // Each Has* call also writes its button label into the panel, so the labels follow the
            // node passed in here.
            if (minigameEnd == false)
            {
                // With no available action, a Firewall node shows a text-only panel with a fixed
                // text key, and any other device closes the panel.
                if (!HasSimpleAction(node) && !HasSpecialAction(node) && !HasCancelAction(node))
                {
                    if (node.deviceType == NetDeviceType.Firewall)
                    {
                        m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.TextOnly);
                        m_HUDActionPanel.SetPanelText(HudActionPanel.LabelledPanel.TextBloc, "IG_ACT_AWAITING_FOR_SA");
                    }
                    else
                        m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close);
                }
                else if (forceOpenActionPanel == false)
                {
                    // Normal case: one flag per button. Within the forced window after a hack
                    // stop, the A button shows even when no simple action is available.
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.ButtonState, HasSimpleAction(node), HasSpecialAction(node), HasCancelAction(node));
                }
                else
                {
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.ButtonState, true, HasSpecialAction(node), HasCancelAction(node));
                }
            }
            else
            {
                // Actions.
                if (forceOpenActionPanel == false)
                {
                    // After a minigame the panel uses the MinigameEnd state, unless the forced
                    // window is open.
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.MinigameEnd, HasSimpleAction(node), HasSpecialAction(node), HasCancelAction(node));
                }
                else
                {
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.ButtonState, true, HasSpecialAction(node), HasCancelAction(node));
                }
            }
            // Device name
            m_HUDActionPanel.SetPanelText(HudActionPanel.LabelledPanel.DeviceName, node.name);

            // Panel position
            if (node && node.netPinVisual)
            {
				// The panel is placed at the node's pin visual when the node has one; otherwise it
				// keeps its position.
				m_HUDActionPanel.SetPosition(node.netPinVisual.position, true, false);
            }
        }

		/// <summary>
		/// Determines whether the specified node has any simple action
		/// </summary>
		/// <returns><c>true</c> if the specified node has simple action; otherwise, <c>false</c>.</returns>
		/// <param name="node">Node.</param>
		protected bool HasSimpleAction(NetNode node)
		{
			// True when the node's icon has a simple action with a delegate that can run now or is
			// already held. PC devices label the ADownload slot and turn alternativeABloc on;
			// other devices label AButton and turn it off.
			if (!node || !node.hudIcon)
				return false;
			GUINetNodeActions netActions = node.hudIcon.NetActions;
			if (netActions && netActions.SimpleAction != null && netActions.SimpleAction.action != null)
			{
				if (netActions.SimpleAction.canAction() || triggeringSimpleAction)
				{
					if (m_HUDActionPanel)
					{
						if (node.deviceType == NetDeviceType.PC)
						{
							m_HUDActionPanel.alternativeABloc = true;
							m_HUDActionPanel.SetPanelText(HudActionPanel.LabelledPanel.ADownload, netActions.SimpleAction.name);
						}
						else
						{
							m_HUDActionPanel.alternativeABloc = false;
							m_HUDActionPanel.SetPanelText(HudActionPanel.LabelledPanel.AButton, netActions.SimpleAction.name);
						}

					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified node has any special action
		/// </summary>
		/// <returns><c>true</c> if the specified node has special action; otherwise, <c>false</c>.</returns>
		/// <param name="node">Node.</param>
		protected bool HasSpecialAction(NetNode node)
		{
			// Same test for the special action; the label goes on the X button.
			if (!node || !node.hudIcon)
				return false;
			GUINetNodeActions netActions = node.hudIcon.NetActions;
			if (netActions && netActions.SpecialAction != null && netActions.SpecialAction.action != null)
			{
				if (netActions.SpecialAction.canAction() || triggeringSpecialAction)
				{
					if (m_HUDActionPanel)
						m_HUDActionPanel.SetPanelText(HudActionPanel.LabelledPanel.XButton, netActions.SpecialAction.name);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified node has a cancel action
		/// </summary>
		/// <returns><c>true</c> if the specified node has cancel action; otherwise, <c>false</c>.</returns>
		/// <param name="node">Node.</param>
		protected bool HasCancelAction(NetNode node)
		{
			// The stop action counts only when canAction is true; unlike the other two, it has no
			// held-flag override.
			if (!node || !node.hudIcon)
				return false;
			GUINetNodeActions netActions = node.hudIcon.NetActions;
			if (netActions && netActions.StopAction != null && netActions.StopAction.action != null && netActions.StopAction.canAction())
			{
				if (m_HUDActionPanel)
					m_HUDActionPanel.SetPanelText(HudActionPanel.LabelledPanel.BButton, netActions.StopAction.name);
				return true;
			}
			return false;
		}
        public void NotifyNetNodeDanger(NetNode node)
        {
            // Forwards the node to the HUD handler and plays the glitch on a HackGlitch child when
            // one exists.
            if (m_HudNodeSelection != null)
            {
                m_HudNodeSelection.NotifyNetNodeDanger(node);
            }

            HackGlitch hackGlitch = GetComponentInChildren<HackGlitch>();
            if (hackGlitch)
            {
                hackGlitch.Glitch();
            }
        }
        #endregion

        #region Select/Unselect node
        /// <summary>
        /// Called on select node message.
        /// </summary>
        /// <param name="netMsg">The net message.</param>
        static public void OnSelectNetNodeMessage(NetworkMessage netMsg)
        {
            // Server handler for the raw select message that SelectNetNode sends from a client
            // without authority. The node is resolved from NetworkServer.objects and the select
            // RPC goes to all clients; when the hacker's object is not also a client, the
            // selection is set directly, because a ClientRpc does not run there.
            SelectNetNodeMessage msg = netMsg.ReadMessage<SelectNetNodeMessage>();
            Debug.Log("<color=red> on select netnode netId:" + msg.netId.Value + "</color>");
            NetNode selectNode = NetworkServer.objects[msg.netId].GetComponent<NetNode>();

            PCHackerAction hackerController = PlayerData.hacker.actions as PCHackerAction;
            if (selectNode == null || hackerController == null)
                return;

            hackerController.CallRpcSelectNetNode(selectNode.netId);
            if (!hackerController.isClient)
                hackerController.SelectedNode = selectNode;
        }

        /// <summary>
        /// Called on unselect node message.
        /// </summary>
        /// <param name="netMsg">The net message.</param>
        static public void OnUnselectNetNodeMessage(NetworkMessage netMsg)
        {
            // Reads the message to consume it; it carries nothing used here. Unselection then
            // follows the same path as the select handler.
            netMsg.ReadMessage<UnselectNetNodeMessage>();

            PCHackerAction hackerController = PlayerData.hacker.actions as PCHackerAction;
            if (hackerController == null)
                return;

            hackerController.CallRpcUnselectNetNode();
            if (!hackerController.isClient)
                hackerController.SelectedNode = null;
        }

        /// <summary>
        /// Unselectes the net node.
        /// </summary>
        [Command]
        protected void CmdUnselectNetNode()
        {
            // Runs on the server: clears the server copy's selection, then tells every client to
            // clear theirs.
            SelectedNode = null;
            CallRpcUnselectNetNode();
        }

        /// <summary>
        /// Unselects the net node.
        /// </summary>
        [ClientRpc]
        protected void RpcUnselectNetNode()
        {
            // The setter's null branch runs on each client: the selector is hidden and the panel
            // close is scheduled.
            SelectedNode = null;
        }

        /// <summary>
        /// Selects the net node.
        /// </summary>
        /// <param name="netId">The net identifier.</param>
        [Command]
        protected void CmdSelectNetNode(NetworkInstanceId netId)
        {
            // An invalid id, or an object not found locally, ends the command without selecting or
            // broadcasting anything.
            if (netId == NetworkInstanceId.Invalid)
                return;
            GameObject nodeGo = null;
            if (isServer)
            {
                nodeGo = NetworkServer.FindLocalObject(netId);
            }
            else
            {
                nodeGo = ClientScene.FindLocalObject(netId);
            }

            if (nodeGo == null)
            {
                return;
            }

            // The server copy selects first, then every client follows through RpcSelectNetNode,
            // including the host's own client copy.
            SelectedNode = nodeGo.GetComponent<NetNode>();
            CallRpcSelectNetNode(netId);
        }

        /// <summary>
        /// Selects the net node.
        /// </summary>
        /// <param name="netId">The net identifier.</param>
        [ClientRpc]
        protected void RpcSelectNetNode(NetworkInstanceId netId)
        {
            // Each client resolves the id in its own scene; if the object is not spawned there,
            // the selection stays unchanged.
            GameObject nodeGo = ClientScene.FindLocalObject(netId);
            if (nodeGo == null)
            {
                return;
            }

            SelectedNode = nodeGo.GetComponent<NetNode>();
        }

        /// <summary>
        /// Selects the net node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void SelectNetNode(NetNode node)
        {
            // Null unselects; any other node selects. The owning local player goes through its
            // Command; with no active network, or in debug, the RPC call is made directly; any
            // other client sends a raw message to the server, which OnSelectNetNodeMessage or
            // OnUnselectNetNodeMessage handles.
            if (node == null)
            {
                if (isLocalPlayer && hasAuthority)
                {
                    CallCmdUnselectNetNode();
                }
                else if (!NetManager.instance.isNetworkActive || isDebug)
                {
                    CallRpcUnselectNetNode();
                }
                else if (isClient)
                {
                    NetworkManager.singleton.client.Send(65, new UnselectNetNodeMessage());
                }
            }
            else
            {
                if (isLocalPlayer && hasAuthority)
                {
                    CallCmdSelectNetNode(node.netId);
                }
                else if (!NetManager.instance.isNetworkActive || isDebug)
                {
                    CallRpcSelectNetNode(node.netId);
                }
                else if (isClient)
                {
                    NetworkManager.singleton.client.Send(64, new SelectNetNodeMessage(node.gameObject));
                }
            }
        }
        #endregion

        #region startHack/stopHack
        /// <summary>
        /// Starts hacking the net node.
        /// </summary>
        /// <param name="node">The node.</param>
		/// <param name="delay">Action delay.</param>
        public void StartHackNetNode(NetNode node, float delay)
        {
            // Requires authority. The A-button state is set, then a progress bar is scheduled on
            // ADownload for PC devices or on AButton for other devices, filling over delay.
            if (!hasAuthority || node == null)
                return;

            // Start progress bar
            if (node.deviceType == NetDeviceType.PC)
            {
                if (m_HUDActionPanel)
                {
                    m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.ButtonState, true, HasSpecialAction(node), HasCancelAction(node));
                    m_waitBeforeProgressRoutine = StartCoroutine(WaitBeforeProgressBar(HudActionPanel.LabelledPanel.ADownload, delay));
                }
            }
            else
            {
                m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.ButtonState, true, HasSpecialAction(node), HasCancelAction(node));
                m_waitBeforeProgressRoutine = StartCoroutine(WaitBeforeProgressBar(HudActionPanel.LabelledPanel.AButton, delay));
            }

            // Stealth Medal: notify action
            if (!PlayerData.IsLocalMultiplayer())
            {
                // In local multiplayer the medal HUD is told directly. Online, the command relays
                // through RpcNotifyMedalAction, which skips the local player's copy.
                CallCmdNotifyMedalAction(true, false, delay, false);
            }
            else
            {
                LocalNotifyMedalAction(true, false, delay, false);
            }
        }

        /// <summary>
        /// Stops hacking the net node.
        /// </summary>
        /// <param name="netId">The node's net identifier.</param>
        /// <param name="triggerId">The hackable trigger identifier.</param>
        [Command]
        private void CmdStopHackNetNode(NetworkInstanceId netId, int triggerId)
        {
            // The server only relays; the hack's actual stop runs in the RPC on each client.
            CallRpcStopHackNetNode(netId, triggerId);
        }

        /// <summary>
        /// Stops hacking the net node.
        /// </summary>
        /// <param name="netId">The node's net identifier.</param>
        /// <param name="triggerId">The hackable trigger identifier.</param>
        [ClientRpc]
        private void RpcStopHackNetNode(NetworkInstanceId netId, int triggerId)
        {
            // Runs on every client. The forced-open window starts before any lookup, so the A
            // button stays forced for 1.5 s even when the node is not found.
            forceOpenActionPanel = true;
            forceOpenActionPanelTimer = 0;
            GameObject nodeGo = ClientScene.FindLocalObject(netId);
            if (nodeGo == null)
            {
                Debug.LogWarning("[PCHackerAction] RpcStopHackNetNode nodeGo [" + netId + "] not found");
                return;
            }
            NetNode node = nodeGo.GetComponent<NetNode>();
            if (node == null)
            {
                Debug.LogWarning("[PCHackerAction] RpcStopHackNetNode NetNode [" + netId + "] not found");
                return;
            }
            // Picks the Hackable whose triggerId matches; if several match, the last one in
            // component order is used.
            Hackable[] hackables = nodeGo.GetComponents<Hackable>();
            Hackable hackableFound = null;
            for (int i = 0; i < hackables.Length; ++i)
            {
                if (hackables[i] != null && hackables[i].triggerId == triggerId)
                {
                    hackableFound = hackables[i];
                }
            }
            if (hackableFound == null)
            {
                Debug.LogWarning("[PCHackerAction] RpcStopHackNetNode hackable [" + node + "] not found");
                return;
            }
            // The trigger stops for this hacker's controller. A stopped hack on a PC device also
            // spawns an imprint volume and a sound volume at the node, records a FailedHack score
            // and switches the medal action off.
            hackableFound.StopTriggerActivation(m_hackerCtrl);

            if (node.deviceType == NetDeviceType.PC)
            {
                ImprintVolumeSpawer.SpawnImprintVolume(node, false);
                NoiseVolumeSpawner.SpawnSoundvolume(node.transform, -1f);
                ScoreManager.UpdateScore(ScoreManager.ScoreType.FailedHack, node.transform.position, NetPlayer.PCRole.Hacker, 1);

                // Stealth Medal: notify action stopped
                LocalNotifyMedalAction(false, false, 0f, false);
            }
        }

        /// <summary>
        /// Stops hacking the net node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void StopHackNetNode(NetNode node)
        {
            // Requires authority. Both A progress bars and both held flags are cleared every time.
            // A stop command is then sent only for enabled Hackables that match the hacker's
            // dimension and are currently triggered by this controller; if there are none, nothing
            // is sent.
            if (!hasAuthority || node == null)
                return;

            if (m_HUDActionPanel)
            {
                if (m_waitBeforeProgressRoutine != null)
                {
                    StopCoroutine(m_waitBeforeProgressRoutine);
                }
                m_HUDActionPanel.StopProgressBar(HudActionPanel.LabelledPanel.AButton, 1);
                m_HUDActionPanel.StopProgressBar(HudActionPanel.LabelledPanel.ADownload, 1);
            }

            triggeringSimpleAction = false;
            triggeringSpecialAction = false;

            Hackable[] hackables = node.GetComponents<Hackable>();
            for (int i = 0; i < hackables.Length; ++i)
            {
                Hackable hackable = hackables[i];
                if (!hackable || hackable.enabled == false)
                    continue;

                if (hackable.HasCompatibleDimension(m_pcCtrl.actions.dimension))
                {
                    if (hackable.currentyTriggering && hackable.currentActor == m_pcCtrl)
                    {
                        // Sets the forced-open flag at once; the timer that later clears it starts
                        // in RpcStopHackNetNode.
                        forceOpenActionPanel = true;
                        CallCmdStopHackNetNode(node.netId, hackable.triggerId);
                    }
                }
            }
        }

        /// <summary>
        /// Starts grabbing the net node.
        /// </summary>
        /// <param name="node">The node.</param>
		/// <param name="delay">Action delay.</param>
        public void StartGrabNetNode(NetNode node, float delay)
        {
            // Requires authority. Starts the HUD add animation and an X-button progress bar for
            // delay seconds, zooms the camera by zoomPercentOnGrab over the same delay, and starts
            // the medal action with a progress bar.
            if (!hasAuthority || node == null)
                return;

            if (m_HudNodeSelection != null)
                m_HudNodeSelection.HUDStartAddNode(node, delay);

            // Start progress bar
            m_waitBeforeProgressRoutine = StartCoroutine(WaitBeforeProgressBar(HudActionPanel.LabelledPanel.XButton, delay));

            // Zoom camera
            if (m_hackerCtrl && m_hackerCtrl.m_cameraControl)
            {
                m_hackerCtrl.m_cameraControl.ZoomCamera(m_hackerCtrl.m_cameraControl.zoomPercentOnGrab, delay);
            }

            // Stealth Medal: notify action
            if (!PlayerData.IsLocalMultiplayer())
            {
                CallCmdNotifyMedalAction(true, true, delay, false);
            }
            else
            {
                LocalNotifyMedalAction(true, true, delay, false);
            }
        }

        /// <summary>
        /// Waits for progress bar to show up
        /// </summary>
        /// <param name="button">The button that had the action</param>
        /// <param name="delay">The time it takes for the action to end</param>
        /// <returns></returns>
        public IEnumerator WaitBeforeProgressBar(HudActionPanel.LabelledPanel button, float delay)
        {
            // A delay of zero or less shows no bar. Otherwise the bar appears after 0.1 s and
            // fills over the remaining time, so it ends at delay: with 3 s it fills over 2.9 s.
            if (delay <= 0)
                yield break;
            yield return new WaitForSeconds(0.1f);         
            if (m_HUDActionPanel)
            {
                m_HUDActionPanel.FillProgressBar(button, delay - 0.1f);
            }

            // Clearing the handle marks that no pending bar remains to stop.
            m_waitBeforeProgressRoutine = null;
        }
		
		/// <summary>
        /// Closes the action panel after a short delay when no node is selected.
        /// </summary>
        /// <returns> When the action fail or end, it opens Hud Action Panel Close State(corrects bug when panel hasn't been updated yet) </returns>
		public IEnumerator WaitBeforeClosePanel()
        {
            // Waits long enough for a following selection to arrive; the panel closes only if the
            // selection is still empty.
            yield return new WaitForSeconds(0.2f);
            if (m_HUDActionPanel && SelectedNode == null)
            {
                m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close);
            }

        }

        /// <summary>
        /// Stealth Medal: notify action
        /// </summary>
        /// <param name="doEnable">Enable action?</param>
        /// <param name="progressNeeded">Progress bar needed?</param>
        /// <param name="delay">Length of the action in seconds</param>
        [Command]
        private void CmdNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
        {
            // The server only relays the notification to the clients.
            CallRpcNotifyMedalAction(doEnable, progressNeeded, delay, isStealth);
        }

        /// <summary>
        /// Stealth Medal: Rpc notify action
        /// </summary>
        /// <param name="doEnable">Enable action?</param>
        /// <param name="progressNeeded">Progress bar needed?</param>
        /// <param name="delay">Length of the action in seconds</param>
        [ClientRpc]
        private void RpcNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
        {
            // Stealth Medal: Progress Bar notification for each client (except the initiator which already has done it locally)
            if (isLocalPlayer)
                return;

            // Nothing happens on a copy whose medal progress HUD is not assigned.
            if (!hudMedalProgress)
                return;

            hudMedalProgress.NotifyAction(doEnable, progressNeeded, delay, isStealth);
        }

        /// <summary>
        /// Stealth Medal: Progress Bar notification
        /// (only for the action initiator)
        /// </summary>
        /// <param name="doEnable">Enable action?</param>
        /// <param name="progressNeeded">Progress bar needed?</param>
        /// <param name="delay">Length of the action in seconds</param>
        private void LocalNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
        {
            // Notifies this copy's medal HUD directly, with no network round trip; skipped when no
            // HUD is assigned.
            if (!hudMedalProgress)
                return;

            hudMedalProgress.NotifyAction(doEnable, progressNeeded, delay, isStealth);
        }

        /// <summary>
        /// Stops grabbing the net node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void StopGrabNetNode(NetNode node)
        {
            // Requires authority and always clears both held flags. The grab is stopped, the HUD
            // add undone, the X bar stopped and the camera zoomed back only when the node's
            // enabled Grabbable is currently triggering.
            if (!hasAuthority || node == null)
                return;

            triggeringSimpleAction = false;
            triggeringSpecialAction = false;

            Grabbable grabbable = node.GetComponent<Grabbable>();
            if (grabbable && grabbable.enabled)
            {
                if (grabbable.currentyTriggering)
                {
                    grabbable.StopTriggerActivation(m_hackerCtrl);

                    if (m_HudNodeSelection != null)
                        m_HudNodeSelection.HUDStopAddNode(node);

                    // Stop progress bar
                    if (m_waitBeforeProgressRoutine != null)
                    {
                        StopCoroutine(m_waitBeforeProgressRoutine);
                    }
                    if (m_HUDActionPanel)
                    {
                        m_HUDActionPanel.StopProgressBar(HudActionPanel.LabelledPanel.XButton, -1);
                    }

                    // Unzoom camera
                    if (m_hackerCtrl && m_hackerCtrl.m_cameraControl)
                    {
                        m_hackerCtrl.m_cameraControl.SetNormalPosition(m_hackerCtrl.m_cameraControl.zoomBackDuration);
                    }
                }
            }
            // Stealth Medal: notify action stopped
            if (!PlayerData.IsLocalMultiplayer())
            {
                // The medal action is switched off whether or not a grab was running.
                CallCmdNotifyMedalAction(false, false, 0, false);
            }
            else
            {
                LocalNotifyMedalAction(false, false, 0, false);
            }
        }
        public void GrabNetNode(NetNode node)
        {
            if (!hasAuthority || node == null)
                return;

            // Completes a grab: takes a holder from the pool, records it for the node, moves it
            // onto the node and shows it. With the pool empty, nothing else happens either: no
            // HUD, panel, camera or medal change.
            PCNodeHolder nodeHolder = GetFreeNodeHolder();
            if (nodeHolder)
            {
                AddTakenNodeHolder(node, nodeHolder);
                nodeHolder.MoveTo(node);
                nodeHolder.Activate();

                if (m_HudNodeSelection != null)
                    m_HudNodeSelection.HUDAddNode(node);

                // The panel is redrawn and the camera zooms back; the node's icon then takes the
                // selected colour and the medal action ends.
                UpdateActionPanel(node);

                // Unzoom camera
                if (m_hackerCtrl && m_hackerCtrl.m_cameraControl)
                {
                    m_hackerCtrl.m_cameraControl.SetNormalPosition(m_hackerCtrl.m_cameraControl.zoomBackDuration);
                }
                if (node.hudIcon)
                    node.hudIcon.SetSelectedNodeColor();

                // Stealth Medal: notify action stopped
                if (!PlayerData.IsLocalMultiplayer())
                {
                    CallCmdNotifyMedalAction(false, false, 0, false);
                }
                else
                {
                    LocalNotifyMedalAction(false, false, 0, false);
                }
            }
        }

        /// <summary>
        /// Drops all net nodes.
        /// </summary>
        public void DropAllNetNodes()
        {
            // Empties the controller's inventory and releases every node in the HUD handler;
            // holders and m_TakenNodes are not touched here.
            if (m_hackerCtrl)
            {
                m_hackerCtrl.inv.RemoveAllItems();
            }
            if (m_HudNodeSelection)
            {
                m_HudNodeSelection.HUDReleaseAllNodes();
            }
        }
        public void StartDropNetNode(NetNode node)
        {
            // Starts only the HUD release for the node; DropNetNode returns the holder.
            if (m_HudNodeSelection != null)
                m_HudNodeSelection.HUDReleaseNode(node);
        }

        /// <summary>
        /// Drops the net node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void DropNetNode(NetNode node)
        {
            if (!hasAuthority || node == null)
                return;

            // Does nothing for a node with no holder. Otherwise the holder goes back to the pool
            // and is hidden and detached, the panel is redrawn if the node is the current one, and
            // the icon colour returns to normal.
            PCNodeHolder nodeholder = RemoveTakenNodeHolder(node);
            if (nodeholder)
            {
                ReleaseNodeHolder(nodeholder);
                nodeholder.Deactivate();
                nodeholder.MoveTo(null);

                if (node == m_currentNode)
                    UpdateActionPanel(node);

                if (node.hudIcon)
                    node.hudIcon.SetNormalNodeColor();
            }
        }

        /// <summary>
        /// Spawns the node selector.
        /// </summary>
        [Command]
        private void CmdSpawnNodeSelector()
        {
            // Server side: instantiates the selector prefab, keeps its PCNodeSelector on the
            // server copy, and spawns it with authority for the owning client's connection.
            if (!prefabNodeSelector)
                return;
            GameObject nodeSelector = Instantiate(prefabNodeSelector) as GameObject;
            if (nodeSelector)
            {
                NodeSelector = nodeSelector.GetComponent<PCNodeSelector>();
                NetworkServer.SpawnWithClientAuthority(nodeSelector, connectionToClient);
            }
        }

        /// <summary>
        /// Spawns the node holders.
        /// </summary>
        [Command]
        private void CmdSpawnNodeHolders()
        {
            if (!prefabNodeHolder)
                return;
            // Instantiates MAX_NODES_TAKEN holders and spawns, with the owning client's authority,
            // each one that carries a PCNodeHolder; instances without one are created but not
            // spawned.
            for (int i = 0; i < MAX_NODES_TAKEN; i++)
            {
                GameObject nodeHolder = Instantiate(prefabNodeHolder) as GameObject;
                if (nodeHolder)
                {
                    PCNodeHolder nodeHolderTmp = nodeHolder.GetComponent<PCNodeHolder>();
                    if (nodeHolderTmp != null)
                    {
                        NetworkServer.SpawnWithClientAuthority(nodeHolder, connectionToClient);
                    }
                }
            }
        }
		
		/// <summary>
		/// Notifies that the hacker is free
		/// </summary>
		public void NotifyHackerFree()
        {
			// Only the local player starts the chain: a command to the server, then
			// RpcNotifyHackerFree on every client.
			if(!isLocalPlayer)
				return;
            CallCmdNotifyHackerFree();
        }
		/// <summary>
		/// Called when the hacker is free
		/// </summary>
		[Command]
        private void CmdNotifyHackerFree()
        {
            CallRpcNotifyHackerFree();
        }
		/// <summary>
		/// Called when the hacker is free
		/// </summary>
        [ClientRpc]
        private void RpcNotifyHackerFree()
        {
            // Each client clears caught and raises PlayerEscaped for the hacker, which reaches
            // HandlePlayerEscaped with its jail update and node reselection.
            caught = false;
            GameEvents.TriggerPlayerEscaped(PlayerData.hacker);
        }
        #endregion

        #region AI control
        /// <summary>
        /// Called when hack is done.
        /// </summary>
        public void OnHackSuccess()
        {
            // Clears only the simple-action flag, so the use button stops counting as held.
            triggeringSimpleAction = false;
        }
        #endregion

        #region Collision
        /// <summary>
        /// Raises the trigger enter event.
        /// </summary>
        /// <param name="other">Other.</param>
        public void OnTriggerEnter(Collider other)
        {
            // Only colliders on the netgrid layer count; the NetNode is taken from the collider's
            // parents.
            if (other == null || other.gameObject.layer != Layers.instance.netgrid)
                return;

            NetNode node = other.GetComponentInParent<NetNode>();
            if (node)
            {
                // Select the node
                SelectedNode = node;
                // Entering a node makes it current and clears m_previousNode, which rules out a
                // reverse move. Arriving at the move's target also turns the hacker FX off.
                m_currentNode = node;
                m_previousNode = null;

                if (m_hackerFX && m_targetNode == node)
                    m_hackerFX.enabled = false;
            }

            // Update action panel
            UpdateActionPanel(SelectedNode);
        }

        /// <summary>
        /// Raises the trigger exit event.
        /// </summary>
        /// <param name="other">Other.</param>
        public void OnTriggerExit(Collider other)
        {
            if (other == null || other.gameObject.layer != Layers.instance.netgrid)
                return;

            NetNode node = other.GetComponentInParent<NetNode>();

            // Leaving a node deselects only when it is the selected one, so exiting another
            // overlapping node keeps the selection.
            if (node == SelectedNode)
            {
                // Deselect the node
                SelectedNode = null;
            }

        }
        #endregion

        #region Passive Skill Upgrades
        /// <summary>
        /// Holds the three passive bonuses; each setter stores its value and applies it to the game
        /// immediately.
        /// </summary>
        public class PassiveHackerSkillUpgrade : PassiveSkillUpgrade
        {
            protected int extraNode;
            protected float cameraDisableBonus;
            protected int lessPropagationBonus;

            public float GetExtraNode()
            {
                // Returns the last stored bonus, not the total of slots added so far.
                return extraNode;
            }
            /// <summary>
            /// Adds bonusNode inventory and HUD slots through AddInventorySlot, which waits for the
            /// HUD handler. The stored value is replaced while the slots accumulate, so two calls
            /// with 2 give 4 extra slots. With a null hacker, only the value is stored.
            /// </summary>
            public void SetExtraNode(PCHackerAction hackerActions, int bonusNode)
            {
                extraNode = bonusNode;
                if (!hackerActions)
                    return;
                hackerActions.StartCoroutine(hackerActions.AddInventorySlot(bonusNode));
            }
            public float GetCameraDisableBonus()
            {
                return cameraDisableBonus;
            }
            public void SetCameraDisableBonus(float bonusSeconds)
            {
                // Adds bonusSeconds to reactivationTime of every CCTVControl present in the scene
                // at call time. Repeated calls stack, and cameras created later are not changed.
                cameraDisableBonus = bonusSeconds;
                CCTVControl[] cameraCtrls = (CCTVControl[])FindObjectsOfType(typeof(CCTVControl));
                foreach (CCTVControl cameraCtrl in cameraCtrls)
                {
                    if (!cameraCtrl)
                        continue;
                    cameraCtrl.reactivationTime += bonusSeconds;
                }
            }
            public int GetLessPropagationBonus()
            {
                return lessPropagationBonus;
            }
            public void SetLessPropagationBonus(int bonus)
            {
                // Writes the bonus to the spawner singleton's SpawnMalus when the singleton
                // exists.
                lessPropagationBonus = bonus;
                if (ImprintVolumeSpawer.instance)
                {
                    ImprintVolumeSpawer.instance.SpawnMalus = lessPropagationBonus;
                }
            }
        }
        #endregion


        /// <summary>
        /// Handler registered in the static constructor. It refuses to run, with an error log, when
        /// no server is active, and otherwise calls the command on the target object.
        /// </summary>
        protected static void InvokeCmdCmdUnselectNetNode(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdUnselectNetNode called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdUnselectNetNode();
        }

        /// <summary>
        /// Needs an active client. On the host the command runs directly; otherwise the message is
        /// built as a zero short, the Command message type, the packed command id, this object's
        /// netId and then the arguments, and sent on channel 0.
        /// </summary>
        public void CallCmdUnselectNetNode()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdUnselectNetNode called on server.");
                return;
            }
            if (isServer)
            {
                CmdUnselectNetNode();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdUnselectNetNode);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdUnselectNetNode");
        }

        /// <summary>
        /// Handler for the unselect RPC; refuses to run when no client is active.
        /// </summary>
        protected static void InvokeRpcRpcUnselectNetNode(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUnselectNetNode called on server.");
                return;
            }
            ((PCHackerAction)obj).RpcUnselectNetNode();
        }

        /// <summary>
        /// Needs an active server. It does not call the RPC method directly; the host's own client
        /// copy receives it like any other client.
        /// </summary>
        public void CallRpcUnselectNetNode()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUnselectNetNode called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcUnselectNetNode);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcUnselectNetNode");
        }

        /// <summary>
        /// Reads the node id back as the single argument.
        /// </summary>
        protected static void InvokeCmdCmdSelectNetNode(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSelectNetNode called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdSelectNetNode(reader.ReadNetworkId());
        }

        /// <summary>
        /// Writes the node id after this object's netId, the position from which
        /// InvokeCmdCmdSelectNetNode reads it back.
        /// </summary>
        public void CallCmdSelectNetNode(NetworkInstanceId netId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSelectNetNode called on server.");
                return;
            }
            if (isServer)
            {
                CmdSelectNetNode(netId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSelectNetNode);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            SendCommandInternal(networkWriter, 0, "CmdSelectNetNode");
        }

        /// <summary>
        /// Client-side handler: reads the node id and selects it on this copy.
        /// </summary>
        protected static void InvokeRpcRpcSelectNetNode(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSelectNetNode called on server.");
                return;
            }
            ((PCHackerAction)obj).RpcSelectNetNode(reader.ReadNetworkId());
        }

        /// <summary>
        /// Broadcasts the node id to every client in the same layout the command uses.
        /// </summary>
        public void CallRpcSelectNetNode(NetworkInstanceId netId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSelectNetNode called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcSelectNetNode);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            SendRPCInternal(networkWriter, 0, "RpcSelectNetNode");
        }

        /// <summary>
        /// Reads the node id and then the trigger id, stored as a packed unsigned integer, matching
        /// the write order in CallCmdStopHackNetNode.
        /// </summary>
        protected static void InvokeCmdCmdStopHackNetNode(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdStopHackNetNode called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdStopHackNetNode(reader.ReadNetworkId(), (int)reader.ReadPackedUInt32());
        }

        public void CallCmdStopHackNetNode(NetworkInstanceId netId, int triggerId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdStopHackNetNode called on server.");
                return;
            }
            if (isServer)
            {
                CmdStopHackNetNode(netId, triggerId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdStopHackNetNode);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            // triggerId is written as packed unsigned; the reader's cast back to int also restores
            // negative values.
            networkWriter.WritePackedUInt32((uint)triggerId);
            SendCommandInternal(networkWriter, 0, "CmdStopHackNetNode");
        }

        /// <summary>
        /// Client-side handler for the stop RPC, reading both ids in the same order.
        /// </summary>
        protected static void InvokeRpcRpcStopHackNetNode(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcStopHackNetNode called on server.");
                return;
            }
            ((PCHackerAction)obj).RpcStopHackNetNode(reader.ReadNetworkId(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Broadcast form of the stop, carrying the same two values as the command.
        /// </summary>
        public void CallRpcStopHackNetNode(NetworkInstanceId netId, int triggerId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcStopHackNetNode called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcStopHackNetNode);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            networkWriter.WritePackedUInt32((uint)triggerId);
            SendRPCInternal(networkWriter, 0, "RpcStopHackNetNode");
        }

        /// <summary>
        /// Reads three booleans and a float in the written order: doEnable, progressNeeded, delay,
        /// isStealth.
        /// </summary>
        protected static void InvokeCmdCmdNotifyMedalAction(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdNotifyMedalAction called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdNotifyMedalAction(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadBoolean());
        }

        /// <summary>
        /// The four arguments follow the netId in the order the Invoke handler reads them; changing
        /// one side without the other breaks the call.
        /// </summary>
        public void CallCmdNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdNotifyMedalAction called on server.");
                return;
            }
            if (isServer)
            {
                CmdNotifyMedalAction(doEnable, progressNeeded, delay, isStealth);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdNotifyMedalAction);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(doEnable);
            networkWriter.Write(progressNeeded);
            networkWriter.Write(delay);
            networkWriter.Write(isStealth);
            SendCommandInternal(networkWriter, 0, "CmdNotifyMedalAction");
        }

        /// <summary>
        /// Client-side handler; its read order must match CallRpcNotifyMedalAction.
        /// </summary>
        protected static void InvokeRpcRpcNotifyMedalAction(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcNotifyMedalAction called on server.");
                return;
            }
            ((PCHackerAction)obj).RpcNotifyMedalAction(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadBoolean());
        }

        /// <summary>
        /// Broadcast of the medal notification; RpcNotifyMedalAction then skips the local player's
        /// copy.
        /// </summary>
        public void CallRpcNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcNotifyMedalAction called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcNotifyMedalAction);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(doEnable);
            networkWriter.Write(progressNeeded);
            networkWriter.Write(delay);
            networkWriter.Write(isStealth);
            SendRPCInternal(networkWriter, 0, "RpcNotifyMedalAction");
        }

        /// <summary>
        /// Server-side handler for the selector spawn request; the command has no arguments.
        /// </summary>
        protected static void InvokeCmdCmdSpawnNodeSelector(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSpawnNodeSelector called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdSpawnNodeSelector();
        }

        /// <summary>
        /// On the host the spawn runs at once; a remote client sends only the header and its netId.
        /// </summary>
        public void CallCmdSpawnNodeSelector()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSpawnNodeSelector called on server.");
                return;
            }
            if (isServer)
            {
                CmdSpawnNodeSelector();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnNodeSelector);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdSpawnNodeSelector");
        }

        /// <summary>
        /// Server-side handler for the holder spawn request; the command has no arguments.
        /// </summary>
        protected static void InvokeCmdCmdSpawnNodeHolders(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSpawnNodeHolders called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdSpawnNodeHolders();
        }

        /// <summary>
        /// Same routing as CallCmdSpawnNodeSelector; the holders are spawned with this client's
        /// authority.
        /// </summary>
        public void CallCmdSpawnNodeHolders()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSpawnNodeHolders called on server.");
                return;
            }
            if (isServer)
            {
                CmdSpawnNodeHolders();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnNodeHolders);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdSpawnNodeHolders");
        }

        /// <summary>
        /// Server-side handler that starts the hacker-free RPC.
        /// </summary>
        protected static void InvokeCmdCmdNotifyHackerFree(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdNotifyHackerFree called on client.");
                return;
            }
            ((PCHackerAction)obj).CmdNotifyHackerFree();
        }

        /// <summary>
        /// Only the header and netId are sent; the server relays to all clients.
        /// </summary>
        public void CallCmdNotifyHackerFree()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdNotifyHackerFree called on server.");
                return;
            }
            if (isServer)
            {
                CmdNotifyHackerFree();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdNotifyHackerFree);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdNotifyHackerFree");
        }

        /// <summary>
        /// Client-side handler that clears caught and raises the escape event.
        /// </summary>
        protected static void InvokeRpcRpcNotifyHackerFree(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcNotifyHackerFree called on server.");
                return;
            }
            ((PCHackerAction)obj).RpcNotifyHackerFree();
        }

        /// <summary>
        /// Sends the argument-free RPC to every client, including the host's client copy.
        /// </summary>
        public void CallRpcNotifyHackerFree()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcNotifyHackerFree called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcNotifyHackerFree);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcNotifyHackerFree");
        }

        /// <summary>
        /// Ids that link each Call method to its Invoke handler through the registrations below; a
        /// Call method and its Invoke handler must use the same id.
        /// </summary>
        static int kCmdCmdUnselectNetNode = -1783936397;
        static int kRpcRpcUnselectNetNode = 1252147165;
        static int kCmdCmdSelectNetNode = -205818196;
        static int kRpcRpcSelectNetNode = -1914388842;
        static int kCmdCmdStopHackNetNode = 1602467141;
        static int kRpcRpcStopHackNetNode = 343583407;
        static int kCmdCmdNotifyMedalAction = -1384783219;
        static int kRpcRpcNotifyMedalAction = 8725879;
        static int kCmdCmdSpawnNodeSelector = -1985589083;
        static int kCmdCmdSpawnNodeHolders = 573627073;
        static int kCmdCmdNotifyHackerFree = 1150643354;
        static int kRpcRpcNotifyHackerFree = 779953264;
        /// <summary>
        /// Runs once, before the type is first used. It registers every Command and ClientRpc
        /// handler against its id, then registers the behaviour name with NetworkCRC; an incoming
        /// call whose id was not registered here has no handler.
        /// </summary>
        static PCHackerAction()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdUnselectNetNode, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUnselectNetNode));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCHackerAction), kRpcRpcUnselectNetNode, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUnselectNetNode));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdSelectNetNode, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSelectNetNode));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCHackerAction), kRpcRpcSelectNetNode, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSelectNetNode));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdStopHackNetNode, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStopHackNetNode));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCHackerAction), kRpcRpcStopHackNetNode, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStopHackNetNode));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdNotifyMedalAction, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdNotifyMedalAction));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCHackerAction), kRpcRpcNotifyMedalAction, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcNotifyMedalAction));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdSpawnNodeSelector, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnNodeSelector));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdSpawnNodeHolders, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnNodeHolders));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCHackerAction), kCmdCmdNotifyHackerFree, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdNotifyHackerFree));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCHackerAction), kRpcRpcNotifyHackerFree, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcNotifyHackerFree));
            NetworkCRC.RegisterBehaviour("PCHackerAction", 0);
        }
    }
}
