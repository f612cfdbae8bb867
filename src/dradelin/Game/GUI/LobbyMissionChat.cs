/*
 * Drives one lobby chat window that plays a scripted conversation as chat bubbles. InitChat builds
 * a four-step conversation from a mission's dialog, InitStoryMission builds one from the story
 * database, and both print the first step at once. After each printed step, SetNextState picks the
 * next state: a player step opens the answer panel, and an NPC step shows a writing indicator and
 * waits on a timer. An answer arriving through the LobbyChatAnswer event types the chosen line
 * into the writing zone while Update's timer prints that line, and the same answer index then
 * selects the NPC reaction. m_conversationStep is shared by the state logic, the timer and the
 * answer checks, and names the step to print next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.Narrative;
using dradelin.Engine.Utility;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Networking;
using dradelin.Core;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/LobbyMissionChat")]
	public class LobbyMissionChat : MonoBehaviour
	{
		[Header("Prefab references")]
		public GameObject playerTextPrefab;
		public GameObject npcTextPrefab;

		[Header("UI and object references")]
		public Animator anim;
		public Text writingZone;
		public Text isWritingZone;
		public ScrollRectPosition scrollRect;
		public RectTransform textContent;
		public LobbyAnswerPanel lobbyAnswerPanel;
		public Image chatBackground;

		public CorpoLogos corpoLogos;
		public MissionTagReplace tagReplace;
		public Text seedText;
		public TriggerOnAction keyboardAudio;
		public TriggerOnAction keyboardAudioEnd;
		/// <summary>
		/// Read by Update every frame to decide whether the answer panel is shown, whether the
		/// writing indicator is on and whether the timer runs; written by InitChat,
		/// InitStoryMission, SetNextState and HandleChatAnswer.
		/// </summary>
		ChatState m_currentState;
		NarrativeMission m_mission = null;
		LobbyConversation m_conversation = null;
		/// <summary>
		/// Index of the next conversation step to print; PrintNextStep advances it by one after
		/// each bubble, so between prints it names the step the chat is waiting on.
		/// </summary>
		int m_conversationStep;
		GUIPlayer m_currentPlayer;
		/// <summary>
		/// Advances only in the NPCWrinting and PlayerWrinting states and goes back to 0 whenever
		/// it fires, so each timed phase waits a full maxWritingDuration.
		/// </summary>
		float m_writingTimer = 0;

		/// <summary>
		/// Last answer accepted by HandleChatAnswer, reused as the dialog index for every later
		/// timed print; this is how both the player line and the NPC reaction follow the chosen
		/// option.
		/// </summary>
		int answerID;
		/// <summary>
		/// Set by SetLoc; false makes every localized element use its alternate value.
		/// </summary>
		bool isP1;

		[Header("Values")]
		public float minWritingDuration = 0.5f;
		/// <summary>
		/// Delay before a timed step prints, and also the total time ProcessWriting spends typing
		/// the chosen answer.
		/// </summary>
		public float maxWritingDuration = 2.0f;
		public int index { get; set; }

		enum ChatState
		{
			ChatStarting,
			NPCWrinting,
			PlayerWrinting,
			WaitingForAnswer,
			ChatOver
		}

		[System.Serializable]
		public class CorpoLogos
		{
			public Sprite ClawMedia;
			public Sprite Lexyk;
			public Sprite Genethics;

		}

		/// <summary>
		/// Subscribes to the lobby events for this component's lifetime; OnDestroy removes the same
		/// two handlers.
		/// </summary>
		void Awake()
		{
			//Create events listener
			GUIEvents.LobbySelectMission += HandleSelectMission;
			GUIEvents.LobbyChatAnswer += HandleChatAnswer;

			if (!lobbyAnswerPanel)
			{
				lobbyAnswerPanel = GetComponentInChildren<LobbyAnswerPanel>(true);
			}

			m_currentState = ChatState.ChatStarting;
			m_conversationStep = 0;

			// OnChooseAnswer sends answers through this GUIPlayer; it stays unset if no local
			// player exists when this component awakes.
			if (NetManager.instance && NetManager.instance.localPlayer)
			{
				m_currentPlayer = NetManager.instance.localPlayer.GetComponent<GUIPlayer>();
			}

			// Replaces any inspector value with the first ScrollRectPosition found among the
			// children, inactive ones included.
			scrollRect = GetComponentInChildren<ScrollRectPosition>(true);
		}

		void OnDestroy()
		{
			//Delete events listener
			GUIEvents.LobbySelectMission -= HandleSelectMission;
			GUIEvents.LobbyChatAnswer -= HandleChatAnswer;
		}

		void OnEnable()
		{
		}

		//Clear the writing zone when the chatbox is deactivated
		void OnDisable()
		{
			writingZone.text = string.Empty;
		}

		/// <summary>
		/// Applies the current state each frame: the answer panel is shown only while
		/// WaitingForAnswer, and the timer advances only in the two writing states.
		/// </summary>
		void Update()
		{
			switch (m_currentState)
			{
				case ChatState.ChatStarting:
					if (lobbyAnswerPanel)
					{
						lobbyAnswerPanel.gameObject.SetActive(false);
					}
					SetPlayerIsWriting(false);
					break;
				case ChatState.NPCWrinting:
					if (lobbyAnswerPanel)
					{
						lobbyAnswerPanel.gameObject.SetActive(false);
					}
					UpdateTimer();
					if (m_conversation != null && m_conversation.conversationSteps != null)
					{
						// m_conversationStep already points at the upcoming step, so the indicator
						// names whoever speaks next; an out-of-range or null step gives an empty
						// name.
						SetPlayerIsWriting(true, m_conversation.conversationSteps.Count > m_conversationStep && m_conversation.conversationSteps[m_conversationStep] != null ? m_conversation.conversationSteps[m_conversationStep].speakerName : string.Empty);
					}
					break;
				case ChatState.PlayerWrinting:
					if (lobbyAnswerPanel)
					{
						lobbyAnswerPanel.gameObject.SetActive(false);
					}
					UpdateTimer();
					SetPlayerIsWriting(false);
					break;
				case ChatState.WaitingForAnswer:
					if (lobbyAnswerPanel)
					{
						lobbyAnswerPanel.gameObject.SetActive(true);
					}
					SetPlayerIsWriting(false);
					break;
				case ChatState.ChatOver:
					if (lobbyAnswerPanel)
					{
						lobbyAnswerPanel.gameObject.SetActive(false);
					}
					SetPlayerIsWriting(false);
					break;
				default:
					break;
			}
		}



		void SetPlayerIsWriting(bool isWriting, string speakerName = "")
		{
			if (!isWritingZone)
			{
				return;
			}

			if (!isWriting)
			{
				isWritingZone.text = string.Empty;
				return;
			}

			isWritingZone.text = speakerName + " is writing";
		}

		/// <summary>
		/// Example: with maxWritingDuration 2.0, the step prints on the first frame where the
		/// accumulated delta time passes 2.0 seconds, using answerID as the dialog index.
		/// </summary>
		void UpdateTimer()
		{
			m_writingTimer += Time.deltaTime;
			if (m_writingTimer > maxWritingDuration)
			{
				m_writingTimer = 0;
				PrintNextStep(answerID);
			}
		}

		/// <summary>
		/// Shows the mission seed as eight uppercase hex digits when this chat is active and has a
		/// mission, so seed 255 gives #000000FF; otherwise the channel shows all zeros.
		/// </summary>
		void HandleSelectMission(int id, bool fromHost)
		{
			if (isActiveAndEnabled && seedText && m_mission != null)
			{
				seedText.text = "Connected to encrypted channel : #" + m_mission.ProceduralSeed.ToString("X8");
			}
			else
			{
				if (seedText)
				{
					seedText.text = "Connected to encrypted channel : #00000000";
				}
			}
		}

		/// <summary>
		/// Sets up a generic mission chat; a null mission logs an error and leaves the chat in
		/// ChatStarting with no conversation.
		/// </summary>
		public void InitChat(NarrativeMission mission)
		{
			m_currentState = ChatState.ChatStarting;

			if (mission == null)
			{
				Debug.LogError("MISSION NOT SET !");
				return;
			}
			m_mission = mission;

			//Show player code
			if (seedText)
			{
				// HandleSelectMission replaces this text with the hex seed the next time a mission
				// is selected.
				seedText.text = "Connected to encrypted channel : " +  Singleton<PlayerData>.instance.PrintSeed();
			}



			if(m_mission == null)
			{
				return;
			}

			//corpo logos
			if(corpoLogos != null)
			{
				if (m_mission.TargetCorpo.name == "C.L.A.W. Media" && corpoLogos.ClawMedia != null)
				{
					chatBackground.sprite = corpoLogos.ClawMedia;
				}
				if (m_mission.TargetCorpo.name == "Genethics" && corpoLogos.Genethics != null)
				{
					chatBackground.sprite = corpoLogos.Genethics;
				}
				if (m_mission.TargetCorpo.name == "LEXYK" && corpoLogos.Lexyk != null)
				{
					chatBackground.sprite = corpoLogos.Lexyk;
				}
			}

			GenericMissionConversation();
		}


		/// <summary>
		/// Stores which player this chat belongs to and retranslates every localized child,
		/// inactive ones included, using the alternate value for player 2.
		/// </summary>
		public void SetLoc(bool _isP1)
		{
			isP1 = _isP1;


			foreach (LocalizationKeyReplace _key in GetComponentsInChildren<LocalizationKeyReplace>(true))
			{
				if (!_key)
					continue;

				_key.IsAltValue = !isP1;
				_key.Translate();

			}

		}

		/// <summary>
		/// Story counterpart of InitChat; the conversation comes from the given character's story
		/// data instead of a mission.
		/// </summary>
		public void InitStoryMission(NarrativeCharacter chara)
		{
			m_currentState = ChatState.ChatStarting;

			if (chara == null)
			{
				Debug.LogError("CHARACTER NOT SET !");
				return;
			}

			StoryMissionConversation(chara);
		}

		//process answer
		public void OnChooseAnswer(int id)
		{
			// Forwards an answer button press through the local GUIPlayer and closes the panel,
			// unless the lobby rules below reserve this choice for the other player.
			UILobby lobby = GetComponentInParent<UILobby>();
			//EXCEPTION STORY
			if (lobby && lobby.localCoopLobby)
			{
				//Version for the P2 coop
				if (Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.StoryMissionP2)
				{
					//Do nothing
					return;
				}

			}

			// In an online lobby, a P1 story mission is answered only by the host, a P2 story
			// mission only by the non-host, and other mission types by either side.
			if (lobby && !lobby.localCoopLobby)
			{
				if (Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.StoryMissionP1)
				{
					if (lobby.lobbyHost && lobby.lobbyHost == lobby.localPlayer)
					{
						m_currentPlayer.LobbySelectChatAnswer(id);
						lobbyAnswerPanel.OnClose();
					}
				}
				else if (Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.StoryMissionP2) //exception for story P2
				{
					if (lobby && lobby.lobbyHost && lobby.lobbyHost != lobby.localPlayer)
					{
						m_currentPlayer.LobbySelectChatAnswer(id);
						lobbyAnswerPanel.OnClose();
					}
				}
				else
				{
					m_currentPlayer.LobbySelectChatAnswer(id);
					lobbyAnswerPanel.OnClose();
				}
			}
			else
			{
				// Reached with no UILobby parent, or in a local coop lobby for any mission type
				// other than a P2 story.
				m_currentPlayer.LobbySelectChatAnswer(id);
				lobbyAnswerPanel.OnClose();
			}
		}

		//EXCEPTION STORY
		//Process answer from P2
		public void OnChooseAnswerP2(int id)
		{
			// Acts only in a local coop lobby, and only for normal missions or player 2's story
			// mission; any other press is ignored.
			UILobby lobby = GetComponentInParent<UILobby>();
			if (!lobby || !lobby.localCoopLobby)
				return;

			//ONLY CHANGE THE MISSION CONVERSATION
			if (lobby && lobby.localCoopLobby)
			{

				if (Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.NormalMission || Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.StoryMissionP2)
				{
					m_currentPlayer.LobbySelectChatAnswer(id);
					lobbyAnswerPanel.OnClose();
				}

			}

		}

		/// <summary>
		/// Builds four steps: an NPC intro, three player options, three matching reactions and a
		/// single outro. The reaction index lines up with the option index, so answer 1 later
		/// prints NeutralReaction. The outro relies on PrintNextStep falling back to index 0 when
		/// the answer index has no text.
		/// </summary>
		void GenericMissionConversation()
		{
			if(m_mission == null)
			{
				return;
			}

			m_conversation = new LobbyConversation();
			m_conversation.AddStep(new string[] { m_mission.dialog.Intro }, false, m_mission.ClientNPC.pseudo);
			m_conversation.AddStep(new string[] { m_mission.dialog.PCLawful, m_mission.dialog.PCNeutral, m_mission.dialog.PCSarcastic }, true);
			m_conversation.AddStep(new string[] { m_mission.dialog.LawfulReaction, m_mission.dialog.NeutralReaction, m_mission.dialog.SarcasticReaction }, false, m_mission.ClientNPC.pseudo);
			m_conversation.AddStep(new string[] { m_mission.dialog.outro }, false, m_mission.ClientNPC.pseudo);

			m_conversationStep = 0;
			// Prints the intro at once with index 0; the next step is a player step, so
			// SetNextState moves straight to WaitingForAnswer.
			PrintNextStep();
		}

		void StoryMissionConversation(NarrativeCharacter chara)
		{

			m_conversation = new LobbyConversation();
			// The whole story conversation is filled before the first print.
			StoryNextStep(chara, 0);

			m_conversationStep = 0;
			PrintNextStep();
		}

		/// <summary>
		/// Adds one step per story sequence index, recursing with 0, 1, 2 and so on until the
		/// database returns no interlocutor for an index. A sequence whose dialog lines are all
		/// empty adds no step but does not stop the walk.
		/// </summary>
		void StoryNextStep(NarrativeCharacter chara, int currentSequence)
		{
			if (chara == null)
			{
				return;
			}

			string plotName = chara.storyMissionData.storyPlot;
			string sequenceId = ((int)chara.storyMissionData.CurrentMissionID).ToString();
			// Tutorials read fixed sequence ids instead of the character's current mission id.
			if (PlayerAccount.IsStealthTutorial())
			{
				sequenceId = "0";
			}
			else if (PlayerAccount.IsHackerTutorial())
			{
				sequenceId = "1";
			}


			//search for character name
			string charName = MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.interlocutor, plotName, sequenceId, currentSequence.ToString());
			if (string.IsNullOrEmpty(charName))
			{
				return;
			}

			//search for conditions
			string condName = MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.conditionType, plotName, sequenceId, currentSequence.ToString());

			//Check for player name
			bool isPlayer = false;
			// Any interlocutor name containing PlayerName, in any letter case, becomes a player
			// step and so waits for an answer.
			if (charName.ToLower().Contains("PlayerName".ToLower()))
			{
				isPlayer = true;
			}

			//search for dialogs lines
			string[] dialogs = MainStoryDatabase.SearchForStrings(MainStoryDatabase.DialogElements.dialog, plotName, sequenceId, currentSequence.ToString(), condName, chara.GetConditions(condName));
			// The dialog lines were filtered by the sequence's condition type and the character's
			// matching conditions.
			if (StringArrayContainValue(dialogs))
			{
				m_conversation.AddStep(dialogs, isPlayer, charName);
			}

			StoryNextStep(chara, ++currentSequence);

		}

		/// <summary>
		/// True when at least one entry is non-empty; a null or empty array counts as having no
		/// value.
		/// </summary>
		bool StringArrayContainValue(string[] texts)
		{
			if (texts == null || texts.Length < 1)
			{
				return false;
			}

			foreach (string str in texts)
			{
				if (str != null && !string.IsNullOrEmpty(str))
				{
					return true;
				}
			}

			return false;
		}

		string FindStringWithCondition(string[] texts)
		{
			return null;
		}

		/// <summary>
		/// Prints the current step as one bubble, advances m_conversationStep and picks the next
		/// state. Past the last step it only logs and changes nothing.
		/// </summary>
		void PrintNextStep(int value = 0)
		{
			if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep)
			{
				Debug.Log("CONVERSATION OVER");
				return;
			}

			// If the requested option has no text for this step, index 0 is used, so a single-line
			// step prints its only line whatever answer was chosen.
			if (string.IsNullOrEmpty(m_conversation.conversationSteps[m_conversationStep].GetDialog(value)))
			{
				value = 0;
			}

			bool isPlayer = m_conversation.conversationSteps[m_conversationStep].isPlayer;

			// Built before the prefab choice so the speaker name and mission tags are filled in
			// the same way for both bubble kinds.
			MissionChatEntry textToPrint = CreateChatEntry(m_conversation.conversationSteps[m_conversationStep].GetDialog(value), m_conversation.conversationSteps[m_conversationStep].speakerName);

			if (isPlayer && playerTextPrefab)
			{
				GameObject go = Object.Instantiate(playerTextPrefab);

				// The new bubble is not yet a child of this chat, so it is translated on its own
				// before the loop below refreshes the existing children.
				LocalizationKeyReplace _key = go.GetComponent<LocalizationKeyReplace>();
				if (_key)
				{
					_key.IsAltValue = !isP1;
					_key.Translate();
				}

				foreach (LocalizationKeyReplace _idkey in GetComponentsInChildren<LocalizationKeyReplace>(true))
				{
					if (!_idkey)
						continue;

					_idkey.IsAltValue = !isP1;
					_idkey.Translate();

				}


				if (go && go.GetComponent<TriggerOnAction>())
				{
					go.GetComponent<TriggerOnAction>().Play();
				}

				// worldPositionStays false keeps the prefab's local layout inside the scrolling
				// content.
				go.transform.SetParent(textContent, false);

				

				if ((go.GetComponentInChildren<MissionChatMessageFiller>() != null))
				{
					go.GetComponentInChildren<MissionChatMessageFiller>().SetText(textToPrint);
				}
			}
			else if (!isPlayer && npcTextPrefab)
			{
				GameObject go = Object.Instantiate(npcTextPrefab);

				LocalizationKeyReplace _key = go.GetComponent<LocalizationKeyReplace>();
				if (_key)
				{
					_key.IsAltValue = !isP1;
					_key.Translate();
				}

				foreach (LocalizationKeyReplace _idkey in GetComponentsInChildren<LocalizationKeyReplace>(true))
				{
					if (!_idkey)
						continue;

					_idkey.IsAltValue = !isP1;
					_idkey.Translate();

				}


				if (go && go.GetComponent<TriggerOnAction>())
				{
					go.GetComponent<TriggerOnAction>().Play();
				}

				go.transform.SetParent(textContent, false);

				if ((go.GetComponentInChildren<MissionChatMessageFiller>() != null))
				{					
					go.GetComponentInChildren<MissionChatMessageFiller>().SetText(textToPrint);
				}
			}

			// Advanced even when no prefab is set, so a missing prefab skips the bubble but not
			// the step.
			m_conversationStep++;

			// StartCoroutine cannot run on an inactive object, so hidden chats skip the scroll.
			if (isActiveAndEnabled)
			{
				StartCoroutine(ScorllToBottom());
			}

			SetNextState();

		}

		/// <summary>
		/// Waits a frame and then for the end of the frame so the new bubble is part of the layout
		/// before scrolling to the bottom.
		/// </summary>
		IEnumerator ScorllToBottom()
		{
			yield return null;
			yield return new WaitForEndOfFrame();
			if (scrollRect)
			{
				scrollRect.ScrollTobottom();
			}
		}

		/// <summary>
		/// After the last step the chat ends. Otherwise a player step waits for an answer and fills
		/// the buttons, and an NPC step starts the timed writing phase. Example: after the generic
		/// intro prints, step 1 is a player step, so the state becomes WaitingForAnswer.
		/// </summary>
		void SetNextState()
		{
			if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep)
			{
				m_currentState = ChatState.ChatOver;
				Debug.Log("CONVERSATION OVER");
				return;
			}
			bool isPlayer = m_conversation.conversationSteps[m_conversationStep].isPlayer;

			if (isPlayer)
			{
				m_currentState = ChatState.WaitingForAnswer;
				PrepareAnswer();
			}
			else
			{
				m_currentState = ChatState.NPCWrinting;
			}
		}



		/// <summary>
		/// A null speaker name falls back to the mission's client NPC; tags in both the body and
		/// the full entry are replaced using the current mission.
		/// </summary>
		MissionChatEntry CreateChatEntry(string text, string charName = null, string playNumber = null, bool isPlayer = false)
		{
			if (charName == null)
			{
				charName = m_mission.ClientNPC.pseudo;
			}

			MissionChatEntry entry = new MissionChatEntry();
			entry.AddEntry(charName, text, Color.red, playNumber, isPlayer);

			if (tagReplace != null)
			{
				entry.textBody = tagReplace.ReplaceTags(m_mission, entry.textBody);
				entry.chatEntry = tagReplace.ReplaceTags(m_mission, entry.chatEntry);
			}
			return entry;
		}

		/// <summary>
		/// Fills up to three answer buttons from the current step; a missing or empty option gives
		/// its button empty text.
		/// </summary>
		void PrepareAnswer()
		{
			if(m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep || m_conversation.conversationSteps[m_conversationStep].possibleDialogs == null)
			{
				return;
			}

			if (lobbyAnswerPanel)
			{
				lobbyAnswerPanel.SetButtonText(
					CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, 0) ? m_conversation.conversationSteps[m_conversationStep].possibleDialogs[0] : string.Empty,
					CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, 1) ? m_conversation.conversationSteps[m_conversationStep].possibleDialogs[1] : string.Empty,
					CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, 2) ? m_conversation.conversationSteps[m_conversationStep].possibleDialogs[2] : string.Empty
					);
			}
		}

		/// <summary>
		/// True only when index id exists and holds a non-empty string.
		/// </summary>
		bool CheckStringArray(List<string> texts, int id)
		{
			if (texts == null || texts.Count <= id || texts[id] == null || string.IsNullOrEmpty(texts[id]))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Handles answers from the LobbyChatAnswer event. A chat not active in the hierarchy
		/// ignores the answer, so only the displayed chat among its siblings reacts. An id without
		/// a non-empty option at the current step is dropped.
		/// </summary>
		void HandleChatAnswer(int id, bool isHost)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			if (!CheckIfTextIsOk(id))
			{
				return;
			}

			answerID = id;
			// PlayerWrinting starts the timer that prints the chosen line after maxWritingDuration
			// while ProcessWriting types it.
			m_currentState = ChatState.PlayerWrinting;

			StartCoroutine(ProcessWriting(id));

		}

		bool CheckIfTextIsOk(int id)
		{
			if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep || m_conversation.conversationSteps[m_conversationStep] == null || !CheckStringArray(m_conversation.conversationSteps[m_conversationStep].possibleDialogs, id))
			{
				return false;
			}

			return true;

		}

		/// <summary>
		/// Types the chosen option's localized text one character at a time. Each character waits
		/// maxWritingDuration divided by the text length, so 40 characters at 2.0 seconds gives
		/// 0.05 seconds each, and typing ends about when the timer prints the bubble. The zone is
		/// cleared at the end.
		/// </summary>
		IEnumerator ProcessWriting(int ansID)
		{
			if (!writingZone)
			{
				yield break;
			}

			if (m_conversation == null || m_conversation.conversationSteps == null || m_conversation.conversationSteps.Count <= m_conversationStep || m_conversation.conversationSteps[m_conversationStep].possibleDialogs == null || m_conversation.conversationSteps[m_conversationStep].possibleDialogs.Count <= ansID)
			{
				yield break;
			}

			//Get localized string
			string text = ExternalFilesManager.FindTextFromTag(m_conversation.conversationSteps[m_conversationStep].possibleDialogs[ansID]);

			if (keyboardAudio)
			{
				keyboardAudio.Play();
			}


			for (int i = 0; i < text.Length; i++)
			{
				writingZone.text += text[i];
				yield return new WaitForSeconds(maxWritingDuration / text.Length);
			}

			if (keyboardAudioEnd)
			{
				keyboardAudioEnd.Play();
			}

			writingZone.text = string.Empty;
		}
	}
}
