/*
 * Runs a two-player local co-op character select screen: each player joins by pressing validate on
 * a free device (keyboard, first joystick or second joystick), browses the three character slots,
 * and marks themselves ready. Each saved character is spawned twice as a 3D model, once under each
 * player's slot parent, and selection only toggles which instance is visible. Update polls input
 * every frame and drives the join, leave, ready, browse and delete flows. Those flows write the
 * chosen slots and devices into PlayerAccount and PlayerData, which OnMenuValidation keeps in
 * sync. When both players are ready, the next button's click is invoked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/CharacterSelectMenuLocalCoop")]
	[ExecuteInEditMode]
	public class CharacterSelectMenuLocalCoop : MonoBehaviour
	{
		/// <summary>
		/// Names of the input buttons and axis that are read through InputInterface for one device;
		/// the keyboard, joystick1 and joystick2 fields each hold one set.
		/// </summary>
		[System.Serializable]
		public class SelectionInput
		{
			[SerializeField]
			public string validate = string.Empty;
			[SerializeField]
			public string back = string.Empty;
			[SerializeField]
			public string horizontal = string.Empty;
			[SerializeField]
			public string delete = string.Empty;
		}

		[Header("Menu references")]
		public TriggerOnAction SelectionAudio;
		public GameObject menu3D;
		public GameObject charSlot1;
		public GameObject charSlot2;
		public Animator p1Anim;
		public Animator p2Anim;
		public Button nextButton;
		public Button backButton;
		public Button createButton;
		public Button deleteButton;
		public GameObject p1CreateLabel;
		public GameObject p2CreateLabel;
		public GameObject p1PlayLabel;
		public GameObject p2PlayLabel;
		public GameObject p1Arrows;
		public GameObject p2Arrows;
		public MenuInputHandler menuInputHandler;
		public MenuInputSetter charCreationInputs;
		public UIMenuCharacterCreation charCreationMenu;
		public MainMenu mainMenu;
		public Image P1CreateKeyimage;
		public Image P2CreateKeyimage;
		public Sprite xboxCreateKey;
		public Sprite playstationCreateKey;
		public Sprite keyboardCreateKey;

		/// <summary>
		/// Device each player joined with; None means that player has not joined yet, and most of
		/// Update branches on this.
		/// </summary>
		PlayerData.InputType P1Inputs;
		PlayerData.InputType P2Inputs;
        
		/// <summary>
		/// Selected slot index (0 to 2) per player; -1 means nothing is selected, which hides every
		/// 3D instance for that player.
		/// </summary>
		int m_slot1Selected;
		int m_slot2Selected;

		bool m_p1Ready;
		bool m_p2Ready;

		/// <summary>
		/// Edge flags for the horizontal axis, one per device rather than per player, so holding
		/// the stick moves the selection once; a device belongs to at most one player at a time.
		/// </summary>
		bool HAxisKeyboardUsed;
		bool HAxisJoystick1Used;
		bool HAxisJoystick2Used;

		/// <summary>
		/// 3D instances indexed by character slot id (0 to 2), one array per player; a null entry
		/// is an empty slot. Both arrays are filled from the same data in CheckCharacterData.
		/// </summary>
		GameObject[] char3DSlot1;
		GameObject[] char3DSlot2;

		/// <summary>
		/// Assigned only in Start, so OnMenuValidation does nothing before Start has run.
		/// </summary>
		PlayerAccount m_account;

		/// <summary>
		/// The label texts at Start, kept as composite format strings that UpdateCharacterLabels
		/// fills with the character's name or level.
		/// </summary>
		private string originalPlayer1CharacterName;
		private string originalPlayer1CharacterLevel;
		private string originalPlayer2CharacterName;
		private string originalPlayer2CharacterLevel;

		public Text player1CharacterName;
		public Text player2CharacterName;
		public Text player1CharacterLevel;
		public GameObject player1CharacterLevelObj;
		public Text player2CharacterLevel;
		public GameObject player2CharacterLevelObj;

		/// <summary>
		/// While true, Update returns at once, so input meant for the delete confirmation popup
		/// doesn't also drive this menu.
		/// </summary>
		bool deletePopUp;
		bool started;

		[Header("Character Prefabs")]
		public GameObject malePrefab;
		public GameObject femalePrefab;

		public SelectionInput keyboard;
		public SelectionInput joystick1;
		public SelectionInput joystick2;

		/// <summary>
		/// Setting the index shows only the instance at that index and hides the rest, then pushes
		/// the selection through OnMenuValidation. With -1 no index matches, so all of player 1's
		/// instances are hidden.
		/// </summary>
		int Slot1Selected
		{
			get
			{
				return m_slot1Selected;
			}
			set
			{
				m_slot1Selected = value;

				if (char3DSlot1 != null && char3DSlot1.Length > 0)
				{
					for (int i = 0; i < char3DSlot1.Length; i++)
					{
						if (m_slot1Selected == i && char3DSlot1[i] != null)
						{
							char3DSlot1[i].SetActive(true);
						}
						else if (char3DSlot2[i] != null)
						{
							char3DSlot1[i].SetActive(false);
						}
					}

					OnMenuValidation();
				}
			}
		}
		/// <summary>
		/// Same as Slot1Selected for player 2's array, except OnMenuValidation runs even when the
		/// array is missing or empty.
		/// </summary>
		int Slot2Selected
		{
			get
			{
				return m_slot2Selected;
			}
			set
			{
				m_slot2Selected = value;

				if (char3DSlot2 != null && char3DSlot2.Length > 0)
				{
					for (int i = 0; i < char3DSlot2.Length; i++)
					{
						if (m_slot2Selected == i && char3DSlot2[i] != null)
						{
							char3DSlot2[i].SetActive(true);
						}
						else if (char3DSlot2[i] != null)
						{
							char3DSlot2[i].SetActive(false);
						}
					}
				}

				OnMenuValidation();
			}
		}
		/// <summary>
		/// When player 1 becomes ready on the slot player 2 is also on, player 2 is pushed to the
		/// next slot. Example: both on slot 1, so player 2 moves to slot 2.
		/// </summary>
		bool P1Ready
		{
			get
			{
				return m_p1Ready;
			}
			set
			{
				m_p1Ready = value;
				if (m_p1Ready)
				{
					if (m_slot1Selected == m_slot2Selected)
						SelectNextCharacter(char3DSlot2);
				}
			}
		}
		/// <summary>
		/// Mirror of P1Ready: when player 2 becomes ready on a shared slot, player 1 is moved on
		/// instead.
		/// </summary>
		bool P2Ready
		{
			get
			{
				return m_p2Ready;
			}
			set
			{
				m_p2Ready = value;
				if (m_p2Ready)
				{
					if (m_slot1Selected == m_slot2Selected)
						SelectNextCharacter(char3DSlot1);
				}
			}
		}

		/// <summary>
		/// Opens character creation for player 1, but only if player 1 has joined and the selected
		/// slot is empty; the slot id and this transform are passed to the creation menu.
		/// </summary>
		public void P1CharCreationPressed()
		{
			if (charCreationMenu == null || mainMenu == null || charCreationInputs == null || P1Inputs == PlayerData.InputType.None)
			{
				return;
			}
			if (char3DSlot1 == null || char3DSlot1[Slot1Selected] != null)
			{ //Si slot occupé
				return;
			}

			charCreationInputs.isPlayer1 = true;
			charCreationInputs.isPlayer2 = false;
			charCreationMenu.SetSlotIDFromLocalCoop(Slot1Selected, transform);
			mainMenu.EnableScreen(charCreationMenu.transform);
		}

		public void P2CharCreationPressed()
		{
			if (charCreationMenu == null || mainMenu == null || charCreationInputs == null || P2Inputs == PlayerData.InputType.None)
			{
				return;
			}
			if (char3DSlot2 == null || char3DSlot2[Slot2Selected] != null)
			{ //Si slot occupé
				return;
			}

			// Before opening creation for player 2, the menu controls are handed to player 2's own
			// device, so player 2 drives the creation screen.
			if (menuInputHandler != null)
			{
				// The ControllerType value is the InputType value minus one.
				menuInputHandler.AssignControls((MenuInputHandler.ControllerType)(int)(P2Inputs - 1), true);
			}

			charCreationInputs.isPlayer1 = false;
			charCreationInputs.isPlayer2 = true;
			charCreationMenu.SetSlotIDFromLocalCoop(Slot2Selected, transform);
			mainMenu.EnableScreen(charCreationMenu.transform);
		}

		/// <summary>
		/// Removes the character from the account, destroys all six 3D instances, rebuilds them
		/// from the remaining account data, then reassigns both indices to themselves. Reassigning
		/// runs the setters again, which refreshes visibility against the rebuilt arrays.
		/// </summary>
		void CharDelete(int slotSelected)
		{
			PlayerAccount.RemoveCharacterByID(slotSelected);

			DestroyCharacterInstance(char3DSlot1[0] != null ? char3DSlot1[0] : null);
			DestroyCharacterInstance(char3DSlot1[1] != null ? char3DSlot1[1] : null);
			DestroyCharacterInstance(char3DSlot1[2] != null ? char3DSlot1[2] : null);

			DestroyCharacterInstance(char3DSlot2[0] != null ? char3DSlot2[0] : null);
			DestroyCharacterInstance(char3DSlot2[1] != null ? char3DSlot2[1] : null);
			DestroyCharacterInstance(char3DSlot2[2] != null ? char3DSlot2[2] : null);

			CheckCharacterData(PlayerAccount.GetCharactersByID(0));
			CheckCharacterData(PlayerAccount.GetCharactersByID(1));
			CheckCharacterData(PlayerAccount.GetCharactersByID(2));

			Slot1Selected = Slot1Selected;
			Slot2Selected = Slot2Selected;
		}

		/// <summary>
		/// Runs when the delete popup is confirmed. The input lock is cleared later whether or not
		/// the slot still holds a character.
		/// </summary>
		void P1CharDeleteValidate()
		{
			StartCoroutine(WaitNextFrameForEnableInput());

			if (Slot1Selected == -1 || char3DSlot1 == null || char3DSlot1[Slot1Selected] == null)
			{
				return;
			}

			CharDelete(Slot1Selected);
		}

		void P2CharDeleteValidate()
		{
			StartCoroutine(WaitNextFrameForEnableInput());

			if (Slot2Selected == -1 || char3DSlot2 == null || char3DSlot2[Slot2Selected] == null)
			{
				return;
			}

			CharDelete(Slot2Selected);
		}

		/// <summary>
		/// Clears deletePopUp one frame plus half a second after the popup closes, so the button
		/// press that closed it isn't also read by Update.
		/// </summary>
		IEnumerator WaitNextFrameForEnableInput()
		{
			yield return null;
			yield return new WaitForSeconds(0.5f);
			deletePopUp = false;
		}

		void CharDeleteCancel()
		{
			StartCoroutine(WaitNextFrameForEnableInput());
			Debug.Log("Delete Character Cancelled");
		}

		/// <summary>
		/// Asks for confirmation before deleting player 1's selected character; nothing happens if
		/// player 1 has no selection or the slot is empty.
		/// </summary>
		public void P1CharDeletePressed()
		{
			if (Slot1Selected == -1 || char3DSlot1 == null || char3DSlot1[Slot1Selected] == null)
			{
				return;
			}

			GUIManager.instance.Ask("Warning", "Delete character?", "OK", "Cancel", true, P1CharDeleteValidate, CharDeleteCancel);
			deletePopUp = true;
		}

		public void P2CharDeletePressed()
		{
			if (Slot2Selected == -1 || char3DSlot2 == null || char3DSlot2[Slot2Selected] == null)
			{
				return;
			}

			GUIManager.instance.Ask("Warning", "Delete character?", "OK", "Cancel", false, P2CharDeleteValidate, CharDeleteCancel);
			deletePopUp = true;
		}

		/// <summary>
		/// On-screen arrow handler. It only acts for a player using the keyboard who isn't ready;
		/// the left arrow moves to the next index and the right arrow to the previous one.
		/// </summary>
		public void LeftArrow(bool isP1)
		{
			if (SelectionAudio)
				SelectionAudio.Play();

			if (isP1)
			{
				if (P1Inputs == PlayerData.InputType.Keyboard && !P1Ready)
					SelectNextCharacter(char3DSlot1);
			}
			else
			{
				if (P2Inputs == PlayerData.InputType.Keyboard && !P2Ready)
					SelectNextCharacter(char3DSlot2);
			}
		}

		public void RightArrow(bool isP1)
		{
			if (SelectionAudio)
				SelectionAudio.Play();

			if (isP1)
			{
				if (P1Inputs == PlayerData.InputType.Keyboard && !P1Ready)
					SelectPreviousCharacter(char3DSlot1);
			}
			else
			{
				if (P2Inputs == PlayerData.InputType.Keyboard && !P2Ready)
					SelectPreviousCharacter(char3DSlot2);
			}
		}

		/// <summary>
		/// Unity calls Start after Awake and the first OnEnable, so OnEnable's first run sees null
		/// arrays and skips rebuilding. In edit mode only the label templates and arrays are set
		/// up.
		/// </summary>
		void Start()
		{
			started = true;

			// These copies must be taken before UpdateCharacterLabels first overwrites the texts,
			// since they are the format templates.
			originalPlayer1CharacterName = string.Copy(player1CharacterName.text);
			originalPlayer1CharacterLevel = string.Copy(player1CharacterLevel.text);

			originalPlayer2CharacterName = string.Copy(player2CharacterName.text);
			originalPlayer2CharacterLevel = string.Copy(player2CharacterLevel.text);

			char3DSlot1 = new GameObject[3];
			char3DSlot2 = new GameObject[3];

			if (!Application.isPlaying)
			{
				return;
			}

			m_account = PlayerAccount.instance;
			P1Inputs = PlayerData.InputType.None;
			P2Inputs = PlayerData.InputType.None;

			P1Ready = false;
			P2Ready = false;

			HAxisKeyboardUsed = false;
			HAxisJoystick1Used = false;
			HAxisJoystick2Used = false;

			SetAnimReady(p1Anim, false);
			SetAnimReady(p2Anim, false);

			SetAnimController(p1Anim, 0);
			SetAnimController(p2Anim, 0);

			//Request to server for Chars List
			var networkManager = Game.Networking.NetManager.instance;
			// Online, the character list arrives later through OnCharList; offline, the locally
			// stored list is used at once.
			if (!networkManager.offline)
				networkManager.netMatchMaker.GetCharList(OnCharList);
			else
				CharListSucceed(PlayerAccount.GetCharData().characters);
		}

		/// <summary>
		/// Restores the screen when it is shown again, for example after returning from character
		/// creation. It re-shows the 3D root and rebuilds the instances that OnDisable destroyed.
		/// It reapplies both selections, and for each player who had joined it restores the
		/// animator controller, PlayerData input, menu controls and ready pose.
		/// </summary>
		void OnEnable()
		{
			if (menu3D)
			{
				menu3D.SetActive(true);
			}

			if (char3DSlot1 != null && char3DSlot2 != null)
			{
				CheckCharacterData(PlayerAccount.GetCharactersByID(0));
				CheckCharacterData(PlayerAccount.GetCharactersByID(2));
				CheckCharacterData(PlayerAccount.GetCharactersByID(1));
			}


			// Self-assignment reruns the setter so that only the selected instance is visible
			// among those just created.
			Slot1Selected = Slot1Selected;
			Slot2Selected = Slot2Selected;

			if (P1Inputs != PlayerData.InputType.None)
			{
				SetAnimController(p1Anim, P1Inputs == PlayerData.InputType.Keyboard ? 1 : 2);
				AssignInputType(true, P1Inputs);
				p1PlayLabel.SetActive(false);
				if (menuInputHandler != null)
				{
					menuInputHandler.AssignControls((MenuInputHandler.ControllerType)(int)(P1Inputs - 1), true);
				}

				if (P1Ready)
				{
					SetAnimReady(p1Anim, true);
					SetAnimReady(char3DSlot1[Slot1Selected]);
				}
			}

			if (P2Inputs != PlayerData.InputType.None)
			{
				SetAnimController(p2Anim, P2Inputs == PlayerData.InputType.Keyboard ? 1 : 2);
				AssignInputType(false, P2Inputs);
				p2PlayLabel.SetActive(false);
				if (menuInputHandler != null)
				{
					menuInputHandler.AssignControls((MenuInputHandler.ControllerType)(int)(P2Inputs - 1), false);
				}

				if (P2Ready)
				{
					SetAnimReady(p2Anim, true);
					SetAnimReady(char3DSlot2[Slot2Selected]);
				}
			}
		}

		/// <summary>
		/// Destroys every 3D instance when the screen is hidden. The array entries are left
		/// pointing at destroyed objects, which Unity's equality treats as null, until
		/// CheckCharacterData overwrites them.
		/// </summary>
		void OnDisable()
		{
			deletePopUp = false;

			if (menu3D)
			{
				menu3D.SetActive(false);
			}

			DestroyCharacterInstance(char3DSlot1[0] != null ? char3DSlot1[0] : null);
			DestroyCharacterInstance(char3DSlot1[1] != null ? char3DSlot1[1] : null);
			DestroyCharacterInstance(char3DSlot1[2] != null ? char3DSlot1[2] : null);

			DestroyCharacterInstance(char3DSlot2[0] != null ? char3DSlot2[0] : null);
			DestroyCharacterInstance(char3DSlot2[1] != null ? char3DSlot2[1] : null);
			DestroyCharacterInstance(char3DSlot2[2] != null ? char3DSlot2[2] : null);
		}

		/// <summary>
		/// Default indices: player 1 on slot 0 and player 2 on slot 1. The arrays don't exist yet,
		/// so this only stores the values.
		/// </summary>
		void Awake()
		{
			Slot1Selected = 0;
			Slot2Selected = 1;
		}

		/// <summary>
		/// Stores the fetched list in the account data and spawns an instance pair for each of
		/// slots 0 to 2 that holds a character. It then sets the selection: -1 for a player who
		/// hasn't joined, otherwise the first occupied slot.
		/// </summary>
		void CharListSucceed(List<PlayerAccount.Character> characters)
		{
			//Set PlayerData
			if (PlayerAccount.instance == null)
				return;

			PlayerAccount.GetCharData().characters = characters;

			CheckCharacterData(PlayerAccount.GetCharactersByID(0));
			CheckCharacterData(PlayerAccount.GetCharactersByID(1));
			CheckCharacterData(PlayerAccount.GetCharactersByID(2));

			if (P1Inputs == PlayerData.InputType.None)
				Slot1Selected = -1;
			else
				Slot1Selected = FindFirstCharSlot();

			if (P2Inputs == PlayerData.InputType.None)
				Slot2Selected = -1;
			else
				Slot2Selected = FindFirstCharSlot();
		}

		/// <summary>
		/// Callback for the online list request; failed responses are ignored, as are responses
		/// that arrive once the network manager or matchmaker is gone.
		/// </summary>
		protected void OnCharList(Engine.Networking.Match.CharListResponse listRes)
		{
			if (!listRes.success)
				return;

			//We need to check if we're still not offline demo
			var netManager = Game.Networking.NetManager.instance;
			if (netManager == null || netManager.netMatchMaker == null)
				return;

			CharListSucceed(listRes.characters);
		}

		public void OnBackButton()
		{
			Reset();
			mainMenu.EnableScreen(mainMenu.menuSelection);
		}

		/// <summary>
		/// Only acts after Start has run. It drops both players and clears readiness and axis flags
		/// without touching the slot indices; the next Update sets -1 for players who haven't
		/// joined.
		/// </summary>
		public void Reset()
		{
			if (started)
			{
				P1Inputs = PlayerData.InputType.None;
				P2Inputs = PlayerData.InputType.None;

				P1Ready = false;
				P2Ready = false;

				HAxisKeyboardUsed = false;
				HAxisJoystick1Used = false;
				HAxisJoystick2Used = false;

				SetAnimReady(p1Anim, false);
				SetAnimReady(p2Anim, false);

				SetAnimController(p1Anim, 0);
				SetAnimController(p2Anim, 0);
			}
		}

		/// <summary>
		/// Per-frame state machine. Player 1 is handled before player 2 and player 2's join check
		/// sees the updated P1Inputs, so a single validate press can never claim both players.
		/// Joining, acting while joined, and readying are separate branches, so the press that
		/// joins a player doesn't also ready them in the same frame.
		/// </summary>
		void Update()
		{
			if (p1Anim == null || p2Anim == null || deletePopUp)
			{
				return;
			}

			// While a player hasn't joined, back on any device not held by the other player
			// invokes the back button.
			CheckBackMenu(P1Inputs, P2Inputs);
			CheckBackMenu(P2Inputs, P1Inputs);

			if (P1Inputs == PlayerData.InputType.None)
			{
				// Kept at -1 while unjoined, so that player's models, arrows and labels stay
				// hidden.
				Slot1Selected = -1;
				P1Inputs = CheckPlayerJoin(P2Inputs, p1Anim);
				if (P1Inputs != PlayerData.InputType.None)
				{
					Slot1Selected = FindFirstCharSlot();
					if (menuInputHandler != null)
					{
						menuInputHandler.AssignControls((MenuInputHandler.ControllerType)(int)(P1Inputs - 1), true);
					}
					if (P1Inputs == PlayerData.InputType.Keyboard)
					{
						P1CreateKeyimage.sprite = keyboardCreateKey;
					}
					else
					{
						if(PlayerData.instance.deviceIcons == PlayerData.DeviceIcons.Playstation)
						{
							P1CreateKeyimage.sprite = playstationCreateKey;
						}
						else
						{
							P1CreateKeyimage.sprite = xboxCreateKey;
						}
					}
				}
			}
			else
			{
				if (p1PlayLabel.activeSelf) //Desactive la prise d'input
				{
					p1PlayLabel.SetActive(false);
				}

				if (!P1Ready)
				{
					P1Inputs = CheckPlayerLeft(P1Inputs, p1Anim);
					if (P1Inputs != PlayerData.InputType.None)
					{
						// A player can only ready up on an occupied slot; on an empty slot
						// validate does nothing here.
						if(char3DSlot1[Slot1Selected] != null)
						{
							P1Ready = CheckPlayerReady(P1Inputs, p1Anim);
						}
						else
						{
							P1Ready = false;
						}
						// Browsing still runs in the frame a player readies, but
						// SelectNextCharacter and SelectPreviousCharacter don't check the browsing
						// player's own ready flag.
						CheckPlayerSelection(P1Inputs, true);
					}
				}
				else
				{
					if (P1Inputs != PlayerData.InputType.None)
					{
						P1Ready = CheckPlayerNotReady(P1Inputs, p1Anim);
					}
				}
			}

			if (P2Inputs == PlayerData.InputType.None)
			{
				Slot2Selected = -1;
				P2Inputs = CheckPlayerJoin(P1Inputs, p2Anim);
				if (P2Inputs != PlayerData.InputType.None)
				{
					Slot2Selected = FindFirstCharSlot();
					if (menuInputHandler != null)
					{
						menuInputHandler.AssignControls((MenuInputHandler.ControllerType)(int)(P2Inputs - 1), false);
					}
					if (P2Inputs == PlayerData.InputType.Keyboard)
					{
						P2CreateKeyimage.sprite = keyboardCreateKey;
					}
					else
					{
						if(PlayerData.instance.deviceIcons == PlayerData.DeviceIcons.Playstation)
						{
							P2CreateKeyimage.sprite = playstationCreateKey;
						}
						else
						{
							P2CreateKeyimage.sprite = xboxCreateKey;
						}
					}

				}
			}
			else
			{
				if (p2PlayLabel.activeSelf) //Desactive la prise d'input
				{
					p2PlayLabel.SetActive(false);
				}

				if (!P2Ready)
				{
					P2Inputs = CheckPlayerLeft(P2Inputs, p2Anim);
					if (P2Inputs != PlayerData.InputType.None)
					{
						if(char3DSlot2[Slot2Selected] != null)
						{
							P2Ready = CheckPlayerReady(P2Inputs, p2Anim);
						}
						else
						{
							P2Ready = false;
						}
						CheckPlayerSelection(P2Inputs, false);

					}
				}
				else
				{
					if (P2Inputs != PlayerData.InputType.None)
					{
						P2Ready = CheckPlayerNotReady(P2Inputs, p2Anim);
					}
				}
			}

			// A delete press from a joined, unready player first invokes deleteButton's click
			// inside CheckDeleteMenu, then opens the confirmation for that player's slot.
			if (deleteButton && deleteButton.isActiveAndEnabled)
			{
				if (CheckDeleteMenu(P1Inputs) && !P1Ready)
				{
					P1CharDeletePressed();
				}

				if (CheckDeleteMenu(P2Inputs) && !P2Ready)
				{
					P2CharDeletePressed();
				}
			}

			// Both ready starts the game through the next button. The flags are cleared right
			// after, so the click fires only once.
			if (P1Ready && P2Ready && nextButton)
			{
				nextButton.onClick.Invoke();
				P1Ready = P2Ready = false;
			}

			if (Slot1Selected != -1 && char3DSlot1[Slot1Selected] != null)
			{
				if (p1CreateLabel)
				{
					p1CreateLabel.SetActive(false);
				}
			}
			else
			{
				if (P1Inputs != PlayerData.InputType.None && p1CreateLabel)
				{
					p1CreateLabel.SetActive(true);
				}
			}

			if (Slot2Selected != -1 && char3DSlot2[Slot2Selected] != null)
			{
				if (p2CreateLabel)
				{
					p2CreateLabel.SetActive(false);
				}
			}
			else
			{
				if (P2Inputs != PlayerData.InputType.None && p2CreateLabel)
				{
					p2CreateLabel.SetActive(true);
				}
			}

			// Delete is offered only offline, and only while at least one player is on an occupied
			// slot and not ready. Online the button's state is left as it is.
			if (Game.Networking.NetManager.instance.offline)
			{
				if ((Slot1Selected != -1 && char3DSlot1[Slot1Selected] != null && !P1Ready) || (Slot2Selected != -1 && char3DSlot2[Slot2Selected] != null && !P2Ready))
				{
					ActivateButtons(deleteButton, true);
				}
				else
				{
					ActivateButtons(deleteButton, false);
				}
			}

			//Disable/Enable CharacterCreation Button Depending on Empty slots
			if (Slot1Selected != -1 && char3DSlot1[Slot1Selected] != null && Slot2Selected != -1 && char3DSlot2[Slot2Selected] != null)
			{
				// Creation is hidden only when both players sit on occupied slots; if either
				// selection is empty or -1, it stays available.
				ActivateButtons(createButton, false);
			}
			else
			{
				ActivateButtons(createButton, true);
			}

			//Active or not the arrows
			p1Arrows.SetActive(Slot1Selected != -1 ? true : false);
			p2Arrows.SetActive(Slot2Selected != -1 ? true : false);

			//Changes labels with Character name & level
			UpdateCharacterLabels();
		}

		/// <summary>
		/// Maps a character's slotId to its index in both arrays and spawns one instance under each
		/// player's slot parent. Gender 0 uses the male prefab and any other value the female one.
		/// Null data and slot ids outside 0 to 2 are ignored, and existing entries are overwritten
		/// without being destroyed.
		/// </summary>
		void CheckCharacterData(PlayerAccount.Character characterData)
		{
			if (characterData == null)
			{
				return;
			}

			switch (characterData.slotId)
			{
				case 0:
					{
						char3DSlot1[0] = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot1);
						char3DSlot2[0] = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot2);
						break;
					}
				case 1:
					{
						char3DSlot1[1] = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot1);
						char3DSlot2[1] = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot2);
						break;
					}
				case 2:
					{
						char3DSlot1[2] = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot1);
						char3DSlot2[2] = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot2);
						break;
					}
				default:
					{
						break;
					}
			}
		}

		/// <summary>
		/// Returns null if the slot parent or prefab is missing. Otherwise it places the clone at
		/// the parent's origin with no local rotation and unit scale, then builds its look from the
		/// character data when the prefab has UICharCreationFromData.
		/// </summary>
		GameObject InstantiateCharacter(PlayerAccount.Character charData, GameObject charPrefab, GameObject slot)
		{
			if (!slot || !charPrefab)
			{
				return null;
			}

			GameObject tmp = Instantiate(charPrefab);

			if (tmp == null)
			{
				return null;
			}

			tmp.transform.SetParent(slot.transform);
			tmp.transform.localScale = Vector3.one;
			tmp.transform.localEulerAngles = Vector3.zero;
			tmp.transform.localPosition = Vector3.zero;

			if (tmp.GetComponent<UICharCreationFromData>())
			{
				tmp.GetComponent<UICharCreationFromData>().CreateCharacterFromData(charData);
			}

			return tmp;
		}

		void DestroyCharacterInstance(GameObject toDestroy)
		{
			if (toDestroy)
			{
				Destroy(toDestroy);
				// Only the local parameter is cleared; the array entry passed in keeps its
				// reference.
				toDestroy = null;
			}
		}

		/// <summary>
		/// Checks validate on keyboard, then joystick1, then joystick2, skipping the device the
		/// other player holds; the first press found wins. The Animator identifies the player, and
		/// its Controller parameter becomes 1 for keyboard or 2 for a joystick.
		/// </summary>
		PlayerData.InputType CheckPlayerJoin(PlayerData.InputType otherPlayerInput, Animator anim)
		{
			if (otherPlayerInput != PlayerData.InputType.Keyboard && keyboard != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(keyboard.validate))
			{
				AssignInputType(anim == p1Anim, PlayerData.InputType.Keyboard);
				SetAnimController(anim, 1);
				return PlayerData.InputType.Keyboard;
			}

			if (otherPlayerInput != PlayerData.InputType.Joystick1 && joystick1 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick1.validate))
			{
				AssignInputType(anim == p1Anim, PlayerData.InputType.Joystick1);
				SetAnimController(anim, 2);
				return PlayerData.InputType.Joystick1;
			}

			if (otherPlayerInput != PlayerData.InputType.Joystick2 && joystick2 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick2.validate))
			{
				AssignInputType(anim == p1Anim, PlayerData.InputType.Joystick2);
				SetAnimController(anim, 2);
				return PlayerData.InputType.Joystick2;
			}

			return PlayerData.InputType.None;
		}

		/// <summary>
		/// Only the player's own device is checked. AssignInputType ignores None, so PlayerData
		/// keeps the previous device; only the animator is reset to Controller 0 and the caller's
		/// field to None.
		/// </summary>
		PlayerData.InputType CheckPlayerLeft(PlayerData.InputType playerInput, Animator anim)
		{
			if (playerInput == PlayerData.InputType.Keyboard && keyboard != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(keyboard.back))
			{
				AssignInputType(anim == p1Anim, PlayerData.InputType.None);
				SetAnimController(anim, 0);
				return PlayerData.InputType.None;
			}

			if (playerInput == PlayerData.InputType.Joystick1 && joystick1 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick1.back))
			{
				AssignInputType(anim == p1Anim, PlayerData.InputType.None);
				SetAnimController(anim, 0);
				return PlayerData.InputType.None;
			}

			if (playerInput == PlayerData.InputType.Joystick2 && joystick2 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick2.back))
			{
				AssignInputType(anim == p1Anim, PlayerData.InputType.None);
				SetAnimController(anim, 0);
				return PlayerData.InputType.None;
			}

			return playerInput;
		}

		/// <summary>
		/// Returns true on the player's own validate press and plays the ready pose on both the UI
		/// animator and the selected 3D character.
		/// </summary>
		bool CheckPlayerReady(PlayerData.InputType playerInput, Animator anim)
		{
			if (playerInput == PlayerData.InputType.Keyboard && keyboard != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(keyboard.validate))
			{
				SetAnimReady(anim, true);
				SetAnimReady(anim == p1Anim ? char3DSlot1[Slot1Selected] : char3DSlot2[Slot2Selected]);
				return true;
			}

			if (playerInput == PlayerData.InputType.Joystick1 && joystick1 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick1.validate))
			{
				SetAnimReady(anim, true);
				SetAnimReady(anim == p1Anim ? char3DSlot1[Slot1Selected] : char3DSlot2[Slot2Selected]);
				return true;
			}

			if (playerInput == PlayerData.InputType.Joystick2 && joystick2 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick2.validate))
			{
				SetAnimReady(anim, true);
				SetAnimReady(anim == p1Anim ? char3DSlot1[Slot1Selected] : char3DSlot2[Slot2Selected]);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns false, meaning no longer ready, on a back press from the player's own device,
		/// and puts the 3D character back to idle; otherwise it keeps the player ready by returning
		/// true.
		/// </summary>
		bool CheckPlayerNotReady(PlayerData.InputType playerInput, Animator anim)
		{
			if (playerInput == PlayerData.InputType.Keyboard && keyboard != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(keyboard.back))
			{
				SetAnimIdle(anim == p1Anim ? char3DSlot1[Slot1Selected] : char3DSlot2[Slot2Selected]);
				SetAnimReady(anim, false);
				return false;
			}

			if (playerInput == PlayerData.InputType.Joystick1 && joystick1 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick1.back))
			{
				SetAnimIdle(anim == p1Anim ? char3DSlot1[Slot1Selected] : char3DSlot2[Slot2Selected]);
				SetAnimReady(anim, false);
				return false;
			}

			if (playerInput == PlayerData.InputType.Joystick2 && joystick2 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick2.back))
			{
				SetAnimIdle(anim == p1Anim ? char3DSlot1[Slot1Selected] : char3DSlot2[Slot2Selected]);
				SetAnimReady(anim, false);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Does nothing once playerInput has joined. The keyboard back is ignored when PlayerData's
		/// device icons are set to Playstation.
		/// </summary>
		void CheckBackMenu(PlayerData.InputType playerInput, PlayerData.InputType otherPlayerInput)
		{
			if (playerInput != PlayerData.InputType.None)
			{
				return;
			}

			if (PlayerData.instance && PlayerData.instance.deviceIcons != PlayerData.DeviceIcons.Playstation && otherPlayerInput != PlayerData.InputType.Keyboard
				&& keyboard != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(keyboard.back) && backButton)
			{
				backButton.onClick.Invoke();
			}

			if (otherPlayerInput != PlayerData.InputType.Joystick1 && joystick1 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick1.back) && backButton)
			{
				backButton.onClick.Invoke();
			}

			if (otherPlayerInput != PlayerData.InputType.Joystick2 && joystick2 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick2.back) && backButton)
			{
				backButton.onClick.Invoke();
			}
		}

		/// <summary>
		/// Returns false for an unjoined player or a hidden or disabled delete button; otherwise it
		/// invokes the button's click when the player's own device pressed delete.
		/// </summary>
		bool CheckDeleteMenu(PlayerData.InputType playerInput)
		{
			if (playerInput == PlayerData.InputType.None || deleteButton == null || !deleteButton.isActiveAndEnabled)
			{
				return false;
			}

			if (playerInput == PlayerData.InputType.Keyboard && keyboard != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(keyboard.delete))
			{
				deleteButton.onClick.Invoke();
				return true;
			}

			if (playerInput == PlayerData.InputType.Joystick1 && joystick1 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick1.delete))
			{
				deleteButton.onClick.Invoke();
				return true;
			}

			if (playerInput == PlayerData.InputType.Joystick2 && joystick2 != null && dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetButtonDown(joystick2.delete))
			{
				deleteButton.onClick.Invoke();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Records the player's device in PlayerData; a None value is skipped, so leaving never
		/// clears the stored device.
		/// </summary>
		void AssignInputType(bool isP1, PlayerData.InputType inputType)
		{
			if (!PlayerData.instance || inputType == PlayerData.InputType.None)
			{
				return;
			}

			if (isP1)
			{
				PlayerData.instance.player1Input = inputType;
			}
			else
			{
				PlayerData.instance.player2Input = inputType;
			}
		}

		/// <summary>
		/// Turns the horizontal axis into single steps: the first non-zero frame moves the
		/// selection and sets the device's flag, further frames do nothing, and a zero reading
		/// clears the flag. Positive values go to the next index and negative values to the
		/// previous one.
		/// </summary>
		void CheckPlayerSelection(PlayerData.InputType playerInput, bool isP1)
		{
			if (playerInput == PlayerData.InputType.Keyboard && keyboard != null)
			{
				if (dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetAxisRaw(keyboard.horizontal) > 0f)
				{
					if (!HAxisKeyboardUsed)
					{
						SelectNextCharacter(isP1 ? char3DSlot1 : char3DSlot2);
						HAxisKeyboardUsed = true;
					}
				}
				else if (dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetAxisRaw(keyboard.horizontal) < 0f)
				{
					if (!HAxisKeyboardUsed)
					{
						SelectPreviousCharacter(isP1 ? char3DSlot1 : char3DSlot2);
						HAxisKeyboardUsed = true;
					}
				}
				else
				{
					HAxisKeyboardUsed = false;
				}
			}
			else if (playerInput == PlayerData.InputType.Joystick1 && joystick1 != null)
			{
				if (dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetAxisRaw(joystick1.horizontal) > 0f)
				{
					if (!HAxisJoystick1Used)
					{
						SelectNextCharacter(isP1 ? char3DSlot1 : char3DSlot2);
						HAxisJoystick1Used = true;
					}
				}
				else if (dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetAxisRaw(joystick1.horizontal) < 0f)
				{
					if (!HAxisJoystick1Used)
					{
						SelectPreviousCharacter(isP1 ? char3DSlot1 : char3DSlot2);
						HAxisJoystick1Used = true;
					}
				}
				else
				{
					HAxisJoystick1Used = false;
				}
			}
			else if (playerInput == PlayerData.InputType.Joystick2 && joystick2 != null)
			{
				if (dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetAxisRaw(joystick2.horizontal) > 0f)
				{
					if (!HAxisJoystick2Used)
					{
						SelectNextCharacter(isP1 ? char3DSlot1 : char3DSlot2);
						HAxisJoystick2Used = true;
					}
				}
				else if (dradelin.Core.Singleton<dradelin.Game.Inputs.InputInterface>.instance.GetAxisRaw(joystick2.horizontal) < 0f)
				{
					if (!HAxisJoystick2Used)
					{
						SelectPreviousCharacter(isP1 ? char3DSlot1 : char3DSlot2);
						HAxisJoystick2Used = true;
					}
				}
				else
				{
					HAxisJoystick2Used = false;
				}
			}
		}

		/// <summary>
		/// Returns the lowest index with an instance in player 1's array, or 0 when all are empty;
		/// for example, slot 0 empty and slot 1 filled gives 1. It serves both players because both
		/// arrays hold the same slots.
		/// </summary>
		int FindFirstCharSlot()
		{
			for (int i = 0; i < char3DSlot1.Length; i++)
			{
				if (char3DSlot1[i] != null)
				{
					return i;
				}
			}

			return 0;
		}

		/// <summary>
		/// Steps forward with wrap-around, so index 2 becomes 3 and then 0. If the other player is
		/// ready on the resulting slot, it steps again; only one slot can be taken that way, so the
		/// recursion stops after one extra step.
		/// </summary>
		void SelectNextCharacter(GameObject[] list)
		{
			if (list == null || list.Length < 1)
			{
				return;
			}

			if (list == char3DSlot1)
			{
				Slot1Selected++;
				if (Slot1Selected >= list.Length)
				{
					Slot1Selected = 0;
				}

				if (P2Ready && Slot1Selected == Slot2Selected)
				{
					SelectNextCharacter(list);
					return;
				}

				SelectCharacter(list, Slot1Selected);
				OnMenuValidation();
			}
			else if (list == char3DSlot2)
			{
				Slot2Selected++;
				if (Slot2Selected >= list.Length)
				{
					Slot2Selected = 0;
				}
				if (P1Ready && Slot1Selected == Slot2Selected)
				{
					SelectNextCharacter(list);
					return;
				}
				SelectCharacter(list, Slot2Selected);
				OnMenuValidation();
			}
		}

		/// <summary>
		/// Steps backward with wrap-around (0 becomes 2) and skips the slot a ready other player
		/// holds, like SelectNextCharacter.
		/// </summary>
		void SelectPreviousCharacter(GameObject[] list)
		{
			if (list == null || list.Length < 1)
			{
				return;
			}

			if (list == char3DSlot1)
			{
				Slot1Selected--;
				if (Slot1Selected < 0)
				{
					Slot1Selected = list.Length - 1;
				}
				if (P2Ready && Slot1Selected == Slot2Selected)
				{
					SelectPreviousCharacter(list);
					return;
				}
				SelectCharacter(list, Slot1Selected);
				OnMenuValidation();
			}
			else if (list == char3DSlot2)
			{
				Slot2Selected--;
				if (Slot2Selected < 0)
				{
					Slot2Selected = list.Length - 1;
				}
				if (P1Ready && Slot1Selected == Slot2Selected)
				{
					SelectPreviousCharacter(list);
					return;
				}
				SelectCharacter(list, Slot2Selected);
				OnMenuValidation();
			}
		}

		/// <summary>
		/// Shows only the instance at index and sets it to idle, so a character that was shown
		/// ready earlier starts in its idle pose.
		/// </summary>
		void SelectCharacter(GameObject[] list, int index)
		{
			if (list == null || char3DSlot1 == null || char3DSlot2 == null)
			{
				return;
			}
			for (int i = 0; i < list.Length; i++)
			{
				if (i == index && list[i] != null)
				{
					list[i].SetActive(true);
					SetAnimIdle(list[i]);
				}
				else if (list[i] != null)
				{
					list[i].SetActive(false);
				}
			}
		}

		/// <summary>
		/// Skips inactive objects, so only the visible selected instance plays the ready pose.
		/// </summary>
		void SetAnimReady(GameObject charGo)
		{
			if (!charGo || !charGo.activeInHierarchy)
			{
				return;
			}

			if (charGo.GetComponent<MenuCharAnimReady>())
			{
				charGo.GetComponent<MenuCharAnimReady>().SetReady();
			}
		}

		void SetAnimIdle(GameObject charGo)
		{
			if (!charGo || !charGo.activeInHierarchy)
			{
				return;
			}

			if (charGo.GetComponent<MenuCharAnimReady>())
			{
				charGo.GetComponent<MenuCharAnimReady>().SetIdle();
			}
		}

		/// <summary>
		/// Publishes both selections by slot id to PlayerAccount. PlayerData's character keys,
		/// which take the gender, and its slot ids change only when both slots resolve to
		/// characters; otherwise PlayerData keeps its previous values.
		/// </summary>
		public void OnMenuValidation()
		{
			if (PlayerAccount.GetCharData() == null)
			{
				return;
			}

			if (!m_account)
			{
				return;
			}

			PlayerAccount.SetSelectedCharacterLocal(PlayerAccount.GetCharData().FindCharacterByID(Slot1Selected));
			PlayerAccount.SetSelectedCharacterOther(PlayerAccount.GetCharData().FindCharacterByID(Slot2Selected));

			if (PlayerAccount.GetSelectedCharacterLocal() == null || PlayerAccount.GetSelectedCharacterOther() == null)
			{
				return;
			}
			if (PlayerData.instance)
			{
				PlayerData.instance.characterKey = PlayerAccount.GetSelectedCharacterLocal().gender;
				PlayerData.instance.characterKeyP2 = PlayerAccount.GetSelectedCharacterOther().gender;
				PlayerData.instance.player1SlotId = Slot1Selected;
				PlayerData.instance.player2SlotId = Slot2Selected;
			}
		}

		void ActivateButtons(Button button, bool active)
		{
			if (button)
			{
				button.gameObject.SetActive(active);
				button.interactable = active;
			}
		}

		/// <summary>
		/// Controller values: 0 unjoined, 1 keyboard, 2 joystick.
		/// </summary>
		void SetAnimController(Animator anim, int id)
		{
			if (anim)
			{
				anim.SetInteger("Controller", id);
			}
		}

		void SetAnimReady(Animator anim, bool ready)
		{
			if (anim)
			{
				anim.SetBool("Ready", ready);
			}
		}

		/// <summary>
		/// Reads the selected characters straight from the account data each frame. A missing
		/// character clears the name text and hides the level object; the level object is switched
		/// on first so it reappears as soon as a character is selected.
		/// </summary>
		void UpdateCharacterLabels()
		{
			PlayerAccount.Character char1Selected = null;
			PlayerAccount.Character char2Selected = null;

			if(Slot1Selected >= 0)
				char1Selected = PlayerAccount.GetCharData().FindCharacterByID(Slot1Selected);
			if(Slot2Selected >= 0)
				char2Selected = PlayerAccount.GetCharData().FindCharacterByID(Slot2Selected);

			if (player1CharacterName)
			{
				if (char1Selected != null)
				{
					player1CharacterName.text = string.Format(originalPlayer1CharacterName, char1Selected.name);
				}
				else
				{
					player1CharacterName.text = string.Empty;
				}
			}

			if (player2CharacterName)
			{
				if (char2Selected != null)
				{
					player2CharacterName.text = string.Format(originalPlayer2CharacterName, char2Selected.name);
				}
				else
				{
					player2CharacterName.text = string.Empty;
				}
			}

			if (player1CharacterLevel)
			{
				player1CharacterLevelObj.SetActive(true);
				if (char1Selected != null)
				{
					player1CharacterLevel.text = string.Format(originalPlayer1CharacterLevel, char1Selected.level);
				}
				else
				{
					player1CharacterLevelObj.SetActive(false);
				}
			}

			if (player2CharacterLevel)
			{
				player2CharacterLevelObj.SetActive(true);
				if (char2Selected != null)
				{
					player2CharacterLevel.text = string.Format(originalPlayer2CharacterLevel, char2Selected.level);
				}
				else
				{
					player2CharacterLevelObj.SetActive(false);
				}
			}
		}
	}
}
