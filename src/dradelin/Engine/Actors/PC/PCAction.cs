using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using dradelin.Game.Utility;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;
using dradelin.Game.Objects;
using dradelin.Game.Skills;
using dradelin.Game.GUI;

namespace dradelin.Engine.Actors.PC
{
    /// <summary>
    /// Puts this component under the given path in the editor's Add Component menu.
    /// </summary>
    [AddComponentMenu ("evlaVex/Actors/PC/Action")]
    public class PCAction : ActorInteraction
    {
        /// <summary>
        /// Seconds allowed between presses for them to count as one multi-click. With a first press
        /// at t=10.00 and a second at t=10.20, 10.20 is not past 10.25, so clickCount reaches 2 and
        /// a double click fires. A second press at t=10.30 is past the window, so the count resets
        /// and the press is treated as a new first click.
        /// </summary>
        public const float multiClickMaxDeltaTime = 0.25f;

        /// <summary>
        /// Key under which this player's controller is registered in PlayerData. RpcAnswerRetry
        /// also compares it against the incoming role to drop answers meant for another player.
        /// </summary>
        public NetPlayer.PCRole role;
        public float turnSmoothing = 15f;			// A smoothing value for turning the player.
        public float speedDampTime = 0.1f;

        /// <summary>
        /// Seconds ActiveSmokeFX keeps smokeFX active. At zero or below there is no wait, so the
        /// object is switched on and off again within the same call.
        /// </summary>
        public float smokeDuration = 5f;
        public float invisibleDuration = 3f;

        /// <summary>
        /// Reset to false in Start.
        /// </summary>
        public bool caught { get; set; }
        /// <summary>
        /// While true, Update returns before reading any input, so neither skills nor pointer
        /// interaction are processed.
        /// </summary>
        public bool disabled;
        /// <summary>
        /// Written only by HandleGamePaused, and only for pause events aimed at this player's
        /// controller; blocks Update just as disabled does.
        /// </summary>
        public bool pausedDisabled { get; set; }
        /// <summary>
        /// Objects hit by the pointer this frame. Update copies the previous frame's contents into
        /// oldTouches before clearing it, and that copy is what exit detection compares against.
        /// </summary>
        private List<GameObject> touchList = new List<GameObject>();
        public GameObject charHead;

        // passive skills
        public class PassiveSkillUpgrade
        {
            /// <summary>
            /// Filled in by SetSkillHud with the HudSkillBar found under this player's HUD parent,
            /// including inactive children. It stays null when no HUD is found.
            /// </summary>
            public HudSkillBar skillHud;
            public bool experiencedHack = false;
            public float dataDownloadBonus = 1;
            public bool falseMistake = false;

            /// <summary>
            /// Read through GetMoveSpeedBonus and written only through SetMoveSpeedBonus, which
            /// also applies the value to the controller's speeds.
            /// </summary>
            protected float moveSpeedBonus = 1;

            public bool extraPusher = false;
            public bool alarmMaster = false;

            /// <summary>
            /// Empty; every field keeps its initializer value, so moveSpeedBonus starts at 1.
            /// </summary>
            public PassiveSkillUpgrade()
            {

            }

            /// <summary>
            /// Returns the last value stored by SetMoveSpeedBonus, or 1 if it was never set.
            /// </summary>
            public float GetMoveSpeedBonus()
            {
                return moveSpeedBonus;
            }

            /// <summary>
            /// Stores the bonus and scales the controller's current run and walk speeds by it.
            /// </summary>
            public void SetMoveSpeedBonus(PCController pcCtrl, float bonus)
            {
                // A missing or destroyed controller returns before anything is stored, so the
                // previous bonus is kept.
                if (!pcCtrl)
                    return;
                // Only the latest bonus is kept, while the speeds below take on the product of
                // every call.
                moveSpeedBonus = bonus;

                // Scales the current speed rather than a base value, so calls compound: runSpeed 4
                // with bonus 1.25 becomes 5, and a second call with 1.25 makes it 6.25, although
                // GetMoveSpeedBonus still reports 1.25.
                pcCtrl.runSpeed = pcCtrl.runSpeed * moveSpeedBonus;
                pcCtrl.walkSpeed = pcCtrl.walkSpeed * moveSpeedBonus;
            }
        }

        /// <summary>
        /// Fetched in Start. Update returns at once until it exists, and MouseOnLocalScreen returns
        /// false without it.
        /// </summary>
        public PCController m_pcCtrl { get; set; }

        /// <summary>
        /// Interactive object under the pointer in the current frame, found by a raycast in Update.
        /// It is null when nothing on the interactive layer was hit.
        /// </summary>
        protected GameObject target { get; private set; }
        /// <summary>
        /// Target from the previous frame, copied in LateUpdate. Update compares against it so
        /// TriggerOverObject fires only when the hovered object changes.
        /// </summary>
        private GameObject prevTarget;
        /// <summary>
        /// Snapshot of touchList taken at the start of Update, used to send OnTouchExit to objects
        /// that are no longer touched.
        /// </summary>
        private GameObject[] oldTouches;
        /// <summary>
        /// Number of mouse presses in the current multi-click sequence. It is reset to 0 when a
        /// press comes later than multiClickMaxDeltaTime after clickTime.
        /// </summary>
        private int clickCount;
        /// <summary>
        /// Time of the first press in the current sequence. Later presses are measured against it,
        /// not against the previous press.
        /// </summary>
        private float clickTime;
        /// <summary>
        /// Passed as the argument of OnTouchStay while the button is held. Set by a double click,
        /// or by any hold while clickAfterDoubleClick is set, and cleared on the first frame the
        /// button is up.
        /// </summary>
        private bool wasClicked;
        /// <summary>
        /// Set by a double click and cleared only by OnTargetReached. While it is set, a fresh
        /// single press is reported as OnDoubleTouchDown, and holding the button sets wasClicked.
        /// </summary>
        private bool clickAfterDoubleClick;
        public HudPC currentPlayerHUD { get; set; }

        /// <summary>
        /// Created in Awake so it already exists when Start, HandleGameStart and SetSkillHud run.
        /// </summary>
        public PassiveSkillUpgrade passiveSkillUpgrade { get; set; }
        /// <summary>
        /// Effect object that ActiveSmokeFX activates for smokeDuration seconds. When unassigned,
        /// the coroutine ends at once.
        /// </summary>
        public Transform smokeFX;

        /// <summary>
        /// Non-null while the ActiveInvisible coroutine started by ActiveInvisibility runs. A
        /// non-null value makes ActiveInvisibility ignore new requests.
        /// </summary>
        public Coroutine invisibilityRoutine { get; set; }
        /// <summary>
        /// Non-null while the room-hack coroutine started by ActivateRoomHack runs; it serves the
        /// same guard role as invisibilityRoutine.
        /// </summary>
        public Coroutine roomHackRoutine { get; set; }

        // Invisibility animations
        public Animator[] animInvisible;

