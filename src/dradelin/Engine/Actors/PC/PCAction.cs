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
    [AddComponentMenu ("evlaVex/Actors/PC/Action")]
    public class PCAction : ActorInteraction
    {
        public const float multiClickMaxDeltaTime = 0.25f;

        public NetPlayer.PCRole role;
        public float turnSmoothing = 15f;			// A smoothing value for turning the player.
        public float speedDampTime = 0.1f;

        public float smokeDuration = 5f;
        public float invisibleDuration = 3f;

        public bool caught { get; set; }
        public bool disabled;
        public bool pausedDisabled { get; set; }
        private List<GameObject> touchList = new List<GameObject>();
        public GameObject charHead;

        // passive skills
        public class PassiveSkillUpgrade
        {
            public HudSkillBar skillHud;
            public bool experiencedHack = false;
            public float dataDownloadBonus = 1;
            public bool falseMistake = false;

            protected float moveSpeedBonus = 1;

            public bool extraPusher = false;
            public bool alarmMaster = false;

            public PassiveSkillUpgrade()
            {

            }

            public float GetMoveSpeedBonus()
            {
                return moveSpeedBonus;
            }

            public void SetMoveSpeedBonus(PCController pcCtrl, float bonus)
            {
                if (!pcCtrl)
                    return;
                moveSpeedBonus = bonus;

                pcCtrl.runSpeed = pcCtrl.runSpeed * moveSpeedBonus;
                pcCtrl.walkSpeed = pcCtrl.walkSpeed * moveSpeedBonus;
            }
        }

        public PCController m_pcCtrl { get; set; }

        protected GameObject target { get; private set; }
        private GameObject prevTarget;
        private GameObject[] oldTouches;
        private int clickCount;
        private float clickTime;
        private bool wasClicked;
        private bool clickAfterDoubleClick;
        public HudPC currentPlayerHUD { get; set; }

        public PassiveSkillUpgrade passiveSkillUpgrade { get; set; }
        public Transform smokeFX;

        public Coroutine invisibilityRoutine { get; set; }
        public Coroutine roomHackRoutine { get; set; }

        // Invisibility animations
        public Animator[] animInvisible;

        // Hacking animations
        public Animator animHackDevice;
        public Animator[] animRoomHack;

        protected MinigameHandler m_minigameHandler;
        protected MinigameSelection m_minigameMessage;

        protected GameObject goController;

        protected Camera mainCam;

        public JailManager m_JailMgr { get; set; }

        // =========================================================================
        public override void OnStartServer()
        {
            base.OnStartServer();
            // set the player controller
            PlayerData.SetPlayerController(this.role, GetComponent<PCController>());
        }

        // Set the player controller in PlayerData for all players - needed after kick/spectate
        public override void OnStartClient()
        {
            base.OnStartClient();
            // set the player controller
            PlayerData.SetPlayerController(this.role, GetComponent<PCController>());
        }
        // =========================================================================
        protected virtual void Awake()
        {
            wasClicked = false;
            clickAfterDoubleClick = false;

            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.GameStarted += HandleGameStart;
            GameEvents.GameEnded += HandleGameEnd;
            GameEvents.EndMissionDialog += HandleGameEnd;
            GameEvents.GameUnloading += HandleGameUnload;

            GameEvents.GamePaused += HandleGamePaused;

            passiveSkillUpgrade = new PassiveSkillUpgrade();

            invisibilityRoutine = null;
            roomHackRoutine = null;
        }

        [Command]
        void CmdSetAuthority(NetworkIdentity identity) {
            if (identity == null || !identity.localPlayerAuthority) {
                UnityEngine.Debug.LogWarning("CmdSetAuthority[localPlayerAuthority must be set to true]");
                return;
            }
            if ((identity.clientAuthorityOwner != null && identity.clientAuthorityOwner != connectionToClient) ||
                (identity.connectionToClient != null && identity.connectionToClient != connectionToClient)) {
                UnityEngine.Debug.LogWarning("CmdSetAuthority[owned by another client]");
                return;
            }
            if (identity.clientAuthorityOwner != connectionToClient) {
                identity.AssignClientAuthority(connectionToClient);
                UnityEngine.Debug.Log("CmdSetAuthority[AssignClientAuthority]");
            } else {
                UnityEngine.Debug.Log("CmdSetAuthority[clientAuthorityOwner Not Found]");
            }
        }

        public void SetAuthority(GameObject anObject) {
            if (!isLocalPlayer) { return; }
            NetworkIdentity aNetId = anObject.GetComponent <NetworkIdentity>();

            if (aNetId && aNetId.localPlayerAuthority && !aNetId.hasAuthority) {
                UnityEngine.Debug.Log("PCAction::SetAuthority("+ anObject +")");
                CmdSetAuthority(aNetId);
            } else if (aNetId && !aNetId.localPlayerAuthority) {
                UnityEngine.Debug.LogWarning("localPlayerAuthority must be set to true");
            }
        }

        protected virtual void OnDestroy()
        {
            GameEvents.GamePaused -= HandleGamePaused;
            GameEvents.GameUnloading -= HandleGameUnload;
            GameEvents.EndMissionDialog -= HandleGameEnd;
            GameEvents.GameEnded -= HandleGameEnd;
            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.GameInitializing -= HandleGameInit;
        }

        protected override void Start()
        {
            base.Start();
            m_pcCtrl = GetComponent<PCController>();
            mainCam = m_pcCtrl.MainCamera;
            caught = false;
            target = prevTarget = null;

            goController = GameObject.FindGameObjectWithTag("GameController");
            if (goController != null && goController.GetComponent<JailManager>() != null)
                    m_JailMgr = goController.GetComponent<JailManager>();
        }

        // smoke screen grenade effect
        IEnumerator ActiveSmokeFX()
        {
            if (!smokeFX)
                yield break;

            smokeFX.gameObject.SetActive(true);
            // wait smoke duration
            if (smokeDuration > 0)
                yield return new WaitForSeconds(smokeDuration);

            // disable
            smokeFX.gameObject.SetActive(false);
        }

        // Room hacking from an external source, e.g. from a PC
        public void ActivateRoomHack(float duration) {
            if (roomHackRoutine != null)
                return;
            roomHackRoutine = StartCoroutine(ActivateRoomHackRoutine(duration));
        }

        public IEnumerator ActivateRoomHackRoutine(float duration) {
            // Do hacking animations
            SetRoomHackAnims(true);

            // wait duration
            if (duration > 0)
                yield return new WaitForSeconds(duration);

            // Turn off animations
            SetRoomHackAnims(false);

            roomHackRoutine = null;
        }

        public void SetRoomHackAnims(bool active) {

            if (active && animRoomHack != null && animRoomHack.Length > 0) {
                foreach (Animator a in animRoomHack) {
                    a.SetTrigger("RoomHack");
                }
            }
            if (animHackDevice) {
                animHackDevice.SetBool("HackDevice", active);
            }
        }

        public void ActiveInvisibility(float duration)
        {
            if (invisibilityRoutine != null)
                return;
            invisibilityRoutine = StartCoroutine(ActiveInvisible(duration));
        }

        public IEnumerator ActiveInvisible(float duration)
        {
            SetInvisibilityAnims(true);
            SendMessage("OnInvisibility", true, SendMessageOptions.DontRequireReceiver);
            

            // wait duration
            if (duration > 0)
                yield return new WaitForSeconds(duration);

            // Turn off animations
            SetInvisibilityAnims(false);
            SendMessage("OnInvisibility", false, SendMessageOptions.DontRequireReceiver);
            invisibilityRoutine = null;
        }

        public void SetInvisibilityAnims(bool active)
        {
            if (animInvisible == null || animInvisible.Length < 1)
                return;

            foreach (Animator a in animInvisible) {
                a.SetBool("Invisibility", active);
            }
        }

        // Update is called once per frame
        public virtual void Update()
        {
            if (!m_pcCtrl)
                return;

            if (!mainCam)
            {
                // set again
                mainCam = m_pcCtrl.MainCamera;
            }

            if (!mainCam)
                return;

            if (disabled || pausedDisabled)
                return;

            // don't process interaction before start tutorial
            if (PlayerAccount.IsTutorial())
                return;

            if (isLocalPlayer && m_pcCtrl.inputHandler && Singleton<InputInterface>.instance.GetButtonDown(m_pcCtrl.inputHandler.useSkill))
                ActivateSkill();

            oldTouches = new GameObject[touchList.Count];
            touchList.CopyTo(oldTouches);
            touchList.Clear();

            RaycastHit hitInfo;
            Ray ray;

            if (MouseOnLocalScreen())
            {
                // Handles for mouse event
                ray = mainCam.ScreenPointToRay(Input.mousePosition);
                target = null;
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << Singleton<Layers>.instance.interactive))
                {
                    target = hitInfo.transform.gameObject;
                }

                if (prevTarget != target)
                    GameEvents.TriggerOverObject(target);

                if (Input.GetMouseButtonDown(0))
                {
                    if (Time.time > clickTime + multiClickMaxDeltaTime)
                        clickCount = 0;
                    if (clickCount++ == 0)
                    {
                        clickTime = Time.time;
                        if (clickAfterDoubleClick)
                        {
                            SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                            if (target != null)
                                target.SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                        }
                        else
                        {
                            SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
                            if (target != null)
                                target.SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    else if (clickCount == 2)
                    {
                        wasClicked = true;
                        clickAfterDoubleClick = true;
                        SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                        if (target != null)
                            target.SendMessage("OnDoubleTouchDown", SendMessageOptions.DontRequireReceiver);
                    }
                }

                if (Input.GetMouseButton(0))
                {
                    if (clickAfterDoubleClick)
                        wasClicked = true;
                    SendMessage("OnTouchStay", wasClicked, SendMessageOptions.DontRequireReceiver);
                    if (target != null)
                        target.SendMessage("OnTouchStay", wasClicked, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    wasClicked = false;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    if (target != null)
                    {
                        target.SendMessage("OnTouchUp", SendMessageOptions.DontRequireReceiver);
                        touchList.Add(target);

                        GameEvents.TriggerObjectSelected(target);
                    }
                }
            }

            if (!Input.mousePresent && Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    ray = mainCam.ScreenPointToRay(touch.position);

                    target = null;
                    if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << Singleton<Layers>.instance.interactive))
                    {
                        target = hitInfo.transform.gameObject;
                        touchList.Add(target);
                    }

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
                        case TouchPhase.Canceled:
                            if (target != null)
                                target.SendMessage("OnTouchExit", SendMessageOptions.DontRequireReceiver);
                            break;
                    }
                }

                foreach (GameObject last in oldTouches)
                {
                    if (!touchList.Contains(last))
                        last.SendMessage("OnTouchExit");
                }
            }
        }

        public virtual void LateUpdate()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            prevTarget = target;
        }

        // NETWORK STUFF
        //--------------------------------------------------------------------------

        // User Invocated public function, e.g. ActivateSkill()
        public void ActivateSkill(int skillID)
        {
            if (isLocalPlayer && hasAuthority)
                CmdActivateSkill(skillID);
        }

        [Command]
        public void CmdActivateSkill(int skillID)
        {
            RpcActivateSkill(skillID);
        }

        [ClientRpc]
        public void RpcActivateSkill (int skillID){

            ActiveSkill[] skls = GetComponentsInChildren<ActiveSkill>();
            foreach (ActiveSkill s in skls)
            {
                if (s == null) {
                    continue;
                }
                if (s.skillID == skillID)
                {
                    s.OnNetActivation();
                }
            }
        }


        //---------------------------- Retry Requests -------------------------------
        public void AskForRetry() {
            if (hasAuthority)
            {
                CmdAskForRetry();
            }
        }

        [Command]
        void CmdAskForRetry() {
            RpcAskForRetry();
        }

        [ClientRpc]
        void RpcAskForRetry() {
            if (PlayerData.isRestarting) {
                return;
            }
            GameEvents.TriggerPopUpAskRetry(-1, true, m_pcCtrl);
        }

        public void AnswerRetry(int role, bool answer) {
            if (hasAuthority)
            {
                CmdAnswerRetry(role, answer);
            }
        }

        [Command]
        void CmdAnswerRetry(int role, bool answer) {
            RpcAnswerRetry(role, answer);
        }

        [ClientRpc]
        void RpcAnswerRetry(int _role, bool answer) {
            if (PlayerData.isRestarting) {
                return;
            }
            if (_role != (int)role) {
                return;
            }
            GameEvents.TriggerPopUpAnswerRetry((int)_role, answer, m_pcCtrl);
        }

        public void OnRetry() {
            if (hasAuthority)
            {
                CmdOnRetry();
            }
        }

        [Command]
        void CmdOnRetry() {
            RpcOnRetry();
        }

        [ClientRpc]
        void RpcOnRetry() {
            if (PlayerData.isRestarting) {
                return;
            }
            PlayerData.isRestarting = true;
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
            m_minigameHandler = GetComponent<MinigameHandler>();
            SetSkillHud();
        }

        void HandleGameEnd() {
            enabled = false;
        }

        protected virtual void HandleGameUnload()
        {
        }
        //-----------------------------------------------------------------------
        
        private void HandleGamePaused(bool paused, PCController pauseCtrl)
        {
            if (pauseCtrl != m_pcCtrl)
                return;

            pausedDisabled = paused;
        }

        //---------------------------------------------------

        public virtual void SetSkillHud()
        {
            Transform hudPlayerParent = null;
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

            if (passiveSkillUpgrade != null && hudPlayerParent)
            {
                passiveSkillUpgrade.skillHud = hudPlayerParent.GetComponentInChildren<HudSkillBar>(true);
            }
        }

        public virtual void OnTargetReached()
        {
            clickAfterDoubleClick = false;
        }

        // indicate whether mouse button is on this screen in local mutiplayer mode
        protected bool MouseOnLocalScreen()
        {
            if (!m_pcCtrl || !Singleton<InputInterface>.instance || !Singleton<InputInterface>.instance.mousePresent)
                return false;

            if (!PlayerData.IsLocalMultiplayer())
                return true;

            if (m_pcCtrl.controlType != PCController.ControlType.Keyboard)
                return false;

            // local screen -> mouse position is valid
            if (Singleton<InputInterface>.instance.mousePosition.x < m_pcCtrl.MainCamera.pixelWidth &&
                PlayerData.IsPlayer1(m_pcCtrl))
            {
                return true;
            } else 
            if (Singleton<InputInterface>.instance.mousePosition.x > m_pcCtrl.MainCamera.pixelWidth &&
                PlayerData.IsPlayer2(m_pcCtrl))
            {
                return true;
            }
            
            return false;
        }

        // popup shared score
        [Command]
        void CmdUpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value) {
            RpcUpdateScore(scoreType, pos, aRole, value);
        }

        [ClientRpc]
        void RpcUpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value) {
            Singleton<ScoreManager>.instance.UpdateLocalScore(scoreType, pos, aRole, value);
        }

        public void UpdateScore(ScoreManager.ScoreType scoreType, Vector3 pos, NetPlayer.PCRole aRole, int value)
        {
            if (isLocalPlayer) {
                CmdUpdateScore(scoreType, pos, aRole, value);
            }
        }

        // player jailed
        [Command]
        void CmdPlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, 
                                             float stealthJailTimer, float hackerJailTimer) 
        {
            RpcPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
        }

        [ClientRpc]
        void RpcPlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, 
                                             float stealthJailTimer, float hackerJailTimer) 
        {
            m_JailMgr.LocalPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
        }

        public void PlayerCaught(bool stealthCaught, bool hackerCaught, float timeBeforeGameOver, 
                                                     float stealthJailTimer, float hackerJailTimer)
        {
            if (isLocalPlayer) {
                CmdPlayerCaught(stealthCaught, hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
            }
        }

        // end chat
        public void SelectEndChatAnswer(int ansID) {
            if (!hasAuthority)
                 return;

            CmdSelectEndChatAnswer(ansID, true);
        }

        [Command]
        void CmdSelectEndChatAnswer(int ansID, bool isHost) {
            RpcSelectEndChatAnswer(ansID, isHost);
        }

        [ClientRpc]
        void RpcSelectEndChatAnswer(int ansID, bool isHost) {
            GUIEvents.TriggerLobbyChatAnswer(ansID, isHost);
        }

        // mission briefing next step
        public void OnDialogNextStep() {
            if (!hasAuthority)
                return;

            CmdOnDialogNextStep();
        }

        [Command]
        void CmdOnDialogNextStep() {
            RpcOnDialogNextStep();
        }

        [ClientRpc]
        void RpcOnDialogNextStep() {
            GameEvents.TriggerDialogNextStepEvent(0);
        }

        // activate skill
        public void ActivateSkill()
        {
            CmdOnActivateSkill();
        }

        [Command]
        void CmdOnActivateSkill() {
            RpcOnActivateSkill();
        }

        [ClientRpc]
        void RpcOnActivateSkill() {
            if (GetComponentInChildren<ActiveSkill>()) {
                GetComponentInChildren<ActiveSkill>().OnActivate();
            }
        }

        //  Player triggers
        [Command]
        void CmdSetPlayerTrigger(PlayerTrigger aTrigger, NetworkInstanceId netId) {

            ActorController guard = null;
            if (netId != NetworkInstanceId.Invalid) {
                GameObject guardObj = NetworkServer.FindLocalObject(netId);
                if (guardObj) {
                    guard = guardObj.GetComponent<ActorController>();
                }
            }
            _SetPlayerTrigger(aTrigger, guard);
            RpcSetPlayerTrigger(aTrigger, netId);
        }

        [ClientRpc]
        void RpcSetPlayerTrigger(PlayerTrigger aTrigger, NetworkInstanceId netId) {
            ActorController guard = null;
            if (netId != NetworkInstanceId.Invalid) {
                GameObject guardObj = ClientScene.FindLocalObject(netId);
                if (guardObj) {
                    guard = guardObj.GetComponent<ActorController>();
                }
            }
            _SetPlayerTrigger(aTrigger, guard);
        }

        void _SetPlayerTrigger(PlayerTrigger aTrigger, ActorController guard) {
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
            
        public void SetPlayerTrigger(PlayerTrigger trigger, NetworkInstanceId netId) {
            if (isLocalPlayer) {
                CmdSetPlayerTrigger(trigger, netId);
            }
        }

    }
}
