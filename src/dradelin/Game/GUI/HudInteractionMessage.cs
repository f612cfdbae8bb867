/*
 * Shows interaction messages in two slots, one for the current player and one for the other
 * player, in both the lobby and in game. Sending works in two presses: the first shows the panel
 * and starts a timer that hides it again, and a second press while the panel is shown sends the
 * chosen index over the network. In game, Update polls the four communication buttons into
 * HandleInput. In the lobby, SelectInputP1 and SelectInputP2 send for the GUI players found by the
 * GetGuiPlayers coroutine. Incoming GameEvents.InteractionMessage calls turn the index into text
 * through FindText, fill the sender's slot, and play its animation and audio.
 */
using System.Collections;
using System.Collections.Generic;

using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;
using dradelin.Game.Narrative;

using UnityEngine;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudInteractionMessage")]
    public class HudInteractionMessage : MonoBehaviour
    {
        const float joystickSensibilityThreshold = 0.5f;

        /// <summary>
        /// there is no need for an audio controller for interactions
        /// since interactions are local messages
        /// they do not isRemoteControlled and therfore play in both instances 
        /// so we can use the same audio, for consistency
        /// </summary>
        public TriggerOnAction messageAudio;

        /// <summary>
        /// The current player's slot. otherPlayerMessageGO holds the partner's slot; each is filled
        /// through its MissionChatMessageFiller.
        /// </summary>
        public GameObject currentPlayerMessageGO;
        public GameObject otherPlayerMessageGO;

        public Animator currentPlayerAnim;
        public Animator otherPlayerAnim;
        public Animator messagePanelAnim;

        /// <summary>
        /// Seconds the panel stays shown before TimeBeforeBack hides it.
        /// </summary>
        public float timerBeforeBack = 5f;
        
        /// <summary>
        /// TaggedTextCollections retrieved from the level manager prefab
        /// </summary>
        public TaggedTextCollection textCollection;

        /// <summary>
        /// the MissionInteractionPanel.prefab contains 4 positions 0 -> 3 
        /// inside these are malleable ids for new missions
        /// basically 0 = stealth delayed mission, as example
        /// and 1 = hacker mission, as another example
        /// depending on the mission idfx we can "ping" these changed ids to display something on the hud
        /// this translates into display text telling the player where to go
        /// this is the received index IN a screen position GO pos 0 = 0, 0 = 1, etc.
        /// </summary>
        public int[] pingedId;

        /// <summary>
        /// Fallback lines, used by FindText only when textCollection cannot supply more than three
        /// entries.
        /// </summary>
        public List<string> texts = new List<string>();
        /// <summary>
        /// Chooses between the lobby path and the in-game path in OnEnable, Update, HandleInput and
        /// HandleInteractionMessage.
        /// </summary>
        public bool        isLobby = true;

        /// <summary>
        /// the panel is visible or not
        /// </summary>
        bool isShown = false;

        /// <summary>
        /// network player, initialized from hijacked network manager
        /// </summary>
        NetPlayer m_currentPlayer;

        /// <summary>
        /// Null until GetGuiPlayers sees at least two GUIPlayer objects. Both select methods do
        /// nothing before then.
        /// </summary>
        GUIPlayer m_currentGuiPlayer, m_otherGuiPlayer;

        /// <summary>
        /// Set after every HandleInput call and cleared only by GameInput when no communication
        /// button is held. This way a held button acts once, not every frame.
        /// </summary>
        private bool m_axisWasUsed = false;
        /// <summary>
        /// Kept so that a send, or an incoming lobby message, can cancel the pending auto-hide.
        /// </summary>
        private Coroutine m_TimerCoroutine;

        PCNetwork m_networkPlayer;

        void Awake()
        {
            // Subscribed for the whole lifetime of the object, not just while enabled. The handler
            // itself checks activeInHierarchy.
            GameEvents.InteractionMessage += HandleInteractionMessage;
        }

        void OnEnable()
        {
            // Without PlayerData, no player is resolved and the GUI player search is not started.
            if (Singleton<PlayerData>.instance == null) {
                return;
            }

            // The lobby sends through the local NetPlayer; in game, sending goes through the
            // PCNetwork on PlayerData.player.
            if (isLobby) {
                m_currentPlayer = NetManager.instance ? NetManager.instance.localPlayer : null;
            } 
            else if (PlayerData.player && PlayerData.player.gameObject)
            {
                m_networkPlayer = PlayerData.player.gameObject.GetComponent<PCNetwork>();
            }

            // Each enable starts a new search coroutine.
            StartCoroutine(GetGuiPlayers());
        }

        /// <summary>
        /// Polls once per frame until at least two GUIPlayer objects exist, and then uses only the
        /// first two. Online, the local player becomes current. In a local co-op lobby, the host
        /// becomes current instead. For example, with A as host and B as local, online current is B
        /// and local co-op current is A.
        /// </summary>
        IEnumerator GetGuiPlayers()
        {
            GUIPlayer[] guiPlayers = FindObjectsOfType(typeof(GUIPlayer)) as GUIPlayer[];
            while(guiPlayers.Length < 2)
            {
                guiPlayers = FindObjectsOfType(typeof(GUIPlayer)) as GUIPlayer[];
                yield return null;
            }

            m_currentGuiPlayer = (guiPlayers[0].isLocalPlayer) ? guiPlayers[0] : guiPlayers[1];
            m_otherGuiPlayer = (guiPlayers[0].isLocalPlayer) ? guiPlayers[1] : guiPlayers[0];

            if (GetComponentInParent<UILobby>() && GetComponentInParent<UILobby>().localCoopLobby)
            {
                m_currentGuiPlayer = (guiPlayers[0].isLobbyHost) ? guiPlayers[0] : guiPlayers[1];
                m_otherGuiPlayer = (guiPlayers[0].isLobbyHost) ? guiPlayers[1] : guiPlayers[0];
            }
        }

        void OnDestroy()
        {
            GameEvents.InteractionMessage -= HandleInteractionMessage;
        }

        // Update is called once per frame
        void Update()
        {
            if (!isLobby)
            {
                GameInput();
            }
        }

        /// <summary>
        /// Checked in priority order: commOk to 0, commBeware to 2, commHere to 1, commNo to 3.
        /// Only the first held button is handled in a frame.
        /// </summary>
        void GameInput()
        {
            if(!PlayerData.player || !PlayerData.player.inputHandler){
                return;
            }

            if (PlayerData.player.inputHandler.commOk != string.Empty && Singleton<InputInterface>.instance.GetButton(PlayerData.player.inputHandler.commOk))
            {
                HandleInput(0);
            }
            else if (PlayerData.player.inputHandler.commBeware != string.Empty && Singleton<InputInterface>.instance.GetButton(PlayerData.player.inputHandler.commBeware))
            {
                HandleInput(2);
            }
            else if (PlayerData.player.inputHandler.commHere != string.Empty && Singleton<InputInterface>.instance.GetButton(PlayerData.player.inputHandler.commHere))
            {
                HandleInput(1);
            }
            else if (PlayerData.player.inputHandler.commNo != string.Empty && Singleton<InputInterface>.instance.GetButton(PlayerData.player.inputHandler.commNo))
            {
                HandleInput(3);
            }
            else
            {
                m_axisWasUsed = false;
            }
        }

        /// <summary>
        /// Counts scaled frame time until timerBeforeBack is reached, then hides the panel. At 60
        /// frames per second, the default 5 seconds is about 300 frames. The count does not advance
        /// while the time scale is 0.
        /// </summary>
        IEnumerator TimeBeforeBack()
        {
            var timer = 0f;
            while (timer < timerBeforeBack)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            isShown = false;
            messagePanelAnim.SetTrigger("Empty");
        }

        //id is redirected when network leadding it back here, should then adjust received value (lobby mission index)
        //to per player (player mission index) UI
        public void SelectInputP1(int id)
        {
            // The first call shows the panel and starts the timer. A second call sends the id
            // along with P1's host flag. Unlike HandleInput, it does not fire Empty or stop the
            // timer, so the running timer hides the panel later.
            if(!m_currentGuiPlayer)
            {
                return;
            }

            //if panel not visible, show
            if (!isShown)
            {
                isShown = true;
                messagePanelAnim.SetTrigger("Idle");
                m_TimerCoroutine = StartCoroutine(TimeBeforeBack());
            }
            else
            {
                // Only a non-host pings its mission panel, and only for ids listed in pingedId.
                if(!m_currentGuiPlayer.isLobbyHost && pingedId != null)
                {
                    if(System.Array.Exists(pingedId, element => element == id) && m_currentGuiPlayer)
                    {
                        m_currentGuiPlayer.LobbyPingMissionPanel(id);
                    }
                }

                isShown = false;
                m_currentGuiPlayer.InteractionMessage(id, m_currentGuiPlayer.isLobbyHost);
            }
        }

        public void SelectInputP2(int id)
        {
            // Same two-step flow as SelectInputP1, for the second GUI player.
            if(!m_otherGuiPlayer)
            {
                return;
            }

            //if panel not visible, show
            if (!isShown)
            {
                isShown = true;
                messagePanelAnim.SetTrigger("Idle");
                m_TimerCoroutine = StartCoroutine(TimeBeforeBack());
            }
            else
            {
                if (!m_otherGuiPlayer.isLobbyHost && pingedId != null)
                {
                    if (System.Array.Exists(pingedId, element => element == id) && m_otherGuiPlayer)
                    {
                        m_otherGuiPlayer.LobbyPingMissionPanel(id);
                    }
                }
                isShown = false;
                // P2's flag is the inverse of P1's host flag, so the two players always send
                // opposite values.
                m_otherGuiPlayer.InteractionMessage(id, !m_currentGuiPlayer.isLobbyHost);
            }
        }

        /// <summary>
        /// Ignored while m_axisWasUsed is set. For example, pressing commOk shows the panel,
        /// releasing clears the flag, and pressing again sends 0 and hides the panel.
        /// </summary>
        public void HandleInput(int id)
        {
            if (!m_axisWasUsed)
            {
                //if panel not visible, show
                if (!isShown)
                {
                    isShown = true;
                    messagePanelAnim.SetTrigger("Idle");
                    m_TimerCoroutine = StartCoroutine(TimeBeforeBack());
                }
                else 
                {
                    // In the lobby, a client that is not the server pings its mission panel for
                    // ids listed in pingedId.
                    if (isLobby && !m_axisWasUsed && m_currentPlayer && !m_currentPlayer.isServer && pingedId != null)
                    {
                        if (System.Array.Exists(pingedId, element => element == id)
                            && m_currentPlayer.GetComponent<GUIPlayer>())
                            m_currentPlayer.GetComponent<GUIPlayer>().LobbyPingMissionPanel(id);
                    }

                    isShown = false;
                    // Sends through the lobby NetPlayer when it has authority. Otherwise it uses
                    // the in-game PCNetwork, fetched on first use if OnEnable did not find it.
                    if (m_currentPlayer && m_currentPlayer.hasAuthority)
                    {
                        m_currentPlayer.InteractionMessage(id);
                    }
                    else
                    {
                        if (!m_networkPlayer && PlayerData.player)
                        {
                            m_networkPlayer = PlayerData.player.gameObject.GetComponent<PCNetwork>();
                        }

                        if (m_networkPlayer)
                        {
                            m_networkPlayer.InteractionMessage(id);
                        }
                        else
                        {
                            Debug.Log("m_player NULL");
                        }
                    }

                    //hide panel again
                    messagePanelAnim.SetTrigger("Empty");
                    // Stopping the timer prevents it from firing Empty later on a panel that a new
                    // first press may have shown again.
                    if (m_TimerCoroutine != null)
                        StopCoroutine(m_TimerCoroutine);
                }
            }

            m_axisWasUsed = true;
           
        }

        /// <summary>
        /// Fills the sender's slot with text, animation and audio. In the lobby, isServ is compared
        /// with the local server flag: a match uses the current slot and a mismatch the other slot.
        /// The lobby path then always hides the panel and cancels the timer.
        /// </summary>
        private void HandleInteractionMessage(int missionIndex, bool isServ)
        {
            if (!gameObject.activeInHierarchy)
                return;

            // FindText returns a tag, or an empty string for ids outside 0 to 3, and the tag is
            // then resolved to display text.
            string text = ExternalFilesManager.FindTextFromTag(FindText(missionIndex));
            if (isLobby)
            {
                if (m_currentPlayer && m_currentPlayer.isServer == isServ)
                {
                    RectTransform currentMessageTransform = (currentPlayerMessageGO.transform as RectTransform);
                    if (currentPlayerMessageGO.GetComponent<MissionChatMessageFiller>() != null)
                    {
                        currentPlayerMessageGO.GetComponent<MissionChatMessageFiller>().SetText(text, currentMessageTransform.rect.width);
                    }

                    //play animation
                    if (currentPlayerAnim != null)
                    {
                        currentPlayerAnim.SetTrigger("Start");
                    }

                    if (messageAudio)
                        messageAudio.Play();
                }
                else
                {
                    RectTransform otherMessageTransform = (otherPlayerMessageGO.transform as RectTransform);
                    if (otherPlayerMessageGO.GetComponent<MissionChatMessageFiller>() != null)
                    {
                        otherPlayerMessageGO.GetComponent<MissionChatMessageFiller>().SetText(text, otherMessageTransform.rect.width);
                    }

                    //play animation
                    if (otherPlayerAnim != null)
                    {
                        otherPlayerAnim.SetTrigger("Start");
                    }

                    if (messageAudio)
                        messageAudio.Play();
                }

                isShown = false;
                messagePanelAnim.SetTrigger("Empty");

                if (m_TimerCoroutine != null)
                    StopCoroutine(m_TimerCoroutine);
            }
            else
            {
                // In game the flag tells whether the stealth player sent it, and the slot follows
                // the role: a stealth player's own line uses the current slot, and a hacker's own
                // line the other slot.
                if ((PlayerData.player == PlayerData.stealth) == isServ)
                {
                    // A local player who is neither stealth nor hacker shows nothing on either
                    // branch.
                    if (PlayerData.player == PlayerData.stealth)
                    {
                        RectTransform currentMessageTransform = (currentPlayerMessageGO.transform as RectTransform);
                        if (currentPlayerMessageGO.GetComponent<MissionChatMessageFiller>() != null)
                        {
                            currentPlayerMessageGO.GetComponent<MissionChatMessageFiller>().SetText(text, currentMessageTransform.rect.width);
                        }

                        //play animation
                        if (currentPlayerAnim != null)
                        {
                            currentPlayerAnim.SetTrigger("Start");
                        }

                        if (messageAudio)
                            messageAudio.Play();
                    }
                    else if (PlayerData.player == PlayerData.hacker)
                    {
                        RectTransform otherMessageTransform = (otherPlayerMessageGO.transform as RectTransform);
                        if (otherPlayerMessageGO.GetComponent<MissionChatMessageFiller>() != null)
                        {
                            otherPlayerMessageGO.GetComponent<MissionChatMessageFiller>().SetText(text, otherMessageTransform.rect.width);
                        }

                        //play animation
                        if (otherPlayerAnim != null)
                        {
                            otherPlayerAnim.SetTrigger("Start");
                        }

                        if (messageAudio)
                            messageAudio.Play();
                    }
                }
                else
                {
                    // The flag does not match the local role, so the message came from the
                    // partner. Here the slots swap: a stealth local shows it in the other slot,
                    // and a hacker local shows it in the current slot.
                    if (PlayerData.player == PlayerData.stealth)
                    {
                        RectTransform otherMessageTransform = (otherPlayerMessageGO.transform as RectTransform);
                        if (otherPlayerMessageGO.GetComponent<MissionChatMessageFiller>() != null)
                        {
                            otherPlayerMessageGO.GetComponent<MissionChatMessageFiller>().SetText(text, otherMessageTransform.rect.width);
                        }

                        //play animation
                        if (otherPlayerAnim != null)
                        {
                            otherPlayerAnim.SetTrigger("Start");
                        }

                        if (messageAudio)
                            messageAudio.Play();
                    }
                    else if (PlayerData.player == PlayerData.hacker)
                    {
                        RectTransform currentMessageTransform = (currentPlayerMessageGO.transform as RectTransform);
                        if (currentPlayerMessageGO.GetComponent<MissionChatMessageFiller>() != null)
                        {
                            currentPlayerMessageGO.GetComponent<MissionChatMessageFiller>().SetText(text, currentMessageTransform.rect.width);
                        }

                        //play animation
                        if (currentPlayerAnim != null)
                        {
                            currentPlayerAnim.SetTrigger("Start");
                        }

                        if (messageAudio)
                            messageAudio.Play();
                    }
                }
            }
        }
        

        /// <summary>
        /// Prefers translatedText when it has more than three entries, and falls back to texts
        /// otherwise. For example, a collection with 3 entries and a list with 4 uses the list. If
        /// neither qualifies, the result is empty.
        /// </summary>
        private string FindText(int id)
        {
            string text = string.Empty;
            if(textCollection != null && textCollection.translatedText != null && textCollection.translatedText.Count > 3)
            {
                text = FindTextInList(textCollection.translatedText, id);
            }
            else if(texts != null && texts.Count > 3)
            {
                text = FindTextInList(texts, id);
            }

            return text;
        }

        /// <summary>
        /// Only ids 0 to 3 are read, so every caller has already checked for at least four entries.
        /// Other ids, and null entries, give an empty string.
        /// </summary>
        private string FindTextInList(List<string> list, int id)
        {
            string text = string.Empty;
            switch (id)
            {
                case 0:
                    if (list[0] != null) { text = list[0]; }
                    break;
                case 1:
                    if (list[1] != null) { text = list[1]; }
                    break;
                case 2:
                    if (list[2] != null) { text = list[2]; }
                    break;
                case 3:
                    if (list[3] != null) { text = list[3]; }
                    break;
            }

            return text;
        }
    }
}