        // Hacking animations
        public Animator animHackDevice;
        /// <summary>
        /// Each animator gets the RoomHack trigger when the effect starts; nothing is sent to them
        /// when it ends.
        /// </summary>
        public Animator[] animRoomHack;

        /// <summary>
        /// Looked up on this object in HandleGameStart rather than in Start.
        /// </summary>
        protected MinigameHandler m_minigameHandler;
        protected MinigameSelection m_minigameMessage;

        /// <summary>
        /// Object tagged GameController, found in Start; its JailManager, if any, becomes
        /// m_JailMgr.
        /// </summary>
        protected GameObject goController;

        /// <summary>
        /// Copied from the controller's MainCamera. Update fetches it again whenever it is missing
        /// and skips the frame if it is still missing.
        /// </summary>
        protected Camera mainCam;

        /// <summary>
        /// Set in Start only when the GameController object carries a JailManager. RpcPlayerCaught
        /// forwards to it.
        /// </summary>
        public JailManager m_JailMgr { get; set; }

        // =========================================================================
        public override void OnStartServer()
        {
            // Registers this object's controller under its role on the server side.
            base.OnStartServer();
            // set the player controller
            PlayerData.SetPlayerController(this.role, GetComponent<PCController>());
        }

        // Set the player controller in PlayerData for all players - needed after kick/spectate
        public override void OnStartClient()
        {
            // On a host both this and OnStartServer run for the same object, writing the same
            // controller under the same role, so the second write changes nothing.
            base.OnStartClient();
            // set the player controller
            PlayerData.SetPlayerController(this.role, GetComponent<PCController>());
        }
        // =========================================================================
        protected virtual void Awake()
        {
            // Starts with no double-click state, so the first press is reported as a plain
            // OnTouchDown.
            wasClicked = false;
            clickAfterDoubleClick = false;

            // Each handler added here is removed in OnDestroy. Without that, the event would keep
            // a reference to this component after it is destroyed and go on calling into it.
            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.GameStarted += HandleGameStart;
            GameEvents.GameEnded += HandleGameEnd;
            // Shares HandleGameEnd with GameEnded, so either event disables the component.
            GameEvents.EndMissionDialog += HandleGameEnd;
            GameEvents.GameUnloading += HandleGameUnload;

            // The pause handler filters by controller, so in local multiplayer pausing one player
            // does not block the other.
            GameEvents.GamePaused += HandleGamePaused;

            // One instance per component, created before Start so other code can read it as soon
            // as the object exists.
            passiveSkillUpgrade = new PassiveSkillUpgrade();

            // Null marks that no timed effect is running, which lets the first request through.
            invisibilityRoutine = null;
            roomHackRoutine = null;
        }

        /// <summary>
        /// Runs on the server. It gives the connection that owns this player client authority over
        /// another networked object, after checking that the object allows it and belongs to no
        /// other client.
        /// </summary>
        [Command]
        void CmdSetAuthority(NetworkIdentity identity) {
            // A null identity, or one not marked for local player authority, is refused with a
            // warning and no change.
            if (identity == null || !identity.localPlayerAuthority) {
                UnityEngine.Debug.LogWarning("CmdSetAuthority[localPlayerAuthority must be set to true]");
                return;
            }
            // Refused if authority is already held by a different connection, or if the object is
            // a player object of a different connection.
            if ((identity.clientAuthorityOwner != null && identity.clientAuthorityOwner != connectionToClient) ||
                (identity.connectionToClient != null && identity.connectionToClient != connectionToClient)) {
                UnityEngine.Debug.LogWarning("CmdSetAuthority[owned by another client]");
                return;
            }
            // Authority is assigned only when this connection does not hold it yet; otherwise the
            // object already has this connection as owner and only a log line is written.
            if (identity.clientAuthorityOwner != connectionToClient) {
                identity.AssignClientAuthority(connectionToClient);
                UnityEngine.Debug.Log("CmdSetAuthority[AssignClientAuthority]");
            } else {
                UnityEngine.Debug.Log("CmdSetAuthority[clientAuthorityOwner Not Found]");
            }
        }

        /// <summary>
        /// Asks the server for authority over anObject; only the local player's instance sends the
        /// request.
        /// </summary>
        public void SetAuthority(GameObject anObject) {
            // Remote copies of this player return here, so only the owning client can send the
            // command.
            if (!isLocalPlayer) { return; }
            NetworkIdentity aNetId = anObject.GetComponent <NetworkIdentity>();

            // A request goes out only if the object has a NetworkIdentity, permits local player
            // authority, and this client lacks authority. An object already under this client's
            // authority produces no message.
            if (aNetId && aNetId.localPlayerAuthority && !aNetId.hasAuthority) {
                UnityEngine.Debug.Log("PCAction::SetAuthority("+ anObject +")");
                CallCmdSetAuthority(aNetId);
            } else if (aNetId && !aNetId.localPlayerAuthority) {
                UnityEngine.Debug.LogWarning("localPlayerAuthority must be set to true");
            }
        }

        /// <summary>
        /// Removes every handler added in Awake, so no event reaches this component after
        /// destruction.
        /// </summary>
        protected virtual void OnDestroy()
        {
            GameEvents.GamePaused -= HandleGamePaused;
            GameEvents.GameUnloading -= HandleGameUnload;
            GameEvents.EndMissionDialog -= HandleGameEnd;
            GameEvents.GameEnded -= HandleGameEnd;
            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.GameInitializing -= HandleGameInit;
        }

        /// <summary>
        /// Caches the controller, camera and jail manager that Update and the RPC handlers rely on.
        /// </summary>
        protected override void Start()
        {
            // The base class runs its own setup first.
            base.Start();
            // Update checks this reference first, so interaction stays off until Start has run.
            m_pcCtrl = GetComponent<PCController>();
            // May still be null here; Update retries each frame through the controller.
            mainCam = m_pcCtrl.MainCamera;
            caught = false;
            target = prevTarget = null;

            // If no object carries the tag or it has no JailManager, m_JailMgr keeps its previous
            // value.
            goController = GameObject.FindGameObjectWithTag("GameController");
            if (goController != null && goController.GetComponent<JailManager>() != null)
                    m_JailMgr = goController.GetComponent<JailManager>();
        }

        // smoke screen grenade effect
        IEnumerator ActiveSmokeFX()
        {
            // Without an assigned effect the coroutine ends at once and nothing is toggled.
            if (!smokeFX)
                yield break;

            // Shown immediately; the wait below is what keeps it visible.
            smokeFX.gameObject.SetActive(true);
            // wait smoke duration
            if (smokeDuration > 0)
                yield return new WaitForSeconds(smokeDuration);

            // disable
            smokeFX.gameObject.SetActive(false);
        }

        // Room hacking from an external source, e.g. from a PC
        public void ActivateRoomHack(float duration) {
            // A request while a room hack is already running is dropped, not queued and not
            // extended.
            if (roomHackRoutine != null)
                return;
            // The stored handle is what blocks the next request until the routine clears it.
            roomHackRoutine = StartCoroutine(ActivateRoomHackRoutine(duration));
        }

