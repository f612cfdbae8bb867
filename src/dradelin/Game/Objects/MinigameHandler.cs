/*
 * Runs one player's single-player and co-op minigames and keeps every networked copy of that
 * player in step. When the game initialises, the component caches the player's controller, action
 * and audio components and clones two halos. When the game starts, it finds the scene's co-op door
 * and alarm and this player's HUD action panel and chrono. MinigameCoroutine and
 * CoopMinigameCoroutine then poll one minigame per frame until success, failure, capture, leaving
 * or timeout, and report through Command methods that run on the server and ClientRpc methods that
 * run on every client. Each Command and Rpc pairs a Call sender that writes its arguments with a
 * static Invoke reader that reads them in the same order, and both are registered under a shared
 * constant in the static constructor.
 */
using System.Collections;
using UnityEngine.Networking;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Networking;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;

namespace dradelin.Game.Objects
{
    using Engine.Objects;

    using UnityEngine;

    /// <summary>
    /// Adds the component to the editor's Add Component menu under this path. The static Invoke
    /// readers cast their NetworkBehaviour argument to this class, so NetBehaviour supplies the
    /// isLocalPlayer, hasAuthority and isServer flags used throughout.
    /// </summary>
    [AddComponentMenu("xlDev/Managers/MinigameHandler")]
    public class MinigameHandler : NetBehaviour
    {

        /// <summary>
        /// Spam minigame chosen when the selection's type is InputSpam. If it is unassigned,
        /// MinigameCoroutine ends before touching the HUD or sending any start message.
        /// </summary>
        public InputSpam MGinputSpam;

        /// <summary>
        /// Combo minigame chosen when the selection's type is InputCombo. It has the same early
        /// exit as the spam field when unassigned.
        /// </summary>
        public InputCombo MGInputCombo;

        /// <summary>
        /// Prefab cloned twice in HandleGameInit, once for the stealth halo and once for the hacker
        /// halo. Both clones are read for an AlarmHaloAnimation component, so the prefab needs one.
        /// </summary>
        public GameObject haloGO;


        /// <summary>
        /// Overwritten from this object in HandleGameInit. It supplies the camera hooks and the
        /// player-1 test that picks the chrono slot.
        /// </summary>
        public PCController m_pcCtrl;
        /// <summary>
        /// HUD chrono found in HandleGameStart. The three chrono helpers at the end of the class
        /// return without effect while it is null.
        /// </summary>
        private HudAlarmChrono chrono;

        /// <summary>
        /// Selection of the running minigame, stored by each coroutine after its guards.
        /// MinigameStart, HandleMinigameInput and the success, fail and leave handlers read its
        /// NetworkIdentity, so one of the coroutines must have set it before any of them runs.
        /// </summary>
        private MinigameSelection m_minigameParam;
        /// <summary>
        /// Supplies the player's role, cast to int as the 0/1 index of co-op interactions, and the
        /// caught flag. Either coroutine treats that flag as an immediate end.
        /// </summary>
        private PCAction       m_pcAction;

        /// <summary>
        /// Door and alarm taken from the object tagged Minigame in HandleGameStart. Both stay null
        /// when no such object exists, and then most door methods and the door branch of the co-op
        /// coroutine return early.
        /// </summary>
        private MinigameCoopDoor coopDoor;
        private CoopAlarm        m_coopAlarm;

        /// <summary>
        /// Halo clone and its animation. The stealth pair and the hacker pair are always started
        /// together at the co-op target by RpcStartCoopMinigame and stopped together.
        /// </summary>
        private GameObject m_haloStealth;
        private AlarmHaloAnimation m_haloStealthAnim;

        private GameObject m_haloHacker;
        private AlarmHaloAnimation m_haloHackerAnim;

        /// <summary>
        /// Optional audio hook. When present, HandleMinigameInput notifies it on every minigame
        /// input.
        /// </summary>
        private PCAudio m_PCAudio;

        /// <summary>
        /// Action panel for this player's HUD slot. It stays null without a HUD, and every use
        /// tests it first.
        /// </summary>
        public HudActionPanel m_actionPanel { get; set; }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDestroy pairs the static GameEvents handlers
        /// with this instance's lifetime. Without the removal, a destroyed component would still be
        /// invoked.
        /// </summary>
        private void Awake()
        {
            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.GameStarted += HandleGameStart;
        }

        private void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.GameInitializing -= HandleGameInit;
        }

        /// <summary>
        /// Caches components from this object and creates the halos. It runs on every instance,
        /// local or remote, so each copy owns the halos that the Rpcs later show or hide.
        /// </summary>
        private void HandleGameInit()
        {
            m_pcCtrl = GetComponent<PCController>();
            m_pcAction = GetComponent<PCAction>();

            // The clones are created without a parent, so they sit at the scene root. SetHaloPos
            // places them in world coordinates.
            m_haloStealth = Instantiate(haloGO);
            m_haloStealthAnim = m_haloStealth.GetComponent<AlarmHaloAnimation>();

            m_haloHacker = Instantiate(haloGO);
            m_haloHackerAnim = m_haloHacker.GetComponent<AlarmHaloAnimation>();

            m_PCAudio = GetComponent<PCAudio>();
        }

        /// <summary>
        /// Looks up scene and HUD references once the game has started. Any reference it cannot
        /// find stays null, which the later guards rely on.
        /// </summary>
        private void HandleGameStart()
        {
            // FindGameObjectWithTag returns a single object, so one tagged holder provides both
            // the door and the alarm.
            GameObject minigameHolder = GameObject.FindGameObjectWithTag("Minigame");

            if (minigameHolder)
            {
                coopDoor = minigameHolder.GetComponent<MinigameCoopDoor>();
                m_coopAlarm = minigameHolder.GetComponent<CoopAlarm>();
            }

            // Each link of the GUIManager, HUD and HUD-component chain is tested. A scene without
            // that chain leaves m_actionPanel null instead of throwing.
            if (Singleton<dradelin.Game.GUI.GUIManager>.instance &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>())
            {
                // Player 1 maps to panel 0 and any other player to panel 1. The hudActionPanel
                // array therefore needs two entries for the second player.
                int currentIndex = PlayerData.IsPlayer1(GetComponentInParent<PCController>()) ? 0 : 1;
                m_actionPanel = Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>().hudActionPanel[currentIndex];
            }

            // The same chain is tested, plus the hudAlarmChrono reference. The HudAlarmChrono
            // component is then fetched from that object.
            if (Singleton<dradelin.Game.GUI.GUIManager>.instance &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>() &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>().hudAlarmChrono)
            {
                chrono =
                    Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>().hudAlarmChrono.GetComponent<dradelin.Game.GUI.HudAlarmChrono>();
            }
        }


