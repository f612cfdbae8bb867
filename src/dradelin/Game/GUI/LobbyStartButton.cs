/*
 * Drives the lobby's ready-and-start flow. Ready and back button presses are sent through the
 * local network player's PlayerReadyToStart, and the ready flags only change when
 * GameEvents.PlayerReadyToStart comes back to HandlePlayerReadyToStart (the tutorial back path is
 * the one exception). Update polls those flags and starts a single countdown coroutine once both
 * sides are ready, or only the local side in a tutorial. When the countdown finishes,
 * BothPlayersReady hands off to the GUI manager to start the game. The local player is assigned
 * one second after each enable, and until then button presses and ready events are ignored.
 */
using UnityEngine;
using XInputDotNetPure;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/Menu/LobbyStartButton")]
    public class LobbyStartButton : MonoBehaviour
    {
        /// <summary>
        /// Played on each ready event, but only when readyAnim is also assigned.
        /// </summary>
        public TriggerOnAction audioOnReady;
        public Animator readyAnim;
        public Animator chronoStartAnim;
        public Animator windowsInfoAnim;
		public GUIManager gui;

		public GameObject loadingGO;

        /// <summary>
        /// Countdown length in seconds, summed from Time.deltaTime; with 5 at 60 fps the loop runs
        /// about 300 frames.
        /// </summary>
        public float waitTimeBeforeStart = 5f;

        public GameObject P1ButtonSetterGO;
        public GameObject P2ButtonSetterGO;
        
        private UILobby m_uiLobby;

        /// <summary>
        /// Stays null until SetCurrentPlayer assigns it, and the methods that guard on it do
        /// nothing while it is null.
        /// </summary>
        private dradelin.Game.Networking.NetPlayer m_currentPlayer;

		/// <summary>
		/// Handle of the running countdown; null means none is running, so Update may start one.
		/// </summary>
		private Coroutine m_startingCoroutine = null;
		private float m_currentTimeBeforeStart = 0f;

		/// <summary>
		/// True when the last event whose side matched the local player's isServer reported ready;
		/// m_otherPlayerReady holds the same for the opposite side.
		/// </summary>
		private bool m_currentPlayerReady = false;
		private bool m_otherPlayerReady = false;

		//------------------------------------------------------------------
		// INITIALISATION
		//------------------------------------------------------------------
		private void Awake()
		{
			// Subscribed in Awake rather than OnEnable, so ready events are still handled while
			// the component is disabled; OnDestroy removes the handler so a destroyed object is
			// never invoked.
			GameEvents.PlayerReadyToStart += HandlePlayerReadyToStart;
		}

		private void OnDestroy()
		{
			GameEvents.PlayerReadyToStart -= HandlePlayerReadyToStart;
		}

		// =================================================================
		// MAIN LOOP
		// =================================================================
		private void Update()
		{
			// Polled every frame; the null check keeps a second countdown from starting while one
			// is already running.
			if (m_currentPlayerReady && m_otherPlayerReady && m_startingCoroutine == null)
			{
				m_startingCoroutine = StartCoroutine( WaitBeforeStartTime() );
			}

			// In a tutorial, the other player's flag is not required to start the countdown.
			if (m_currentPlayerReady && PlayerAccount.GetSelectedCharacterLocal() != null
				&& PlayerAccount.GetSelectedCharacterLocal().IsTutorial() && m_startingCoroutine == null)
			{
				m_startingCoroutine = StartCoroutine( WaitBeforeStartTime() );
			}
		}

		private void OnEnable()
		{
			// Cleared on each enable so that state from a previous lobby cannot start a countdown;
			// events stay ignored until the current player is assigned again.
			m_currentPlayerReady = false;
			m_otherPlayerReady = false;
			m_currentPlayer = null;

			if (!m_uiLobby)
			{
				m_uiLobby = GetComponentInParent<UILobby>();
			}
            StartCoroutine(SetCurrentPlayer());
		}

		private void OnDisable()
		{
			// Stopping here keeps a hidden lobby from starting the game, and clearing the handle
			// lets Update start a fresh countdown after re-enabling.
			if (m_startingCoroutine != null)
			{
				StopCoroutine( m_startingCoroutine );
				m_startingCoroutine = null;
			}
        }

        /// <summary>
        /// Only sends a request; the flags change once the event returns. In local coop, a press
        /// whose isP1 matches the player's isServer readies that player's own side, and any other
        /// press readies the opposite side. For example, isServer false and isP1 true sends (true,
        /// true) and shows the P2 setter. Online, only the P1 button has an effect.
        /// </summary>
        public void ReadyButtonPressed(bool isP1)
        {
            if (!m_currentPlayer) 
                return;

            if ((m_uiLobby.localCoopLobby && isP1 == m_currentPlayer.isServer) || (!m_uiLobby.localCoopLobby && isP1))
            {
                m_currentPlayer.PlayerReadyToStart(true, m_currentPlayer.isServer);
                if (P1ButtonSetterGO)
                    P1ButtonSetterGO.SetActive(true);
            }
            else if (m_uiLobby.localCoopLobby)
            {
                m_currentPlayer.PlayerReadyToStart(true, !m_currentPlayer.isServer);
                if (P2ButtonSetterGO)
                    P2ButtonSetterGO.SetActive(true);
            }
        }

        
        /// <summary>
        /// In a tutorial, a ready player is unreadied directly and the method returns. Otherwise,
        /// P1 cancels the local side's ready and P2 cancels the other side's ready, which is the
        /// flipped side in local coop. With nothing to cancel, the QuitLobby animation is
        /// triggered.
        /// </summary>
        public void BackButtonPressed(bool isP1)
        {
            // if tuto
            if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().IsTutorial())
            {
                if (m_currentPlayerReady)
                {
                    m_currentPlayerReady = false;
                    m_currentPlayer.PlayerReadyToStart(false, true);
                    if (P1ButtonSetterGO)
                        P1ButtonSetterGO.SetActive(false);
                    return;
                }
                else if (windowsInfoAnim)
                    windowsInfoAnim.SetTrigger("QuitLobby");
            }

            // quit lobby or not ready
            if (!m_currentPlayer)
                return;

            if (m_currentPlayerReady && isP1)
            {
                m_currentPlayer.PlayerReadyToStart(false, m_currentPlayer.isServer);
                if (P1ButtonSetterGO)
                    P1ButtonSetterGO.SetActive(false);
            }
            else if (m_otherPlayerReady && !isP1)
            {
                if (!m_uiLobby.localCoopLobby)
                {
                    m_currentPlayer.PlayerReadyToStart(false, m_currentPlayer.isServer);
                }
                else
                {
                    m_currentPlayer.PlayerReadyToStart(false, !m_currentPlayer.isServer);
                }

                if (P2ButtonSetterGO)
                    P2ButtonSetterGO.SetActive(false);
            }
            else if (windowsInfoAnim)
                windowsInfoAnim.SetTrigger("QuitLobby");
        }

        // Called when both players are ready
        public void BothPlayersReady()
        {
            // Without a GUI manager nothing happens, and the loading object is not shown.
            if(gui == null) return;
            
			if(loadingGO != null)
				loadingGO.SetActive(true);
            gui.TriggerStartGame();
        }

        public void ClosePopup()
        {
            if(windowsInfoAnim != null)
                windowsInfoAnim.SetTrigger("Stop");
        }
        
		/// <summary>
		/// The event's side is compared with the local player's isServer to pick which flag
		/// changes. For example, with a local isServer of true, the event (true, false) sets
		/// m_otherPlayerReady and fires "ReadyOther".
		/// </summary>
		private void HandlePlayerReadyToStart(bool ready, bool playerIsServer)
		{
            if (!m_currentPlayer)
                return;

            if (playerIsServer == m_currentPlayer.isServer)
            {
                if (ready)
				{
					m_currentPlayerReady = true;
                    if (readyAnim != null)
                    {
                        AudioReady();
                        readyAnim.SetTrigger("ReadyCurrent");
                    }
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
                    {
                        AudioReady();
                        readyAnim.SetTrigger("ReadyOther");
                    }
				}
				else
				{
					m_otherPlayerReady = false;
                    if (readyAnim != null)
                        readyAnim.SetTrigger("StopReadyOther");
				}                
            }
		}

        private IEnumerator WaitBeforeStartTime()
		{
			m_currentTimeBeforeStart = 0f;

            if (chronoStartAnim != null)
                chronoStartAnim.SetTrigger("Start");

            // Raised once, at the start of the countdown rather than at its end.
            GUIEvents.TriggerBothLobbyPlayerReady();

            while (m_currentTimeBeforeStart < waitTimeBeforeStart)
			{
                // If a required flag drops during the countdown, the chrono stops and the handle
                // is cleared, so Update can start again once both sides are ready.
                if ((!m_currentPlayerReady || !m_otherPlayerReady) && !PlayerAccount.IsTutorial())
                {   
                    m_startingCoroutine = null;

                    if (chronoStartAnim != null)
                        chronoStartAnim.SetTrigger("Stop");
                    yield break;
                }
                if(!m_currentPlayerReady && PlayerAccount.IsTutorial())
                {
                    m_startingCoroutine = null;
                    if (chronoStartAnim != null)
                        chronoStartAnim.SetTrigger("Stop");
                    yield break;
                }

				// Time.deltaTime is scaled time, so the countdown does not advance while
				// Time.timeScale is 0.
				m_currentTimeBeforeStart += Time.deltaTime;
                yield return null;
            }
            
            // Cleared so that, when the roles refuse the start, ready again starts a new countdown.
            m_startingCoroutine = null;
            BothPlayersReady();
		}

        IEnumerator SetCurrentPlayer()
        {
            // Each enable waits a full second before assigning the player.
            yield return new WaitForSeconds(1);
            // If PlayerData.instance is missing, m_currentPlayer stays null and the component
            // stays inert until it is enabled again.
            if (PlayerData.instance == null)
                yield break;

            m_otherPlayerReady = false;
            m_currentPlayerReady = false;
			// Null when no NetManager instance exists, which again leaves the buttons and the
			// event handler inactive.
			m_currentPlayer = (dradelin.Game.Networking.NetManager.instance) ? dradelin.Game.Networking.NetManager.instance.localPlayer : null;
        }

        private void AudioReady()
        {
            if (audioOnReady)
                audioOnReady.Play();
        }
    }
}