        /// <summary>
        /// Turns the hacking animations on, waits duration seconds if positive, turns them off,
        /// then clears the handle.
        /// </summary>
        public IEnumerator ActivateRoomHackRoutine(float duration) {
            // Do hacking animations
            SetRoomHackAnims(true);

            // wait duration
            if (duration > 0)
                yield return new WaitForSeconds(duration);

            // Turn off animations
            SetRoomHackAnims(false);

            // Clearing the handle here is what lets ActivateRoomHack start a new run.
            roomHackRoutine = null;
        }

        /// <summary>
        /// When activating, fires the RoomHack trigger on each room animator; in both directions it
        /// sets the HackDevice bool on the device animator.
        /// </summary>
        public void SetRoomHackAnims(bool active) {

            // Triggers fire only on activation, so turning the effect off leaves the room
            // animators alone.
            if (active && animRoomHack != null && animRoomHack.Length > 0) {
                foreach (Animator a in animRoomHack) {
                    a.SetTrigger("RoomHack");
                }
            }
            // The device animator mirrors the active flag, so its bool is true exactly while the
            // hack routine runs.
            if (animHackDevice) {
                animHackDevice.SetBool("HackDevice", active);
            }
        }

        /// <summary>
        /// Starts the invisibility coroutine unless one is already running; a second call during
        /// the effect is ignored and does not extend it.
        /// </summary>
        public void ActiveInvisibility(float duration)
        {
            // The handle is cleared only by ActiveInvisible itself once its wait ends.
            if (invisibilityRoutine != null)
                return;
            invisibilityRoutine = StartCoroutine(ActiveInvisible(duration));
        }

        /// <summary>
        /// Turns the animations on, tells components on this object that invisibility started,
        /// waits duration seconds if positive, then reverses both and clears the handle.
        /// </summary>
        public IEnumerator ActiveInvisible(float duration)
        {
            SetInvisibilityAnims(true);
            // SendMessage reaches every component on this object that has an OnInvisibility
            // method; DontRequireReceiver keeps it from logging an error when none does.
            SendMessage("OnInvisibility", true, SendMessageOptions.DontRequireReceiver);
            

            // wait duration
            if (duration > 0)
                yield return new WaitForSeconds(duration);

            // Turn off animations
            SetInvisibilityAnims(false);
            // Sent with false after the wait, so receivers see a matched on/off pair.
            SendMessage("OnInvisibility", false, SendMessageOptions.DontRequireReceiver);
            // Reopens ActiveInvisibility for the next request.
            invisibilityRoutine = null;
        }

        /// <summary>
        /// Sets the Invisibility bool on each listed animator.
        /// </summary>
        public void SetInvisibilityAnims(bool active)
        {
            // A null or empty array means there is nothing to animate.
            if (animInvisible == null || animInvisible.Length < 1)
                return;

            foreach (Animator a in animInvisible) {
                a.SetBool("Invisibility", active);
            }
        }

        // Update is called once per frame
        public virtual void Update()
        {
            // Start has not run yet, or the controller is missing, so nothing can be processed.
            if (!m_pcCtrl)
                return;

            // The camera can be unavailable at Start, so it is fetched again each frame until
            // found.
            if (!mainCam)
            {
                // set again
                mainCam = m_pcCtrl.MainCamera;
            }

            // Raycasts need a camera, so the frame is skipped until one exists.
            if (!mainCam)
                return;

            // Game end disables the whole component; these two flags stop only input handling.
            if (disabled || pausedDisabled)
                return;

            // don't process interaction before start tutorial
            if (PlayerAccount.IsTutorial())
                return;

            // Only the local player reads the skill button, and only when its controller has an
            // input handler. The press goes out through the networked ActivateSkill path.
            if (isLocalPlayer && m_pcCtrl.inputHandler && Singleton<InputInterface>.instance.GetButtonDown(m_pcCtrl.inputHandler.useSkill))
                ActivateSkill();

            // Keeps last frame's touched objects so the touch branch can tell which of them were
            // released.
            oldTouches = new GameObject[touchList.Count];
            touchList.CopyTo(oldTouches);
            // Rebuilt from scratch this frame by the mouse-up and touch handling below.
            touchList.Clear();

            RaycastHit hitInfo;
            Ray ray;

            // The mouse branch runs only when the pointer belongs to this player's screen, as
            // decided by MouseOnLocalScreen.
            if (MouseOnLocalScreen())
            {
                // Handles for mouse event
                ray = mainCam.ScreenPointToRay(Input.mousePosition);
                // Cleared first, so a ray that hits nothing leaves target null for this frame.
                target = null;
                // The mask holds only the interactive layer's bit: if that layer index were 9, the
                // mask would be 1 << 9 = 512, and only colliders on layer 9 can be hit.
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << Singleton<Layers>.instance.interactive))
                {
                    target = hitInfo.transform.gameObject;
                }

                // Fires on every change, including moving off an object onto nothing, in which
                // case null is passed.
                if (prevTarget != target)
                    GameEvents.TriggerOverObject(target);

                // A press either starts a sequence, completes a double click, or is ignored.
                if (Input.GetMouseButtonDown(0))
                {
                    // Example with the 0.25 s window: clickTime 5.00 and a press at 5.30 resets
                    // the count, so the press starts a new sequence.
                    if (Time.time > clickTime + multiClickMaxDeltaTime)
                        clickCount = 0;
                    // Post-increment: a count of 0 enters this branch and leaves at 1, and the
                    // next press within the window sees 1 and becomes 2.
                    if (clickCount++ == 0)
                    {
                        clickTime = Time.time;
                        // After a completed double click, and until OnTargetReached, a single
                        // fresh press is reported as a double touch.
                        if (clickAfterDoubleClick)
                        {
                            SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                            if (target != null)
                                target.SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                        }
                        else
                        {
                            // The player object gets the message first, then the hovered object,
                            // if any.
                            SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
                            if (target != null)
                                target.SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    else if (clickCount == 2)
                    {
                        // Second press within the window. A third press in the same window leaves
                        // clickCount at 3, matches neither branch, and sends nothing.
                        wasClicked = true;
                        clickAfterDoubleClick = true;
                        SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                        if (target != null)
                            target.SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                    }
                }

                // Sent every frame the button is held, with wasClicked telling receivers whether
                // the hold follows a double click.
                if (Input.GetMouseButton(0))
                {
                    // After a double click, any hold counts as clicked, even one starting from a
                    // single press.
                    if (clickAfterDoubleClick)
                        wasClicked = true;
                    SendMessage("OnTouchStay", wasClicked, SendMessageOptions.DontRequireReceiver);
                    if (target != null)
                        target.SendMessage("OnTouchStay", wasClicked, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    // Only wasClicked is cleared on release; clickAfterDoubleClick stays set until
                    // OnTargetReached.
                    wasClicked = false;
                }

                // A release over nothing sends no message and selects nothing.
                if (Input.GetMouseButtonUp(0))
                {
                    if (target != null)
                    {
                        target.SendMessage("OnTouchUp", SendMessageOptions.DontRequireReceiver);
                        // Recorded so the released object is part of this frame's touch list.
                        touchList.Add(target);

                        GameEvents.TriggerObjectSelected(target);
                    }
                }
            }

            // Touch handling runs only on devices without a mouse. Each active touch is raycast
            // and dispatched on its own.
            if (!Input.mousePresent && Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    // Each touch has its own ray, so two fingers can hit two different objects in
                    // the same frame.
                    ray = mainCam.ScreenPointToRay(touch.position);

                    target = null;
                    // The same interactive-layer mask as the mouse branch.
                    if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << Singleton<Layers>.instance.interactive))
                    {
                        target = hitInfo.transform.gameObject;
                        // Only hits are recorded; a finger over empty space adds nothing, so its
                        // previous object gets an exit below.
                        touchList.Add(target);
                    }

                    // Each touch phase maps to one message for the object under that finger; no
                    // message goes to the player object itself.
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            if (target != null)
                                target.SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
                            break;
                        case TouchPhase.Ended:
                            if (target != null)
                                target.SendMessage("OnTouchUp", SendMessageOptions.DontRequireReceiver);
                            break;
                        case TouchPhase.Stationary:
                            if (target != null)
                                target.SendMessage("OnTouchStay", SendMessageOptions.DontRequireReceiver);
                            break;
                        case TouchPhase.Moved:
                            if (target != null)
                                target.SendMessage("OnTouchMove", SendMessageOptions.DontRequireReceiver);
                            break;
                        // A cancelled touch is reported as an exit rather than a release.
                        case TouchPhase.Canceled:
                            if (target != null)
                                target.SendMessage("OnTouchExit", SendMessageOptions.DontRequireReceiver);
                            break;
                    }
                }

