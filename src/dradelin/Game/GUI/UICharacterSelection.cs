/*
 * Runs the lobby's character-selection panel. It spawns a 3D model for the local player and one
 * for the other player, parents them under UI anchors, and tracks whether the local side currently
 * shows the stealth or the hacker role. It subscribes to GameEvents in Awake and unsubscribes in
 * OnDestroy. InstantiatePlayerPrefab (online) or InstantiateLocalCoopPlayerPrefab (shared-screen
 * coop) starts a coroutine that waits one second, looks up every GUIPlayer, builds the models and
 * assigns starting roles. Role swaps start in AskForSwitch, arrive in HandleAskSwitchRole, and are
 * settled through AnswerSwitch and HandleAnswerSwitchRole, with askProcess and isAsking tracking
 * the open request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using dradelin;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UICharacterSelection")]
	public class UICharacterSelection : MonoBehaviour {
		//SYSTEM MESSAGES
		[System.Serializable]
		public class SystemMessage
		{
			/// <summary>
			/// Filled by JsonUtility from the "SystemMessage" resource, so field names must match
			/// the JSON keys. Only element 0 is ever read.
			/// </summary>
			public List<CharacterSwitch> CharacterSwitch;
		}

		[System.Serializable]
		public class CharacterSwitch
		{
			/// <summary>
			/// The role labels are appended after AskChangeRole with "? " to build the local-coop
			/// question text.
			/// </summary>
			public string HackerLabel 			= string.Empty;
			public string StealthLabel 			= string.Empty;
			public string AskChangeRole 		= string.Empty;
			public string ReceivedRequest 		= string.Empty;
			public string RequestAccepted 		= string.Empty;
			public string RequestRefused 		= string.Empty;
		}

		public MainMenu3D	mainMenu3D;
		public GameObject 	menu3D;
		public UIMenuInput 	menuInput;
		public GUIManager	gui;
		public UILobby		uiLobby;

		[Header("Info windows")]
		public Button	YesButton;
		public Button	NoButton;
		public Button	ContinueButton;

		public Text		askChangeRoleText;
		public Text		receivedRequest;
		public Text		requestAccepted;
		public Text		requestRefused;
		public Text		localAskChangeRoleText;

		/// <summary>
		/// Set once by a spawn coroutine and reused afterwards, because each spawn checks for null
		/// before instantiating.
		/// </summary>
		public GameObject InstantiatedLocalChar
		{
			get;
			set;
		}

		public GameObject InstantiatedOtherChar
		{
			get;
			set;
		}

		[Header("Prefabs references")]
		public GameObject	currentPlayerGameObject;
		public GameObject	otherPlayerGameObject;
		public GameObject	currentPlayerText;
		public GameObject	otherPlayerText;
		public GameObject	charMaleGO;
		public GameObject	charFemaleGo;

		[Header("Animations")]
		public Animator HaloTextAnim;
		public Animator SwitchRoleTextAnim;
		public Animator WindowsInfo;

		/// <summary>
		/// Loaded lazily in the first OnEnable and kept across later enable cycles.
		/// </summary>
		private SystemMessage m_systemMessage;

		/// <summary>
		/// Assigned only by the spawn coroutines. The ask/answer methods read it, so they depend on
		/// one of those coroutines having run.
		/// </summary>
		private NetPlayer	currentPlayer;

		/// <summary>
		/// askProcess makes later ask events be ignored until an answer arrives or ResetAskState
		/// runs. isAsking decides which branch HandleAnswerSwitchRole takes.
		/// </summary>
		private bool	askProcess 	= false;
		private bool	isAsking 	= false;

		/// <summary>
		/// Mirrors the role shown on this panel. SetHacker and SetStealth write it, and
		/// AnswerSwitch writes it again after calling them.
		/// </summary>
		private bool isStealth = true;

		//Events
		void Awake() {
			// Subscribing in Awake keeps the handlers active while the component is disabled.
			// OnDestroy removes them again.
			GameEvents.AskSwitchRole += HandleAskSwitchRole;
			GameEvents.AnswerSwitchRole += HandleAnswerSwitchRole;
			GameEvents.PlayerReadyToStart += HandlePlayerReadyToStart;
		}

		void Update()
		{
			// During the hacker tutorial this runs every frame, so isStealth is held at false and
			// both animators receive the "Hacker" trigger again each frame.
			if (PlayerAccount.IsHackerTutorial())
			{
				SetHacker();
			}
		}

		/// <summary>
		/// Picks the model by comparing the sender's server flag with the local one. For example,
		/// on the host, playerIsServer true drives the local model and false drives the other
		/// model.
		/// </summary>
		private void HandlePlayerReadyToStart(bool ready, bool playerIsServer)
		{
			//HOST
			if (uiLobby && uiLobby.localPlayer)
			{
				if (playerIsServer == uiLobby.localPlayer.isServer)
				{
					// Returns while the spawn coroutine has not yet created the model, for example
					// during its one-second wait.
					if (!InstantiatedLocalChar)
					{
						return;
					}

					//Ready Flag
					if (ready)
					{
						//animation
						MenuCharAnimReady anim = InstantiatedLocalChar.GetComponent<MenuCharAnimReady>();

						if (anim != null)
						{
							anim.SetReady();
						}
					}

					//Unready Flag
					else
					{
						//animation
						MenuCharAnimReady anim = InstantiatedLocalChar.GetComponent<MenuCharAnimReady>();

						if (anim != null)
						{
							anim.SetIdle();
						}
					}
				}

				//GUEST
				else if (playerIsServer != uiLobby.localPlayer.isServer)
				{
					if (!InstantiatedOtherChar)
					{
						return;
					}

					//Ready Flag
					if (ready)
					{
						//animation
						MenuCharAnimReady anim = InstantiatedOtherChar.GetComponent<MenuCharAnimReady>();

						if (anim != null)
						{
							anim.SetReady();
						}
					}

					//Unready Flag
					else
					{
						//animation
						MenuCharAnimReady anim = InstantiatedOtherChar.GetComponent<MenuCharAnimReady>();

						if (anim != null)
						{
							anim.SetIdle();
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the 3D menu, falls back to a parent UILobby when none is assigned, and loads the
		/// message table before any switch window can use it.
		/// </summary>
		void OnEnable() 
		{
			if (menu3D)
				menu3D.SetActive(true);

			if (!uiLobby)
				uiLobby = GetComponentInParent<UILobby>();

			if (m_systemMessage == null)
			{
				// Parsed only once; later enables reuse the cached object.
				TextAsset serializedVersion2 = Resources.Load<TextAsset>("SystemMessage");
				m_systemMessage = JsonUtility.FromJson<SystemMessage>(serializedVersion2.text);
			}
		}

		void OnDisable() 
		{
			if (menu3D)
				menu3D.SetActive(false);
		}

		/// <summary>
		/// Detaches from the static events so they no longer reach this destroyed component.
		/// </summary>
		void OnDestroy()
		{
			GameEvents.PlayerReadyToStart -= HandlePlayerReadyToStart;
			GameEvents.AskSwitchRole -= HandleAskSwitchRole;
			GameEvents.AnswerSwitchRole -= HandleAnswerSwitchRole;
		}

		/// <summary>
		/// Applies the character data only when the given object carries a UICharCreationFromData
		/// component. Otherwise it does nothing.
		/// </summary>
		public void CreateCharacterSkin(GameObject charGo, PlayerAccount.Character charData)
		{
			if (charGo && charGo.GetComponent<UICharCreationFromData>())
			{
				charGo.GetComponent<UICharCreationFromData>().CreateCharacterFromData( charData );
			}
		}
			
		public void InstantiatePlayerPrefab()
		{
			// Unity cannot start a coroutine on an inactive object, so the call is skipped while
			// the panel is not active and enabled.
			if (isActiveAndEnabled)
			{
				StartCoroutine( InstantiatePlayerPrefabRoutine() );
			}
		}

		public IEnumerator InstantiatePlayerPrefabRoutine()
		{
			// The lookups below run only after this one-second delay, so the models appear at
			// least a second after the call.
			yield return new WaitForSeconds(1f);
			//Find PlayerData
			if (Singleton<PlayerData>.instance == null || gui == null)
				yield break;

			//Find local and other player
			currentPlayer = NetManager.instance ? NetManager.instance.localPlayer : null;

			// characterKey 0 selects the male prefab and any other value selects the female one.
			// Because of the null checks, only the first local and first non-local GUIPlayer found
			// get a model.
			GUIPlayer[] netPlayers = (GUIPlayer[])FindObjectsOfType (typeof(GUIPlayer));

			foreach (GUIPlayer player in netPlayers) 
			{
				if (!player)
					continue;

				//local player
				if (player.isLocalPlayer)
				{
					if (player.characterKey == 0)
					{
						if (InstantiatedLocalChar == null)
							InstantiatedLocalChar = (GameObject)Instantiate (charMaleGO);
					}
					else
					{
						if (InstantiatedLocalChar == null)
							InstantiatedLocalChar = (GameObject)Instantiate (charFemaleGo);
					}
				}
				//other player
				else
				{
					if (player.characterKey == 0)
					{
						if (InstantiatedOtherChar == null)
							InstantiatedOtherChar = (GameObject)Instantiate (charMaleGO);
					}
					else
					{
						if (InstantiatedOtherChar == null)
							InstantiatedOtherChar = (GameObject)Instantiate (charFemaleGo);
					}
				}
			}

			//attach prefab to ui panel 
			if (currentPlayer != null && currentPlayer.isServer)
			{
				//force the stealth to be ready
				gui.TriggerChangeStealthRoleValue(true);

				// Host branch: the stealth role is forced ready, the models take the local and
				// other characters' data, the halo plays "Host", and SetStealth makes isStealth
				// true.
				if (InstantiatedLocalChar)
				{
					// With worldPositionStays false, the prefab keeps its own local offsets
					// relative to the anchor.
					InstantiatedLocalChar.transform.SetParent(currentPlayerGameObject.transform, false);

					if (InstantiatedLocalChar.GetComponent<UICharCreationFromData>() && PlayerAccount.GetSelectedCharacterLocal() != null)
					{
						InstantiatedLocalChar.GetComponent<UICharCreationFromData>().CreateCharacterFromData( PlayerAccount.GetSelectedCharacterLocal() );
					}
				}

				if (InstantiatedOtherChar)
				{
					InstantiatedOtherChar.transform.SetParent(otherPlayerGameObject.transform, false);

					if (InstantiatedOtherChar.GetComponent<UICharCreationFromData>() && PlayerAccount.GetSelectedCharacterOther() != null)
					{
						InstantiatedOtherChar.GetComponent<UICharCreationFromData>().CreateCharacterFromData( PlayerAccount.GetSelectedCharacterOther() );
					}
				}

				if (HaloTextAnim != null)
				{
					HaloTextAnim.SetTrigger("Host");
				}

				SetStealth();
			}
			//Is not server
			else if (currentPlayer != null)
			{
				//force the hacker to be ready
				gui.TriggerChangeHackerRoleValue(true);

				// Guest branch: this mirrors the host branch, but the hacker role is forced ready,
				// the halo plays "Guest", and SetHacker follows.
				if (InstantiatedLocalChar)
				{
					InstantiatedLocalChar.transform.SetParent(currentPlayerGameObject.transform, false);

					if (InstantiatedLocalChar.GetComponent<UICharCreationFromData>() && PlayerAccount.GetSelectedCharacterLocal() != null)
					{
						InstantiatedLocalChar.GetComponent<UICharCreationFromData>().CreateCharacterFromData( PlayerAccount.GetSelectedCharacterLocal() );
					}
				}

				if (InstantiatedOtherChar)
				{
					InstantiatedOtherChar.transform.SetParent(otherPlayerGameObject.transform, false);

					if (InstantiatedOtherChar.GetComponent<UICharCreationFromData>() && PlayerAccount.GetSelectedCharacterOther() != null)
					{
						InstantiatedOtherChar.GetComponent<UICharCreationFromData>().CreateCharacterFromData( PlayerAccount.GetSelectedCharacterOther() );
					}
				}

				if (HaloTextAnim != null)
				{
					HaloTextAnim.SetTrigger("Guest");
				}

				SetHacker();
			}

			if (mainMenu3D)
			{
				// Either model may be null if no matching GUIPlayer was found.
				mainMenu3D.SetPlayersModels(InstantiatedLocalChar, InstantiatedOtherChar);

				mainMenu3D.ChangeMenuState( PlayerAccount.IsTutorial() ? MainMenu3D.Menu3DState.LobbyTuto : MainMenu3D.Menu3DState.Lobby );
			}

			// The hacker tutorial overrides the role that was just shown, whichever branch ran.
			if (PlayerAccount.IsHackerTutorial())
			{
				SetHacker();
			}
		}

		public void InstantiateLocalCoopPlayerPrefab()
		{
			if (!isActiveAndEnabled)
				return;
			
			StartCoroutine( InstantiateLocalCoopPlayerPrefabRoutine() );
		}

		/// <summary>
		/// On a shared screen, both GUIPlayers are local, so isLobbyHost rather than isLocalPlayer
		/// separates P1 (currentPlayer) from P2 (otherPlayer). Roles are sent as commands on each
		/// NetPlayer instead of through gui.
		/// </summary>
		public IEnumerator InstantiateLocalCoopPlayerPrefabRoutine()
		{
			yield return new WaitForSeconds(1f);
			GUIPlayer[] guiPlayers = (GUIPlayer[])FindObjectsOfType (typeof(GUIPlayer));
			NetPlayer otherPlayer = null;

			//Find local and other player
			foreach (GUIPlayer player in guiPlayers) 
			{
				if (!player)
					continue;

				// currentPlayer is overwritten here, and it stays at its previous value if no
				// lobby host is found.
				if (player.isLobbyHost)
				{
					currentPlayer = player.GetComponent<NetPlayer>();

					if (player.characterKey == 0)
					{
						if (InstantiatedLocalChar == null)
							InstantiatedLocalChar = (GameObject)Instantiate (charMaleGO);
					}
					else
					{
						if (InstantiatedLocalChar == null)
							InstantiatedLocalChar = (GameObject)Instantiate (charFemaleGo);
					}
				}
				else
				{
					otherPlayer = player.GetComponent<NetPlayer>();

					if (player.characterKey == 0)
					{
						if (InstantiatedOtherChar == null)
							InstantiatedOtherChar = (GameObject)Instantiate (charMaleGO);
					}
					else
					{
						if (InstantiatedOtherChar == null)
							InstantiatedOtherChar = (GameObject)Instantiate (charFemaleGo);
					}
				}
			}

			//attach prefab to ui panel 
			if (currentPlayer != null)
			{
				//force the stealth to be ready
				currentPlayer.CallCmdSetRole(NetPlayer.PCRole.Stealth);

				if (InstantiatedLocalChar)
				{
					InstantiatedLocalChar.transform.SetParent(currentPlayerGameObject.transform, false);

					if (InstantiatedLocalChar.GetComponent<UICharCreationFromData>() && PlayerAccount.GetSelectedCharacterLocal() != null)
					{
						InstantiatedLocalChar.GetComponent<UICharCreationFromData>().CreateCharacterFromData( PlayerAccount.GetSelectedCharacterLocal() );
					}
				}

				if (InstantiatedOtherChar)
				{
					InstantiatedOtherChar.transform.SetParent(otherPlayerGameObject.transform, false);

					if (InstantiatedOtherChar.GetComponent<UICharCreationFromData>() && PlayerAccount.GetSelectedCharacterOther() != null)
					{
						InstantiatedOtherChar.GetComponent<UICharCreationFromData>().CreateCharacterFromData( PlayerAccount.GetSelectedCharacterOther() );
					}
				}

				if (HaloTextAnim != null)
				{
					HaloTextAnim.SetTrigger("Host");
				}

				SetStealth();
			}

			// P2 gets the hacker role as the complement of the stealth role sent to P1 above.
			if (otherPlayer != null)
			{
				otherPlayer.CallCmdSetRole(NetPlayer.PCRole.Hacker);
			}

			if (mainMenu3D)
			{
				mainMenu3D.SetPlayersModels(InstantiatedLocalChar, InstantiatedOtherChar);
				mainMenu3D.ChangeMenuState( PlayerAccount.IsTutorial() ? MainMenu3D.Menu3DState.LobbyTuto : MainMenu3D.Menu3DState.Lobby );
			}

			// The tutorial swap sends a role command to each player that was found above.
			if (PlayerAccount.IsHackerTutorial())
			{
				// This reverses the earlier assignment (P1 hacker, P2 stealth), and SetHacker
				// brings isStealth and the text animators in line.
				if (currentPlayer != null)
					currentPlayer.CallCmdSetRole(NetPlayer.PCRole.Hacker);
				if (otherPlayer != null)
					otherPlayer.CallCmdSetRole(NetPlayer.PCRole.Stealth);

				SetHacker();
			}
		}




		//switch player

		public void AskForSwitch(bool isP1)
		{
			// Role switching is disabled during any tutorial.
			if (PlayerAccount.IsTutorial())
				return;

			// In local coop, isP1 tells which seat asked. Online, the asker is always the local
			// player, identified by its own isServer flag.
			if (uiLobby && uiLobby.localCoopLobby)
			{
				currentPlayer.AskRoleSwitch(isP1);
			}
			else
			{
				currentPlayer.AskRoleSwitch(currentPlayer.isServer);
			}
		}

		/// <summary>
		/// askFrom carries the asker's server flag, and the handlers compare it with
		/// currentPlayer.isServer to tell whose request it is.
		/// </summary>
		public void HandleAskSwitchRole(bool askFrom)
		{
			//local (locally asked)
			if (uiLobby && uiLobby.localCoopLobby)
			{
				LocalCopoHandleAskSwitchRole(askFrom);
			}
			//not a local coop lobby
			else
			{
				OnlineHandleAskSwitchRole(askFrom);
			}
		}
			
		void LocalCopoHandleAskSwitchRole(bool askFrom)
		{
			// askProcess is set before any window opens, so duplicate ask events are dropped until
			// the request is answered or reset.
			if (WindowsInfo == null || currentPlayer == null || askProcess)
				return;

			askProcess = true;

			//P1
			if (askFrom == currentPlayer.isServer)
			{
				// P1 branch. When isStealth is true, the text becomes AskChangeRole + StealthLabel
				// + "? ". The P2 branch below uses the opposite label for the same state.
				isAsking = true;
				Debug.Log("P1 WANT TO SWITCH");

				//Player's Message
				if (localAskChangeRoleText != null && m_systemMessage != null && m_systemMessage.CharacterSwitch[0] != null)
				{
					localAskChangeRoleText.text = m_systemMessage.CharacterSwitch[0].AskChangeRole;

					//player's Request Acceptation Message
					if (isStealth)
					{
						localAskChangeRoleText.text += m_systemMessage.CharacterSwitch[0].StealthLabel + "? ";
					}
					//player's Request Acceptation Message
					else
					{
						localAskChangeRoleText.text += m_systemMessage.CharacterSwitch[0].HackerLabel + "? ";
					}
				}

				// The P1 question uses the "QuestionP2" trigger, while the P2 question uses
				// "Question".
				WindowsInfo.SetTrigger("QuestionP2");
			}

			//P2
			if (askFrom != currentPlayer.isServer)
			{
				isAsking = true;
				Debug.Log("P2 WANT TO SWITCH");

				//Player's Message
				if (askChangeRoleText != null && m_systemMessage != null && m_systemMessage.CharacterSwitch[0] != null)
				{
					askChangeRoleText.text = m_systemMessage.CharacterSwitch[0].AskChangeRole;

					//player's Request Acceptation Message
					if (isStealth)
					{
						askChangeRoleText.text += m_systemMessage.CharacterSwitch[0].HackerLabel + "? ";
					}
					//player's Request Acceptation Message
					else
					{
						askChangeRoleText.text += m_systemMessage.CharacterSwitch[0].StealthLabel + "? ";
					}
				}

				WindowsInfo.SetTrigger("Question");
			}
		}

		void OnlineHandleAskSwitchRole(bool askFrom)
		{
			if (WindowsInfo == null || currentPlayer == null || askProcess)
				return;

			askProcess = true;

			// If the request came from this side, isAsking is set and a waiting window plays via
			// "Loading". Otherwise isAsking stays false and a question window with the other
			// player's name is shown.
			if (askFrom == currentPlayer.isServer)
			{
				isAsking = true;
				if (receivedRequest != null && m_systemMessage != null && m_systemMessage.CharacterSwitch[0] != null)
				{
					receivedRequest.text = m_systemMessage.CharacterSwitch[0].ReceivedRequest;
				}

				//animator trigger loading
				WindowsInfo.SetTrigger("Loading");
			}
			else
			{
				// The localized format string is chosen by isStealth, and otherPlayerName is
				// passed as its first format argument.
				if (askChangeRoleText != null && m_systemMessage != null && m_systemMessage.CharacterSwitch[0] != null)
				{
					//player's Request Message
					askChangeRoleText.text = string.Format(
						isStealth ? ExternalFilesManager.FindTextFromTag("MAIN_MENU_BECOME_STEALTH") : ExternalFilesManager.FindTextFromTag("MAIN_MENU_BECOME_HACKER"),
							(Singleton<PlayerData>.instance.otherPlayerName)
					);
				}

				WindowsInfo.SetTrigger("Question");
			}
		}

		public void AnswerSwitch(bool accept)
		{
			// Local coop needs no network reply: the answer is applied here, and every NetPlayer's
			// role is flipped.
			if (uiLobby && uiLobby.localCoopLobby)
			{
				askProcess = false;

				if (accept && gui)
				{
					//change role players

					NetPlayer[] netPlayers = (NetPlayer[])FindObjectsOfType(typeof(NetPlayer));
					// Each role is inverted rather than assigned: Hacker becomes Stealth and any
					// other value becomes Hacker, so two players swap.
					foreach (NetPlayer player in netPlayers)
					{
						if (!player)
							continue;

						//reverse roles states instead of placing them directly
						player.OnRoleChange(player.role == NetPlayer.PCRole.Hacker ? NetPlayer.PCRole.Stealth : NetPlayer.PCRole.Hacker);
					}

					// SetHacker and SetStealth already write isStealth; the assignment after each
					// repeats the same value.
					if (isStealth)
					{
						SetHacker();
						isStealth = false;
					}
					else
					{
						SetStealth();
						isStealth = true;
					}
				}

				CloseSwitchWindow();
			}
			else
			{
				// Online, the answer goes out through currentPlayer, and the outcome comes back
				// through HandleAnswerSwitchRole.
				currentPlayer.AnswerRoleSwitch(accept);
			}
		}

		/// <summary>
		/// The asking side (isAsking) shows an Accepted or Refused window. The answering side just
		/// closes its window, and both sides call SwitchRole on acceptance.
		/// </summary>
		public void HandleAnswerSwitchRole(bool accepted)
		{
			askProcess = false;

			if(isAsking)
			{
				if (accepted)
				{
					//player's Request Acceptation Message
					if (requestAccepted != null && m_systemMessage != null && m_systemMessage.CharacterSwitch[0] != null)
					{
						// isStealth is read before SwitchRole flips it, so the message names the
						// role held before the swap.
						requestAccepted.text = string.Format(
							isStealth ? ExternalFilesManager.FindTextFromTag("MAIN_MENU_ACCEPTED_REQUEST_STEALTH") : ExternalFilesManager.FindTextFromTag("MAIN_MENU_ACCEPTED_REQUEST_HACKER"), 
								(Singleton<PlayerData>.instance.otherPlayerName)
						);
					}

					WindowsInfo.SetTrigger("Accepted");

					//switch role
					SwitchRole();
				}
				else
				{
					//player's Request Refused Message
					if (requestRefused != null && m_systemMessage != null && m_systemMessage.CharacterSwitch[0] != null)
					{
						requestRefused.text = string.Format(
							isStealth ? ExternalFilesManager.FindTextFromTag("MAIN_MENU_REFUSED_REQUEST_STEALTH") : ExternalFilesManager.FindTextFromTag("MAIN_MENU_REFUSED_REQUEST_HACKER"), 
								(Singleton<PlayerData>.instance.otherPlayerName)
						);
					}

					WindowsInfo.SetTrigger("Refused");
				}
			}
			else
			{
				if (accepted)
				{
					//switch role
					SwitchRole();
				}

				CloseSwitchWindow();
			}

			// Cleared on both branches; SwitchRole and CloseSwitchWindow may already have cleared
			// it.
			isAsking = false;
		}

		public void ResetAskState() 
		{ 
			askProcess = false; 
			isAsking = false; 
		}
			
		/// <summary>
		/// Resets both request flags before the "Stop" trigger hides the window.
		/// </summary>
		public void CloseSwitchWindow()
		{
			ResetAskState();
			WindowsInfo.SetTrigger("Stop");
		}


		//Switch role states function
		private void SwitchRole()
		{
			// Clears the request flags, flips the shown role, and tells gui that the new role is
			// ready. For example, stealth becomes hacker together with
			// TriggerChangeHackerRoleValue(true).
			askProcess = false;
			isAsking = false;

			//stealth
			if (isStealth)
			{
				SetHacker();
				gui.TriggerChangeHackerRoleValue( true );
			}
			//hacker
			else
			{
				SetStealth();
				gui.TriggerChangeStealthRoleValue( true );
			}
		}

		//Change state function
		private void SetHacker()
		{
			// Both text animators receive the same trigger, so the switch label and the halo
			// always show the same role.
			isStealth = false;

			SwitchRoleTextAnim.SetTrigger ("Hacker");
			HaloTextAnim.SetTrigger("Hacker");
		}

		private void SetStealth()
		{
			isStealth = true;

			SwitchRoleTextAnim.SetTrigger ("StealthAgent");
			HaloTextAnim.SetTrigger("StealthAgent");
		}
	}
}
