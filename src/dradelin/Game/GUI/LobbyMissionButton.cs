/*
 * A lobby button component that shows one mission's client NPC, corporation and difficulty, and
 * turns clicks into mission selections sent through the lobby host or the local player. The
 * results come back through GUIEvents.LobbySelectMission and LobbyPingMission, which are
 * subscribed in Awake and removed in OnDestroy. The select handler compares the event id with this
 * button's index and sets the open, host and guest flags. Update copies those flags to Animator
 * bools every frame and also refreshes the difficulty colour and corporation icon. A host
 * selection writes the mission's seed, difficulty, corporation, objective and type into
 * PlayerData.instance, and OnButtonSelect also chooses NetManager's playScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/LobbyMissionButton")]
	public class LobbyMissionButton : MonoBehaviour
	{
		/// <summary>
		/// Filled from this GameObject in Awake if left empty, and fetched again in Init. Most
		/// methods skip animator work when it is missing, but SetPositionAnim needs it to be
		/// assigned.
		/// </summary>
		public Animator anim;
		public Button button;

		[Header("UI References")]
		public Text nextMissionText;
		public Text characterName;
		public Text missionTypeLabel;
		public Text Age;
		public Text NPCCorpo;
		public Text TargetCorpo;
		public Text PlayerStarLabel;
        public Image CorpoBackground;
        public Sprite clawMediaBG;
        public Sprite lexykBG;
        public Sprite GenethicsBG;

		public NPCPortraitGenerator portraitGenerator;

		public string P1Label = "P1";
		public string P2Label = "P2";
		/// <summary>
		/// Key passed to ExternalFilesManager.FindTextFromTag. The text it returns is used as a
		/// format string, with {0} receiving the mission number.
		/// </summary>
		public string NextMissionTag = "NEXT_MISSION_TAG";

		/// <summary>
		/// Set from mission.ClientNPC by UpdateInfos. If a later mission has no client NPC, the
		/// previous NPC is kept and displayed.
		/// </summary>
		private NarrativeNPC     m_NPC;
		private GUIPlayer 		m_currentPlayer;
		/// <summary>
		/// Update copies these three flags to the Open, Host and Guest animator bools every frame.
		/// Host events set m_open and m_host together, and guest events set only m_guest.
		/// </summary>
		private bool 			m_open;
		private bool 			m_host;
		private bool 			m_guest;

        public Image difficultyIcon;
        public Image corpoIcon;        
        public Sprite clawMediaIcon;
        public Sprite lexykIcon;
        public Sprite genethicsIcon;

        public Color easyColor;
        public Color normalColor;
        public Color hardColor;


        /// <summary>
        /// OnClick does nothing while this is false, but OnSelect still selects the mission.
        /// </summary>
        public bool isActive = true;

		public enum ButtonPosition
		{
			Top,
			Middle,
			Bottom
		}
			
		/// <summary>
		/// Compared with the id of each select event, and passed as the id when this button is
		/// clicked. Together with buttonNumber it decides the Top or Bottom placement.
		/// </summary>
		public int index { get; set; }
		public int buttonNumber { get; set; }

		public enum MissionType
		{
			NormalMission,
			StoryMissionP1,
			StoryMissionP2
		}
			
		/// <summary>
		/// Mapped by name to PlayerData.MissionType on selection. Both story values turn the
		/// NewMission animator bool on in Update.
		/// </summary>
		public MissionType missionType { get; set; }
		public NarrativeMission mission { get; set; }
			
		private UILobby lobby;

		/// <summary>
		/// The local GUIPlayer is captured only if NetManager and its localPlayer already exist at
		/// Awake. Otherwise m_currentPlayer stays null, and OnButtonSelect cannot forward a
		/// non-authority selection.
		/// </summary>
		private void Awake()
		{
			if (!anim) 
			{
				anim = GetComponent<Animator>();
			}

			if (NetManager.instance && NetManager.instance.localPlayer) {
				m_currentPlayer = NetManager.instance.localPlayer.GetComponent<GUIPlayer> ();
			}

			lobby = GetComponentInParent<UILobby> ();

			GUIEvents.LobbySelectMission += HandleSelectMission;
			GUIEvents.LobbyPingMission += HandlePingMission;
		}

		/// <summary>
		/// Player 2 switches every LocalizationKeyReplace to its alternate value and Player 1
		/// switches it back. The search includes inactive children (the true argument), and each
		/// one is translated again at once.
		/// </summary>
		public void SetPlayerStartLabel(bool isP1)
		{
			if (PlayerStarLabel) 
			{
				PlayerStarLabel.text = isP1 ? P1Label : P2Label;
			}

            LocalizationKeyReplace[] keyReplaces = GetComponentsInChildren<LocalizationKeyReplace>(true);
            LocalizationKeyReplace keyReplace;

            for (int i = 0; i < keyReplaces.Length; i++)
            {
                keyReplace = keyReplaces[i];

                if (!keyReplace)
                    continue;

                keyReplace.IsAltValue = !isP1;

                keyReplace.Translate();
            }
		}

		void OnDestroy()
		{
			GUIEvents.LobbySelectMission -= HandleSelectMission;
			GUIEvents.LobbyPingMission -= HandlePingMission;
		}

		/// <summary>
		/// Both arguments are ignored. Every button whose Animator currently has Guest set fires
		/// the Bip trigger.
		/// </summary>
		void HandlePingMission(int id, bool isHost)
		{
			if (anim && anim.GetBool("Guest")) 
			{
				anim.SetTrigger ("Bip");
			}
		}

        public void SetStoryAnim(bool b)
        {
            if (anim)
            {
                anim.SetBool("NewMission", b);
            }
        }

        /// <summary>
        /// The mission number is inserted as a string. For example, 3 fills the {0} of the tag text
        /// with "3".
        /// </summary>
        public void SetNextMissiontext(int missionNumber)
        {
            if(nextMissionText)
            {
                nextMissionText.text = string.Format(ExternalFiles.ExternalFilesManager.FindTextFromTag(NextMissionTag), missionNumber.ToString());
            }
        }

        /// <summary>
        /// Despite its parameter name, this drives the StoryMission animator bool.
        /// </summary>
        public void SetAnimDisabled(bool isHiden)
        {
            if (anim)
            {
                anim.SetBool("StoryMission", isHiden);
            }
        }

		/// <summary>
		/// Leaves exactly one of the three position bools true.
		/// </summary>
		public void SetPositionAnim(ButtonPosition pos)
		{
			switch (pos)
			{
				case ButtonPosition.Top:
					anim.SetBool ("TopButton", true);
					anim.SetBool ("MiddleButton", false);
					anim.SetBool ("BottomButton", false);
					break;
				case ButtonPosition.Middle:
					anim.SetBool ("TopButton", false);
					anim.SetBool ("MiddleButton", true);
					anim.SetBool ("BottomButton", false);
					break;
				case ButtonPosition.Bottom:
					anim.SetBool ("TopButton", false);
					anim.SetBool ("MiddleButton", false);
					anim.SetBool ("BottomButton", true);
					break;
			}
		}

		/// <summary>
		/// Unity cannot start a coroutine on an inactive object, so an inactive button applies the
		/// state immediately. An active button applies it after a short delay.
		/// </summary>
		void HandleSelectMission(int id, bool fromHost)
		{
			if (!isActiveAndEnabled) 
			{
				SetAnim (id, fromHost);
			} 
			else 
			{
				StartCoroutine( HandleSelectMissionRoutine(id, fromHost));
			}
		}

		IEnumerator HandleSelectMissionRoutine(int id, bool fromHost)
		{
			yield return new WaitForSeconds (0.1f);
			SetAnim (id, fromHost);
		}

		/// <summary>
		/// A host event that matches index opens this button and writes the selection into
		/// PlayerData. A host event for any other id closes it, so only the matching button stays
		/// open. Guest events only toggle the guest highlight.
		/// </summary>
		void SetAnim(int id, bool fromHost)
		{
			if (!anim)
				return;

			if (index == id) 
			{
				if (fromHost) 
				{
					m_open = true;
					m_host = true;

					anim.SetBool("Host", true);
					anim.SetBool("Open", true);

					// When the object has a TriggerOnAction, it is played with a null argument.
					if (GetComponent<TriggerOnAction>()) 
					{
						GetComponent<TriggerOnAction>().Play(null);
					}

					if (mission != null) 
					{
						// The mission seed is a default. If OriginalPlayScene parses as an
						// integer, it replaces the seed; for example "1077455" gives 1077455.
						PlayerData.instance.currentProceduralSeed = mission.ProceduralSeed;

						int levelSeed = 0;

						if (int.TryParse (NetManager.instance.OriginalPlayScene, out levelSeed)) {
							PlayerData.instance.currentProceduralSeed = levelSeed;
						}

						PlayerData.instance.currentDifficulty = (int)mission.missionDifficulty;
						PlayerData.instance.currentCorpo = mission.TargetCorpo;

						// Mission types not listed here leave currentMissionObjective at its
						// previous value.
						switch (mission.missionType) 
						{
							case NarrativeMission.MissionTypeEnum.Data_Scavenge:
								PlayerData.instance.currentMissionObjective = "Data";
								break;
							case NarrativeMission.MissionTypeEnum.Type1:
								PlayerData.instance.currentMissionObjective = "Type1";
								break;
							case NarrativeMission.MissionTypeEnum.Type2:
								PlayerData.instance.currentMissionObjective = "Type2";
								break;
						}
					}

					switch (missionType) 
					{
						case MissionType.NormalMission:					
							PlayerData.instance.currentMissionType = PlayerData.MissionType.NormalMission;
							break;
						case MissionType.StoryMissionP1:
							PlayerData.instance.currentMissionType = PlayerData.MissionType.StoryMissionP1;
							break;
						case MissionType.StoryMissionP2:
							PlayerData.instance.currentMissionType = PlayerData.MissionType.StoryMissionP2;
							break;
					}
				} 
				else 
				{
					m_guest = true;
					anim.SetBool("Guest", true);
				}
			}
			else 
			{	
				if (fromHost) 
				{
					m_open = false;
					m_host = false;
					anim.SetBool("Open", false);
					anim.SetBool("Host", false);
				} 
				else 
				{
					m_guest = false;
					anim.SetBool("Guest", false);
				}
			}
		}

		/// <summary>
		/// Because this runs every frame, the flags always win over any Open, Host or Guest value
		/// set elsewhere on the Animator.
		/// </summary>
		void Update()
		{
			if (!anim)
				return;

			if (m_open) 
			{
				anim.SetBool ("Open", true);
			} 
			else 
			{
				anim.SetBool ("Open", false);
			}

			if (m_host) 
			{
				anim.SetBool ("Host", true);
			} 
			else 
			{
				anim.SetBool("Host", false);
			}

			if (m_guest) 
			{
				anim.SetBool ("Guest", true);
			} 
			else 
			{
				anim.SetBool ("Guest", false);
			}

            SetStoryAnim(missionType == MissionType.StoryMissionP1 || missionType == MissionType.StoryMissionP2);

            if (mission != null)
            {
                switch (mission.missionDifficulty)
                {
                    // veryEasy and easy share easyColor, and hard and veryHard share hardColor.
                    case NarrativeMission.Missiondifficulty.veryEasy:
                        SetImageColor(difficultyIcon, easyColor);
                        break;
                    case NarrativeMission.Missiondifficulty.easy:
                        SetImageColor(difficultyIcon, easyColor);
                        break;
                    case NarrativeMission.Missiondifficulty.normal:
                        SetImageColor(difficultyIcon, normalColor);
                        break;
                    case NarrativeMission.Missiondifficulty.hard:
                        SetImageColor(difficultyIcon, hardColor);
                        break;

                    case NarrativeMission.Missiondifficulty.veryHard:
                        SetImageColor(difficultyIcon, hardColor);
                        break;           
                }

                if(mission.TargetCorpo != null)
                {
                    // Names must match exactly. An unrecognised name leaves the current icon in
                    // place.
                    switch (mission.TargetCorpo.name)
                    {
                        case "C.L.A.W. Media":
                            SetIcon(corpoIcon, clawMediaIcon);
                            break;
                        case "Genethics":
                            SetIcon(corpoIcon, genethicsIcon);
                            break;
                            case "LEXYK":
                            SetIcon(corpoIcon, lexykIcon);
                            break;
                    }
                }
            }
		}

        void OnEnable()
        {
            StartCoroutine(EnableCoroutine());
        }

        /// <summary>
        /// After half a second, index 0 gets TopButton, the last index (buttonNumber - 1) gets
        /// BottomButton, and any other index gets MiddleButton. With buttonNumber 3, indices 0, 1
        /// and 2 become Top, Middle and Bottom. With a single button, index 0 takes Top because
        /// that test comes first. Only one bool is set here, and the others are not cleared.
        /// </summary>
        IEnumerator EnableCoroutine()
        {
            yield return new WaitForSeconds(.5f);

            if(index == 0 && anim)
            {
                anim.SetBool("TopButton", true);
            }
            else if(index == buttonNumber - 1 && anim)
            {
                anim.SetBool("BottomButton", true);
            }
            else if(anim)
            {
                anim.SetBool("MiddleButton", true);
            }
        }

		public void InitButtonNumber(int _number)
		{
			buttonNumber = _number;
		}

		/// <summary>
		/// Looks up the interlocutor name in MainStoryDatabase using the character's plot and
		/// current mission id. The stealth and hacker tutorials force the id to "0" and "1". An
		/// empty name returns before any portrait or label is touched.
		/// </summary>
		public void InitStory(NarrativeCharacter chara)
		{
			if (chara == null)
				return;

			string plot = chara.storyMissionData.storyPlot;
			string csvMissionId = ((int)chara.storyMissionData.CurrentMissionID).ToString ();

			if (PlayerAccount.IsStealthTutorial ()) {
				csvMissionId = "0";
			}
			else if (PlayerAccount.IsHackerTutorial ()) {
				csvMissionId = "1";
			}

			string n = MainStoryDatabase.SearchForString (MainStoryDatabase.DialogElements.interlocutor, plot, csvMissionId, "0");

			if (string.IsNullOrEmpty (n))
				return;

			// The name is checked in order for mentor, damsel, then sidekick wording. The sidekick
			// portrait is built from chara.damsel's seed, gender and race.
			if (n.Contains ("Mentor") || n.Contains("mentor")) {
				portraitGenerator.GenerateNPCPortrait (chara.mentor.seed, chara.mentor.gender, chara.mentor.race, NPCPortraitGenerator.portraitType.Mentor);
			} else if (n.Contains ("Damsel") || n.Contains("damsel")) {
				portraitGenerator.GenerateNPCPortrait (chara.damsel.seed, chara.damsel.gender, chara.damsel.race, NPCPortraitGenerator.portraitType.Damsel);
			} else if (n.Contains ("SideKick") || n.Contains("Sidekick") || n.ToLower().Contains("sidekick")) {
				portraitGenerator.GenerateNPCPortrait (chara.damsel.seed, chara.damsel.gender, chara.damsel.race, NPCPortraitGenerator.portraitType.Sidekick);
			} else {
				// Any other interlocutor name is handed directly to StoryPortrait.
				portraitGenerator.StoryPortrait (n);
			}

			if (characterName != null) 
			{
				characterName.text = n;
			}
						
			if (Age != null) 
			{
				Age.text = string.Empty;
			}

			// OnClick runs before SetTutorialMission, so this selection uses whatever mission the
			// button held before this call.
			if (PlayerAccount.IsTutorial ()) {
				OnClick ();
			}

			if (PlayerAccount.IsTutorial ()) {
				SetTutorialMission ();
			}
		}

		/// <summary>
		/// Builds a fixed very easy Data_Scavenge mission aimed at C.L.A.W. Media. Its seed and
		/// client NPC keep their defaults, so UpdateInfos would stop early for it.
		/// </summary>
		void SetTutorialMission()
		{
			mission = new NarrativeMission ();
			mission.missionType = NarrativeMission.MissionTypeEnum.Data_Scavenge;
			mission.missionDifficulty = NarrativeMission.Missiondifficulty.veryEasy;
			mission.TargetCorpo = new NarrativeCorpo ("C.L.A.W. Media");
		}

		/// <summary>
		/// A null mission logs an error and leaves the button's previous mission, count and labels
		/// unchanged.
		/// </summary>
		public void Init(NarrativeMission _mission, int buttonNb)
		{

			if (_mission == null) {
				Debug.LogError ("MISSION NOT SET !");
				return;
			}

			mission = _mission;

			buttonNumber = buttonNb;

			UpdateInfos ();

            anim = GetComponent<Animator>();
        }
			
		/// <summary>
		/// A lobby host with authority sends the selection; otherwise the local GUIPlayer does.
		/// Only a first-player selection goes on to write PlayerData and choose the play scene. A
		/// second-player selection is only sent.
		/// </summary>
		public void OnButtonSelect(int id, bool secondPlayer = false)
		{
			if (!lobby) 
			{
				lobby = GetComponentInParent<UILobby> ();
			}

			if (lobby && lobby.lobbyHost && lobby.lobbyHost.hasAuthority) 
			{
				if (lobby.lobbyHost) 
				{
					lobby.lobbyHost.LobbySelectMissionPanel (id, secondPlayer);
				}
			} 
			else 
			{
				if (m_currentPlayer) 
				{
					m_currentPlayer.LobbySelectMissionPanel (id, secondPlayer);
				}
			}

			if (!secondPlayer) 
			{
				
				if (mission != null) 
				{
					PlayerData.instance.currentProceduralSeed = mission.ProceduralSeed;

					int levelSeed = 0;

					if (int.TryParse (NetManager.instance.OriginalPlayScene, out levelSeed)) {
						PlayerData.instance.currentProceduralSeed = levelSeed;
					}
						
					PlayerData.instance.currentDifficulty = (int)mission.missionDifficulty;
					PlayerData.instance.currentCorpo = mission.TargetCorpo;

					switch (mission.missionType) 
					{
						case NarrativeMission.MissionTypeEnum.Data_Scavenge:
							PlayerData.instance.currentMissionObjective = "Data";
							break;
						case NarrativeMission.MissionTypeEnum.Type1:
							PlayerData.instance.currentMissionObjective = "Type1";
							break;
						case NarrativeMission.MissionTypeEnum.Type2:
							PlayerData.instance.currentMissionObjective = "Type2";
							break;
					}
				}

				switch (missionType) 
				{
					case MissionType.NormalMission:					
						PlayerData.instance.currentMissionType = PlayerData.MissionType.NormalMission;
						break;
					case MissionType.StoryMissionP1:
						PlayerData.instance.currentMissionType = PlayerData.MissionType.StoryMissionP1;
						break;
					case MissionType.StoryMissionP2:
						PlayerData.instance.currentMissionType = PlayerData.MissionType.StoryMissionP2;
						break;
				}

				// In the tutorial, NetManager.playScene is not changed.
				if (!PlayerAccount.IsTutorial ()) {

					if (!string.IsNullOrEmpty (NetManager.instance.OriginalPlayScene)) {
						NetManager.instance.playScene = NetManager.instance.OriginalPlayScene;

						int levelSeed = 0;

						if (int.TryParse (NetManager.instance.OriginalPlayScene, out levelSeed)) {
							PlayerData.instance.currentProceduralSeed = levelSeed;
						}
					}

					// If OriginalPlayScene is empty, the scene becomes "mission". If it is
					// "mission" and a mission is set, seeds 1077455 and 2850713 load scenes of the
					// same name and any other seed loads "mission". Otherwise the original scene
					// is used. This block overrides the assignment made just above.
					if (!string.IsNullOrEmpty (NetManager.instance.OriginalPlayScene)) {
						if (NetManager.instance.OriginalPlayScene == "mission" && mission != null) {
                            // Override Levels for specified procedural seeds.
							switch (mission.ProceduralSeed) 
							{
								case 1077455:
									NetManager.instance.playScene = "1077455";
								break;

								case 2850713:
									NetManager.instance.playScene = "2850713";
								break;

								default:
									NetManager.instance.playScene = "mission";
								break;
							}
						} else {
							NetManager.instance.playScene = NetManager.instance.OriginalPlayScene;
						}
					} else {
						NetManager.instance.playScene = "mission";
					}
				}
			}
		}

		public void OnClick(bool secondPlayer = false)
		{
			if (!isActive) {
				return;
			}
			OnButtonSelect (index, secondPlayer);
		}

		/// <summary>
		/// Fills the labels and generic portrait from the mission's client NPC, and returns early
		/// when there is none. When CorpoBackground is assigned, mission.TargetCorpo must be
		/// non-null, because its name is read directly.
		/// </summary>
		void UpdateInfos()
		{
			if (mission == null)
            {
				return;
            }

			if (mission.ClientNPC != null) 
			{
				m_NPC = mission.ClientNPC;
			}

			if (m_NPC == null) 
			{                
                return;
			}

			if (characterName != null) 
			{
				characterName.text = m_NPC.pseudo;
			}

			if (missionTypeLabel != null)
			{
				missionTypeLabel.text = mission.missionType.ToString();
			}

			if (NPCCorpo != null)
			{                
				NPCCorpo.text = "Corp : " + m_NPC.corpoMain.name;
			}
						
			if (TargetCorpo != null) 
			{
				TargetCorpo.text = "Target : " + m_NPC.secondaryCorpo.name;
			}

			if (Age != null) 
			{
				Age.text = "Age : " + m_NPC.age.ToString();
			}

			if (portraitGenerator) 
			{
				portraitGenerator.GenerateNPCPortrait (m_NPC.portraitSeed, m_NPC.gender, m_NPC.race, NPCPortraitGenerator.portraitType.Generic);
			}

			if (CorpoBackground != null) 
			{
				// Each corporation is checked on its own by exact name. An unknown name, or a
				// missing sprite, keeps the current background.
				if ((mission.TargetCorpo.name == "C.L.A.W. Media") && (clawMediaBG != null))
				{
					CorpoBackground.sprite = clawMediaBG;
				}
				if ((mission.TargetCorpo.name == "Genethics") && (GenethicsBG != null))
				{
					CorpoBackground.sprite = GenethicsBG;
				}
				if ((mission.TargetCorpo.name == "LEXYK") && (lexykBG != null))
				{
					CorpoBackground.sprite = lexykBG;
				}
			}
		}

		/// <summary>
		/// Selects the UI Button and then selects this mission as the first player. isActive is not
		/// checked here.
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			if (button) 
			{
				button.Select ();
			}

			OnButtonSelect(index);
		}

        /// <summary>
        /// If either the image or the sprite is missing, nothing changes and the old sprite stays.
        /// </summary>
        void SetIcon(Image img, Sprite spr)
        {
            if (!img || !spr)
                return;

            img.sprite = spr;
        }

        void SetImageColor(Image img, Color col)
        {
            if (!img)
                return;

            img.color = col;
        }
	}

}
