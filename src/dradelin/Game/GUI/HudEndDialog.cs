using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using dradelin.Engine.GUI;
using dradelin.Core;
using dradelin.Game.Inputs;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Narrative;
using dradelin.Game.GUI;

namespace dradelin.Game.GUI
{

    /// <summary>
    /// The HUD panel handles the end dialog & the chat during multiplayer
    /// </summary>
    [AddComponentMenu("evlaVex/UI/HudEndDialog")]
    public class HudEndDialog : HUDElement
    {

        /// <summary>
        /// Set only by TutorialConversation and StoryMissionConversation, which replace it each
        /// time a dialog is built; null until then, and every reader treats null as "conversation
        /// over".
        /// </summary>
        private LobbyConversation m_conversation;       // store the conversation
        /// <summary>
        /// Index of the next step to print. PrintNextStep increments it after printing, so while
        /// waiting for an answer it already points at the player step whose choices are shown.
        /// </summary>
        private int m_conversationStep;                 // the step in the conversation

        public List<GameObject> dialogGOList = new List<GameObject>();           // store the gameobject created into the chat when a player is printing a message

        [Header("Values")]

        public float writingDuration = 2f;              // the duration a chat to be printed
        [Header("Animation")]
        public Animator endPanelAnim;                   // the animator of this object
        [Header("Prefab and UI References")]
        public Button answer1;
        public Button answer2;
        public Button answer3;
        public Text writingZone;                        // the text where the chat must be printed
        public Text NPCNameZone;
        public GameObject playerChatPrefab;             // the prefab instantiated every time the player is printing a message
        public GameObject npcChatPrefab;                // the prefab instantiated every time a NPC is printing a message
        public RectTransform textContent;               // the transform where the chat prefab are instantiated
        public HudEndDialogScroll scrollRect;           // a script used to move the chat textcontent
        public MissionTagReplace tagReplace;
        public HudEndDialogAnswerPanel answerPanel;     // the panel that reference all UI button for the answer UI
        public NPCPortraitGenerator portraitGenerator;
        private ChatState m_currentState;               // the current state the chat is
        private float m_writingTimer;                   // the timer used for the printing duration
        private int answerID;                           // the chosen answer
        /// <summary>
        /// Cleared while a typed reply and the NPC delay run, and set again once NPCAnswerRoutine
        /// finishes, so the use button cannot skip ahead in the middle of an exchange.
        /// </summary>
        private bool canPrintNext;                      // an intern value used to say if the player can print the next part of the conversation
        /// <summary>
        /// Mirrors the "Open" animator bool. SetAnimOpen is the only writer, and StartDialog and
        /// HandleTutoDialogEvent ignore new requests while it is true.
        /// </summary>
        private bool isActive;                          // tells if this UI is active or not

        private int m_dialogIndex;
        private bool isTuto;
        private bool isStory;

        // the state of the chat
        private enum ChatState
        {
            ChatStarting,       // the chat is initiating
            NPCWrinting,        // a NPC is writing/printing a message
            PlayerWrinting,     // The player is writing/printing a message
            WaitingForAnswer,   // Waiting for an answer from the player
            ChatOver            // The chat is over
        }

        void Start()
        {
            isActive = false;
            canPrintNext = false;
            SetAnimAnswerOpen(false);
            SetAnimOpen(false);
            m_currentState = ChatState.ChatStarting;
            m_conversationStep = 0;
            GameEvents.StoryDialogEvent += HandleStoryDialogEvent;
            GameEvents.TutoDialogEvent += HandleTutoDialogEvent;
            GameEvents.DialogNextStepEvent += HandleDialogNextStepEvent;
            GUIEvents.LobbyChatAnswer += HandleChatAnswer;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GUIEvents.LobbyChatAnswer -= HandleChatAnswer;
            GameEvents.DialogNextStepEvent -= HandleDialogNextStepEvent;
            GameEvents.TutoDialogEvent -= HandleTutoDialogEvent;
            GameEvents.StoryDialogEvent -= HandleStoryDialogEvent;
        }