        /// <summary>
        /// Drives a single-player minigame for the local player from start to outcome. Remote
        /// copies and a null selection end the coroutine at once. The currentPlayerHUD argument is
        /// not read here.
        /// </summary>
        public IEnumerator MinigameCoroutine(MinigameSelection messageParameter, HudPC currentPlayerHUD)
        {
            if(!isLocalPlayer || messageParameter == null)
                yield break;

            m_minigameParam = messageParameter;

            Minigame minigame = null;

            // Only InputCombo and InputSpam are handled. The matching field must be assigned or
            // the coroutine ends before the panel is switched.
            if (messageParameter.minigameType == MinigameSelection.MinigameType.InputCombo)
            {
                if (MGInputCombo == null) yield break;

                minigame = MGInputCombo;

                if (m_actionPanel)
                {
                    m_actionPanel.ActivateMinigame(MinigameSelection.MinigameType.InputCombo);
                }
            }
            else if (messageParameter.minigameType == MinigameSelection.MinigameType.InputSpam)
            {
                if(MGinputSpam == null)
                    yield break;

                if (m_actionPanel)
                {
                    m_actionPanel.ActivateMinigame(MinigameSelection.MinigameType.InputSpam);
                }

                minigame = MGinputSpam;
            }

            // The instruction text shown on the panel comes from the chosen minigame.
            if (m_actionPanel && minigame)
            {
                m_actionPanel.SetPanelText(HudActionPanel.LabelledPanel.MinigameInstruction, minigame.GetMinigameInstruction());
            }
            
            // Stores the running minigame on the selection so that code holding the selection can
            // reach it.
            messageParameter.minigame = minigame;
            minigame.StartMinigame(messageParameter.minigameDifficulty, messageParameter.minigameDuration);
            // Switches the camera to minigame mode and asks the server to start this player's
            // chrono on every client.
            MinigameStart();

            // The timer gains each frame's deltaTime before the checks. With a 5 second duration
            // and 0.02 second frames, the loop runs about 250 frames. Failure is tested before
            // completion, so a frame that shows both counts as failure.
            float timer = 0f;

            while (timer < messageParameter.minigameDuration)
            {
                timer += Time.deltaTime;

                // Being caught ends the attempt as a failure even while the minigame itself is
                // still running.
                if ((minigame != null && minigame.minigameFailed) || m_pcAction.caught )
                {
                    HandleMinigameFail();
                    yield break;
                }

                if (minigame != null && minigame.minigameCompleted)
                {
                    HandleMinigameSuccess();
                    yield break;
                }
               
                // Resumes on the next frame.
                yield return null;
            }
            
            // Reaching the duration without completion counts as failure.
            HandleMinigameFail();
        }

        /// <summary>
        /// Drives a co-op minigame for the local player. The door branch initialises the door,
        /// waits for it to run, starts it with this player's role, then each frame checks cancel
        /// while waiting, readiness, failure, success and timeout. The alarm branch initialises and
        /// joins the alarm, then checks capture, leaving, failure, success and timeout. The
        /// selection is stored before its type is read.
        /// </summary>
        public IEnumerator CoopMinigameCoroutine(MinigameSelection messageParameter, HudPC currentPlayerHUD)
        {
            if (!isLocalPlayer)
                yield break;

            m_minigameParam = messageParameter;

            // The door branch ends the coroutine in every path, so the code after it runs only for
            // other types.
            if (messageParameter.minigameType == MinigameSelection.MinigameType.CoopDoor)
            {
                // Without the door or the action component there is nothing to drive, so the
                // coroutine stops before any HUD change.
                if (coopDoor == null || m_pcAction == null)
                    yield break;

                if (m_actionPanel)
                {
                    m_actionPanel.ActivateMinigame(MinigameSelection.MinigameType.CoopDoor);
                }
                
                if (m_actionPanel && coopDoor)
                {
                    m_actionPanel.SetPanelText(HudActionPanel.LabelledPanel.MinigameInstruction, coopDoor.GetMinigameInstruction());
                }

                // Asks the server to draw a seed and initialise the door with this difficulty on
                // every client.
                CoopInitMinigame(CoopMinigame.MinigameType.CoopDoor, messageParameter.minigameDifficulty);

                // Waits at the end of each frame until the door reports it is running. If either
                // player's interaction shows left, the coroutine ends without sending a fail or
                // leave message.
                while (!coopDoor.minigameRunning)
                {
                    if (coopDoor.minigameRunning)
                        break;

                    if (coopDoor.GetCoopGameInteraction(0).left || coopDoor.GetCoopGameInteraction(1).left)
                    {
                        yield break;
                    }

                    yield return new WaitForEndOfFrame();
                }

                // The role doubles as the index of this player's door interaction; 1 - role is the
                // partner index used by the door commands.
                int currentRole = (int)m_pcAction.role;
                // The door receives the trigger's transform along with the difficulty, duration
                // and role.
                coopDoor.StartMinigame(messageParameter.trigger.transform,messageParameter.minigameDifficulty, messageParameter.minigameDuration, currentRole);
                MinigameStart();
                // Asks the server for the halo position at the trigger's sphere collider. Clients
                // whose player has this role then show both halos.
                CoopMinigameStart(messageParameter.trigger.gameObject, currentRole);

                // Yields one frame so that the first check of the loop happens on the next frame.
                yield return null;

                // Unlike MinigameCoroutine, the timer grows after the checks, so the last pass is
                // checked while the timer is still below the duration.
                float timer = 0;
                while (timer < messageParameter.minigameDuration)
                {
                    // Player 0 ready, player 1 not, and player 0 pressing cancel abandons the
                    // wait. The local role's ready flag is cleared, the door's fail routine
                    // starts, role 0 is reported as leaving, and the attempt fails.
                    if (coopDoor.GetCoopDoorInteraction(0).ready && !coopDoor.GetCoopDoorInteraction(1).ready && CheckWaitingCancel(0))
                    {
                        coopDoor.GetCoopDoorInteraction(currentRole).ready = false;
                        StartCoroutine(coopDoor.OnMinigameFail());
                        CoopMinigameLeft(0, CoopMinigame.MinigameType.CoopDoor);
                        HandleMinigameFail();
                        yield break;
                    }

                    // Mirror case: player 1 is ready alone and cancels, so role 1 is reported as
                    // leaving.
                    if (!coopDoor.GetCoopDoorInteraction(0).ready && coopDoor.GetCoopDoorInteraction(1).ready && CheckWaitingCancel(1))
                    {
                        coopDoor.GetCoopDoorInteraction(currentRole).ready = false;
                        StartCoroutine(coopDoor.OnMinigameFail());
                        CoopMinigameLeft(1, CoopMinigame.MinigameType.CoopDoor);
                        HandleMinigameFail();
                        yield break;
                    }

                    // Both players ready hides the halos. This runs on every frame both stay
                    // ready, and StopHalo returns at once for halos that are already inactive.
                    if (coopDoor.GetCoopDoorInteraction(0).ready && coopDoor.GetCoopDoorInteraction(1).ready)
                    {
                        StopHalo(m_haloStealth, m_haloStealthAnim);
                        StopHalo(m_haloHacker, m_haloHackerAnim);
                    }

                    // An end without success, or the player being caught, clears this role's ready
                    // flag and fails the attempt.
                    if ((!coopDoor.m_minigameSuccess && coopDoor.m_minigameEnded) || m_pcAction.caught )
                    {
                        coopDoor.GetCoopDoorInteraction(currentRole).ready = false;
                        HandleMinigameFail();
                        yield break;
                    }
                    // Success awards co-op score at the trigger's position before the success
                    // handler stops the minigame.
                    if (coopDoor.m_minigameSuccess)
                    {
                        ScoreManager.UpdateScore(ScoreManager.ScoreType.CoopMiniGame, messageParameter.trigger.transform.position);
                        HandleMinigameSuccess();
                        yield break;
                    }

                    // A failed door without success reports this role as leaving and ends without
                    // calling the fail handler.
                    if (!coopDoor.minigameSuccess && coopDoor.minigameFailed)
                    {
                        CoopMinigameLeft(currentRole, coopDoor.minigameType);
                        yield break;
                    }

                    timer += Time.deltaTime;
                    yield return null;
                }
                // Timeout hides both halos, then reports failure.
                StopHalo(m_haloStealth, m_haloStealthAnim);
                StopHalo(m_haloHacker, m_haloHackerAnim);

                HandleMinigameFail();
                yield break;
            }

            // Alarm path. For any type other than CoopAlarm, minigame stays null and the coroutine
            // ends below.
            CoopMinigame minigame = null;

            if (messageParameter.minigameType == MinigameSelection.MinigameType.CoopAlarm)
            {
                minigame = m_coopAlarm;

                if (m_actionPanel)
                {
                    m_actionPanel.ActivateMinigame(MinigameSelection.MinigameType.CoopAlarm);
                }
            }

            if (minigame == null)
            {
                yield break;
            }

            if (m_actionPanel && minigame)
            {
                m_actionPanel.SetPanelText(HudActionPanel.LabelledPanel.MinigameInstruction, minigame.GetMinigameInstruction());
            }

            // Initialisation, joining and clearing this role's left flag all happen before the
            // loop. That way a left flag that is already set does not end the loop on its first
            // frame.
            CoopInitMinigame(minigame.minigameType, messageParameter.minigameDifficulty);
            CoopJoinMinigame((int)m_pcAction.role, minigame.minigameType);
            minigame.GetCoopGameInteraction((int)m_pcAction.role).left = false;

            float mgTimer = 0;
            while (mgTimer < messageParameter.minigameDuration)
            {
                // Being caught here starts only the alarm's own fail routine. No fail handler or
                // stop command is sent from this branch.
                if (m_pcAction.caught)
                {
                    StartCoroutine(minigame.OnMinigameFail());
                    yield break;
                }

                // The left flag is set outside this method. When it is set, this role is reported
                // as leaving, which resets the camera and notifies the server's triggers.
                if (minigame.GetCoopGameInteraction((int) m_pcAction.role).left)
                {
                    CoopMinigameLeft((int) m_pcAction.role, minigame.minigameType);
                    yield break;
                }

                // Failure without success goes through the fail handler, which ends the selection
                // and sends the stop command.
                if (!minigame.minigameSuccess && minigame.minigameFailed)
                {
                    HandleMinigameFail();
                    yield break;
                }
                // Success awards co-op score at the trigger's position, then stops the minigame as
                // a success.
                if (minigame.minigameSuccess)
                {
                    ScoreManager.UpdateScore(ScoreManager.ScoreType.CoopMiniGame, messageParameter.trigger.transform.position);
                    HandleMinigameSuccess();
                    yield break;
                }

                // The timer grows after the checks, as in the door loop.
                mgTimer += Time.deltaTime;
                yield return null;
            }

            // Timeout starts the alarm's fail routine on this client and reports failure through
            // the handler.
            StartCoroutine(minigame.OnMinigameFail());
            HandleMinigameFail();
        }

