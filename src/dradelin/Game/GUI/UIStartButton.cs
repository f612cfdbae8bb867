/*
 * Runs the lobby ready-up and the start countdown. Readiness of the local player and of the other
 * player arrives through the GameEvents.PlayerReadyToStart event or, in local coop, from the
 * validate and back buttons of both players' inputs; either way it lands in
 * HandlePlayerReadyToStart. When both flags are set, Update starts WaitBeforeStartTime, which
 * cancels if either flag drops. Otherwise, after waitTimeBeforeStart seconds, it shows the loading
 * object and asks the GUIManager to start the game. The local player is resolved one second after
 * each enable, which also clears both flags.
 */
using UnityEngine;
using System.Collections;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UIStartButton")]
    public class UIStartButton : MonoBehaviour
    {
        public float waitTimeBeforeStart = 5f;
        public Animator readyAnim;
        public Animator chronoStartAnim;
        public Animator windowsInfoAnim;
        public GUIManager gui;
        public GameObject loadingGO;

        private float m_currentTimeBeforeStart = 0f;
        private NetPlayer m_currentPlayer = null;
        private bool m_currentPlayerReady = false;
        private bool m_otherPlayerReady = false;
        private Coroutine m_startingCoroutine = null;

        private UILobby uiLobby;
        private CharacterSelectMenuLocalCoop charSelectLocalCoop;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so ready events also reach an instance
            // that is disabled.
            GameEvents.PlayerReadyToStart += HandlePlayerReadyToStart;
        }

        private void OnDestroy()
        {
            GameEvents.PlayerReadyToStart -= HandlePlayerReadyToStart;
        }

        private void OnEnable()
        {
            if (!uiLobby)
                uiLobby = GetComponentInParent<UILobby>();

            if (!charSelectLocalCoop && uiLobby)
                charSelectLocalCoop = uiLobby.GetComponentInChildren<CharacterSelectMenuLocalCoop>(true);

            // Until this finishes on the first enable, m_currentPlayer is null and every readiness
            // change is ignored.
            StartCoroutine(SetCurrentPlayer());
            if (loadingGO != null)
                loadingGO.SetActive(false);
            if (chronoStartAnim != null)
                chronoStartAnim.SetTrigger("Stop");
        }

        private void OnDisable()
        {
            if (m_startingCoroutine != null)
            { 
                StopCoroutine(m_startingCoroutine);
                m_startingCoroutine = null;
            }
        }

        private void Update()
        {
            // After a countdown completes, the field stays set, so no new countdown starts until
            // OnDisable clears it. A cancelled countdown clears the field itself.
            if ((m_currentPlayerReady && m_otherPlayerReady) && m_startingCoroutine == null)
                m_startingCoroutine = StartCoroutine(WaitBeforeStartTime());
                
            // Local coop input is ignored while any answer panel is open, as checked by
            // CanValidate.
            if (uiLobby.localCoopLobby && charSelectLocalCoop && CanValidate())
            {
                HandleLocalCoopInputs(Core.Singleton<PlayerData>.instance.player1Input);
                HandleLocalCoopInputs(Core.Singleton<PlayerData>.instance.player2Input);
            }
        }

        private bool CanValidate()
        {
            // The true argument includes inactive children, but only panels with opened set block
            // validation.
            var answers = uiLobby.GetComponentsInChildren<LobbyAnswerPanel>(true);
            for (int i = 0; i < answers.Length; i++)
            {
                if (answers[i] == null)
                    continue;

                if (answers[i].opened)
                    return false;
            }

            return true;
        }

        private void HandleLocalCoopInputs(PlayerData.InputType inputType)
        {
            // Player 1's input type counts as the server side. Example: with player1Input Keyboard
            // and player2Input Joystick1, keyboard validate calls HandlePlayerReadyToStart(true,
            // true) and joystick validate calls it with (true, false).
            var isServerInput = inputType == Core.Singleton<PlayerData>.instance.player1Input;

            switch (inputType)
            {
                case PlayerData.InputType.Keyboard:
                    // When validate and back are pressed in the same frame, back runs second and
                    // the player ends up not ready.
                    if (charSelectLocalCoop.keyboard != null && Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(charSelectLocalCoop.keyboard.validate))
                        HandlePlayerReadyToStart(true, isServerInput);
                    if (charSelectLocalCoop.keyboard != null && Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(charSelectLocalCoop.keyboard.back))
                        HandlePlayerReadyToStart(false, isServerInput);
                    break;
                case PlayerData.InputType.Joystick1:
                    if (charSelectLocalCoop.joystick1 != null && Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(charSelectLocalCoop.joystick1.validate))
                        HandlePlayerReadyToStart(true, isServerInput);
                    if (charSelectLocalCoop.joystick1 != null && Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(charSelectLocalCoop.joystick1.back))
                        HandlePlayerReadyToStart(false, isServerInput);
                    break;
                case PlayerData.InputType.Joystick2:
                    if (charSelectLocalCoop.joystick2 != null && Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(charSelectLocalCoop.joystick2.validate))
                        HandlePlayerReadyToStart(true, isServerInput);
                    if (charSelectLocalCoop.joystick2 != null && Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(charSelectLocalCoop.joystick2.back))
                        HandlePlayerReadyToStart(false, isServerInput);
                    break;
                default:
                    break;
            }
        }

        private void HandlePlayerReadyToStart(bool ready, bool playerIsServer)
        {
            if (!m_currentPlayer)
                return;

            // Example: if the local player is not the server and (true, true) arrives, the other
            // player's flag is set and "ReadyOther" plays.
            if (playerIsServer == m_currentPlayer.isServer)
            {
                if (ready)
                {
                    m_currentPlayerReady = true;
                    if (readyAnim != null)
                        readyAnim.SetTrigger("ReadyCurrent");
                }
                else
                {
                    m_currentPlayerReady = false;
                    if (readyAnim != null)
                        readyAnim.SetTrigger("StopReadyCurrent");
                }
            }
            else if (playerIsServer != m_currentPlayer.isServer)
            {
                if (ready)
                {
                    m_otherPlayerReady = true;
                    if (readyAnim != null)
                        readyAnim.SetTrigger("ReadyOther");
                }
                else
                {
                    m_otherPlayerReady = false;
                    if (readyAnim != null)
                        readyAnim.SetTrigger("StopReadyOther");
                }
            }
        }

        public void ReadyButtonPressed()
        {
            // Only requests the change through NetPlayer; the flags here change only once
            // HandlePlayerReadyToStart is reached.
            if (m_currentPlayer != null && !m_currentPlayerReady)
                m_currentPlayer.PlayerReadyToStart(true, m_currentPlayer.isServer);
        }

        public void BackButtonPressed()
        {
            // When the player is ready, back cancels readiness; otherwise it plays the quit-lobby
            // animation.
            if (m_currentPlayerReady)
            {
                m_currentPlayer.PlayerReadyToStart(false, m_currentPlayer.isServer);
            } 
            else
                windowsInfoAnim.SetTrigger("QuitLobby");
        }

        public void ClosePopup()
        {
            if (windowsInfoAnim != null)
                windowsInfoAnim.SetTrigger("Stop");
        }

        public void BothPlayersReady()
        {
            if (gui == null)
                return;

            if (loadingGO != null)
                loadingGO.SetActive(true);
            
            gui.TriggerStartGame();
        }

        IEnumerator WaitBeforeStartTime()
        {
            // Restarts from zero each time, so a cancelled countdown carries no time over.
            m_currentTimeBeforeStart = 0;
            if (chronoStartAnim != null)
                chronoStartAnim.SetTrigger("Start");
            // Fires once when the countdown starts and is not undone if the countdown is
            // cancelled.
            GUIEvents.TriggerBothLobbyPlayerReady();
            // Readiness is checked before time is added, on every frame including the first. With
            // waitTimeBeforeStart 5 at 60 frames per second, this takes about 300 frames.
            while (m_currentTimeBeforeStart < waitTimeBeforeStart)
            {
                //if no one is ready anymore
                if (!m_currentPlayerReady || !m_otherPlayerReady)
                {
                    m_startingCoroutine = null;
                    if (chronoStartAnim != null)
                        chronoStartAnim.SetTrigger("Stop");
                    yield break;
                }

                m_currentTimeBeforeStart += Time.deltaTime;
                yield return null;
            }

            BothPlayersReady();
        }

        IEnumerator SetCurrentPlayer()
        {
            yield return new WaitForSeconds(1f);

            // Without PlayerData, the flags and the player stay as they were.
            if (Core.Singleton<PlayerData>.instance == null)
                yield break;

            m_otherPlayerReady = false;
            m_currentPlayerReady = false;
            // Null when there is no NetManager, which keeps HandlePlayerReadyToStart returning
            // early.
            m_currentPlayer = NetManager.instance ? NetManager.instance.localPlayer : null;
        }
    }
}