        /// <summary>
        /// Tutorial dialogs are dropped while another dialog is open, and player control is paused
        /// before the conversation is built.
        /// </summary>
        private void HandleTutoDialogEvent(int index)
        {
            if (isActive)
                return;

            isStory = false;
            isTuto = true;

            GameEvents.TriggerPausePlayerCtrl();

            m_dialogIndex = index;

            TutorialConversation(PlayerAccount.GetNarrativeCharacterP1(), index);

            StartDialog();
        }

        /// <summary>
        /// A player step, or a state where skipping is blocked, shows the answer panel instead of
        /// advancing. Otherwise the step is printed with the last chosen answer id.
        /// </summary>
        private void HandleDialogNextStepEvent(int index)
        {
            if (NextTextIsPlayer() || !CanPrintNext())
            {
                SetAnimAnswerOpen(true);
            }
            else
            {
                PrintNextStep(answerID);
            }
        }

        /// <summary>
        /// Index 0 selects the player 1 character and any other index selects player 2. Like the
        /// tutorial handler it ignores the request while another dialog is open.
        /// </summary>
        private void HandleStoryDialogEvent(int index)
        {
            if (isActive)
                return;

            isStory = true;
            isTuto = false;
            if (index == 0)
                InitStoryMission(PlayerAccount.GetNarrativeCharacterP1());
            else
                InitStoryMission(PlayerAccount.GetNarrativeCharacterP2());

            StartDialog();
        }

        void Update()
        {
            if (InputInterface.instance.GetButtonDown(PlayerData.GetPlayer1().inputHandler.use) && canPrintNext)
            {
                OnNextStepDialog();
            }

            // The use button both skips and picks answer 1 in the same frame. Each answer fires
            // only in WaitingForAnswer and only if its button is visible and interactable, because
            // hidden buttons mean empty answers.
            if (InputInterface.instance.GetButtonDown(PlayerData.GetPlayer1().inputHandler.use) || Input.GetKeyDown(KeyCode.Alpha1))
            {
                if (m_currentState == ChatState.WaitingForAnswer && answer1 && answer1.isActiveAndEnabled && answer1.interactable)
                    answer1.onClick.Invoke();
            }
            
            else if (InputInterface.instance.GetButtonDown(PlayerData.GetPlayer1().inputHandler.forceUse) || Input.GetKeyDown(KeyCode.Alpha2))
            {
                if (m_currentState == ChatState.WaitingForAnswer && answer2 && answer2.isActiveAndEnabled && answer2.interactable)
                    answer2.onClick.Invoke();
            }
            else if (InputInterface.instance.GetButtonDown(PlayerData.GetPlayer1().inputHandler.useSkill) || Input.GetKeyDown(KeyCode.Alpha3))
            {
                if (m_currentState == ChatState.WaitingForAnswer && answer3 && answer3.isActiveAndEnabled && answer3.interactable)
                    answer3.onClick.Invoke();
            }

            // The answer panel is shown only in WaitingForAnswer. The typed-reply timer advances
            // only in PlayerWrinting.
            switch (m_currentState)
            {
                case ChatState.ChatStarting:
                    if (answerPanel)
                        answerPanel.gameObject.SetActive(false);
                    SetPlayerIsWriting(false);
                    break;
                case ChatState.NPCWrinting:
                    if (answerPanel)
                        answerPanel.gameObject.SetActive(false);
                    // Guards against a step index past the end, which happens right after the last
                    // step is printed.
                    if (m_conversation != null && m_conversation.conversationSteps != null)
                        SetPlayerIsWriting(true, m_conversation.conversationSteps.Count > m_conversationStep && m_conversation.conversationSteps[m_conversationStep] != null ? m_conversation.conversationSteps[m_conversationStep].speakerName : string.Empty);
                    break;
                case ChatState.PlayerWrinting:
                    if (answerPanel)
                        answerPanel.gameObject.SetActive(false);
                    UpdateTimer();
                    SetPlayerIsWriting(false);
                    break;
                case ChatState.WaitingForAnswer:
                    if (answerPanel)
                        answerPanel.gameObject.SetActive(true);
                    SetPlayerIsWriting(false);
                    break;
                case ChatState.ChatOver:
                    if (answerPanel)
                        answerPanel.gameObject.SetActive(false);
                    SetPlayerIsWriting(false);
                    break;
            }
        }

