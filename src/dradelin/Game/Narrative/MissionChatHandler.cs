/*
 * Runs a mission's chat window. NPC lines, the local player's chosen reply and a remote player's
 * reply become MissionChatEntry items, and each is shown as a message bubble instantiated under
 * TextPrefabParent. NPC and remote lines go into m_chatEntryQueue. LateUpdate drains that queue by
 * starting WritingCoroutine whenever none is running and the local player is not typing. The local
 * reply goes into m_playerEntryQueue and is typed out by PlayerWriting, while m_playerIsWriting
 * holds the main queue back. Awake must run before any AddText call, and setting Mission queues
 * the intro and fills the three answer labels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using dradelin.Game.Networking;
using dradelin.Core;
using dradelin.Game.GUI;

namespace dradelin.Game.Narrative {

    [AddComponentMenu("xlDev/Narrative/MissionChatHandler")]
    public class MissionChatHandler : MonoBehaviour
    {
        #region Inspector Var

        public TriggerOnAction keyboardAudio;
        public Text textPanel;
        public GameObject NPCTextPrefab;
        public GameObject PlayerTextPrefab;
        public Transform TextPrefabParent;
        /// <summary>
        /// maxTimeBeforeText is both the fixed pause before each queued line appears and the total
        /// time PlayerWriting spends typing a reply. minTimeBeforeText is how long the typed reply
        /// stays before its bubble is posted.
        /// </summary>
        public float minTimeBeforeText = 0.5f;
        public float maxTimeBeforeText = 3;

        public GameObject answerPanel;
        public Text iswritingText;
        public Text playerWritingText;
        public Button firstAnswerButton;
        public Button secondAnswerButton;
        public Button thirdAnswerbutton;
        public Text firstButtonText;
        public Text secondButtonText;
        public Text thirdButtonText;

        /// <summary>
        /// EnablePanel switches these on and DisablePanel switches them off; the array must be
        /// assigned, since both methods loop over it.
        /// </summary>
        public GameObject[] toReEnable;
        public Animator anim;
        public Animator XButtonAnim;
        /// <summary>
        /// These two are toggled opposite each other by ActivateAnswerPanel and DisableAnswerPanel.
        /// Once answerPanel and anim are set, both are dereferenced without null checks.
        /// </summary>
        public UIMenuInput XButtonDirectInput;
        public UIMenuInput AnswerButtonDirectInput;

        public MissionTagReplace tagReplace;

        #endregion
        #region Var

        private NarrativeMission m_mission;
        private GeneratedGame m_genGame;

        private NetPlayer m_currentPlayer;

        //Chat queue
        private Queue<MissionChatEntry> m_chatEntryQueue;
        /// <summary>
        /// Created at the field, unlike m_chatEntryQueue, so PlayerWriting's queue exists even
        /// before Awake.
        /// </summary>
        private Queue<MissionChatEntry> m_playerEntryQueue = new Queue<MissionChatEntry>();

        /// <summary>
        /// The handle doubles as a running flag. LateUpdate starts a new pass only while it is
        /// null, and WritingCoroutine sets it back to null when its pass is done.
        /// </summary>
        private Coroutine m_isWritingCoroutine;
        private Coroutine m_playerWritingCoroutine;

        /// <summary>
        /// Stays true until a reply from either player has queued the NPC reaction; once false,
        /// ActivateAnswerPanel only closes the panel.
        /// </summary>
        private bool m_printAnswer = true;
        private bool m_playerIsWriting = false;

        /// <summary>
        /// True from Start until EnablePanel. While true, LateUpdate prints nothing new and
        /// HandleChatAnswer drops remote answers.
        /// </summary>
        private bool m_isDisabled = false;
        /// <summary>
        /// Set once by PNJAnswer; it blocks a second closing line and keeps the answer panel from
        /// reopening.
        /// </summary>
        private bool m_chatEnded = false;

        /// <summary>
        /// Cached once in Start and passed to every bubble's SetText.
        /// </summary>
        private float m_windowWidth;

        /// <summary>
        /// Found on a parent in Start and may be null; it is disabled while the answer panel is
        /// open.
        /// </summary>
        private UIMenuInput LobbyDirectInput;
        /// <summary>
        /// Set when a remote answer arrives; after that, every finished WritingCoroutine pass calls
        /// PNJAnswer.
        /// </summary>
        private bool m_playerAnswering = false;
        #endregion
        #region Properties

        /// <summary>
        /// Set once: while a mission is held, any new value is ignored. The first mission with a
        /// dialog queues its intro under the client NPC's pseudo. It also puts the lawful, neutral
        /// and sarcastic lines on the three buttons, matching answer IDs 0, 1 and 2 in AddAnswer.
        /// </summary>
        public NarrativeMission Mission {
            get { return m_mission; }
            set 
            {
                if (m_mission != null)
                    return;
                else
                    m_mission = value;

                if (m_mission != null && m_mission.dialog != null)
                {
                    AddText(m_mission.ClientNPC.pseudo, m_mission.dialog.Intro, null);
                    firstButtonText.text = m_mission.dialog.PCLawful;
                    secondButtonText.text = m_mission.dialog.PCNeutral;
                    thirdButtonText.text = m_mission.dialog.PCSarcastic;
                }
            }
        }
        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Each reply button posts its label as the local player's line with its answer ID (0, 1 or
        /// 2) and closes the answer panel. It then queues the matching NPC reaction and the outro,
        /// and clears m_printAnswer so the panel cannot open again.
        /// </summary>
        private void Awake()
        {
            if (firstAnswerButton != null)
            {
                firstAnswerButton.onClick.AddListener(() => {
                    AddTextFromCharacter((firstButtonText) ? firstButtonText.text : string.Empty, 0);
                    DisableAnswerPanel();
                    if (Mission != null && Mission.ClientNPC != null && Mission.dialog != null)
                    {
                        AddText(Mission.ClientNPC.pseudo, Mission.dialog.LawfulReaction, null);
                        AddText(Mission.ClientNPC.pseudo, Mission.dialog.outro, null);
                        m_printAnswer = false;
                    }
                });
            }

            if (secondAnswerButton != null)
            {
                secondAnswerButton.onClick.AddListener(() => {
                    AddTextFromCharacter((secondButtonText) ? secondButtonText.text : string.Empty, 1);
                    DisableAnswerPanel();
                    if (Mission != null && Mission.ClientNPC != null && Mission.dialog != null)
                    {
                        AddText(Mission.ClientNPC.pseudo, Mission.dialog.NeutralReaction, null);
                        AddText(Mission.ClientNPC.pseudo, Mission.dialog.outro, null);
                        m_printAnswer = false;
                    }
                });
            }

            if (thirdAnswerbutton != null)
            {
                thirdAnswerbutton.onClick.AddListener(() => {
                    AddTextFromCharacter((thirdButtonText) ? thirdButtonText.text : string.Empty, 2);
                    DisableAnswerPanel();
                    if (Mission != null && Mission.ClientNPC != null && Mission.dialog != null)
                    {
                        AddText(Mission.ClientNPC.pseudo, Mission.dialog.SarcasticReaction, null);
                        AddText(Mission.ClientNPC.pseudo, Mission.dialog.outro, null);
                        m_printAnswer = false;
                    }
                });
            }

            // Created here, so AddText calls made before Awake return without queuing; a Mission
            // assigned earlier would lose its intro.
            m_chatEntryQueue = new Queue<MissionChatEntry>();
        }

        private void Start()
        {
            RectTransform rect = transform as RectTransform;
            // Assumes this component sits on a RectTransform; the width is measured once and never
            // refreshed.
            m_windowWidth = rect.rect.width;
            LobbyDirectInput = GetComponentInParent<UIMenuInput>();
            // The chat starts disabled, so nothing is printed until EnablePanel is called.
            m_isDisabled = true;

            if (answerPanel != null)
            {
                answerPanel.SetActive(false);
            }

            if (textPanel != null)
            {
                textPanel.text = string.Empty;
            }
            if (playerWritingText != null)
            {
                playerWritingText.text = string.Empty;
            }

            // Remote players' answers arrive through this event and go to HandleChatAnswer.
            dradelin.Game.GUI.GUIEvents.ChatAnswer += HandleChatAnswer;
            // Stays null when there is no NetManager. In that case HandleChatAnswer ignores every
            // answer and AddTextFromCharacter sends no notification.
            m_currentPlayer = NetManager.instance ? NetManager.instance.localPlayer : null;
        }

        /// <summary>
        /// While the chat is enabled and the local player is not typing, a new WritingCoroutine
        /// pass starts as soon as the previous one has cleared its handle. Each pass shows one
        /// entry, and an empty queue is rechecked every frame. While disabled, this only keeps the
        /// answer panel hidden.
        /// </summary>
        private void LateUpdate()
        {

            if (m_isDisabled)
            {
                if (answerPanel != null && answerPanel.activeSelf)
                {
                    answerPanel.SetActive(false);
                }
                return;
            }
            if (m_playerIsWriting == false)
            {
                if (m_isWritingCoroutine == null)
                {
                    m_isWritingCoroutine = StartCoroutine(WritingCoroutine());
                }

                if (m_printAnswer == false)
                {
                    if (m_chatEntryQueue == null || m_chatEntryQueue.Count == 0)
                    {
                        return;
                    }
                }

                if (m_chatEnded == true)
                {
                    return;
                }
            }
        }

        #endregion

		//Handles the chat responses
		private void HandleChatAnswer(int answerID, bool isPlayer1, string otherPlayerName) 
		{
			// The answer panel closes for any incoming answer. The sender passes its own isServer
			// as isPlayer1, so the check drops a player's own answer. For example, a host answer
			// (true) is dropped on the host (isServer true) and shown on the client (isServer
			// false).
			DisableAnswerPanel ();
			if (m_currentPlayer == null || m_currentPlayer.isServer == isPlayer1)
				return;

			if (m_isDisabled)
				return;
			AddAnswer (answerID, isPlayer1, otherPlayerName);
		}

        #region PUBLIC API

        /// <summary>
        /// Lets LateUpdate resume printing queued entries. The answer panel stays hidden until
        /// ActivateAnswerPanel opens it.
        /// </summary>
        public void EnablePanel()
        {
            m_isDisabled = false;
            foreach (GameObject toActivate in toReEnable)
            {
                toActivate.SetActive(true);
            }
            answerPanel.SetActive(false);
        }

        /// <summary>
        /// Entries already queued are kept and print after the next EnablePanel.
        /// </summary>
        public void DisablePanel()
        {
            m_isDisabled = true;
            foreach (GameObject toActivate in toReEnable)
            {
                toActivate.SetActive(false);
            }

            DisableAnswerPanel();

            Debug.Log("---Disable panel");
        }

        /// <summary>
        /// Queues a ready-made entry as it is, with no tag replacement.
        /// </summary>
        public void AddText(MissionChatEntry entry)
        {
            if (m_chatEntryQueue == null)
                return;

            m_chatEntryQueue.Enqueue(entry);
        }

        /// <summary>
        /// Builds an entry in red and replaces tags in both textBody and chatEntry against the
        /// current Mission before queuing. A null playNumber makes the bubble omit the player
        /// number; the line shows only once LateUpdate reaches it.
        /// </summary>
        public void AddText(string charName, string text, string playNumber = null, bool isPlayer = false)
        {
            if (m_chatEntryQueue == null)
                return;

            MissionChatEntry entry = new MissionChatEntry();
            entry.AddEntry(charName, text, Color.red, playNumber, isPlayer);

            if(tagReplace != null)
            {
                entry.textBody = tagReplace.ReplaceTags(Mission, entry.textBody);
                entry.chatEntry = tagReplace.ReplaceTags(Mission, entry.chatEntry);
            }

            m_chatEntryQueue.Enqueue(entry);
        }
        #endregion

        #region Answer panel API

        /// <summary>
        /// Opens only when the panel is inactive, the chat has not ended and no reply has been made
        /// yet; otherwise it closes the panel. Opening fires anim's Idle trigger rather than
        /// calling SetActive, and moves input from the lobby and the X button to the answer
        /// buttons.
        /// </summary>
        public void ActivateAnswerPanel()
        {
            if (answerPanel == null || anim == null)
                return;
            if (answerPanel.activeSelf == false && m_chatEnded == false && m_printAnswer)
            {
                if (XButtonDirectInput && XButtonDirectInput.gameObject.GetComponent<Button>())
                {
                    XButtonDirectInput.gameObject.GetComponent<Button>().enabled = true;
                }
                if (XButtonAnim)
                {
                    XButtonAnim.SetTrigger("Normal");
                }
                anim.SetTrigger("Idle");

                if (LobbyDirectInput != null) LobbyDirectInput.enabled = false;
                XButtonDirectInput.enabled = false;
                AnswerButtonDirectInput.enabled = true;
            }
            else
            {
                DisableAnswerPanel();
            }
        }

        /// <summary>
        /// Reverses the opening branch: input goes back to the lobby and the X button,
        /// answer-button input is turned off, and the X button's Button component is disabled. If
        /// answerPanel or anim is unset, input is left untouched.
        /// </summary>
        public void DisableAnswerPanel()
        {
            if (answerPanel == null || anim == null)
                return;

            if (XButtonAnim)
            {
                XButtonAnim.SetTrigger("Disabled");
            }
            anim.SetTrigger("Disable");
            if (LobbyDirectInput != null)
            {
                LobbyDirectInput.enabled = true;
            }
            XButtonDirectInput.enabled = true;
            AnswerButtonDirectInput.enabled = false;
            if (XButtonDirectInput && XButtonDirectInput.gameObject.GetComponent<Button>())
            {
                XButtonDirectInput.gameObject.GetComponent<Button>().enabled = false;
            }
        }

        #endregion

        #region New Entries Functions

        /// <summary>
        /// Writes join lines straight into textPanel, bypassing the queue and the bubbles. It
        /// writes the local player's name and then the client NPC's pseudo, each followed by
        /// dialog.JoinChannel.
        /// </summary>
        private void JoinChanel()
        {
            if (textPanel == null || m_mission == null || m_mission.dialog == null)
                return;

            string playerName = (PlayerData.instance) ? PlayerData.instance.playerName : "PlayerNameError";
            textPanel.text += playerName + " " + m_mission.dialog.JoinChannel + "\n";
            if(m_mission.ClientNPC != null)
                textPanel.text += m_mission.ClientNPC.pseudo + " " + m_mission.dialog.JoinChannel + "\n";
        }

        /// <summary>
        /// Appends the NPC's line to textPanel, then marks the chat disabled, which stops
        /// LateUpdate from printing further entries.
        /// </summary>
        private void LeftChanel()
        {
            if (textPanel == null || m_mission == null || m_mission.dialog == null)
                return;

            if (m_mission.ClientNPC != null)
                textPanel.text += m_mission.ClientNPC.pseudo + " " + m_mission.dialog.JoinChannel + "\n";
            m_isDisabled = true;
        }

        #endregion



        #region Chat & Player Response

		/// <summary>
		/// Posts the remote player's reply and the NPC's response; answer IDs map 0 to lawful, 1 to
		/// neutral and 2 to sarcastic. For example, ID 1 queues the remote player's PCNeutral line
		/// in cyan, then NeutralReaction and outro from the client NPC. Any other ID queues an
		/// empty reply and the outro, with no reaction.
		/// </summary>
		private void AddAnswer (int AnswerID, bool isPlayer1, string otherPlayerName)
		{
            // Fallback name used when the sender gave none.
            if (otherPlayerName == null)
                otherPlayerName = "The other guy";
            if (m_mission == null || m_mission.dialog == null)
                return;
			string answerText = string.Empty;

			//Compare Answer ID
			if (AnswerID == 0) {
				answerText = m_mission.dialog.PCLawful;
			}
			if (AnswerID == 1) {
				answerText = m_mission.dialog.PCNeutral;
			}
			if (AnswerID == 2) {
				answerText = m_mission.dialog.PCSarcastic;
            }      

			if (m_chatEntryQueue == null)
				return;

			MissionChatEntry entry = new MissionChatEntry ();
			// isPlayer true sends this entry to the player bubble in WritingCoroutine; the label
			// reads Player1 or Player2 from the sender's flag.
			entry.AddEntry (otherPlayerName, answerText, Color.cyan, isPlayer1 ? "Player1" : "Player2", true);
            if (tagReplace != null)
            {
                entry.textBody = tagReplace.ReplaceTags(Mission, entry.textBody);
                entry.chatEntry = tagReplace.ReplaceTags(Mission, entry.chatEntry);
            }
            m_chatEntryQueue.Enqueue (entry);

			// From now on, every finished WritingCoroutine pass also calls PNJAnswer.
			m_playerAnswering = true;
			answerPanel.SetActive (false);

            if (Mission != null && Mission.ClientNPC != null && Mission.dialog != null)
            {
                if (AnswerID == 0)
                {
                    AddText(Mission.ClientNPC.pseudo, Mission.dialog.LawfulReaction, null);
                }
                if(AnswerID == 1)
                {
                    AddText(Mission.ClientNPC.pseudo, Mission.dialog.NeutralReaction, null);
                }
                if(AnswerID == 2)
                {
                    AddText(Mission.ClientNPC.pseudo, Mission.dialog.SarcasticReaction, null);
                }
                AddText(Mission.ClientNPC.pseudo, Mission.dialog.outro, null);
                // As in the button handlers, this stops the answer panel from reopening.
                m_printAnswer = false;
            }
        }

        /// <summary>
        /// Builds the local player's reply: named from PlayerData (or "Player"), green, tagged
        /// Player1 or Player2 from PlayerData.isPlayer1, and tag-replaced before it is typed out.
        /// </summary>
        private void AddTextFromCharacter(string text, int answerID)
        {
            if (m_chatEntryQueue == null)
                return;

            MissionChatEntry entry = new MissionChatEntry();
            entry.AddEntry((PlayerData.instance) ? PlayerData.instance.playerName : "Player", text, Color.green, PlayerData.isPlayer1 ? "Player1" : "Player2", true);
            if (tagReplace != null)
            {
                entry.textBody = tagReplace.ReplaceTags(Mission, entry.textBody);
                entry.chatEntry = tagReplace.ReplaceTags(Mission, entry.chatEntry);
            }
            m_playerEntryQueue.Enqueue(entry);
            // The local reply is typed out by PlayerWriting and dequeued there. This runs in
            // parallel with WritingCoroutine, and takes entries from its own queue.
            m_playerWritingCoroutine = StartCoroutine(PlayerWriting());
            // Sends this player's isServer as the sender flag, which the receiving
            // HandleChatAnswer uses to drop its own answer.
            if (m_currentPlayer != null)
            {
				m_currentPlayer.NotifyChatAnswer (answerID, m_currentPlayer.isServer, (PlayerData.instance) ? PlayerData.instance.playerName : "Player1");
            }
        }
		#endregion

        #region Chat Coroutines

        /// <summary>
        /// Queues the mentor's closing email text at most once, since m_chatEnded blocks repeats
        /// and keeps the answer panel closed. If the generated game, its mentor or its closing is
        /// missing, nothing is queued.
        /// </summary>
        private void PNJAnswer()
        {
            if (m_chatEnded)
            {
                return;
            }

            if (m_genGame == null || m_genGame.mentor == null || m_genGame.emailClosing == null)
                return;

            AddText(m_genGame.mentor.FirstName, m_genGame.emailClosing.Text);
            m_chatEnded = true;
        }

        /// <summary>
        /// Types the reply one character at a time. Each character waits maxTimeBeforeText divided
        /// by the text length, so the whole line takes about maxTimeBeforeText: with 3 seconds and
        /// 60 characters, each waits 0.05 seconds. An empty text skips the loop, so the division
        /// never runs.
        /// </summary>
        private IEnumerator PlayerWriting()
        {    
            if (m_playerEntryQueue == null || m_playerEntryQueue.Count == 0)
                yield break;

            // Stops LateUpdate from starting a new WritingCoroutine pass until the reply is
            // posted.
            m_playerIsWriting = true;

            if (keyboardAudio)
            {
                keyboardAudio.Play(null);
            }
            // Each run takes one entry, so each button press posts its own reply.
            MissionChatEntry currentEntry = m_playerEntryQueue.Dequeue();
            if (playerWritingText != null)
            {
                playerWritingText.gameObject.SetActive(true);
                playerWritingText.text = string.Empty;
                string textToWrite = currentEntry.textBody;
                for (int i = 0; i < textToWrite.Length; ++i)
                {
                    playerWritingText.text += textToWrite[i];
                    yield return new WaitForSeconds(maxTimeBeforeText / currentEntry.textBody.Length);
                }

                yield return new WaitForSeconds(minTimeBeforeText);
                playerWritingText.text = string.Empty;
            }
            // The bubble is added only after the typed preview has been cleared, so the reply
            // never shows twice at once.
            if (PlayerTextPrefab != null)
            {
                GameObject obj = GameObject.Instantiate(PlayerTextPrefab);
                obj.transform.SetParent(TextPrefabParent, false);
                if (obj.GetComponentInChildren<MissionChatMessageFiller>() != null)
                {
                    obj.GetComponentInChildren<MissionChatMessageFiller>().SetText(currentEntry, m_windowWidth);
                }
            }

            m_playerIsWriting = false;
            if (m_playerWritingCoroutine != null)
            {
                StopCoroutine(m_playerWritingCoroutine);
                m_playerWritingCoroutine = null;
            }

            // After the reply is posted, the mentor's closing is tried.
            PNJAnswer();
            yield return null;
        }

        //Print the writing chat
        private IEnumerator WritingCoroutine()
        {
            // One pass shows one entry. On an empty queue it clears its handle and ends at once.
            // Otherwise it dequeues, shows "<name> is writing" only while enabled, hides the
            // answer panel, waits maxTimeBeforeText, then instantiates the bubble.
            if (m_chatEntryQueue == null || m_chatEntryQueue.Count == 0)
            {
                m_isWritingCoroutine = null;
                yield break;
            }

            MissionChatEntry currentEntry = m_chatEntryQueue.Dequeue();
            if (iswritingText != null)
            {
                iswritingText.text = currentEntry.characterName + " is writing";
                if(!m_isDisabled)
                {
                    iswritingText.gameObject.SetActive(true);
                }
            }
            if (answerPanel != null)
            {
                answerPanel.SetActive(false);
            }

            yield return new WaitForSeconds(maxTimeBeforeText);

            // Entries flagged isPlayer get the player bubble, and all others get the NPC bubble.
            if (currentEntry.isPlayer && NPCTextPrefab != null)
            {
                GameObject obj = GameObject.Instantiate(PlayerTextPrefab);
                obj.transform.SetParent(TextPrefabParent, false);
                if (obj.GetComponentInChildren<MissionChatMessageFiller>() != null)
                {
                    obj.GetComponentInChildren<MissionChatMessageFiller>().SetText(currentEntry, m_windowWidth);
                }
            }
            else if (NPCTextPrefab != null)
            {
                GameObject obj = GameObject.Instantiate(NPCTextPrefab);
                obj.transform.SetParent(TextPrefabParent, false);
                if (obj.GetComponentInChildren<MissionChatMessageFiller>() != null)
                {
                    obj.GetComponentInChildren<MissionChatMessageFiller>().SetText(currentEntry, m_windowWidth);
                }
            }

            if (iswritingText != null)
            {
                iswritingText.gameObject.SetActive(false);
            }
            // Cleared before the trailing yields, so LateUpdate can start the next pass on the
            // following frame.
            m_isWritingCoroutine = null;

            if (m_chatEnded)
            {
                yield return null;
            }

            // Once a remote answer has arrived, each pass tries the mentor closing, and PNJAnswer
            // acts only once.
            if(m_playerAnswering)
            {
                PNJAnswer();
            }

            yield return null;
        }
        #endregion
    }
}
