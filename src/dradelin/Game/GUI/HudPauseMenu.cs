/*
 * Pause menu for one player, plus the two-player retry vote. Update toggles pauseMenuGO with the
 * start button, but not while the popup is open, and raises GamePaused. While the menu is open, it
 * routes buttons and the vertical axis to the button list and the role's help panel. Quitting and
 * retry requests close the menu and show the sibling HudPopUpMessage. Answers come back through
 * PopUpAnswer: a validated Disconnect walks the game state to unload, and this player's Retry
 * answer goes to pcCtrl.actions.AnswerRetry. Votes return through PopUpAnswerRetry, and Retry only
 * runs when exactly two have been counted.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Core;
using dradelin.Engine.GUI;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/HudSkillBar")]
	public class HudPauseMenu : HUDElement
	{
		public Animator menuAnim;
		public GameObject pauseMenuGO;
		public MenuButtonListNavigation buttonList;
		
		public HudHelpMenuAnim stealthControls;
		public HudHelpMenuAnim hackerControls;
		
		/// <summary>
		/// These detect the edge of the analog axis, so holding the stick moves the selection once
		/// per push and not every frame.
		/// </summary>
		private bool upUsed;
		private bool downUsed;

		private HudPopUpMessage popUp;
		/// <summary>
		/// Counts validated retry votes since the last ask, and is -1 after any refusal.
		/// </summary>
		int m_retryAnswerCount;

		protected override void Awake()
		{
			base.Awake();
			
			// register events (when resume ask for player 2)
			GameEvents.PopUpAnswer += HandlePopUpAnswer;
			GameEvents.PopUpAskRetry += HandlePopUpAskRetry;
			GameEvents.PopUpAnswerRetry += HandlePopUpAnswerRetry;
		}
		
		protected override void OnDestroy()
		{
			// remove events (when resume ask for player 2)
			GameEvents.PopUpAnswerRetry -= HandlePopUpAnswerRetry;
			GameEvents.PopUpAskRetry -= HandlePopUpAskRetry;
			GameEvents.PopUpAnswer -= HandlePopUpAnswer;
			
			base.OnDestroy();
		}

		private void HandlePopUpAnswerRetry(int role, bool validate, PCController player)
		{
			Debug.Log("HandlePopUpAnswerRetry() : " + role);
			if(validate)
				m_retryAnswerCount++;
			else
				m_retryAnswerCount = -1; // one player didn't validate retry, so retry() is aborded

			Retry();
		}

		private void HandlePopUpAskRetry(int popUpType, bool validate, PCController player)
		{
			m_retryAnswerCount = 0; // retry have nothing linked with player (this is a stealth/hacker menu), so we have to reset retry Count

			// FindPopUp searches the parent's children and caches the result. ShowsPopUp below
			// needs it to have found one.
			FindPopUp();
			if(pauseMenuGO && pauseMenuGO.activeInHierarchy)
				SwitchActive(pauseMenuGO);
			
			popUp.ShowsPopUp(HudPopUpMessage.PopUpType.Retry);
		}

		void HandlePopUpAnswer(int popUpType, bool validate, PCController player)
		{
			// Every popup answer unpauses for this menu's player, whatever its type or value.
			GameEvents.TriggerGamePaused(false, pcCtrl);
			
			//check pop up type
			switch(popUpType)
			{
			case (int)HudPopUpMessage.PopUpType.Disconnect :
				if(validate)
					Disconnect();
				break;  
			case (int)HudPopUpMessage.PopUpType.Retry :
			{
				// Popup answers reach every listening menu. Only the menu whose pcCtrl matches the
				// answering player forwards the vote, so each vote is sent once.
				if (player != pcCtrl)
					break;
				
				OnRetryAnswer(validate);
				break;
			}
			default :
				break;
			}
		}
		
		private void Update ()
		{
			if(!pcCtrl || !InputInterface.instance)
				return;
			
			if(!pcCtrl.inputHandler || string.IsNullOrEmpty(pcCtrl.inputHandler.start))
				return;

			// While the popup is open, the start button belongs to the popup and not to pausing.
			if (popUp && popUp.wasActive)
				return;

			// pause :
			if (InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.start))
			{
				// Toggles first, then reads the new active state to choose which pause event to
				// raise.
				SwitchActive(pauseMenuGO);
				
				if(pauseMenuGO && pauseMenuGO.activeInHierarchy)
				{
					// Each time the menu opens, it shows the help panel matching this player's
					// role.
					ActivateControlPanel();
					
					GameEvents.TriggerGamePaused(true, pcCtrl);
				}
				else
				{
					GameEvents.TriggerGamePaused(false, pcCtrl);
				}					
			}

			if(pauseMenuGO && pauseMenuGO.activeInHierarchy)
				HandleMenuInputs();
		}

		public void OnUnpause()
		{
			Debug.Log("OnUnpause()");

			if(pauseMenuGO && pauseMenuGO.activeInHierarchy)
			{
				SwitchActive(pauseMenuGO);
				GameEvents.TriggerGamePaused(false, pcCtrl);
			}

		}

		public void OnRetry()
		{
			if (pcCtrl == null || pcCtrl.actions == null)
				return;

			pcCtrl.actions.AskForRetry();
			Debug.Log("OnRetry()");
		}

		public void OnRetryAnswer(bool validated)
		{
			if (pcCtrl == null || pcCtrl.actions == null)
				return;

			// Sends this player's role with the vote. The tally comes back through
			// PopUpAnswerRetry.
			pcCtrl.actions.AnswerRetry((int)pcCtrl.actions.role, validated);
			Debug.Log("OnRetry()");
		}
					
		public void OnQuitGame()
		{
			Debug.Log("OnQuitGame()");
			FindPopUp();
			if(pauseMenuGO && pauseMenuGO.activeInHierarchy)
				SwitchActive(pauseMenuGO);

			popUp.ShowsPopUp(HudPopUpMessage.PopUpType.Disconnect);
		}
		
		public void Disconnect()
		{
			if (PlayerAccount.IsTutorial ())
			{
				PlayerAccount.GetSelectedCharacterLocal ().isStealthTuto = false;
				PlayerAccount.GetSelectedCharacterLocal ().isHackerTuto = false;
			}
				
			// gameend
			GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameEnd);
			// game terminate;
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameEnd)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameTerminate);
			// unload game;
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameTerminate)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameUnload);

			GameEvents.TriggerGameDisconnected(false);
		}

		public void Retry()
		{
			// The count must be exactly 2: a third yes makes it 3, and a refusal makes it -1, and
			// either blocks the retry.
			if (m_retryAnswerCount != 2)
				return;

			Debug.Log ("Retry()");
			// Stealth's actions run the retry when stealth is player 1 and has actions. Otherwise
			// hacker's actions run it, if they exist.
			if(PlayerData.IsPlayer1(PlayerData.stealth) && PlayerData.stealth.actions)
			{
				PlayerData.stealth.actions.OnRetry();
			}
			else if (PlayerData.hacker.actions)
			{
				PlayerData.hacker.actions.OnRetry();
			}
		}
		
		private void HandleMenuInputs()
		{
			if(!pcCtrl || !InputInterface.instance)
				return;
			
			if(!pcCtrl.inputHandler)
				return;

			// cancel
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.cancel) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.cancel))
			{
				OnUnpause();
			}
			
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.use) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.use))
			{
				OnSelect();
			}
			
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.startValidate) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.startValidate))
			{
				OnSelect();
			}
			
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.MinigameDown) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.MinigameDown))
			{
				SelectNext();
			}
			
			// Axis values beyond ±0.5 count as a push, and smaller values reset the edge flag.
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.vertical) && InputInterface.instance.GetAxis(pcCtrl.inputHandler.vertical) < -0.5f)
			{
				if(!downUsed)
					SelectNext();
				downUsed = true;
			}
			else
			{
				downUsed = false;
				
			}
			
			
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.MinigameUp) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.MinigameUp))
			{
				SelectPrevious();
			}
			
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.vertical) && InputInterface.instance.GetAxis(pcCtrl.inputHandler.vertical) > 0.5f)
			{
				if(!upUsed)
					SelectPrevious();
				upUsed = true;
			}
			else
			{
				upUsed = false;
			}
			
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.helpRight) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.helpRight))
			{
				RightTrigger();
			}
			if(!string.IsNullOrEmpty(pcCtrl.inputHandler.helpLeft) && InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.helpLeft))
			{
				LeftTrigger();
			}
		}
		
		private void FindPopUp()
		{
			// The lookup repeats only while popUp is still null.
			if (popUp == null && transform.parent != null)
				popUp = transform.parent.GetComponentInChildren<HudPopUpMessage>();
		}

		private void ActivateControlPanel()
		{
			if(!pcCtrl || !pcCtrl.actions)
				return;
			
			// A player with neither role keeps whatever panels are currently shown.
			if(stealthControls && pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
			{
				stealthControls.gameObject.SetActive(true);
				
				if(hackerControls)
					hackerControls.gameObject.SetActive(false);
			}
			
			if(hackerControls && pcCtrl.actions.role == NetPlayer.PCRole.Hacker)
			{
				hackerControls.gameObject.SetActive(true);
				
				if(stealthControls)
					stealthControls.gameObject.SetActive(false);
			}
		}
		
		private void LeftTrigger()
		{
			if(!pcCtrl || !pcCtrl.actions)
				return;
			
			if(stealthControls && pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
				stealthControls.MovePanelLeft();
			
			if(hackerControls && pcCtrl.actions.role == NetPlayer.PCRole.Hacker)
				hackerControls.MovePanelLeft();
		}
		
		private void RightTrigger()
		{
			if(!pcCtrl || !pcCtrl.actions)
				return;
			
			if(stealthControls && pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
				stealthControls.MovePanelRight();
			
			if(hackerControls && pcCtrl.actions.role == NetPlayer.PCRole.Hacker)
				hackerControls.MovePanelRight();
		}
		
		private void SelectNext()
		{
			if(!buttonList)
				return;
			
			buttonList.SelectNext();
			
		}
		
		private void SelectPrevious()
		{
			if(!buttonList)
				return;
			
			buttonList.SelectPrevious();
		}
		
		private void OnSelect()
		{
			if(!buttonList)
				return;
			
			buttonList.Select();
		}
		
		private void SwitchActive(GameObject go)
		{
			if(go && go.activeInHierarchy)
			{
				go.SetActive(false);
			}
			else if (go && !go.activeInHierarchy)
			{
				go.SetActive(true);

				// In local multiplayer, opening the menu sets "Pause" to 1. Nothing in this class
				// sets it back.
				if(PlayerData.IsLocalMultiplayer())
				{
					SetAnimLocalCoop(1);				
				}
			}
		}

		private void SetAnimLocalCoop(int value)
		{
			if(!menuAnim)
				return;
			
			menuAnim.SetInteger("Pause", value);
		}
	}
}