        /// <summary>
        /// Handles the logic of story missions (init all variables, load datas)
        /// </summary>
        /// <param name="character">Character.</param>
        public void InitStoryMission(NarrativeCharacter chara)
        {
            if (chara == null)
            {
                Debug.LogError("CHARACTER NOT SET !");
                return;
            }

            StoryMissionConversation(chara);
        }

        #region Methods

        /// <summary>
        /// Start the dialog
        /// </summary>
        public void StartDialog()
        {
            // Opening twice would print the first step again on top of the open chat.
            if (isActive)
                return;

            SetAnimOpen(true);
            SetAnimAnswerOpen(false);
            PrintNextStep();
        }

        /// <summary>
        /// Bool triggered when the animation is playing or is over
        /// </summary>
        /// <param name="isOpen"></param>
        public void SetAnimAnswerOpen(bool isOpen)
        {
            if (endPanelAnim)
                endPanelAnim.SetBool("AnswerOpen", isOpen);
        }

        /// <summary>
        /// Same as SetAnimAnswerOpen()
        /// </summary>
        /// <param name="isOpen"></param>
        public void SetAnimOpen(bool isOpen)
        {
            // isActive follows the Open flag, so closing the panel also lets a new tutorial dialog
            // start.
            isActive = isOpen;
            if (endPanelAnim)
                endPanelAnim.SetBool("Open", isOpen);
        }

        /// <summary>
        /// What happens when the dialog needs to be skip or end
        /// </summary>
        public void OnNextStepDialog()
        {
            if (PlayerData.GetPlayer1() && PlayerData.GetPlayer1().actions)
                PlayerData.GetPlayer1().actions.OnDialogNextStep();
        }

        /// <summary>
        /// This method is on the UI buttons
        /// </summary>
        /// <param name="id"></param>
        public void OnChooseAnswer(int id)
        {
            if (PlayerData.GetPlayer1() && PlayerData.GetPlayer1().actions)
                PlayerData.GetPlayer1().actions.SelectEndChatAnswer(id);
        }

        /// <summary>
        /// Returning if the player can print the next text
        /// </summary>
        /// <returns></returns>
        private bool CanPrintNext()
        {
            return isActive && canPrintNext;
        }

        /// <summary>
        /// When the dialog is over desactivate the UI
        /// </summary>
        private void OnDialogEnd()
        {
            // Story dialogs report the end with index 0 and leave player control paused. Tutorial
            // and other dialogs resume control, and only tutorials report their index.
            if (isStory)
                GameEvents.TriggerStoryDialogEndEvent(0);
            else
            {
                if (isTuto)
                    GameEvents.TriggerTutoDialogEventEnd(m_dialogIndex);
                GameEvents.TriggerResumePlayerCtrl();
            }

            if (dialogGOList != null && dialogGOList.Count > 0)
            {
                // Bubbles are destroyed from the end so indices stay valid, and null entries for
                // objects destroyed elsewhere are skipped.
                for (int i = dialogGOList.Count - 1; i != -1; i--)
                {
                    if (dialogGOList[i] != null)
                        Destroy(dialogGOList[i]);
                }

                dialogGOList.Clear();
            }

            SetAnimOpen(false);
        }

        /// <summary>
        /// We create a conversation with the tutorial data, using the index of the tutorial
        /// </summary>
        /// <param name="chara"></param>
        /// <param name="index"></param>
        private void TutorialConversation(NarrativeCharacter chara, int index)
        {
            m_conversation = new LobbyConversation();
            m_conversationStep = 0;
            
            // Builds the whole conversation from sequence 0 of "Tuto" plus the index.
            // StoryNextStep moves the step counter, so it is reset again afterwards.
            StoryNextStep(chara, 0, "TutorialData", "Tuto" + index);
            
            m_conversationStep = 0;
            canPrintNext = true;
        }