        /// <summary>
        /// Reports whether the given player's cancel button reads as pressed this frame. Outside
        /// local multiplayer the argument is replaced by 0, so the single local controller's cancel
        /// is read whichever side is waiting. In local multiplayer, 0 reads the stealth player's
        /// handler and any other value reads the hacker's. A missing controller or handler, or an
        /// empty button name, gives false.
        /// </summary>
        bool CheckWaitingCancel(int playerID)
        {
            if (!PlayerData.IsLocalMultiplayer())
            {
                playerID = 0;

                // The controller is looked up twice, once for the null test and once for its
                // handler, so both lookups must return the same controller.
                if (PlayerData.GetPlayerControllerById((PCController.PlayerId) playerID) == null ||
                    PlayerData.GetPlayerControllerById((PCController.PlayerId) playerID).inputHandler == null)
                    return false;

                string cancelButton =
                    PlayerData.GetPlayerControllerById((PCController.PlayerId) playerID).inputHandler.cancel;

                if (string.IsNullOrEmpty(cancelButton))
                    return false;

                return Singleton<InputInterface>.instance.GetButtonDown(cancelButton);
            }
            else
            {
                if (playerID == 0)
                {
                    if (PlayerData.stealth == null || PlayerData.stealth.inputHandler == null)
                        return false;

                    string cancelButton = PlayerData.stealth.inputHandler.cancel;

                    if (string.IsNullOrEmpty(cancelButton))
                        return false;

                    return Singleton<InputInterface>.instance.GetButtonDown(cancelButton);
                }
                else
                {
                    if (PlayerData.hacker == null || PlayerData.hacker.inputHandler == null)
                        return false;

                    string cancelButton = PlayerData.hacker.inputHandler.cancel;

                    if (string.IsNullOrEmpty(cancelButton))
                        return false;

                    return Singleton<InputInterface>.instance.GetButtonDown(cancelButton);
                }
            }

        }

