/*
 * Runs one player's in-game communication panel and the speech bubbles that show the lines both
 * players send. Start creates two bubbles from messageGO, decides from pcCtrl which player is
 * local (stealth or hacker) and which is the partner, gives each player's PCDialog its bubble, and
 * fills the panel's texts from the local dialog tags. Each frame, Update first finds the HUD
 * communication wheel. After that it opens the panel while the left trigger or tab is held and
 * closes it on release, keeping the wheel disabled while the panel is open. While the panel is
 * open, InputProcess records a choice from 0 to 3 and sends it through PCNetwork. The networked
 * choice comes back through GameEvents.InteractionMessage, which spawns a bubble over the sender.
 */
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.GUI;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    /// <summary>
    /// Displays an HUD interaction panel,
    /// Using joysticks to open the panel,
    /// And Face buttons to trigger actions
    /// </summary>
    [AddComponentMenu("xlDev/UI/HUD/HudIngameInteractionMessage")]
    public class HudIngameInteractionMessage : HUDElement
    {
        const float joystickSensibilityThreshold = 0.5f;

        /// <summary>
        /// texts retrieved from the hierarchy
        /// </summary>
        public Text[] commTexts;

        /// <summary>
        /// Assign a default message to prevent stentance recovery
        /// this is a default UI and will be instantiated locally
        /// </summary>
        public GameObject messageGO;
        /// <summary>
        /// The UI panel animation controller.
        /// </summary>
        public Animator   panelAnim;
        /// <summary>
        /// The message duration on the UI, in seconds
        /// </summary>
        public float      messageDuration = 3f;

        /// <summary>
        /// -1 means nothing is pending. InputProcess sets 0 to 3 and sends the value on the first
        /// later frame with no matching input, then resets it to -1.
        /// </summary>
        private int               m_selected            = -1;

        /// <summary>
        /// The local player, taken from pcCtrl's role. m_otherPlayer holds the partner.
        /// </summary>
        PCController              m_currentPlayer       = null;
        PCController              m_otherPlayer         = null;
        PCDialog                  m_currentPlayerDialog = null;
        PCDialog                  m_otherPlayerDialog   = null;
        /// <summary>
        /// Created in Start, one bubble object per player, so each player's message is shown
        /// independently.
        /// </summary>
        GameObject                m_currentPlayerMessage;
        GameObject                m_otherPlayerMessage;
        HudMessageBubble          m_currentPlayerBubble;
        HudMessageBubble          m_otherPlayerBubble;

        /// <summary>
        /// Stays null until Update finds it under the matching player's HUD parent.
        /// </summary>
        public hudCommunicationWheel m_hudComWheel { get; set; }
        PCNetwork                 m_networkPlayer;
        HUD                       m_hud;
        /// <summary>
        /// Last value read from the left trigger axis. Any value other than exactly 0 keeps the
        /// panel open.
        /// </summary>
        float                     m_LTpressed           = 0f;
        /// <summary>
        /// Changed only by SetAnimIdle and SetAnimEmpty, so without panelAnim it stays false.
        /// </summary>
        private bool              m_panelOpened         = false;

        /// <summary>
        /// Awake the HUD element.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Ending the mission dialog or the game disables the component. This stops Update and
            // makes HandleInteractionMessage return early. GameStarted turns the component back
            // on.
            GameEvents.EndMissionDialog += HandleGameEnded;
            GameEvents.GameEnded        += HandleGameEnded;
            GameEvents.GameStarted      += HandleGameStarted;
            GameEvents.InteractionMessage += HandleInteractionMessage;
        }

        /// <summary>
        /// Handle the game ended event.
        /// </summary>
        void HandleGameEnded()
        {
            enabled = false;
        }

        /// <summary>
        /// Handle the game started event.
        /// </summary>
        void HandleGameStarted()
        {
            enabled = true;
        }

        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        protected override void OnDestroy()
        {
            // Removes the four handlers added in Awake, so the static events no longer call into
            // this destroyed component.
            GameEvents.GameStarted -= HandleGameStarted;
            GameEvents.EndMissionDialog -= HandleGameEnded;
            GameEvents.GameEnded        -= HandleGameEnded;
            GameEvents.InteractionMessage -= HandleInteractionMessage;
            base.OnDestroy();
        }

        /// <summary>
        /// Start this instance.
        /// </summary>

        void Start ()
        {
            // If the GUIManager or its HUD is missing, m_hud stays null and Update never searches
            // for the wheel.
            if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD) {
                m_hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD> ();
            }

            // Two separate copies of the same prefab are made, one per player. Both are parented
            // next to this panel in the UI hierarchy.
            if (messageGO)
            {
                m_currentPlayerMessage = Instantiate(messageGO) as GameObject;
                if (m_currentPlayerMessage)
                {
                    m_currentPlayerBubble = m_currentPlayerMessage.GetComponent<HudMessageBubble>();
                    m_currentPlayerMessage.transform.SetParent(transform.parent);
                }
                m_otherPlayerMessage = Instantiate(messageGO) as GameObject;
                if (m_otherPlayerMessage)
                {
                    m_otherPlayerBubble = m_otherPlayerMessage.GetComponent<HudMessageBubble>();
                    m_otherPlayerMessage.transform.SetParent(transform.parent);
                }
            }

            // Without a player controller, nothing below runs, including the initial SetAnimEmpty.
            if (!pcCtrl) {
                return;
            }

            m_networkPlayer = pcCtrl.GetComponent<PCNetwork>();

            // Any pcCtrl that is not the stealth player is treated as the hacker. For example, the
            // stealth player's HUD gets current = stealth and other = hacker.
            if(pcCtrl == PlayerData.stealth) {
                m_currentPlayer = PlayerData.stealth;
                m_otherPlayer   = PlayerData.hacker;
            }else {
                m_currentPlayer = PlayerData.hacker;
                m_otherPlayer   = PlayerData.stealth;
            }

            if (m_currentPlayer)
            {
                m_currentPlayerDialog = m_currentPlayer.GetComponent<PCDialog>();
                if (m_currentPlayerDialog != null && m_currentPlayerBubble)
                {
                    // Hands the player's PCDialog the bubble created above.
                    m_currentPlayerDialog.messageBubble = m_currentPlayerBubble;
                }
                m_currentPlayerBubble.SetCameras(m_currentPlayer.MainCamera, m_currentPlayer.HudCamera);
            }
            
            if (m_otherPlayer)
            {
                m_otherPlayerDialog = m_otherPlayer.GetComponent<PCDialog>();
                if (m_otherPlayerDialog != null && m_otherPlayerBubble)
                {
                    m_otherPlayerDialog.messageBubble = m_otherPlayerBubble;
                }
                // This bubble gets the current player's cameras, the same pair as the local
                // bubble, not the other player's.
                m_otherPlayerBubble.SetCameras(m_currentPlayer.MainCamera, m_currentPlayer.HudCamera);
            }

            // Only as many labels as both arrays allow are filled. For example, 4 labels and 6
            // dialog tags fill labels 0 to 3 with the text found for tags 0 to 3.
            int arrayMax = System.Math.Min(commTexts.Length, m_currentPlayerDialog.communicationDialogs.Length);

            if (arrayMax != 0)
            {
                for (int i = 0; i < arrayMax; i++)
                {
                    commTexts[i].text = ExternalFilesManager.FindTextFromTag(m_currentPlayerDialog.communicationDialogs[i]);
                }
            }

            // The panel starts closed.
            SetAnimEmpty();
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update ()
        {

            // The lookup repeats every frame until the wheel is found, and it includes inactive
            // children. The frame that searches always returns early, so panel handling starts on
            // the next frame.
            if (m_hudComWheel == null && m_hud != null)
            {
                if (pcCtrl && PlayerData.IsPlayer1(pcCtrl) &&
                    m_hud.HudPlayer1Parent)
                {
                    m_hudComWheel = m_hud.HudPlayer1Parent.GetComponentInChildren<hudCommunicationWheel>(true);
                }
                if (pcCtrl && PlayerData.IsPlayer2(pcCtrl) &&
                    m_hud.HudPlayer2Parent)
                {
                    m_hudComWheel = m_hud.HudPlayer2Parent.GetComponentInChildren<hudCommunicationWheel>(true);
                }

                return;
            }

            // While the local player's actions are disabled and the player is not caught, the
            // panel is forced closed and input is ignored.
            if (m_currentPlayer && m_currentPlayer.actions && m_currentPlayer.actions.disabled &&
                !m_currentPlayer.actions.caught) {

                SetAnimEmpty();
                return;
            }

            if (!pcCtrl || !pcCtrl.inputHandler) {
                return;
            }

            string buttonName = string.Empty;

            buttonName = pcCtrl.inputHandler.leftTrigger;

            if (!string.IsNullOrEmpty(buttonName)) {
                // Refreshed only when a left-trigger input name exists; otherwise the previous
                // value remains.
                m_LTpressed = ProcessXboxPS4Trigger(buttonName);
            }
            
            buttonName = pcCtrl.inputHandler.tab;
            
            // The two branches are complements: trigger or tab held opens, neither held closes.
            // The animation trigger fires only on a change of state, not every frame.
            if ((m_LTpressed != 0) || (!string.IsNullOrEmpty(buttonName) && Singleton<InputInterface>.instance.GetButton(buttonName))) {
                
                if (!m_panelOpened) {
                    SetAnimIdle();
                    m_hudComWheel.enabled = false;
                }
            } else if (m_LTpressed == 0 && (string.IsNullOrEmpty(buttonName) || !Singleton<InputInterface>.instance.GetButton(buttonName))) {
                
                if (m_panelOpened) {
                    SetAnimEmpty();
                    m_hudComWheel.enabled = true;
                }
            }

            // Re-asserted every frame: the wheel is disabled while the panel is open and enabled
            // while it is closed.
            if (m_panelOpened) {
                m_hudComWheel.enabled = false;

                InputProcess();
            }

            if(!m_panelOpened) {
				m_hudComWheel.enabled = true;
			}
        }

       
        /// <summary>
        /// With Playstation icons, the axis is treated as two states: exactly -1 returns 0
        /// (released) and any other value returns 1. Otherwise the raw axis is returned, so a
        /// partial pull such as 0.3 also counts as pressed, because Update only treats exactly 0 as
        /// released.
        /// </summary>
        float ProcessXboxPS4Trigger(string inputName)
        {
            if (Singleton<PlayerData>.instance.deviceIcons == PlayerData.DeviceIcons.Playstation)
            {
                if (Singleton<InputInterface>.instance.GetAxis(inputName) == -1)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            return Singleton<InputInterface>.instance.GetAxis(inputName);
        }


        /// <summary>
        /// missionIndex indexes the dialog tags, and isStealth names the sender's role. The text
        /// stays "NO DIALOG" when the index is past the end of the sender's dialog array. Hacker
        /// bubbles are spawned with the fifth argument true. Stealth bubbles are spawned with it
        /// false and are anchored to charHead when one exists.
        /// </summary>
        private void HandleInteractionMessage(int missionIndex, bool isStealth)
        {
            if (!gameObject.activeInHierarchy || !enabled)
                return;

            string text = "NO DIALOG";
          
            // The sender is the local player when the sender's role matches this HUD's role. For
            // example, the stealth HUD receiving isStealth = true uses the current player's
            // bubble, and the hacker HUD receiving it uses the other player's bubble.
            if( isStealth == (pcCtrl.actions.role == NetPlayer.PCRole.Stealth)) {

                if (m_currentPlayer && m_currentPlayer.actions)
                {
                    if (m_currentPlayerDialog.communicationDialogs.Length > missionIndex)
                    {
                        text = m_currentPlayerDialog.communicationDialogs[missionIndex];
                    }

                    if (m_currentPlayerBubble)
                    {
                        if(m_currentPlayer == PlayerData.hacker)
                        {
                            // The third argument is true for the local player's bubble and false
                            // for the partner's below.
                            m_currentPlayerBubble.SpawnBubble(m_currentPlayer, text, true, messageDuration, true);
                        }else
                        {
                            if (m_currentPlayer.actions.charHead)
                            {
                                m_currentPlayerBubble.SpawnBubble(m_currentPlayer, text, true, messageDuration, false, m_currentPlayer.actions.charHead.transform);
                            }
                            else
                            {
                                m_currentPlayerBubble.SpawnBubble(m_currentPlayer, text, true, messageDuration, false);
                            }
                        }
                    }
                }
            }
            else {

                // No actions check is made on this branch, unlike the local branch.
                if (m_otherPlayer)
                {
                    if (m_otherPlayerDialog.communicationDialogs.Length > missionIndex)
                    {
                        text = m_otherPlayerDialog.communicationDialogs[missionIndex];
                    }

                    if (m_otherPlayerBubble)
                    {
                        if (m_otherPlayer == PlayerData.hacker)
                        {
                            m_otherPlayerBubble.SpawnBubble(m_otherPlayer, text, false, messageDuration, true);
                        }
                        else
                        {
                            
                            if (m_otherPlayer.actions.charHead)
                            {
                                m_otherPlayerBubble.SpawnBubble(
                                    m_otherPlayer,
                                    text,
                                    false,
                                    messageDuration,
                                    false,
                                    m_otherPlayer.actions.charHead.transform);
                            }
                            else
                            {
                                m_otherPlayerBubble.SpawnBubble(
                                    m_otherPlayer,
                                    text,
                                    false,
                                    messageDuration,
                                    false);
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Inputs are checked in a fixed priority order, and only the first match counts in a
        /// frame. Face buttons use GetButtonDown (one frame only), and minigame directions use
        /// GetButton (while held). The mapping is commOk or Up to 0, commNo or Left to 1, commHere
        /// or Right to 2, and commBeware or Down to 3.
        /// </summary>
        void InputProcess()
        {
            if (!pcCtrl || !pcCtrl.inputHandler) {
                return;
            }

            // While the player is pause-disabled, no selection is recorded or sent.
            if (pcCtrl.actions && pcCtrl.actions.pausedDisabled) {
                return;
            }
            
            string buttonName = string.Empty;

            buttonName = pcCtrl.inputHandler.commHere;

            if (!string.IsNullOrEmpty(buttonName) && Singleton<InputInterface>.instance.GetButtonDown(buttonName)) {
                m_selected = 2;
            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.commBeware) && Singleton<InputInterface>.instance.GetButtonDown(pcCtrl.inputHandler.commBeware)) {
                m_selected = 3;
            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.commNo) && Singleton<InputInterface>.instance.GetButtonDown(pcCtrl.inputHandler.commNo)) {
                m_selected = 1;
            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.commOk) && Singleton<InputInterface>.instance.GetButtonDown(pcCtrl.inputHandler.commOk)) {
                m_selected = 0;

            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.MinigameUp) && Singleton<InputInterface>.instance.GetButton(pcCtrl.inputHandler.MinigameUp)) {
                m_selected = 0;
            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.MinigameDown) && Singleton<InputInterface>.instance.GetButton(pcCtrl.inputHandler.MinigameDown)) {
                m_selected = 3;
            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.MinigameLeft) && Singleton<InputInterface>.instance.GetButton(pcCtrl.inputHandler.MinigameLeft)) {
                m_selected = 1;
            } else if (!string.IsNullOrEmpty(pcCtrl.inputHandler.MinigameRight) && Singleton<InputInterface>.instance.GetButton(pcCtrl.inputHandler.MinigameRight)) {
                m_selected = 2;
            } else if (m_networkPlayer && m_selected != -1) {
                
                m_networkPlayer.InteractionMessage(m_selected);

                m_selected = -1;
            }
        }

        /// <summary>
        /// Opens the panel. The open flag changes only when an Animator exists, so Update's open
        /// and close logic waits on panelAnim.
        /// </summary>
        private void SetAnimIdle()
        {
            if (!panelAnim) {
                return;
            }

            m_panelOpened = true;
            panelAnim.SetTrigger("Idle");
        }

        /// <summary>
        /// Closes the panel. Like SetAnimIdle, it changes nothing when there is no panelAnim.
        /// </summary>
        private void SetAnimEmpty()
        {
            if (!panelAnim) {
                return;
            }

            m_panelOpened = false;
            panelAnim.SetTrigger("Empty");
        }
    }
}