        /// <summary>
        /// Generate a NPC Portrait depending of the speaker
        /// </summary>
        /// <param name="interlocutor"></param>
        /// <param name="chara"></param>
        private void SetNPCPortrait(string interlocutor, NarrativeCharacter chara)
        {
            // Matched by substring with two casings. Sidekick speakers reuse the damsel's seed,
            // gender and race with the sidekick portrait type. Any other speaker, including the
            // player, goes to StoryPortrait.
            if (interlocutor.Contains("Mentor") || interlocutor.Contains("mentor"))
            {
                portraitGenerator.GenerateNPCPortrait(chara.mentor.seed, chara.mentor.gender, chara.mentor.race, NPCPortraitGenerator.portraitType.Mentor);
            }
            else if (interlocutor.Contains("Damsel") || interlocutor.Contains("damsel"))
            {
                portraitGenerator.GenerateNPCPortrait(chara.damsel.seed, chara.damsel.gender, chara.damsel.race, NPCPortraitGenerator.portraitType.Damsel);
            }
            else if (interlocutor.Contains("SideKick") || interlocutor.ToLower().Contains("sidesick"))
            {
                portraitGenerator.GenerateNPCPortrait(chara.damsel.seed, chara.damsel.gender, chara.damsel.race, NPCPortraitGenerator.portraitType.Sidekick);
            }
            else
            {
                portraitGenerator.StoryPortrait(interlocutor);
            }
        }

        /// <summary>
        /// Same as TutorialConversation, but with more heavy data. At the end of the conversation, the story mission will start, but the code is not done in this class
        /// </summary>
        /// <param name="chara"></param>
        private void StoryMissionConversation(NarrativeCharacter chara)
        {
            m_conversation = new LobbyConversation();
            StoryNextStep(chara, 0, chara.storyMissionData.storyPlot, "Ending");
            m_conversationStep = 0;
            canPrintNext = true;
        }

        /// <summary>
        /// Like every super method of a closure or tree, we pass the data and his parameters
        /// The goal is to get every data in the right approach, the right order and filled in unity UI
        /// </summary>
        /// <param name="chara"></param>
        /// <param name="currentSequence"></param>
        /// <param name="plotName"></param>
        /// <param name="missionID"></param>
        private void StoryNextStep(NarrativeCharacter chara, int currentSequence, string plotName, string missionID)
        {
            if (chara == null)
                return;

            //récupère les données de la scene courante 
            string interlocutor = MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.interlocutor, plotName, missionID, currentSequence.ToString());
            
            if (string.IsNullOrEmpty(interlocutor))
                return;

            SetNPCPortrait(interlocutor, chara);

            string condition = MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.conditionType, plotName, missionID, currentSequence.ToString());

            bool isPlayer = false;
            // A speaker counts as the player when its name contains "playername" in any case.
            // Player speakers keep the previous NPC name on screen.
            if (interlocutor.ToLower().Contains("PlayerName".ToLower()))
            {
                isPlayer = true;
            }

            if(isPlayer == false)
                SetNPCName(interlocutor);

            //les conditions sont maintenant présentes et rangé par interlocuteur il reste plus qu'a boucler le tout avec un deplacement en profondeur dans l'arbre.
            string[] dialog = MainStoryDatabase.SearchForStrings(MainStoryDatabase.DialogElements.dialog, plotName, missionID, currentSequence.ToString(), condition, chara.GetConditions(condition));

            // Sequences where every line is null or empty add no step but still continue the walk.
            if (StringArrayContainValue(dialog))
            {
                m_conversation.AddStep(dialog, isPlayer, interlocutor);
            }