                // Objects touched last frame but missing from this frame's list get OnTouchExit.
                foreach (GameObject last in oldTouches)
                {
                    // This SendMessage has no DontRequireReceiver option, so a receiver without
                    // OnTouchExit produces an error log.
                    if (!touchList.Contains(last))
                        last.SendMessage("OnTouchExit");
                }
            }
        }

        /// <summary>
        /// Runs after every Update this frame, so the next frame's comparison in Update sees this
        /// frame's final target.
        /// </summary>
        public virtual void LateUpdate()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            // Only the local player's copy advances prevTarget.
            prevTarget = target;
        }

        // NETWORK STUFF
        //--------------------------------------------------------------------------

        // User Invocated public function, e.g. ActivateSkill()
        public void ActivateSkill(int skillID)
        {
            // Needs both local-player status and authority; on any other instance the call does
            // nothing.
            if (isLocalPlayer && hasAuthority)
                CallCmdActivateSkill(skillID);
        }

        /// <summary>
        /// Runs on the server and forwards the skill ID to every client without checking it.
        /// </summary>
        [Command]
        public void CmdActivateSkill(int skillID)
        {
            CallRpcActivateSkill(skillID);
        }

        /// <summary>
        /// Runs on each client's copy of this player and activates every ActiveSkill child whose
        /// skillID matches. An unmatched ID activates nothing, and duplicate IDs are all activated.
        /// </summary>
        [ClientRpc]
        public void RpcActivateSkill (int skillID){

            // Only active children are searched, as GetComponentsInChildren excludes inactive
            // objects by default.
            ActiveSkill[] skls = GetComponentsInChildren<ActiveSkill>();
            foreach (ActiveSkill s in skls)
            {
                if (s == null) {
                    continue;
                }
                // Matching is by ID alone, so the call order follows the component order in the
                // hierarchy.
                if (s.skillID == skillID)
                {
                    s.OnNetActivation();
                }
            }
        }


        //---------------------------- Retry Requests -------------------------------
        public void AskForRetry() {
            // Only the instance with authority can start a retry request.
            if (hasAuthority)
            {
                CallCmdAskForRetry();
            }
        }

        [Command]
        void CmdAskForRetry() {
            // The server relays the request to every client unchanged.
            CallRpcAskForRetry();
        }

        [ClientRpc]
        void RpcAskForRetry() {
            // Once a restart has begun, late retry prompts are ignored.
            if (PlayerData.isRestarting) {
                return;
            }
            // The prompt is raised with this player's controller, so receivers can tell which
            // player asked.
            GameEvents.TriggerPopUpAskRetry(-1, true, m_pcCtrl);
        }

        /// <summary>
        /// The role is sent explicitly, so the receiving copies can filter on it.
        /// </summary>
        public void AnswerRetry(int role, bool answer) {
            if (hasAuthority)
            {
                CallCmdAnswerRetry(role, answer);
            }
        }

        [Command]
        void CmdAnswerRetry(int role, bool answer) {
            // Relayed to all clients without checks on the server.
            CallRpcAnswerRetry(role, answer);
        }

        [ClientRpc]
        void RpcAnswerRetry(int _role, bool answer) {
            if (PlayerData.isRestarting) {
                return;
            }
            // Each client's copy of this player compares the sent role with its own: an answer
            // sent with role 1 to an object whose role casts to 0 is dropped.
            if (_role != (int)role) {
                return;
            }
            GameEvents.TriggerPopUpAnswerRetry((int)_role, answer, m_pcCtrl);
        }

        /// <summary>
        /// Only the authority holder can commit the retry.
        /// </summary>
        public void OnRetry() {
            if (hasAuthority)
            {
                CallCmdOnRetry();
            }
        }

        [Command]
        void CmdOnRetry() {
            CallRpcOnRetry();
        }

        [ClientRpc]
        void RpcOnRetry() {
            // A second RpcOnRetry arriving during the same restart does nothing.
            if (PlayerData.isRestarting) {
                return;
            }
            // Set before NetManager is called, so prompts and answers arriving during the restart
            // are ignored by the checks above.
            PlayerData.isRestarting = true;
            // Without a NetManager instance the flag is still set, but no restart is started.
            if (NetManager.instance)
            {
                NetManager.instance.OnRetry();
            }
        }
        //--------------------------------------------------------------------------

        //HANDLE GAME EVENTS 
        //-----------------------------------------------------------------------
        protected virtual void HandleGameInit()
        {
        }

        protected virtual void HandleGameStart()
        {
            // Looked up at game start, so it can reflect components added after Start.
            m_minigameHandler = GetComponent<MinigameHandler>();
            SetSkillHud();
        }

        void HandleGameEnd() {
            // Disabling stops Update and LateUpdate, so pointer and skill input end for this
            // player.
            enabled = false;
        }

        protected virtual void HandleGameUnload()
        {
        }
        //-----------------------------------------------------------------------
        
        private void HandleGamePaused(bool paused, PCController pauseCtrl)
        {
            // Pause events carry the controller they apply to; events for another player leave
            // this one unchanged.
            if (pauseCtrl != m_pcCtrl)
                return;

            pausedDisabled = paused;
        }

        //---------------------------------------------------

        public virtual void SetSkillHud()
        {
            // Picks the player 1 HUD parent for player 1 and the player 2 parent for anyone else,
            // then looks up the skill bar under it.
            Transform hudPlayerParent = null;
            // Any controller not recognised as player 1 uses the player 2 parent.
            if (PlayerData.IsPlayer1(m_pcCtrl))
            {
                if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>())
                {
                    hudPlayerParent = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer1Parent;
                }
            }
            else
            {
                if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>())
                {
                    hudPlayerParent = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer2Parent;
                }
            }

            // With no GUI manager, HUD or HUD component, the parent stays null and skillHud keeps
            // its previous value.
            if (passiveSkillUpgrade != null && hudPlayerParent)
            {
                // Passing true includes inactive children, so a hidden skill bar is still found.
                passiveSkillUpgrade.skillHud = hudPlayerParent.GetComponentInChildren<HudSkillBar>(true);
            }
        }

        /// <summary>
        /// Ends double-click mode. Until this runs, single presses keep being reported as double
        /// touches.
        /// </summary>
        public virtual void OnTargetReached()
        {
            // wasClicked is not touched here; it clears on its own when the button is released.
            clickAfterDoubleClick = false;
        }

        // indicate whether mouse button is on this screen in local mutiplayer mode
        protected bool MouseOnLocalScreen()
        {
            // No controller, no input interface or no mouse means the mouse never counts as on
            // this screen.
            if (!m_pcCtrl || !Singleton<InputInterface>.instance || !Singleton<InputInterface>.instance.mousePresent)
                return false;

            // With one player per machine the whole screen belongs to this player.
            if (!PlayerData.IsLocalMultiplayer())
                return true;

            // In local multiplayer only the keyboard-controlled player may use the mouse; a
            // gamepad player always gets false.
            if (m_pcCtrl.controlType != PCController.ControlType.Keyboard)
                return false;

            // local screen -> mouse position is valid
            if (Singleton<InputInterface>.instance.mousePosition.x < m_pcCtrl.MainCamera.pixelWidth &&
                PlayerData.IsPlayer1(m_pcCtrl))
            {
                // Split screen with the camera pixelWidth as the border: for a width of 960, a
                // mouse x of 400 is left of it and counts for player 1.
                return true;
            } else 
            if (Singleton<InputInterface>.instance.mousePosition.x > m_pcCtrl.MainCamera.pixelWidth &&
                PlayerData.IsPlayer2(m_pcCtrl))
            {
                // Mouse x 1200 with a width of 960 lies right of the border and counts for player
                // 2.
                return true;
            }
            
            // A mouse x exactly equal to pixelWidth passes neither strict comparison, so neither
            // player gets the mouse.
            return false;
        }

        // popup shared score
        [Command]
        void CmdUpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value) {
            // The server relays the score popup to all clients unchanged.
            CallRpcUpdateScore(scoreType, pos, aRole, value);
        }

        [ClientRpc]
        void RpcUpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value) {
            // Each client updates its own score display from the relayed values.
            Singleton<ScoreManager>.instance.UpdateLocalScore(scoreType, pos, aRole, value);
        }

        public void UpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value)
        {
            // Only the local player's copy sends, so one score event produces one broadcast.
            if (isLocalPlayer) {
                CallCmdUpdateScore(scoreType, pos, aRole, value);
            }
        }

        // player jailed
        [Command]
        void CmdPlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, 
                                             float stealthJailTimer, float hackerJailTimer) 
        {
            // The server relays the catch with all timers to every client.
            CallRpcPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
        }

        [ClientRpc]
        void RpcPlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, 
                                             float stealthJailTimer, float hackerJailTimer) 
        {
            // Each client's JailManager applies the catch locally, using the timers chosen by the
            // sender.
            m_JailMgr.LocalPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
        }

        public void PlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, 
                                                     float stealthJailTimer, float hackerJailTimer)
        {
            // Remote copies ignore the call, so only the owning client reports its own capture.
            if (isLocalPlayer) {
                CallCmdPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
            }
        }

        // end chat
        public void SelectEndChatAnswer(int ansID) {
            // Without authority the choice is dropped.
            if (!hasAuthority)
                 return;

            // isServer is sent with the answer, so receivers can tell a host's choice from a
            // client's.
            CallCmdSelectEndChatAnswer(ansID, isServer);
        }

        [Command]
        void CmdSelectEndChatAnswer(int ansID, bool isHost) {
            // The server relays the choice and the host flag unchanged.
            CallRpcSelectEndChatAnswer(ansID, isHost);
        }

        [ClientRpc]
        void RpcSelectEndChatAnswer(int ansID, bool isHost) {
            // Every client raises the lobby chat event with the same answer ID.
            GUIEvents.TriggerLobbyChatAnswer(ansID, isHost);
        }

        // mission briefing next step
        public void OnDialogNextStep() {
            // Only the authority holder can advance the briefing, so each step is sent once.
            if (!hasAuthority)
                return;

            // Goes through the server, so every client advances the dialogue together.
            CallCmdOnDialogNextStep();
        }

        [Command]
        void CmdOnDialogNextStep() {
            // Relayed to all clients without checks.
            CallRpcOnDialogNextStep();
        }

        [ClientRpc]
        void RpcOnDialogNextStep() {
            // Every client advances its dialogue with the argument 0.
            GameEvents.TriggerDialogNextStepEvent(0);
        }

        // activate skill
        public void ActivateSkill()
        {
            // No local-player or authority check here; Update calls it only for the local player.
            CallCmdOnActivateSkill();
        }

        [Command]
        void CmdOnActivateSkill() {
            // The server relays the activation to all clients.
            CallRpcOnActivateSkill();
        }

        [ClientRpc]
        void RpcOnActivateSkill() {
            // Only the first ActiveSkill in this object's children is activated; unlike
            // RpcActivateSkill, no ID is compared.
            if (GetComponentInChildren<ActiveSkill>()) {
                GetComponentInChildren<ActiveSkill>().OnActivate();
            }
        }

        //  Player triggers
        [Command]
        void CmdSetPlayerTrigger(PlayerTrigger aTrigger, NetworkInstanceId netId) {

            // Runs on the server: resolves the guard from the netId, raises the trigger event
            // locally, then relays the same trigger and netId to clients.
            ActorController guard = null;
            // An invalid netId, or one the server cannot find, leaves guard null.
            if (netId != NetworkInstanceId.Invalid) {
                GameObject guardObj = NetworkServer.FindLocalObject(netId);
                if (guardObj) {
                    guard = guardObj.GetComponent<ActorController>();
                }
            }
            // The server raises the event itself before any client does.
            _SetPlayerTrigger(aTrigger, guard);
            // The netId is sent rather than the guard object, and each client resolves it against
            // its own scene.
            CallRpcSetPlayerTrigger(aTrigger, netId);
        }

        [ClientRpc]
        void RpcSetPlayerTrigger(PlayerTrigger aTrigger, NetworkInstanceId netId) {
            // Client side: the guard is looked up in the client's scene, so an object not spawned
            // there gives null.
            ActorController guard = null;
            if (netId != NetworkInstanceId.Invalid) {
                GameObject guardObj = ClientScene.FindLocalObject(netId);
                if (guardObj) {
                    guard = guardObj.GetComponent<ActorController>();
                }
            }
            // The same mapping as on the server, run with the client's own guard lookup.
            _SetPlayerTrigger(aTrigger, guard);
        }

        /// <summary>
        /// Maps a trigger value to the matching game event for this player's controller.
        /// </summary>
        void _SetPlayerTrigger(PlayerTrigger aTrigger, ActorController guard) {
            // The guard is passed only for the flee, escort and caught events; jail and escape
            // events ignore it, and any other value raises no event.
            switch (aTrigger) {
                case PlayerTrigger.PlayerInJail:
                    GameEvents.TriggerPlayerInJail(m_pcCtrl);
                break;
                case PlayerTrigger.PlayerEscaped:
                    GameEvents.TriggerPlayerEscaped(m_pcCtrl);
                break;
                case PlayerTrigger.PlayerFlee:
                    GameEvents.TriggerPlayerFlee(m_pcCtrl, guard);
                break;
                case PlayerTrigger.PlayerEscorted:
                    GameEvents.TriggerPlayerEscorted(m_pcCtrl, guard);
                break;
                case PlayerTrigger.PlayerCaught:
                    GameEvents.TriggerPlayerCaught(m_pcCtrl, guard);
                break;
            }

        }
            
        /// <summary>
        /// Only the local player's copy starts the server round trip.
        /// </summary>
        public void SetPlayerTrigger(PlayerTrigger trigger, NetworkInstanceId netId) {
            // Remote copies drop the call.
            if (isLocalPlayer) {
                CallCmdSetPlayerTrigger(trigger, netId);
            }
        }


        /// <summary>
        /// Server-side handler for the command message: refuses to run when no server is active,
        /// otherwise reads the identity and calls the command.
        /// </summary>
        protected static void InvokeCmdCmdSetAuthority(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSetAuthority called on client.");
                return;
            }
            ((PCAction)obj).CmdSetAuthority(reader.ReadNetworkIdentity());
        }

        /// <summary>
        /// Client-side sender. It refuses when no client is active, calls the command directly on a
        /// host, and otherwise writes and sends a command message.
        /// </summary>
        public void CallCmdSetAuthority(NetworkIdentity identity)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSetAuthority called on server.");
                return;
            }
            // On a host the command runs in place with no message or serialization.
            if (isServer)
            {
                CmdSetAuthority(identity);
                return;
            }
            // Message layout: a leading short, the message type, the packed command key, this
            // object's netId, then the arguments in parameter order; the Invoke handler must read
            // them back in exactly this order.
            NetworkWriter networkWriter = new NetworkWriter();
            // The leading short is written before the type field.
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSetAuthority);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(identity);
            // Sent on channel 0, the same channel every sender here uses.
            SendCommandInternal(networkWriter, 0, "CmdSetAuthority");
        }

        /// <summary>
        /// Reads the skill ID as a packed uint and casts it back to int, which undoes the cast made
        /// when sending.
        /// </summary>
        protected static void InvokeCmdCmdActivateSkill(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdActivateSkill called on client.");
                return;
            }
            ((PCAction)obj).CmdActivateSkill((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the skill ID packed as a uint: a negative ID such as -1 is written as 4294967295
        /// and comes back as -1 after the cast in the handler.
        /// </summary>
        public void CallCmdActivateSkill(int skillID)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdActivateSkill called on server.");
                return;
            }
            if (isServer)
            {
                CmdActivateSkill(skillID);
                return;
            }
            // Same layout as the other commands, with one packed uint argument.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdActivateSkill);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The argument follows the netId, as InvokeCmdCmdActivateSkill expects.
            networkWriter.WritePackedUInt32((uint)skillID);
            SendCommandInternal(networkWriter, 0, "CmdActivateSkill");
        }

        /// <summary>
        /// Client-side RPC handler; refuses when no client is active, then reads the packed skill
        /// ID.
        /// </summary>
        protected static void InvokeRpcRpcActivateSkill(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcActivateSkill called on server.");
                return;
            }
            ((PCAction)obj).RpcActivateSkill((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// RPC senders run only on the server. Unlike the command senders they have no direct-call
        /// shortcut, so delivery always goes through SendRPCInternal.
        /// </summary>
        public void CallRpcActivateSkill(int skillID)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcActivateSkill called on client.");
                return;
            }
            // The layout mirrors the command, with the message type set to Rpc and the RPC key in
            // place of the command key.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcActivateSkill);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)skillID);
            // Handed to the RPC path on channel 0.
            SendRPCInternal(networkWriter, 0, "RpcActivateSkill");
        }

        /// <summary>
        /// Server-side handler for the retry request; the message carries no arguments beyond the
        /// header.
        /// </summary>
        protected static void InvokeCmdCmdAskForRetry(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdAskForRetry called on client.");
                return;
            }
            ((PCAction)obj).CmdAskForRetry();
        }

        /// <summary>
        /// Sender for the retry request. A host calls the command directly.
        /// </summary>
        public void CallCmdAskForRetry()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdAskForRetry called on server.");
                return;
            }
            if (isServer)
            {
                CmdAskForRetry();
                return;
            }
            // Only the header is written: the leading short, type, key and netId.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdAskForRetry);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdAskForRetry");
        }

        /// <summary>
        /// Client-side handler that calls RpcAskForRetry, which itself skips while a restart is in
        /// progress.
        /// </summary>
        protected static void InvokeRpcRpcAskForRetry(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAskForRetry called on server.");
                return;
            }
            ((PCAction)obj).RpcAskForRetry();
        }

        /// <summary>
        /// Server-only sender that broadcasts the retry prompt to clients.
        /// </summary>
        public void CallRpcAskForRetry()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAskForRetry called on client.");
                return;
            }
            // Header only; the prompt carries no data.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcAskForRetry);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcAskForRetry");
        }

        /// <summary>
        /// Reads the role as a packed uint and then the answer bool, in the order they were
        /// written.
        /// </summary>
        protected static void InvokeCmdCmdAnswerRetry(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdAnswerRetry called on client.");
                return;
            }
            ((PCAction)obj).CmdAnswerRetry((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sends the role and answer, or calls the command directly on a host.
        /// </summary>
        public void CallCmdAnswerRetry(int role, bool answer)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdAnswerRetry called on server.");
                return;
            }
            if (isServer)
            {
                CmdAnswerRetry(role, answer);
                return;
            }
            // The role is written as a packed uint before the answer bool.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdAnswerRetry);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // A role value cast to uint comes back unchanged after the int cast on the server.
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.Write(answer);
            SendCommandInternal(networkWriter, 0, "CmdAnswerRetry");
        }

        /// <summary>
        /// Client-side handler for the retry answer; RpcAnswerRetry then filters by role.
        /// </summary>
        protected static void InvokeRpcRpcAnswerRetry(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAnswerRetry called on server.");
                return;
            }
            ((PCAction)obj).RpcAnswerRetry((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Server-only broadcast of the answer with the same field order as the command.
        /// </summary>
        public void CallRpcAnswerRetry(int _role, bool answer)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAnswerRetry called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcAnswerRetry);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)_role);
            networkWriter.Write(answer);
            SendRPCInternal(networkWriter, 0, "RpcAnswerRetry");
        }

        /// <summary>
        /// Server-side handler for committing the retry; no arguments.
        /// </summary>
        protected static void InvokeCmdCmdOnRetry(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdOnRetry called on client.");
                return;
            }
            ((PCAction)obj).CmdOnRetry();
        }

        /// <summary>
        /// Sender for the retry commit. A host calls the command directly.
        /// </summary>
        public void CallCmdOnRetry()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdOnRetry called on server.");
                return;
            }
            if (isServer)
            {
                CmdOnRetry();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdOnRetry);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdOnRetry");
        }

        /// <summary>
        /// Client-side handler; RpcOnRetry sets the restart flag before restarting.
        /// </summary>
        protected static void InvokeRpcRpcOnRetry(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcOnRetry called on server.");
                return;
            }
            ((PCAction)obj).RpcOnRetry();
        }

        /// <summary>
        /// Server-only broadcast that makes every client restart.
        /// </summary>
        public void CallRpcOnRetry()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcOnRetry called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcOnRetry);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcOnRetry");
        }

        /// <summary>
        /// Reads the score type and role as int32, the position as a Vector3 and the value as a
        /// packed uint, matching the sender's order.
        /// </summary>
        protected static void InvokeCmdCmdUpdateScore(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdUpdateScore called on client.");
                return;
            }
            ((PCAction)obj).CmdUpdateScore((ScoreManager.ScoreType)reader.ReadInt32(), reader.ReadVector3(), (NetPlayer.PCRole)reader.ReadInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the score popup, or calls the command directly on a host.
        /// </summary>
        public void CallCmdUpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdUpdateScore called on server.");
                return;
            }
            if (isServer)
            {
                CmdUpdateScore(scoreType, pos, aRole, value);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdUpdateScore);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The enums are written as plain int32 values, while the score value below is packed.
            networkWriter.Write((int)scoreType);
            networkWriter.Write(pos);
            networkWriter.Write((int)aRole);
            // A negative score such as -50 is written as the uint 4294967246 and cast back to -50
            // on reading.
            networkWriter.WritePackedUInt32((uint)value);
            SendCommandInternal(networkWriter, 0, "CmdUpdateScore");
        }

        /// <summary>
        /// Client-side handler; the field order matches CallRpcUpdateScore.
        /// </summary>
        protected static void InvokeRpcRpcUpdateScore(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUpdateScore called on server.");
                return;
            }
            ((PCAction)obj).RpcUpdateScore((ScoreManager.ScoreType)reader.ReadInt32(), reader.ReadVector3(), (NetPlayer.PCRole)reader.ReadInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Server-only broadcast with the same field layout as the command.
        /// </summary>
        public void CallRpcUpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUpdateScore called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateScore);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write((int)scoreType);
            networkWriter.Write(pos);
            networkWriter.Write((int)aRole);
            networkWriter.WritePackedUInt32((uint)value);
            SendRPCInternal(networkWriter, 0, "RpcUpdateScore");
        }

        /// <summary>
        /// Reads two bools followed by three floats, in the same order the sender wrote them.
        /// </summary>
        protected static void InvokeCmdCmdPlayerCaught(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdPlayerCaught called on client.");
                return;
            }
            ((PCAction)obj).CmdPlayerCaught(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>
        /// Sends the catch flags and timers, or calls the command directly on a host.
        /// </summary>
        public void CallCmdPlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, float stealthJailTimer, float hackerJailTimer)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdPlayerCaught called on server.");
                return;
            }
            if (isServer)
            {
                CmdPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdPlayerCaught);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // Both flags are written before the three timers; reordering these writes would
            // misassign values on the reading side.
            networkWriter.Write(stealthCaught);
            networkWriter.Write(hackerCaught);
            networkWriter.Write(timeBeforeGameOver);
            networkWriter.Write(stealthJailTimer);
            networkWriter.Write(hackerJailTimer);
            SendCommandInternal(networkWriter, 0, "CmdPlayerCaught");
        }

        /// <summary>
        /// Client-side handler; it calls RpcPlayerCaught, which uses m_JailMgr.
        /// </summary>
        protected static void InvokeRpcRpcPlayerCaught(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcPlayerCaught called on server.");
                return;
            }
            ((PCAction)obj).RpcPlayerCaught(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>
        /// Server-only broadcast with the same two bools and three floats.
        /// </summary>
        public void CallRpcPlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, float stealthJailTimer, float hackerJailTimer)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcPlayerCaught called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcPlayerCaught);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(stealthCaught);
            networkWriter.Write(hackerCaught);
            networkWriter.Write(timeBeforeGameOver);
            networkWriter.Write(stealthJailTimer);
            networkWriter.Write(hackerJailTimer);
            SendRPCInternal(networkWriter, 0, "RpcPlayerCaught");
        }

        /// <summary>
        /// Reads the answer ID as a packed uint, then the host flag.
        /// </summary>
        protected static void InvokeCmdCmdSelectEndChatAnswer(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSelectEndChatAnswer called on client.");
                return;
            }
            ((PCAction)obj).CmdSelectEndChatAnswer((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sends the answer and host flag, or calls the command directly on a host.
        /// </summary>
        public void CallCmdSelectEndChatAnswer(int ansID, bool isHost)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSelectEndChatAnswer called on server.");
                return;
            }
            if (isServer)
            {
                CmdSelectEndChatAnswer(ansID, isHost);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSelectEndChatAnswer);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The answer ID comes first, then the bool, as the handler expects.
            networkWriter.WritePackedUInt32((uint)ansID);
            networkWriter.Write(isHost);
            SendCommandInternal(networkWriter, 0, "CmdSelectEndChatAnswer");
        }

        /// <summary>
        /// Client-side handler for the end-chat choice.
        /// </summary>
        protected static void InvokeRpcRpcSelectEndChatAnswer(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSelectEndChatAnswer called on server.");
                return;
            }
            ((PCAction)obj).RpcSelectEndChatAnswer((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Server-only broadcast of the choice and host flag.
        /// </summary>
        public void CallRpcSelectEndChatAnswer(int ansID, bool isHost)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSelectEndChatAnswer called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcSelectEndChatAnswer);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)ansID);
            networkWriter.Write(isHost);
            SendRPCInternal(networkWriter, 0, "RpcSelectEndChatAnswer");
        }

        /// <summary>
        /// Server-side handler for advancing the briefing; no arguments.
        /// </summary>
        protected static void InvokeCmdCmdOnDialogNextStep(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdOnDialogNextStep called on client.");
                return;
            }
            ((PCAction)obj).CmdOnDialogNextStep();
        }

        /// <summary>
        /// Sender for the briefing step. A host calls the command directly.
        /// </summary>
        public void CallCmdOnDialogNextStep()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdOnDialogNextStep called on server.");
                return;
            }
            if (isServer)
            {
                CmdOnDialogNextStep();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdOnDialogNextStep);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdOnDialogNextStep");
        }

        /// <summary>
        /// Client-side handler that advances the dialogue.
        /// </summary>
        protected static void InvokeRpcRpcOnDialogNextStep(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcOnDialogNextStep called on server.");
                return;
            }
            ((PCAction)obj).RpcOnDialogNextStep();
        }

        /// <summary>
        /// Server-only broadcast of the dialogue step.
        /// </summary>
        public void CallRpcOnDialogNextStep()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcOnDialogNextStep called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcOnDialogNextStep);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcOnDialogNextStep");
        }

        /// <summary>
        /// Server-side handler for the argument-free skill activation.
        /// </summary>
        protected static void InvokeCmdCmdOnActivateSkill(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdOnActivateSkill called on client.");
                return;
            }
            ((PCAction)obj).CmdOnActivateSkill();
        }

        /// <summary>
        /// Sender for skill activation. A host skips the message and runs the command in place.
        /// </summary>
        public void CallCmdOnActivateSkill()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdOnActivateSkill called on server.");
                return;
            }
            if (isServer)
            {
                CmdOnActivateSkill();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdOnActivateSkill);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdOnActivateSkill");
        }

        /// <summary>
        /// Client-side handler that activates the first ActiveSkill child.
        /// </summary>
        protected static void InvokeRpcRpcOnActivateSkill(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcOnActivateSkill called on server.");
                return;
            }
            ((PCAction)obj).RpcOnActivateSkill();
        }

        /// <summary>
        /// Server-only broadcast of the activation.
        /// </summary>
        public void CallRpcOnActivateSkill()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcOnActivateSkill called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcOnActivateSkill);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcOnActivateSkill");
        }

        /// <summary>
        /// Reads the trigger as int32 and then the network id, matching the writes in
        /// CallCmdSetPlayerTrigger.
        /// </summary>
        protected static void InvokeCmdCmdSetPlayerTrigger(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSetPlayerTrigger called on client.");
                return;
            }
            ((PCAction)obj).CmdSetPlayerTrigger((PlayerTrigger)reader.ReadInt32(), reader.ReadNetworkId());
        }

        /// <summary>
        /// Sends the trigger and guard netId, or calls the command directly on a host.
        /// </summary>
        public void CallCmdSetPlayerTrigger(PlayerTrigger aTrigger, NetworkInstanceId netId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSetPlayerTrigger called on server.");
                return;
            }
            if (isServer)
            {
                CmdSetPlayerTrigger(aTrigger, netId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSetPlayerTrigger);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The enum is written as an int32, followed by the netId, which may be
            // NetworkInstanceId.Invalid when no guard is involved.
            networkWriter.Write((int)aTrigger);
            networkWriter.Write(netId);
            SendCommandInternal(networkWriter, 0, "CmdSetPlayerTrigger");
        }

        /// <summary>
        /// Client-side handler; the guard is then resolved through ClientScene.
        /// </summary>
        protected static void InvokeRpcRpcSetPlayerTrigger(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetPlayerTrigger called on server.");
                return;
            }
            ((PCAction)obj).RpcSetPlayerTrigger((PlayerTrigger)reader.ReadInt32(), reader.ReadNetworkId());
        }

        /// <summary>
        /// Server-only broadcast of the trigger and netId.
        /// </summary>
        public void CallRpcSetPlayerTrigger(PlayerTrigger aTrigger, NetworkInstanceId netId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetPlayerTrigger called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcSetPlayerTrigger);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write((int)aTrigger);
            networkWriter.Write(netId);
            SendRPCInternal(networkWriter, 0, "RpcSetPlayerTrigger");
        }

        /// <summary>
        /// Each constant is the key for one command or RPC. The sender writes it into the message,
        /// and the static constructor registers the matching handler under it, so every peer must
        /// use identical values.
        /// </summary>
        static int kCmdCmdSetAuthority = 1803075050;
        static int kCmdCmdActivateSkill = -1592574635;
        static int kRpcRpcActivateSkill = 993822015;
        static int kCmdCmdAskForRetry = 1570065135;
        static int kRpcRpcAskForRetry = -228358823;
        static int kCmdCmdAnswerRetry = 191157121;
        static int kRpcRpcAnswerRetry = -1607266837;
        static int kCmdCmdOnRetry = 1573995904;
        static int kRpcRpcOnRetry = 48317674;
        static int kCmdCmdUpdateScore = -69933760;
        static int kRpcRpcUpdateScore = -1868357718;
        static int kCmdCmdPlayerCaught = -1939666010;
        static int kRpcRpcPlayerCaught = -1856233860;
        static int kCmdCmdSelectEndChatAnswer = 57603020;
        static int kRpcRpcSelectEndChatAnswer = -809950154;
        static int kCmdCmdOnDialogNextStep = 1397718511;
        static int kRpcRpcOnDialogNextStep = 1027028421;
        static int kCmdCmdOnActivateSkill = 1564274678;
        static int kRpcRpcOnActivateSkill = 305390944;
        static int kCmdCmdSetPlayerTrigger = 509578942;
        static int kRpcRpcSetPlayerTrigger = 138888852;
        /// <summary>
        /// Runs once for the type before any instance is created, so all handlers are registered
        /// before this component can receive a message.
        /// </summary>
        static PCAction()
        {
            // Each registration binds a key to the Invoke handler that reads that message; a key
            // with no registration has nothing to dispatch to.
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdSetAuthority, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetAuthority));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdActivateSkill, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdActivateSkill));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcActivateSkill, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcActivateSkill));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdAskForRetry, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdAskForRetry));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcAskForRetry, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAskForRetry));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdAnswerRetry, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdAnswerRetry));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcAnswerRetry, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAnswerRetry));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdOnRetry, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdOnRetry));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcOnRetry, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnRetry));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdUpdateScore, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUpdateScore));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcUpdateScore, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUpdateScore));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdPlayerCaught, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPlayerCaught));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcPlayerCaught, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPlayerCaught));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdSelectEndChatAnswer, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSelectEndChatAnswer));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcSelectEndChatAnswer, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSelectEndChatAnswer));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdOnDialogNextStep, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdOnDialogNextStep));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcOnDialogNextStep, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnDialogNextStep));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdOnActivateSkill, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdOnActivateSkill));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcOnActivateSkill, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnActivateSkill));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCAction), kCmdCmdSetPlayerTrigger, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetPlayerTrigger));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCAction), kRpcRpcSetPlayerTrigger, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetPlayerTrigger));
            // Registers this behaviour's name with the network CRC check.
            NetworkCRC.RegisterBehaviour("PCAction", 0);
        }
    }
}