        /// <summary>
        /// Enters minigame mode for the local player. It switches the camera, then, with authority
        /// and a valid network id on the selection, sends CmdStartMinigame.
        /// </summary>
        private void MinigameStart()
        {
            if (!isLocalPlayer) return;

            if (m_pcCtrl && m_pcCtrl.m_cameraControl)
            {
                m_pcCtrl.m_cameraControl.OnMinigameStart();
            }

            // The selection must carry a NetworkIdentity, because its netId names the target sent
            // to the server.
            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;

            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CallCmdStartMinigame(id);
            }
        }

        /// <summary>
        /// Runs on the server and relays the start to every client through RpcStartMinigame.
        /// </summary>
        [Command]
        private void CmdStartMinigame(NetworkInstanceId gameObjectId)
        {
            CallRpcStartMinigame();
        }

        /// <summary>
        /// Runs on each client's copy of this player. It starts this player's chrono slot and
        /// resets its progress to 0; the bool picks player 1's slot or the other one.
        /// </summary>
        [ClientRpc]
        private void RpcStartMinigame()
        {
            if (m_pcCtrl)
            {
                if (PlayerData.IsPlayer1(m_pcCtrl))
                {
                    MinigameStartChrono(true);
                    MinigameProgressChrono(0f, true);
                }
                else
                {
                    MinigameStartChrono(false);
                    MinigameProgressChrono(0f, false);
                }
            }
        }

        /// <summary>
        /// Local-only request for the server to place the co-op halos at the target. The role is
        /// passed through so clients can tell whose start this is.
        /// </summary>
        void CoopMinigameStart(GameObject target, int role)
        {
            if (!isLocalPlayer)
                return;

            NetworkInstanceId id = target.GetComponent<NetworkIdentity>().netId;

            CallCmdStartCoopMinigame(id, role);
        }

        /// <summary>
        /// Finds the target in the server's object table by id and converts its sphere collider's
        /// centre to world space. For example, a centre of (0, 1, 0) on an unrotated, unscaled
        /// target at (4, 0, 2) gives (4, 1, 2). No collider means no Rpc and no halos.
        /// </summary>
        [Command]
        void CmdStartCoopMinigame(NetworkInstanceId gameObjectId, int role)
        {
            GameObject target = NetworkServer.objects[gameObjectId].gameObject;

            if (target && target.GetComponent<SphereCollider>())
            {
                Vector3 haloPos = target.transform.TransformPoint(target.GetComponent<SphereCollider>().center);

                CallRpcStartCoopMinigame(gameObjectId, role, haloPos.x, haloPos.y, haloPos.z);
            }
        }

        /// <summary>
        /// Runs on every client for this player object. Halos start only where this copy's role
        /// equals the sent role. Both halos go to the same point with y set to 0, one playing the
        /// stealth animation and one the hacker animation.
        /// </summary>
        [ClientRpc]
        void RpcStartCoopMinigame(NetworkInstanceId gameObjectId, int role, float x, float y, float z)
        {
            
            if (role == (int) m_pcAction.role)
            {
                StartHalo(m_haloStealth, m_haloStealthAnim, true);
                StartHalo(m_haloHacker, m_haloHackerAnim, false);
                SetHaloPos(m_haloStealth, new Vector3(x, y, z));
                SetHaloPos(m_haloHacker, new Vector3(x, y, z));
            }
        }

        /// <summary>
        /// Places a halo under a target object. With a sphere collider, it uses the world position
        /// of the collider's centre with y set to 0. Without one, it uses the target's own
        /// position, height included.
        /// </summary>
        void SetHaloPos(GameObject halo, GameObject target)
        {
            if (target.GetComponent<SphereCollider>())
            {
                Vector3 haloPos = target.transform.TransformPoint(target.GetComponent<SphereCollider>().center);
                halo.transform.position = new Vector3(haloPos.x, 0f, haloPos.z);
            }
            else
            {
                halo.transform.position = target.transform.position;
            }
        }

        /// <summary>
        /// Places a halo at a given point on the y = 0 plane; for example, (4, 1, 2) becomes (4, 0,
        /// 2). A missing halo is skipped.
        /// </summary>
        void SetHaloPos(GameObject halo, Vector3 vect)
        {
            if (halo)
            {
                halo.transform.position = new Vector3(vect.x, 0f, vect.z);
            }
        }

        /// <summary>
        /// Activates a halo, switches its animation on, then selects the stealth or hacker
        /// animation. The early return tests the stealth halo and its animation whichever pair is
        /// passed in.
        /// </summary>
        void StartHalo(GameObject halo, AlarmHaloAnimation haloAnim, bool isStealth)
        {
            if (m_haloStealth == null || m_haloStealthAnim == null)
                return;

            halo.SetActive(true);
            haloAnim.SetAnimON_OFF(true);

            if (isStealth)
            {
                haloAnim.SetAnimStealthAgent();
            }
            else
            {
                haloAnim.SetAnimHacker();
            }

        }

        /// <summary>
        /// Switches the animation off before deactivating the halo. Missing or already inactive
        /// halos return at once, so repeated stops do nothing.
        /// </summary>
        void StopHalo(GameObject halo, AlarmHaloAnimation haloAnim)
        {
            if (halo == null || haloAnim == null || !halo.activeSelf)
            {
                return;
            }

            haloAnim.SetAnimON_OFF(false);
            halo.SetActive(false);
        }

        /// <summary>
        /// Called with a progress value from the local player's minigame. It plays the input sound,
        /// then sends the value to the server, which stores it on the selection and forwards it to
        /// every copy's chrono.
        /// </summary>
        public void HandleMinigameInput(float value)
        {
            if (!isLocalPlayer) return;

            if (m_PCAudio)
                m_PCAudio.OnMinigameInput();

            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;

            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CallCmdUpdateProgressMinigame(id, value);
            }
        }

        /// <summary>
        /// Writes the value into Networkprogress on each MinigameSelection of the target object.
        /// The relay to clients is sent even when the target has no selection.
        /// </summary>
        [Command]
        void CmdUpdateProgressMinigame(NetworkInstanceId gameObjectId, float value)
        {
            if (NetworkServer.objects[gameObjectId] != null &&
                NetworkServer.objects[gameObjectId].GetComponent<MinigameSelection>() != null)
            {
                MinigameSelection[] comps =NetworkServer.objects[gameObjectId].GetComponents<MinigameSelection>();

                foreach (MinigameSelection comp in comps)
                {
                    if(comp)
                        comp.Networkprogress = value;
                }
            }

            CallRpcUpdateMinigame(value);
        }

        /// <summary>
        /// Updates this player's progress bar in the chrono on each client, using the player-1 test
        /// to pick the slot.
        /// </summary>
        [ClientRpc]
        void RpcUpdateMinigame(float value) {
            if (m_pcCtrl)
            {
                MinigameProgressChrono(value, PlayerData.IsPlayer1(m_pcCtrl));                
            }
        }

        /// <summary>
        /// Local success path. It restores the camera, then, with authority and a valid id, sends
        /// the stop command with success set to true.
        /// </summary>
        private void HandleMinigameSuccess()
        {
            if(!isLocalPlayer)
                return;

            if (m_pcCtrl && m_pcCtrl.m_cameraControl)
            {
                m_pcCtrl.m_cameraControl.OnMinigameEnd();
            }

            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;
            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CallCmdStopMinigame(id, true);
            }
        }

        /// <summary>
        /// Local failure path. It restores the camera and runs the selection's own end handling,
        /// then sends the stop command with success set to false.
        /// </summary>
        private void HandleMinigameFail()
        {
            if (!isLocalPlayer)
                return;

            if (m_pcCtrl && m_pcCtrl.m_cameraControl)
            {
                m_pcCtrl.m_cameraControl.OnMinigameEnd();
            }

            m_minigameParam.OnMinigameEnd();

            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;
            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CallCmdStopMinigame(id, false);
            }
        }

        /// <summary>
        /// Sends the stop Rpc to every client first. Then, on the server, it passes the outcome to
        /// each Trigger on the target object.
        /// </summary>
        [Command]
        void CmdStopMinigame(NetworkInstanceId gameObjectId, bool success)
        {
            CallRpcStopMinigame(gameObjectId);

            Trigger[] triggers = NetworkServer.objects[gameObjectId].GetComponents<Trigger>();

            foreach (Trigger comp in triggers)
            {
                if(comp)
                    comp.OnMinigameEnd(success);
            }
        }

        /// <summary>
        /// On every client, hides both halos and stops this player's chrono slot.
        /// </summary>
        [ClientRpc]
        void RpcStopMinigame(NetworkInstanceId gameObjectId)
        {
            StopHalo(m_haloStealth, m_haloStealthAnim);
            StopHalo(m_haloHacker, m_haloHackerAnim);

            if (m_pcCtrl)
            {
                if (PlayerData.IsPlayer1(m_pcCtrl))
                {
                    MinigameEndChrono(true);
                }
                else
                {
                    MinigameEndChrono(false);
                }
            }
        }
        
        /// <summary>
        /// Stops the chrono slot for player 1 or the other player. This and the two helpers below
        /// do nothing when HandleGameStart found no chrono.
        /// </summary>
        public void MinigameEndChrono(bool isPlayer1)
        {
            if(chrono == null)
                return;

            chrono.StopMinigame(isPlayer1);
        }

        /// <summary>
        /// Starts the chrono slot for player 1 or the other player.
        /// </summary>
        public void MinigameStartChrono(bool isPlayer1)
        {
            if (chrono == null)
                return;

            chrono.StartMinigame(isPlayer1);
        }

        /// <summary>
        /// Sets the chrono progress bar for the chosen player's slot.
        /// </summary>
        public void MinigameProgressChrono(float progress, bool isPlayer1)
        {
            if (chrono == null)
                return;

            chrono.SetProgressBar(progress, isPlayer1);
        }

        // COOP NETWORK ======================================================

        #region COOP Network

        public void DoorSetSameIndex(int value)
        {
            // Needs authority and a door. It sends the value to the server, which writes the
            // door's NetworksameIndex.
            if (!hasAuthority || coopDoor == null)
                return;

            CallCmdDoorSetSameIndex(value);
        }

        [Command]
        void CmdDoorSetSameIndex(int value)
        {
            // The server may lack the door reference too, so it checks again before writing.
            if (coopDoor == null)
                return;

            coopDoor.NetworksameIndex = value;
        }

        /// <summary>
        /// Sends this role's door value to the server. The up flag travels along to steer the panel
        /// movement on clients.
        /// </summary>
        public void DoorSetValue(int value, int role, bool up = true)
        {
            if (!hasAuthority || coopDoor == null)
                return;

            CallCmdDoorSetValue(value, role, up);
        }

        /// <summary>
        /// Stores the value as this role's own value and as the partner's otherValue; role 0 gives
        /// partner 1 and role 1 gives partner 0. The server then relays the same write to clients.
        /// </summary>
        [Command]
        void CmdDoorSetValue(int value, int role, bool up)
        {
            if (coopDoor == null)
                return;

            int other = 1 - role;

            coopDoor.GetCoopDoorInteraction(role).value = value;
            coopDoor.GetCoopDoorInteraction(other).otherValue = value;
            
            CallRpcDoorSetValue(value, role, up);
        }

        /// <summary>
        /// Clients repeat both writes so their door state matches the server's, then move the panel
        /// for that role in the direction given by up.
        /// </summary>
        [ClientRpc]
        void RpcDoorSetValue(int value, int role, bool up)
        {
            if (coopDoor == null)
                return;

            int other = 1 - role;

            coopDoor.GetCoopDoorInteraction(role).value = value;
            coopDoor.GetCoopDoorInteraction(other).otherValue = value;

            coopDoor.MovePanel(value, role, up);
        }

        /// <summary>
        /// With authority, asks the server to ping the door for the given role on every client.
        /// </summary>
        public void DoorPing(int role)
        {
            if (!hasAuthority)
                return;

            CallCmdDoorPing(role);
        }

        [Command]
        void CmdDoorPing(int role)
        {
            // Relays only while running as the server.
            if (!isServer)
                return;

            CallRpcDoorPing(role);
        }

        [ClientRpc]
        void RpcDoorPing(int role)
        {
            // Clients without a door ignore the ping.
            if (coopDoor)
                coopDoor.Ping(role);
        }

        /// <summary>
        /// Sends this role's ready flag for the door to the server, which sets it and relays it.
        /// </summary>
        public void SetDoorPlayerReady(bool ready, int role)
        {
            if (!hasAuthority || coopDoor == null)
                return;

            CallCmdSetDoorPlayerReady(ready, role);
        }

        [Command]
        void CmdSetDoorPlayerReady(bool ready, int role)
        {
            if (coopDoor == null)
                return;

            // The server stores the flag before relaying it, so server-side checks see the new
            // state.
            coopDoor.GetCoopGameInteraction(role).ready = ready;

            CallRpcSetDoorPlayerReady(ready, role);
        }

        /// <summary>
        /// Sets the flag on each client. When this role becomes ready and the partner already is,
        /// it marks the door as started. Clearing a flag never resets m_minigameStarted here.
        /// </summary>
        [ClientRpc]
        void RpcSetDoorPlayerReady(bool ready, int role)
        {
            if (coopDoor == null)
                return;

            coopDoor.GetCoopGameInteraction(role).ready = ready;

            int other = 1 - role;

            if (ready && coopDoor.GetCoopGameInteraction(other).ready)
            {
                coopDoor.m_minigameStarted = true;
            }
        }

        /// <summary>
        /// Only the local player with authority asks the server to initialise a co-op minigame. The
        /// enums are sent as ints.
        /// </summary>
        public void CoopInitMinigame(CoopMinigame.MinigameType MGType, MinigameSelection.MinigameDifficulty minigameDifficulty)
        {
            if(!hasAuthority || !isLocalPlayer)
                return;

            CallCmdCoopInitMinigame((int)MGType,(int)minigameDifficulty);
        }

        [Command]
        public void CmdCoopInitMinigame(int MGType,int difficulty)
        {
            if (!isServer)
                return;

            // The server draws one seed from the clock ticks, truncated to int, and sends it to
            // every client so each copy initialises from the same seed. A negative seed survives
            // the trip: -5 is written as the packed uint 4294967291 and read back as -5.
            CallRpcCoopInitMinigame((int)System.DateTime.Now.Ticks,difficulty,MGType);
        }

        [ClientRpc]
        public void RpcCoopInitMinigame(int seed, int difficulty,int MGType)
        {
            if (MGType == 1)
            {
                if (m_coopAlarm)
                {
                    m_coopAlarm.InitMinigame(difficulty,seed);
                }
            }
            else if (MGType == 0)
            {
                if (coopDoor)
                {
                    coopDoor.InitMinigame(difficulty,seed);
                }
            }
        }

        /// <summary>
        /// Needs authority. It announces this role joining the given co-op minigame through the
        /// server.
        /// </summary>
        public void CoopJoinMinigame(int role, CoopMinigame.MinigameType MGType)
        {
            if(!hasAuthority)
                return;

            CallCmdCoopJoinMinigame(role, (int)MGType);
        }

        [Command]
        public void CmdCoopJoinMinigame(int role, int MGType)
        {
            if(!isServer)
                return;

            CallRpcCoopJoinMinigame(role, MGType);
        }

        /// <summary>
        /// Only the alarm reacts to a join. The alarm field is dereferenced here without a null
        /// test.
        /// </summary>
        [ClientRpc]
        public void RpcCoopJoinMinigame(int role, int MGType)
        {
            if (MGType == 1)
            {
                m_coopAlarm.PlayerJoin(role);
            }
        }

        /// <summary>
        /// Local-only. It sends a co-op input tagged with this player's role, and every client
        /// applies it to the alarm through RpcCoopMove.
        /// </summary>
        public void CoopInput(CoopMinigame.MinigameType MGType, CoopMinigame.MinigameInput input)
        {
            if(!isLocalPlayer)
                return;

            CallCmdCoopMove((int)MGType, (int)m_pcAction.role, (int) input);
        }

        [Command]
        public void CmdCoopMove(int MGType, int role, int input)
        {
            if(!isServer)
                return;

            CallRpcCoopMove(MGType, role,input);
        }

        [ClientRpc]
        public void RpcCoopMove(int MGType, int role, int input)
        {
            // Only the alarm handles relayed inputs; other types are ignored.
            if (MGType == 1)
            {
                m_coopAlarm.HandleInput(role, input);
            }
        }

        /// <summary>
        /// Local-only. It asks the server to announce the end of a co-op minigame with its outcome.
        /// </summary>
        public void CoopMinigameEnd(CoopMinigame.MinigameType MGType,bool success)
        {
            if (!isLocalPlayer)
                return;

            CallCmdCoopMinigameEnd((int)MGType, success);
        }

        [Command]
        public void CmdCoopMinigameEnd(int MGType, bool success)
        {
            if (!isServer)
                return;

            CallRpcCoopMinigameEnd(MGType, success);
        }

        /// <summary>
        /// Only the alarm reacts. Success starts its success routine and any other outcome starts
        /// its fail routine, both as coroutines on this component.
        /// </summary>
        [ClientRpc]
        public void RpcCoopMinigameEnd(int MGType, bool success)
        {
            if (MGType == 1)
            {
                if (success && m_coopAlarm)
                {
                    StartCoroutine(m_coopAlarm.OnMinigameSuccess());
                }
                else if (m_coopAlarm)
                {
                    StartCoroutine(m_coopAlarm.OnMinigameFail());
                }
            }
        }

        /// <summary>
        /// Local leave path. It restores the camera, then, with authority and a valid selection id,
        /// tells the server which role left which minigame.
        /// </summary>
        void CoopMinigameLeft(int role, CoopMinigame.MinigameType MGType)
        {
            if (!isLocalPlayer)
                return;

            if (m_pcCtrl && m_pcCtrl.m_cameraControl)
            {
                m_pcCtrl.m_cameraControl.OnMinigameEnd();
            }

            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;
            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CallCmdCoopMinigameLeft(role, (int)MGType, id);
            }
        }

        /// <summary>
        /// The server tells each Trigger on the target that a player left, then relays the leaving
        /// role to clients.
        /// </summary>
        [Command]
        void CmdCoopMinigameLeft(int role, int MGType, NetworkInstanceId gameObjectId)
        {
            Trigger[] triggers = NetworkServer.objects[gameObjectId].GetComponents<Trigger>();

            foreach (Trigger comp in triggers)
            {
                if (comp)
                    comp.OnMinigameLeft();
            }

            CallRpcCoopMinigameLeft(role,MGType);
        }

        /// <summary>
        /// Type 1 tells the alarm that the role left, and type 0 tells the door if present.
        /// </summary>
        [ClientRpc]
        void RpcCoopMinigameLeft(int role, int MGType)
        {
            if (MGType == 1)
            {
                m_coopAlarm.PlayerLeft(role);
            }
            else if (MGType == 0)
            {
                if (coopDoor)
                {
                    coopDoor.PlayerLeft(role);
                }
            }
        }

        #endregion

        /// <summary>
        /// Registered reader for CmdStartMinigame. It refuses to run unless a server is active,
        /// then reads the id written by the sender and calls the command on the receiving instance.
        /// </summary>
        protected static void InvokeCmdCmdStartMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdStartMinigame called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdStartMinigame(reader.ReadNetworkId());
        }

        /// <summary>
        /// Sender for CmdStartMinigame. It needs an active client. On a host, where this instance
        /// is also the server, it runs the command directly with no message; otherwise it sends the
        /// message on channel 0.
        /// </summary>
        public void CallCmdStartMinigame(NetworkInstanceId gameObjectId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdStartMinigame called on server.");
                return;
            }
            if (isServer)
            {
                CmdStartMinigame(gameObjectId);
                return;
            }
            // Layout: a zero short and the message type, then this command's constant and this
            // object's netId, which tells the receiver which instance to call. The arguments come
            // last, in the order the Invoke reader expects them.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdStartMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(gameObjectId);
            SendCommandInternal(networkWriter, 0, "CmdStartMinigame");
        }

        /// <summary>
        /// Registered reader for RpcStartMinigame. It needs an active client and reads no
        /// arguments.
        /// </summary>
        protected static void InvokeRpcRpcStartMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcStartMinigame called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcStartMinigame();
        }

        /// <summary>
        /// Rpc senders need an active server and have no direct-call shortcut, so every call builds
        /// and sends a message.
        /// </summary>
        public void CallRpcStartMinigame()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcStartMinigame called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcStartMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcStartMinigame");
        }

        /// <summary>
        /// Reader for CmdStartCoopMinigame. It reads the network id, then the role as a packed uint
        /// cast back to int.
        /// </summary>
        protected static void InvokeCmdCmdStartCoopMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdStartCoopMinigame called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdStartCoopMinigame(reader.ReadNetworkId(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for CmdStartCoopMinigame. It uses the same host shortcut as the other command
        /// senders.
        /// </summary>
        public void CallCmdStartCoopMinigame(NetworkInstanceId gameObjectId, int role)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdStartCoopMinigame called on server.");
                return;
            }
            if (isServer)
            {
                CmdStartCoopMinigame(gameObjectId, role);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdStartCoopMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(gameObjectId);
            // The role goes out as a packed uint; the int cast on the reading side restores the
            // original value.
            networkWriter.WritePackedUInt32((uint)role);
            SendCommandInternal(networkWriter, 0, "CmdStartCoopMinigame");
        }

        /// <summary>
        /// Reads the id, the role, then x, y and z. C# evaluates arguments left to right, so the
        /// reads follow the write order in CallRpcStartCoopMinigame.
        /// </summary>
        protected static void InvokeRpcRpcStartCoopMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcStartCoopMinigame called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcStartCoopMinigame(reader.ReadNetworkId(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>
        /// Sends the target id, the role and the three position floats to every client.
        /// </summary>
        public void CallRpcStartCoopMinigame(NetworkInstanceId gameObjectId, int role, float x, float y, float z)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcStartCoopMinigame called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcStartCoopMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(gameObjectId);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.Write(x);
            networkWriter.Write(y);
            networkWriter.Write(z);
            SendRPCInternal(networkWriter, 0, "RpcStartCoopMinigame");
        }

        /// <summary>
        /// Reader for CmdUpdateProgressMinigame. It reads the id, then the float value.
        /// </summary>
        protected static void InvokeCmdCmdUpdateProgressMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdUpdateProgressMinigame called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdUpdateProgressMinigame(reader.ReadNetworkId(), reader.ReadSingle());
        }

        /// <summary>
        /// Sender for progress updates. Each minigame input that reaches HandleMinigameInput with
        /// authority sends one message.
        /// </summary>
        public void CallCmdUpdateProgressMinigame(NetworkInstanceId gameObjectId, float value)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdUpdateProgressMinigame called on server.");
                return;
            }
            if (isServer)
            {
                CmdUpdateProgressMinigame(gameObjectId, value);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdUpdateProgressMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(gameObjectId);
            networkWriter.Write(value);
            SendCommandInternal(networkWriter, 0, "CmdUpdateProgressMinigame");
        }

        /// <summary>
        /// Reader for RpcUpdateMinigame. It reads a single float.
        /// </summary>
        protected static void InvokeRpcRpcUpdateMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUpdateMinigame called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcUpdateMinigame(reader.ReadSingle());
        }

        /// <summary>
        /// Sends the progress value to every client. No target id is written, because the chrono
        /// slot comes from this player object.
        /// </summary>
        public void CallRpcUpdateMinigame(float value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUpdateMinigame called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(value);
            SendRPCInternal(networkWriter, 0, "RpcUpdateMinigame");
        }

        /// <summary>
        /// Reader for CmdStopMinigame. It reads the id, then the success flag.
        /// </summary>
        protected static void InvokeCmdCmdStopMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdStopMinigame called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdStopMinigame(reader.ReadNetworkId(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sender for the stop command, used by both the success handler and the fail handler.
        /// </summary>
        public void CallCmdStopMinigame(NetworkInstanceId gameObjectId, bool success)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdStopMinigame called on server.");
                return;
            }
            if (isServer)
            {
                CmdStopMinigame(gameObjectId, success);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdStopMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(gameObjectId);
            networkWriter.Write(success);
            SendCommandInternal(networkWriter, 0, "CmdStopMinigame");
        }

        /// <summary>
        /// Reader for RpcStopMinigame. It reads the id, which the Rpc body does not use for halo or
        /// chrono selection.
        /// </summary>
        protected static void InvokeRpcRpcStopMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcStopMinigame called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcStopMinigame(reader.ReadNetworkId());
        }

        /// <summary>
        /// Sends the stop to every client with the target id.
        /// </summary>
        public void CallRpcStopMinigame(NetworkInstanceId gameObjectId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcStopMinigame called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcStopMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(gameObjectId);
            SendRPCInternal(networkWriter, 0, "RpcStopMinigame");
        }

        /// <summary>
        /// Reader for CmdDoorSetSameIndex. It reads one packed value.
        /// </summary>
        protected static void InvokeCmdCmdDoorSetSameIndex(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdDoorSetSameIndex called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdDoorSetSameIndex((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for CmdDoorSetSameIndex, with the host shortcut.
        /// </summary>
        public void CallCmdDoorSetSameIndex(int value)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdDoorSetSameIndex called on server.");
                return;
            }
            if (isServer)
            {
                CmdDoorSetSameIndex(value);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdDoorSetSameIndex);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)value);
            SendCommandInternal(networkWriter, 0, "CmdDoorSetSameIndex");
        }

        /// <summary>
        /// Reader for CmdDoorSetValue. Left-to-right argument evaluation reads value, role, then
        /// up, matching the sender's write order.
        /// </summary>
        protected static void InvokeCmdCmdDoorSetValue(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdDoorSetValue called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdDoorSetValue((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sender for CmdDoorSetValue. It writes value and role as packed uints, then the bool.
        /// </summary>
        public void CallCmdDoorSetValue(int value, int role, bool up)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdDoorSetValue called on server.");
                return;
            }
            if (isServer)
            {
                CmdDoorSetValue(value, role, up);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdDoorSetValue);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)value);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.Write(up);
            SendCommandInternal(networkWriter, 0, "CmdDoorSetValue");
        }

        /// <summary>
        /// Reader for RpcDoorSetValue, in the same value, role, up order.
        /// </summary>
        protected static void InvokeRpcRpcDoorSetValue(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcDoorSetValue called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcDoorSetValue((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sends the door value, role and direction to every client.
        /// </summary>
        public void CallRpcDoorSetValue(int value, int role, bool up)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcDoorSetValue called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcDoorSetValue);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)value);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.Write(up);
            SendRPCInternal(networkWriter, 0, "RpcDoorSetValue");
        }

        /// <summary>
        /// Reader for CmdDoorPing. It reads the role.
        /// </summary>
        protected static void InvokeCmdCmdDoorPing(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdDoorPing called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdDoorPing((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for CmdDoorPing, with the host shortcut.
        /// </summary>
        public void CallCmdDoorPing(int role)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdDoorPing called on server.");
                return;
            }
            if (isServer)
            {
                CmdDoorPing(role);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdDoorPing);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)role);
            SendCommandInternal(networkWriter, 0, "CmdDoorPing");
        }

        /// <summary>
        /// Reader for RpcDoorPing. It reads the role.
        /// </summary>
        protected static void InvokeRpcRpcDoorPing(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcDoorPing called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcDoorPing((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the ping role to every client.
        /// </summary>
        public void CallRpcDoorPing(int role)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcDoorPing called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcDoorPing);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)role);
            SendRPCInternal(networkWriter, 0, "RpcDoorPing");
        }

        /// <summary>
        /// Reads ready before role, the reverse of the door-value order. This matches
        /// CallCmdSetDoorPlayerReady, which writes the bool first.
        /// </summary>
        protected static void InvokeCmdCmdSetDoorPlayerReady(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSetDoorPlayerReady called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdSetDoorPlayerReady(reader.ReadBoolean(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for the ready command. It writes the bool, then the packed role.
        /// </summary>
        public void CallCmdSetDoorPlayerReady(bool ready, int role)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSetDoorPlayerReady called on server.");
                return;
            }
            if (isServer)
            {
                CmdSetDoorPlayerReady(ready, role);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSetDoorPlayerReady);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(ready);
            networkWriter.WritePackedUInt32((uint)role);
            SendCommandInternal(networkWriter, 0, "CmdSetDoorPlayerReady");
        }

        /// <summary>
        /// Reader for RpcSetDoorPlayerReady, again bool first and role second.
        /// </summary>
        protected static void InvokeRpcRpcSetDoorPlayerReady(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetDoorPlayerReady called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcSetDoorPlayerReady(reader.ReadBoolean(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the ready flag and role to every client.
        /// </summary>
        public void CallRpcSetDoorPlayerReady(bool ready, int role)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetDoorPlayerReady called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcSetDoorPlayerReady);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(ready);
            networkWriter.WritePackedUInt32((uint)role);
            SendRPCInternal(networkWriter, 0, "RpcSetDoorPlayerReady");
        }

        /// <summary>
        /// Reader for CmdCoopInitMinigame. It reads the type, then the difficulty.
        /// </summary>
        protected static void InvokeCmdCmdCoopInitMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdCoopInitMinigame called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdCoopInitMinigame((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for the init command. It writes the type before the difficulty.
        /// </summary>
        public void CallCmdCoopInitMinigame(int MGType, int difficulty)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdCoopInitMinigame called on server.");
                return;
            }
            if (isServer)
            {
                CmdCoopInitMinigame(MGType, difficulty);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdCoopInitMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)MGType);
            networkWriter.WritePackedUInt32((uint)difficulty);
            SendCommandInternal(networkWriter, 0, "CmdCoopInitMinigame");
        }

        /// <summary>
        /// Reads seed, difficulty, then type. This is a different parameter order from the command,
        /// and it matches CallRpcCoopInitMinigame's writes.
        /// </summary>
        protected static void InvokeRpcRpcCoopInitMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcCoopInitMinigame called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcCoopInitMinigame((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the seed, difficulty and type to every client. Casting the seed to uint keeps its
        /// bits, so the reader's int cast restores negative seeds.
        /// </summary>
        public void CallRpcCoopInitMinigame(int seed, int difficulty, int MGType)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcCoopInitMinigame called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcCoopInitMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)seed);
            networkWriter.WritePackedUInt32((uint)difficulty);
            networkWriter.WritePackedUInt32((uint)MGType);
            SendRPCInternal(networkWriter, 0, "RpcCoopInitMinigame");
        }

        /// <summary>
        /// Reader for CmdCoopJoinMinigame. It reads the role, then the type.
        /// </summary>
        protected static void InvokeCmdCmdCoopJoinMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdCoopJoinMinigame called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdCoopJoinMinigame((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for the join command, with the host shortcut.
        /// </summary>
        public void CallCmdCoopJoinMinigame(int role, int MGType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdCoopJoinMinigame called on server.");
                return;
            }
            if (isServer)
            {
                CmdCoopJoinMinigame(role, MGType);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdCoopJoinMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.WritePackedUInt32((uint)MGType);
            SendCommandInternal(networkWriter, 0, "CmdCoopJoinMinigame");
        }

        /// <summary>
        /// Reader for RpcCoopJoinMinigame, in role then type order.
        /// </summary>
        protected static void InvokeRpcRpcCoopJoinMinigame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcCoopJoinMinigame called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcCoopJoinMinigame((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the joining role and type to every client.
        /// </summary>
        public void CallRpcCoopJoinMinigame(int role, int MGType)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcCoopJoinMinigame called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcCoopJoinMinigame);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.WritePackedUInt32((uint)MGType);
            SendRPCInternal(networkWriter, 0, "RpcCoopJoinMinigame");
        }

        /// <summary>
        /// Reader for CmdCoopMove. It reads type, role, then input.
        /// </summary>
        protected static void InvokeCmdCmdCoopMove(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdCoopMove called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdCoopMove((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sender for a co-op input. The enum input value travels as a packed uint.
        /// </summary>
        public void CallCmdCoopMove(int MGType, int role, int input)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdCoopMove called on server.");
                return;
            }
            if (isServer)
            {
                CmdCoopMove(MGType, role, input);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdCoopMove);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)MGType);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.WritePackedUInt32((uint)input);
            SendCommandInternal(networkWriter, 0, "CmdCoopMove");
        }

        /// <summary>
        /// Reader for RpcCoopMove, in the same type, role, input order.
        /// </summary>
        protected static void InvokeRpcRpcCoopMove(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcCoopMove called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcCoopMove((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the co-op input to every client.
        /// </summary>
        public void CallRpcCoopMove(int MGType, int role, int input)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcCoopMove called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcCoopMove);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)MGType);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.WritePackedUInt32((uint)input);
            SendRPCInternal(networkWriter, 0, "RpcCoopMove");
        }

        /// <summary>
        /// Reader for CmdCoopMinigameEnd. It reads the type, then the success flag.
        /// </summary>
        protected static void InvokeCmdCmdCoopMinigameEnd(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdCoopMinigameEnd called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdCoopMinigameEnd((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sender for the co-op end command, with the host shortcut.
        /// </summary>
        public void CallCmdCoopMinigameEnd(int MGType, bool success)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdCoopMinigameEnd called on server.");
                return;
            }
            if (isServer)
            {
                CmdCoopMinigameEnd(MGType, success);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdCoopMinigameEnd);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)MGType);
            networkWriter.Write(success);
            SendCommandInternal(networkWriter, 0, "CmdCoopMinigameEnd");
        }

        /// <summary>
        /// Reader for RpcCoopMinigameEnd, in type then success order.
        /// </summary>
        protected static void InvokeRpcRpcCoopMinigameEnd(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcCoopMinigameEnd called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcCoopMinigameEnd((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Sends the co-op end and its outcome to every client.
        /// </summary>
        public void CallRpcCoopMinigameEnd(int MGType, bool success)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcCoopMinigameEnd called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcCoopMinigameEnd);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)MGType);
            networkWriter.Write(success);
            SendRPCInternal(networkWriter, 0, "RpcCoopMinigameEnd");
        }

        /// <summary>
        /// Reads role, type, then the target id last, matching CallCmdCoopMinigameLeft.
        /// </summary>
        protected static void InvokeCmdCmdCoopMinigameLeft(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdCoopMinigameLeft called on client.");
                return;
            }
            ((MinigameHandler)obj).CmdCoopMinigameLeft((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadNetworkId());
        }

        /// <summary>
        /// Sender for the leave command. The target id is written after the two packed ints.
        /// </summary>
        public void CallCmdCoopMinigameLeft(int role, int MGType, NetworkInstanceId gameObjectId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdCoopMinigameLeft called on server.");
                return;
            }
            if (isServer)
            {
                CmdCoopMinigameLeft(role, MGType, gameObjectId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdCoopMinigameLeft);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.WritePackedUInt32((uint)MGType);
            networkWriter.Write(gameObjectId);
            SendCommandInternal(networkWriter, 0, "CmdCoopMinigameLeft");
        }

        /// <summary>
        /// Reader for RpcCoopMinigameLeft. It reads the role and type.
        /// </summary>
        protected static void InvokeRpcRpcCoopMinigameLeft(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcCoopMinigameLeft called on server.");
                return;
            }
            ((MinigameHandler)obj).RpcCoopMinigameLeft((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the leaving role and type to every client. No target id is included.
        /// </summary>
        public void CallRpcCoopMinigameLeft(int role, int MGType)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcCoopMinigameLeft called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcCoopMinigameLeft);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)role);
            networkWriter.WritePackedUInt32((uint)MGType);
            SendRPCInternal(networkWriter, 0, "RpcCoopMinigameLeft");
        }

        /// <summary>
        /// Each constant names one command or Rpc on the wire. A sender writes it and the static
        /// constructor registers the matching Invoke reader under it, so a sender and its
        /// registration must use the same constant.
        /// </summary>
        static int kCmdCmdStartMinigame = 984491626;
        static int kRpcRpcStartMinigame = -724079020;
        static int kCmdCmdStartCoopMinigame = -1610226601;
        static int kRpcRpcStartCoopMinigame = -216717503;
        static int kCmdCmdUpdateProgressMinigame = -1609637696;
        static int kRpcRpcUpdateMinigame = -1919142199;
        static int kCmdCmdStopMinigame = 725566444;
        static int kRpcRpcStopMinigame = 808998594;
        static int kCmdCmdDoorSetSameIndex = -402095847;
        static int kCmdCmdDoorSetValue = -1664820994;
        static int kRpcRpcDoorSetValue = -1581388844;
        static int kCmdCmdDoorPing = 1834665921;
        static int kRpcRpcDoorPing = 1783281047;
        static int kCmdCmdSetDoorPlayerReady = 1478455859;
        static int kRpcRpcSetDoorPlayerReady = 1727564937;
        static int kCmdCmdCoopInitMinigame = -702561689;
        static int kRpcRpcCoopInitMinigame = -1073251779;
        static int kCmdCmdCoopJoinMinigame = -115638143;
        static int kRpcRpcCoopJoinMinigame = -486328233;
        static int kCmdCmdCoopMove = 89925183;
        static int kRpcRpcCoopMove = 38540309;
        static int kCmdCmdCoopMinigameEnd = -1338597084;
        static int kRpcRpcCoopMinigameEnd = 1697486478;
        static int kCmdCmdCoopMinigameLeft = 1453363422;
        static int kRpcRpcCoopMinigameLeft = 1082673332;
        /// <summary>
        /// Runs once before the type is first used. It registers every Invoke reader under its
        /// constant, commands through RegisterCommandDelegate and Rpcs through RegisterRpcDelegate,
        /// then registers this behaviour's name with NetworkCRC.
        /// </summary>
        static MinigameHandler()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdStartMinigame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStartMinigame));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcStartMinigame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStartMinigame));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdStartCoopMinigame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStartCoopMinigame));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcStartCoopMinigame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStartCoopMinigame));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdUpdateProgressMinigame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUpdateProgressMinigame));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcUpdateMinigame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUpdateMinigame));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdStopMinigame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStopMinigame));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcStopMinigame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStopMinigame));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdDoorSetSameIndex, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDoorSetSameIndex));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdDoorSetValue, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDoorSetValue));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcDoorSetValue, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDoorSetValue));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdDoorPing, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDoorPing));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcDoorPing, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDoorPing));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdSetDoorPlayerReady, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetDoorPlayerReady));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcSetDoorPlayerReady, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetDoorPlayerReady));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdCoopInitMinigame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCoopInitMinigame));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcCoopInitMinigame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCoopInitMinigame));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdCoopJoinMinigame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCoopJoinMinigame));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcCoopJoinMinigame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCoopJoinMinigame));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdCoopMove, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCoopMove));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcCoopMove, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCoopMove));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdCoopMinigameEnd, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCoopMinigameEnd));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcCoopMinigameEnd, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCoopMinigameEnd));
            NetworkBehaviour.RegisterCommandDelegate(typeof(MinigameHandler), kCmdCmdCoopMinigameLeft, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCoopMinigameLeft));
            NetworkBehaviour.RegisterRpcDelegate(typeof(MinigameHandler), kRpcRpcCoopMinigameLeft, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCoopMinigameLeft));
            NetworkCRC.RegisterBehaviour("MinigameHandler", 0);
        }
    }

}