            StoryNextStep(chara, ++currentSequence, plotName, missionID);
        }

        /// <summary>
        /// This methods is used to avoid NULL element into a string array, check if at least one string is not null or empty in this array
        /// </summary>
        /// <param name="texts"></param>
        /// <returns></returns>
        private bool StringArrayContainValue(string[] texts)
        {
            if (texts == null || texts.Length < 1)
                return false;
            foreach (string s in texts)
            {
                if (s != null && !string.IsNullOrEmpty(s))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returning if the next text is the player
        /// </summary>
        /// <returns></returns>
        private bool NextTextIsPlayer()
        {
            if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep)
                return false;

            return m_conversation.conversationSteps[m_conversationStep].isPlayer;
        }

        /// <summary>
        /// Print the next step of the conversation if possible, otherwhise close the chat panel
        /// </summary>
        private void PrintNextStep(int value = 0)
        {
            if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep)
            {
                OnDialogEnd();
                return;
            }

            if (string.IsNullOrEmpty(m_conversation.conversationSteps[m_conversationStep].GetDialog(value)))
                value = 0;

            if (m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("78")
                || m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("79")
                || m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("80")
                || m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("81")
                || m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("82")
                || m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("83")
                || m_conversation.conversationSteps[m_conversationStep].GetDialog(value).Contains("84"))
            {
                Debug.Log("ahah");
            }

            bool isPlayer = m_conversation.conversationSteps[m_conversationStep].isPlayer;
            // The bubble is always created as a non-player entry. The player or NPC split only
            // picks the prefab.
            MissionChatEntry entry = CreateChatEntry(m_conversation.conversationSteps[m_conversationStep].GetDialog(value), m_conversation.conversationSteps[m_conversationStep].speakerName, null, false);

            if (dialogGOList == null)
                dialogGOList = new List<GameObject>();

            if (isPlayer && playerChatPrefab)
            {
                GameObject chatPlayer = (GameObject)Instantiate(playerChatPrefab);
                if (chatPlayer && chatPlayer.GetComponent<TriggerOnAction>())
                {
                    // Auto animate
                    chatPlayer.GetComponent<TriggerOnAction>().Play(null);
                }
                // worldPositionStays is false so the bubble takes the layout of the content
                // transform and keeps its prefab scale.
                chatPlayer.transform.SetParent(textContent, false);
                if (chatPlayer.GetComponentInChildren<MissionChatMessageFiller>() != null)
                {
                    chatPlayer.GetComponentInChildren<MissionChatMessageFiller>().SetText(entry, 0f);
                }
                dialogGOList.Add(chatPlayer);
            }
            else if (!isPlayer && npcChatPrefab)
            {
                GameObject chatNpc = (GameObject)Instantiate(npcChatPrefab);
                if (chatNpc && chatNpc.GetComponent<TriggerOnAction>())
                {
                    // Auto animate
                    chatNpc.GetComponent<TriggerOnAction>().Play(null);
                }
                chatNpc.transform.SetParent(textContent, false);
                if (chatNpc.GetComponentInChildren<MissionChatMessageFiller>() != null)
                {
                    chatNpc.GetComponentInChildren<MissionChatMessageFiller>().SetText(entry, 0f);
                }
                dialogGOList.Add(chatNpc);
            }

            m_conversationStep++;
            // Unity refuses to start coroutines on inactive objects, so scrolling is skipped
            // there.
            if (isActiveAndEnabled)
                StartCoroutine(ScrollToBottom());

            SetNextState();
        }

        /// <summary>
        /// Create the chat entry from a text
        /// </summary>
        /// <param name="text"></param>
        /// <param name="charName"></param>
        /// <param name="playNumber"></param>
        /// <param name="isPlayer"></param>
        /// <returns></returns>
        private MissionChatEntry CreateChatEntry(string text, string charName = null, string playNumber = null, bool isPlayer = false)
        {
            var chatEntry = new MissionChatEntry();
            chatEntry.AddEntry(charName, text, Color.red, playNumber, isPlayer);
            return chatEntry;
        }

        /// <summary>
        /// Scroll to bottom the content panel
        /// </summary>
        /// <returns></returns>
        private IEnumerator ScrollToBottom()
        {
            yield return null;
            yield return new WaitForEndOfFrame();
            if (scrollRect)
            {
                scrollRect.SetYPosition();
            }
        }

        /// <summary>
        /// Check the next state of the chat
        /// </summary>
        private void SetNextState()
        {
            // With no step left the state is ChatOver but nothing closes the panel here. The next
            // print or skip goes through PrintNextStep, and that ends the dialog.
            if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep)
            {
                m_currentState = ChatState.ChatOver;
                Debug.Log("CONVERSATION OVER");
                return; // return when one method value is null
            }

            bool playerWriting = m_conversation.conversationSteps[m_conversationStep].isPlayer;

            if (playerWriting)
            {
                m_currentState = ChatState.WaitingForAnswer;
                PrepareAnswer();
            }
            else
            {
                m_currentState = ChatState.NPCWrinting;
            }

            // Control is paused again after every step, including steps reached through the
            // typed-reply timer.
            GameEvents.TriggerPausePlayerCtrl();
        }

        /// <summary>
        /// Prepare the three answers with a refresh of their text
        /// </summary>
        private void PrepareAnswer()
        {
            if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep || m_conversation.conversationSteps[m_conversationStep].possibleDialogs == null)
                return; // return when one method value is null

            // Missing or empty answers become empty strings, and the panel then hides those
            // buttons.
            if (answerPanel)
                answerPanel.SetButtonText(
                    CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, 0) ? m_conversation.conversationSteps[m_conversationStep].possibleDialogs[0] : string.Empty,
                    CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, 1) ? m_conversation.conversationSteps[m_conversationStep].possibleDialogs[1] : string.Empty,
                    CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, 2) ? m_conversation.conversationSteps[m_conversationStep].possibleDialogs[2] : string.Empty);
        }

        /// <summary>
        /// Check if the string is not null or empty
        /// </summary>
        /// <param name="texts"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool CheckStringArray(List<string> texts, int id)
        {
            if (texts == null || texts.Count <= id || texts[id] == null || string.IsNullOrEmpty(texts[id]))
                return false;
            return true;
        }

        private void SetPlayerIsWriting(bool isWriting, string speakerName = "")
        {
        }

        /// <summary>
        /// UpdateTimer is used for the duration of the chat written by the player. After that we trigger the NPC Answer Routine
        /// </summary>
        private void UpdateTimer()
        {
            canPrintNext = false;

            m_writingTimer += Time.deltaTime;
            if (m_writingTimer > writingDuration)
            {
                m_writingTimer = 0f;
                PrintNextStep(answerID);
                StartCoroutine(NPCAnswerRoutine());
            }
        }

        /// <summary>
        /// Automatic answer from the NPC, the Npc is printing, duration of the routine is the writingduration
        /// Setting variables to false for the executing duration, print the next text and set it to true for allowing the player to be skipping in the chat.
        /// </summary>
        /// <returns></returns>
        private IEnumerator NPCAnswerRoutine()
        {
            // Blocks skipping for writingDuration, then prints the following step with the same
            // answer id, which falls back to answer 0 when that id has no text.
            canPrintNext = false;

            yield return new WaitForSeconds(writingDuration);

            canPrintNext = true;

            PrintNextStep(answerID);
        }

        /// <summary>
        /// Everytime a anser is caught trigger the chat, chooseAnswer with the good ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="isHost"></param>
        private void HandleChatAnswer(int id, bool isHost)
        {
            if (!gameObject.activeInHierarchy)
                return;

            //Check if the answer is authorized on the localplayer
            if (!CheckIfTextIsOk(id))
                return;

            SetAnimAnswerOpen(false);
            answerID = id;
            m_currentState = ChatState.PlayerWrinting;
            StartCoroutine(ProcessWriting(id));
        }

        /// <summary>
        /// Check if the selected text is normal, only 3 content can be accessed
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool CheckIfTextIsOk(int id)
        {
            if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep || m_conversation.conversationSteps[m_conversationStep] == null || !CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, id))
                return false;

            return true;
        }

        /// <summary>
        /// The whole process of writing
        /// </summary>
        /// <param name="ansID"></param>
        /// <returns></returns>
        private IEnumerator ProcessWriting(int ansID)
        {
            // Types the translated answer one character at a time over writingDuration in total.
            // For example, 20 characters with 2 s gives 0.1 s per character. The text zone is
            // cleared at the end.
            if (!writingZone || m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep || m_conversation.conversationSteps[m_conversationStep].possibleDialogs == null || m_conversation.conversationSteps[m_conversationStep].possibleDialogs.Count <= ansID)
                yield break;

            string texte = ExternalFilesManager.FindTextFromTag(m_conversation.conversationSteps[m_conversationStep].possibleDialogs[ansID]);

            for (int i = 0; i < texte.Length; ++i)
            {
                writingZone.text += texte[i];
                yield return new WaitForSeconds(writingDuration / texte.Length);
            }

            writingZone.text = string.Empty;
        }

        /// <summary>
        /// Set the name in the critere NPC Name into the Chat
        /// </summary>
        /// <param name="s"></param>
        private void SetNPCName(string s)
        {
            if (NPCNameZone && !string.IsNullOrEmpty(s))
            {
                NPCNameZone.text = s;
            }
        }
        #endregion
    }
}
