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

    [AddComponentMenu("xlDev/Managers/MinigameHandler")]
    public class MinigameHandler : NetBehaviour
    {

        public InputSpam MGinputSpam;

        public InputCombo MGInputCombo;

        public GameObject haloGO;


        public PCController m_pcCtrl;
        private HudAlarmChrono chrono;

        private MinigameSelection m_minigameParam;
        private PCAction       m_pcAction;

        private MinigameCoopDoor coopDoor;
        private CoopAlarm        m_coopAlarm;

        private GameObject m_haloStealth;
        private AlarmHaloAnimation m_haloStealthAnim;

        private GameObject m_haloHacker;
        private AlarmHaloAnimation m_haloHackerAnim;

        private PCAudio m_PCAudio;

        public HudActionPanel m_actionPanel { get; set; }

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

        private void HandleGameInit()
        {
            m_pcCtrl = GetComponent<PCController>();
            m_pcAction = GetComponent<PCAction>();

            m_haloStealth = Instantiate(haloGO);
            m_haloStealthAnim = m_haloStealth.GetComponent<AlarmHaloAnimation>();

            m_haloHacker = Instantiate(haloGO);
            m_haloHackerAnim = m_haloHacker.GetComponent<AlarmHaloAnimation>();

            m_PCAudio = GetComponent<PCAudio>();
        }

        private void HandleGameStart()
        {
            GameObject minigameHolder = GameObject.FindGameObjectWithTag("Minigame");

            if (minigameHolder)
            {
                coopDoor = minigameHolder.GetComponent<MinigameCoopDoor>();
                m_coopAlarm = minigameHolder.GetComponent<CoopAlarm>();
            }

            if (Singleton<dradelin.Game.GUI.GUIManager>.instance &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>())
            {
                int currentIndex = PlayerData.IsPlayer1(GetComponentInParent<PCController>()) ? 0 : 1;
                m_actionPanel = Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>().hudActionPanel[currentIndex];
            }

            if (Singleton<dradelin.Game.GUI.GUIManager>.instance &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>() &&
                Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>().hudAlarmChrono)
            {
                chrono =
                    Singleton<dradelin.Game.GUI.GUIManager>.instance.HUD.GetComponent<dradelin.Game.GUI.HUD>().hudAlarmChrono.GetComponent<dradelin.Game.GUI.HudAlarmChrono>();
            }
        }


        public IEnumerator MinigameCoroutine(MinigameSelection messageParameter, HudPC currentPlayerHUD)
        {
            if(!isLocalPlayer || messageParameter == null)
                yield break;

            m_minigameParam = messageParameter;

            Minigame minigame = null;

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

            if (m_actionPanel && minigame)
            {
                m_actionPanel.SetPanelText(HudActionPanel.LabelledPanel.MinigameInstruction, minigame.GetMinigameInstruction());
            }
            
            messageParameter.minigame = minigame;
            minigame.StartMinigame(messageParameter.minigameDifficulty, messageParameter.minigameDuration);
            MinigameStart();

            float timer = 0f;

            while (timer < messageParameter.minigameDuration)
            {
                timer += Time.deltaTime;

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
               
                yield return null;
            }
            
            HandleMinigameFail();
        }

        public IEnumerator CoopMinigameCoroutine(MinigameSelection messageParameter, HudPC currentPlayerHUD)
        {
            if (!isLocalPlayer)
                yield break;

            m_minigameParam = messageParameter;

            if (messageParameter.minigameType == MinigameSelection.MinigameType.CoopDoor)
            {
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

                CoopInitMinigame(CoopMinigame.MinigameType.CoopDoor, messageParameter.minigameDifficulty);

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

                int currentRole = (int)m_pcAction.role;
                coopDoor.StartMinigame(messageParameter.trigger.transform,messageParameter.minigameDifficulty, messageParameter.minigameDuration, currentRole);
                MinigameStart();
                CoopMinigameStart(messageParameter.trigger.gameObject, currentRole);

                yield return null;

                float timer = 0;
                while (timer < messageParameter.minigameDuration)
                {
                    if (coopDoor.GetCoopDoorInteraction(0).ready && !coopDoor.GetCoopDoorInteraction(1).ready && CheckWaitingCancel(0))
                    {
                        coopDoor.GetCoopDoorInteraction(currentRole).ready = false;
                        StartCoroutine(coopDoor.OnMinigameFail());
                        CoopMinigameLeft(0, CoopMinigame.MinigameType.CoopDoor);
                        HandleMinigameFail();
                        yield break;
                    }

                    if (!coopDoor.GetCoopDoorInteraction(0).ready && coopDoor.GetCoopDoorInteraction(1).ready && CheckWaitingCancel(1))
                    {
                        coopDoor.GetCoopDoorInteraction(currentRole).ready = false;
                        StartCoroutine(coopDoor.OnMinigameFail());
                        CoopMinigameLeft(0, CoopMinigame.MinigameType.CoopDoor);
                        HandleMinigameFail();
                        yield break;
                    }

                    if (coopDoor.GetCoopDoorInteraction(0).ready && coopDoor.GetCoopDoorInteraction(1).ready)
                    {
                        StopHalo(m_haloStealth, m_haloStealthAnim);
                        StopHalo(m_haloHacker, m_haloHackerAnim);
                    }

                    if ((!coopDoor.m_minigameSuccess && coopDoor.m_minigameEnded) || m_pcAction.caught )
                    {
                        coopDoor.GetCoopDoorInteraction(currentRole).ready = false;
                        HandleMinigameFail();
                        yield break;
                    }
                    if (coopDoor.m_minigameSuccess)
                    {
                        ScoreManager.UpdateScore(ScoreManager.ScoreType.CoopMiniGame, messageParameter.trigger.transform.position);
                        HandleMinigameSuccess();
                        yield break;
                    }

                    if (!coopDoor.minigameSuccess && coopDoor.minigameFailed)
                    {
                        CoopMinigameLeft(currentRole, coopDoor.minigameType);
                        yield break;
                    }

                    timer += Time.deltaTime;
                    yield return null;
                }
                StopHalo(m_haloStealth, m_haloStealthAnim);
                StopHalo(m_haloHacker, m_haloHackerAnim);

                HandleMinigameFail();
                yield break;
            }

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

            CoopInitMinigame(minigame.minigameType, messageParameter.minigameDifficulty);
            CoopJoinMinigame((int)m_pcAction.role, minigame.minigameType);
            minigame.GetCoopGameInteraction((int)m_pcAction.role).left = false;

            float mgTimer = 0;
            while (mgTimer < messageParameter.minigameDuration)
            {
                if (m_pcAction.caught)
                {
                    StartCoroutine(minigame.OnMinigameFail());
                    yield break;
                }

                if (minigame.GetCoopGameInteraction((int) m_pcAction.role).left)
                {
                    CoopMinigameLeft((int) m_pcAction.role, minigame.minigameType);
                    yield break;
                }

                if (!minigame.minigameSuccess && minigame.minigameFailed)
                {
                    HandleMinigameFail();
                    yield break;
                }
                if (minigame.minigameSuccess)
                {
                    ScoreManager.UpdateScore(ScoreManager.ScoreType.CoopMiniGame, messageParameter.trigger.transform.position);
                    HandleMinigameSuccess();
                    yield break;
                }

                mgTimer += Time.deltaTime;
                yield return null;
            }
        }

        bool CheckWaitingCancel(int playerID)
        {
            if (!PlayerData.IsLocalMultiplayer())
            {
                playerID = 0;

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

        private void MinigameStart()
        {
            if (!isLocalPlayer) return;

            if (m_pcCtrl && m_pcCtrl.m_cameraControl)
            {
                m_pcCtrl.m_cameraControl.OnMinigameStart();
            }

            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;

            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CmdStartMinigame(id);
            }
        }

        [Command]
        private void CmdStartMinigame(NetworkInstanceId gameObjectId)
        {
            RpcStartMinigame();
        }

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

        void CoopMinigameStart(GameObject target, int role)
        {
            if (!isLocalPlayer)
                return;

            NetworkInstanceId id = target.GetComponent<NetworkIdentity>().netId;

            CmdStartCoopMinigame(id, role);
        }

        [Command]
        void CmdStartCoopMinigame(NetworkInstanceId gameObjectId, int role)
        {
            GameObject target = NetworkServer.objects[gameObjectId].gameObject;

            if (target && target.GetComponent<SphereCollider>())
            {
                Vector3 haloPos = target.transform.TransformPoint(target.GetComponent<SphereCollider>().center);

                RpcStartCoopMinigame(gameObjectId, role, haloPos.x, haloPos.y, haloPos.z);
            }
        }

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

        void SetHaloPos(GameObject halo, Vector3 vect)
        {
            if (halo)
            {
                halo.transform.position = new Vector3(vect.x, 0f, vect.z);
            }
        }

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

        void StopHalo(GameObject halo, AlarmHaloAnimation haloAnim)
        {
            if (halo == null || haloAnim == null || !halo.activeSelf)
            {
                return;
            }

            haloAnim.SetAnimON_OFF(false);
            halo.SetActive(false);
        }

        public void HandleMinigameInput(float value)
        {
            if (!isLocalPlayer) return;

            if (m_PCAudio)
                m_PCAudio.OnMinigameInput();

            NetworkInstanceId id = m_minigameParam.GetComponent<NetworkIdentity>().netId;

            if (hasAuthority && id != NetworkInstanceId.Invalid)
            {
                CmdUpdateProgressMinigame(id, value);
            }
        }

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

            RpcUpdateMinigame(value);
        }

        [ClientRpc]
        void RpcUpdateMinigame(float value) {
            if (m_pcCtrl)
            {
                MinigameProgressChrono(value, PlayerData.IsPlayer1(m_pcCtrl));                
            }
        }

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
                CmdStopMinigame(id, true);
            }
        }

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
                CmdStopMinigame(id, false);
            }
        }

        [Command]
        void CmdStopMinigame(NetworkInstanceId gameObjectId, bool success)
        {
            RpcStopMinigame(gameObjectId);

            Trigger[] triggers = NetworkServer.objects[gameObjectId].GetComponents<Trigger>();

            foreach (Trigger comp in triggers)
            {
                if(comp)
                    comp.OnMinigameEnd(success);
            }
        }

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
        
        public void MinigameEndChrono(bool isPlayer1)
        {
            if(chrono == null)
                return;

            chrono.StopMinigame(isPlayer1);
        }

        public void MinigameStartChrono(bool isPlayer1)
        {
            if (chrono == null)
                return;

            chrono.StartMinigame(isPlayer1);
        }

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
            if (!hasAuthority || coopDoor == null)
                return;

            CmdDoorSetSameIndex(value);
        }

        [Command]
        void CmdDoorSetSameIndex(int value)
        {
            if (coopDoor == null)
                return;

            coopDoor.NetworksameIndex = value;
        }

        public void DoorSetValue(int value, int role, bool up = true)
        {
            if (!hasAuthority || coopDoor == null)
                return;

            CmdDoorSetValue(value, role, up);
        }

        [Command]
        void CmdDoorSetValue(int value, int role, bool up)
        {
            if (coopDoor == null)
                return;

            int other = 1 - role;

            coopDoor.GetCoopDoorInteraction(role).value = value;
            coopDoor.GetCoopDoorInteraction(other).otherValue = value;
            
            RpcDoorSetValue(value, role, up);
        }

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

        public void DoorPing(int role)
        {
            if (!hasAuthority)
                return;

            CmdDoorPing(role);
        }

        [Command]
        void CmdDoorPing(int role)
        {
            if (!isServer)
                return;

            RpcDoorPing(role);
        }

        [ClientRpc]
        void RpcDoorPing(int role)
        {
            if (coopDoor)
                coopDoor.Ping(role);
        }

        public void SetDoorPlayerReady(bool ready, int role)
        {
            if (!hasAuthority || coopDoor == null)
                return;

            CmdSetDoorPlayerReady(ready, role);
        }

        [Command]
        void CmdSetDoorPlayerReady(bool ready, int role)
        {
            if (coopDoor == null)
                return;

            coopDoor.GetCoopGameInteraction(role).ready = ready;

            RpcSetDoorPlayerReady(ready, role);
        }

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

        public void CoopInitMinigame(CoopMinigame.MinigameType MGType, MinigameSelection.MinigameDifficulty minigameDifficulty)
        {
            if(!hasAuthority || !isLocalPlayer)
                return;

            CmdCoopInitMinigame((int)MGType,(int)minigameDifficulty);
        }

        [Command]
        public void CmdCoopInitMinigame(int MGType,int difficulty)
        {
            if (!isServer)
                return;

            RpcCoopInitMinigame((int)System.DateTime.Now.Ticks,difficulty,MGType);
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

        public void CoopJoinMinigame(int role, CoopMinigame.MinigameType MGType)
        {
            if(!hasAuthority)
                return;

            CmdCoopJoinMinigame(role, (int)MGType);
        }

        [Command]
        public void CmdCoopJoinMinigame(int role, int MGType)
        {
            if(!isServer)
                return;

            RpcCoopJoinMinigame(role, MGType);
        }

        [ClientRpc]
        public void RpcCoopJoinMinigame(int role, int MGType)
        {
            if (MGType == 1)
            {
                m_coopAlarm.PlayerJoin(role);
            }
        }

        public void CoopInput(CoopMinigame.MinigameType MGType, CoopMinigame.MinigameInput input)
        {
            if(!isLocalPlayer)
                return;

            CmdCoopMove((int)MGType, (int)m_pcAction.role, (int) input);
        }

        [Command]
        public void CmdCoopMove(int MGType, int role, int input)
        {
            if(!isServer)
                return;

            RpcCoopMove(MGType, role,input);
        }

        [ClientRpc]
        public void RpcCoopMove(int MGType, int role, int input)
        {
            if (MGType == 1)
            {
                m_coopAlarm.HandleInput(role, input);
            }
        }

        public void CoopMinigameEnd(CoopMinigame.MinigameType MGType,bool success)
        {
            if (!isLocalPlayer)
                return;

            CmdCoopMinigameEnd((int)MGType, success);
        }

        [Command]
        public void CmdCoopMinigameEnd(int MGType, bool success)
        {
            if (!isServer)
                return;

            RpcCoopMinigameEnd(MGType, success);
        }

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
                CmdCoopMinigameLeft(role, (int)MGType, id);
            }
        }

        [Command]
        void CmdCoopMinigameLeft(int role, int MGType, NetworkInstanceId gameObjectId)
        {
            Trigger[] triggers = NetworkServer.objects[gameObjectId].GetComponents<Trigger>();

            foreach (Trigger comp in triggers)
            {
                if (comp)
                    comp.OnMinigameLeft();
            }

            RpcCoopMinigameLeft(role,MGType);
        }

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
    }

}
