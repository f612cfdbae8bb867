/*
 * Drives the character creation screen: it owns the character being built, moves focus between the
 * selector components, applies each attribute change to the preview skins, and saves the result
 * locally or through the matchmaker. Only one selector is enabled at a time, and enabling a
 * selector is what makes it send its current value. isAsked blocks navigation and saving while the
 * tutorial question is shown. After a successful online add, the player's answer decides whether
 * the stealth tutorial starts or the menu returns to the previous screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using dradelin.Core;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Networking;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;

namespace dradelin.Game.GUI
{
	[ExecuteInEditMode]
	[AddComponentMenu("xlDev/UI/Menu/UIMenuCharacterCreation")]
	public class UIMenuCharacterCreation : MonoBehaviour 
	{
		public delegate void SwitchGender(bool male);
		
		/// <summary>
		/// Static, so every selector hears every menu; the bool is true when the gender id is 0.
		/// </summary>
		public static event SwitchGender switchGender;
		

		/// <summary>
		/// Values passed to SetCharacterAttribute; name and gender have no case in its switch and
		/// change nothing there.
		/// </summary>
		public enum CharacterAttribute
		{
			name,
			gender,
			furStyle,
			furColor,
			clothStyle,
			clothColor,
			accessory1,
			accessory2,
			accessory3,
			race
		}
		#region //public vars
		[Header("References")]
		[Space(8)]	
		public GameObject 					menu3D;

		public MainMenu						mainMenu;

		public List<UICharSelector> 		creationSelectors;
		
		public List<UICharCreationFromData> characterSkins;
		
		public InputField					characterName;
		#endregion //public vars
		#region //private vars
		
		private PlayerAccount 	account;
		#endregion //private vars
		
		#region //properties
		public bool isAsked { get; set; }
		public int currentlySelected { get; set; }
		/// <summary>
		/// One-based slot number; the saved character and the lookups after saving use slotID minus
		/// 1.
		/// </summary>
		public int slotID { get; set; }
		public PlayerAccount.Character createdCharacter { get; set; }
		public Transform previousScreen { get; set; }
		#endregion //properties
		
		#region //functions

		void Start()
		{			
			currentlySelected = 0;
			account = Singleton<PlayerAccount>.instance;
		}
		
		/// <summary>
		/// A fresh character must exist before the selectors reset and push values, and focus
		/// returns to selector 0 before the others are refreshed and the skins redrawn.
		/// </summary>
		void OnEnable () 
		{
			createdCharacter = new PlayerAccount.Character();
			isAsked = false;
			
			if(menu3D)
			{
				menu3D.SetActive(true);
			}
			
			foreach(UICharSelector itemSelector in creationSelectors)
			{
				if(itemSelector == null)
					continue;
				
				itemSelector.Reset();
			}

			// Disables whichever selector was last focused before focus moves back to index 0.
			OnUnselect(currentlySelected);
			currentlySelected = 0;
			OnSelect(currentlySelected);
			
			characterName.text = string.Empty;

			RefreshAllSelectors();
			ApplyModifications();
		}

		public void SetSlotIDFromOnline()
		{
			// Takes both the slot and the screen to return to from the character selection menu
			// under the same parent.
			slotID = (int)transform.parent.GetComponentInChildren<UIMenuCharacterSelection>(true).SelectedSlot;
			previousScreen = transform.parent.GetComponentInChildren<UIMenuCharacterSelection>(true).transform;
		}

		public void SetSlotIDFromLocalCoop(int value, Transform prevScreen)
		{
			previousScreen = prevScreen;
			// Local co-op passes a zero-based value, turned into the one-based slotID.
			slotID = value + 1;
		}

		void OnDisable () 
		{
			createdCharacter = null;
			
			Singleton<GUIManager>.instance.errorWindow.enabled = false;
			
			if(menu3D)
			{
				menu3D.SetActive(false);
			}
		}
		
		//Controller event
		public void SetGender(int id)
		{
			// Gender 0 is raised as male; the refresh lets the hidden selectors reapply their
			// values for the new gender.
			if(createdCharacter != null)
			{
				createdCharacter.gender = (short)id;
				
				//Handle switch inputs
				if(switchGender != null)
					switchGender((id == 0) ? true : false);
				//Switch shapes
				RefreshAllSelectors();
			}
			
			ApplyModifications();
		}
		
		//Controller event
		public void SetCharacterAttribute(CharacterAttribute attribute, int id)
		{		
			// Ignored when no character is being built, which is the case while this screen is
			// disabled.
			if(createdCharacter == null)
				return;
			
			switch(attribute)
			{
				case CharacterAttribute.furStyle:
					createdCharacter.furStyle = (short)id;
				break;
				case CharacterAttribute.furColor:
					createdCharacter.furColor = (short)id;
				break;
				case CharacterAttribute.clothStyle:
					createdCharacter.clothStyle = (short)id;
				break;
				case CharacterAttribute.clothColor:
					createdCharacter.clothColor = (short)id;
				break;
				case CharacterAttribute.accessory1:
					createdCharacter.accessory1 = (short)id;
				break;
				case CharacterAttribute.accessory2:
					createdCharacter.accessory2 = (short)id;
				break;
				case CharacterAttribute.accessory3:
					createdCharacter.accessory3 = (short)id;
				break;
				case CharacterAttribute.race:
					createdCharacter.race = (short)id;
				break;
			}
			
			ApplyModifications();
		}
		

		/// <summary>
		/// Skins not active in the hierarchy are skipped.
		/// </summary>
		void ApplyModifications()
		{
			foreach(UICharCreationFromData skin in characterSkins)
			{
				// Apply skin changes
				if(skin != null && skin.gameObject.activeInHierarchy)
				{
					skin.CreateCharacterFromData(createdCharacter);
				}
			}
		}

		/// <summary>
		/// Confirm-button flow. From the name field, focus is set to 0 and SelectNext moves it to
		/// selector 1. On selector 0 the name field is opened. On any other selector but the last,
		/// focus moves on, and on the last the character is saved. With four selectors, confirming
		/// on index 3 saves.
		/// </summary>
		public void OnValidate()
		{
			if(!isActiveAndEnabled)
				return;
			
			//Name field has focus, deactivate and select first creationSelector
			if(characterName.isFocused)
			{
				//Select first creationSelector
				currentlySelected = 0;
				SelectNext();
				
				//Deactivate focus on name field
				characterName.DeactivateInputField();
			}
			//First creationSelector is currently selected, request path to the name field
			else if(currentlySelected == 0)
			{
				//We select the name, even if we'll have to select the next selector if the player decided to enter a name
				characterName.ActivateInputField();
			}
			//We are not on the namefields nor the first creationSelector
			else if((currentlySelected+1) < creationSelectors.Count)
			{
				//Select next
				SelectNext();
			}
			//The player hit the last bar, proceed to create the character
			else
			{
				//Proceed to server
				SaveCharacter();
			}	
		}
		
		/// <summary>
		/// The error window is cleared even outside play mode; nothing is sent while isAsked is
		/// set.
		/// </summary>
		public void SaveCharacter()
		{	
			Singleton<GUIManager>.instance.errorWindow.enabled = false;
			
			if(!Application.isPlaying)
				return;
			
			//No character or account
			if(createdCharacter == null || account == null || isAsked)
				return;
			
			//Update attributes
			createdCharacter.slotId 	= slotID-1;
			createdCharacter.name 			= characterName.text;
			
			// When offline, the character is stored locally straight away and the menu goes back;
			// no tutorial is offered.
			if(NetManager.instance.offline)
			{
				PlayerAccount.CreateAndAddCharacterAtID(createdCharacter);
				BackToPreviousMenu();
				return;
			}
			
			//Get API
			NetManager api = NetManager.instance;
			
			// Copies the attributes field by field into the request; the accessories are not part
			// of it.
			AddCharRequest addcharrequest = new AddCharRequest();
			
			addcharrequest.slotId = createdCharacter.slotId;
			addcharrequest.name = (!string.IsNullOrEmpty(createdCharacter.name)) ? createdCharacter.name : string.Empty;
			addcharrequest.gender = createdCharacter.gender;
			addcharrequest.race = createdCharacter.race;
			addcharrequest.furStyle = createdCharacter.furStyle;
			addcharrequest.furColor = createdCharacter.furColor;
			addcharrequest.clothStyle = createdCharacter.clothStyle;
			addcharrequest.clothColor = createdCharacter.clothColor;

			// The reply arrives in OnCharAdd, which stores the character locally only on success.
			api.netMatchMaker.AddChar(addcharrequest, OnCharAdd);
		}
		
		//Called when pressing the B button. Called via Input
		public void BackToPreviousMenu()
		{
			//No input
			if(isAsked)
				return;
			
			//Go back to character selection
			if(mainMenu)
			{
				mainMenu.EnableScreen(previousScreen);
			}
		}
		
		//Called via input
		public void SelectNext()
		{
			//No input
			if(isAsked)
				return;
			
			//No array
			if(creationSelectors == null || creationSelectors.Count < 1)
				return;
			
			//Deactivate current
			OnUnselect(currentlySelected);
			
			//Get next creationSelector
			if(currentlySelected == (creationSelectors.Count - 1))
			{
				currentlySelected = 0;
			}		
			else
			{
				currentlySelected ++;
			}
			
			//Activate next creationSelector
			OnSelect(currentlySelected);
		}
		
		//Called via input
		public void SelectPrevious()
		{
			//No input
			if(isAsked)
				return;
			
			//No array
			if(creationSelectors == null || creationSelectors.Count < 1)
				return;
			
			//Deactivate current
			OnUnselect(currentlySelected);
			
			//Get previous creationSelector
			if(currentlySelected == 0)
			{
				currentlySelected = (creationSelectors.Count-1);
			}
			else
			{
				currentlySelected --;
			}		
			
			//Activate previous creationSelector
			OnSelect(currentlySelected);
		}

		#region __API__
		//Called when the server replied to the add request
		protected void OnCharAdd(AddCharResponse addResp)
		{	
			// Forbidden and name errors get their own localized messages, and any other failure
			// the generic server message; the character is not stored.
			if(!addResp.success)
			{
				Debug.LogError("ERROR ON ADDING CHARACTER");
				
				if(addResp.errorCode == (int)Errors.ErrorCode.CharacterForbidden)
					Singleton<GUIManager>.instance.TriggerErrorMessage(ExternalFilesManager.FindTextFromTag("MAIN_MENU_CREATION_TITLE_FORBIDDEN"), ExternalFilesManager.FindTextFromTag("MAIN_MENU_CREATION_FORBIDDEN"), "OK");
				else if(addResp.errorCode == (int)Errors.ErrorCode.CharacterNameError)
					Singleton<GUIManager>.instance.TriggerErrorMessage(ExternalFilesManager.FindTextFromTag("MAIN_MENU_CREATION_TITLE_ERRORNAME"), ExternalFilesManager.FindTextFromTag("MAIN_MENU_CREATION_ERRORNAME"), "OK");
				else
					Singleton<GUIManager>.instance.TriggerErrorMessage(ExternalFilesManager.FindTextFromTag("MAIN_MENU_CREATION_TITLE_ERRORSERVER"), ExternalFilesManager.FindTextFromTag("MAIN_MENU_CREATION_ERRORSERVER"), "OK");
				
				return;
			}
			
			//Create character in database and add it
			PlayerAccount.CreateAndAddCharacterAtID(createdCharacter);
				
			//Update connection
			NetManager api = NetManager.instance;
			
			if(!api || !api.netMatchMaker)
				return;
			
			// Kept for the tutorial callbacks, which write it into the stored character.
			m_genSeed = addResp.seed;
			
			Singleton<GUIManager>.instance.Ask("MAIN_MENU_TUTORIAL", "MAIN_MENU_TUTOPLAY", "MAIN_MENU_YES", "MAIN_MENU_NO", GetComponent<MenuInputSetter>()!= null?GetComponent<MenuInputSetter>().isPlayer1:true,
				OnTutoAccepted, OnTutoDenied);

			// Blocks navigation, confirm and back until OnTutoAccepted or OnTutoDenied clears it.
			isAsked = true;
		}

		private int m_genSeed = -1;

		/// <summary>
		/// Both answers store the seed, set storyMissionsWon to 2, select the new character, unlock
		/// level 0 and call UpdateCharacterXP. Accepting also flags the stealth tutorial and sets
		/// player 1's slot before the tutorial starts.
		/// </summary>
		private void OnTutoAccepted()
		{
			isAsked = false;

			PlayerAccount.Character character = PlayerAccount.GetCharData().FindCharacterByID(slotID-1);
			character.isStealthTuto = true;
			character.seed = m_genSeed;
			character.storyMissionsWon = 2;

			PlayerAccount.SetSelectedCharacterLocal(PlayerAccount.GetCharData().FindCharacterByID(slotID-1));
			
			PlayerAccount.UnlockOnLevelUp(0);
			
			PlayerAccount.UpdateCharacterXP(1,true);

			if(Singleton<PlayerData>.instance)
			{
				Singleton<PlayerData>.instance.characterKey = PlayerAccount.GetSelectedCharacterLocal().gender;
				Singleton<PlayerData>.instance.player1SlotId = slotID-1;
				Singleton<PlayerData>.instance.player2SlotId = -1;
			}

			Singleton<GUIManager>.instance.StartStealthTutorial();
		}
		/// <summary>
		/// Declining returns to the previous screen instead of starting the tutorial.
		/// </summary>
		private void OnTutoDenied()
		{
			isAsked = false;
			
			PlayerAccount.Character character = PlayerAccount.GetCharData().FindCharacterByID(slotID-1);
			if(character != null)
			{
				character.seed = m_genSeed;
				character.storyMissionsWon = 2;
			}

			PlayerAccount.SetSelectedCharacterLocal(PlayerAccount.GetCharData().FindCharacterByID(slotID-1));
			
			PlayerAccount.UnlockOnLevelUp(0);
			
			PlayerAccount.UpdateCharacterXP(1,true);

			BackToPreviousMenu();
		}
		#endregion //__API__

		void OnUnselect(int id)
		{
			//Deactivate menu
			if(creationSelectors == null || creationSelectors.Count < id)
				return;
			
			// Toggling enabled fires the selector's OnDisable or OnEnable, which plays its
			// animations and, for most selectors, sends its value.
			creationSelectors[id].enabled = false;
		}
		
		void OnSelect(int id)
		{
			//Activate menu
			if(creationSelectors == null || creationSelectors.Count < id)
				return;
			
			creationSelectors[id].enabled = true;
		}

		/// <summary>
		/// Runs OnEnable then OnDisable on every selector except the focused one and the gender
		/// selector, so each re-sends its value for the current gender and ends disabled. With four
		/// selectors and focus on 1, indices 0, 2 and 3 are refreshed, unless one is a
		/// UICharGenderSelector. The exact type check lets subclasses through.
		/// </summary>
		void RefreshAllSelectors()
		{
			if(creationSelectors == null || creationSelectors.Count < 1)
				return;
			
			for(int i = 0; i < creationSelectors.Count; i++)
			{
				//Don't disable the current selector (name and gender)
				if(i == currentlySelected)
					continue;
				
				//Don't update the CharGenderSelector
				if(creationSelectors[i].GetType() == typeof(UICharGenderSelector))
					continue;
				
				creationSelectors[i].OnEnable();
				creationSelectors[i].OnDisable();
			}
		}
		#endregion //functions	
	}
}
