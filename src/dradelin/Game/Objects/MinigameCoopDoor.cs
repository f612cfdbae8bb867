/*
 * A two-player cooperative door puzzle: each of two roles (index 0 and 1) steps a selector around
 * a ring of m_panelNumber panels. The door opens once both selectors rest on the shared sameIndex
 * for longer than timeToValidate. InitMinigame or StartMinigame set the panel count from the
 * difficulty, and InitSeed draws the target and two distinct start positions and passes them to
 * each role's MinigameHandler. MovePanel and Ping mirror every move onto both players' HUDs.
 * Update polls local input each frame and starts the fail or success coroutine, and both end in
 * ResetMinigameValue, which clears readiness and sets m_seed back to -1.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Objects
{
	[AddComponentMenu("evlaVex/Objects/MinigameCoopDoor")]
	public class MinigameCoopDoor : CoopMinigame
	{
		/// <summary>
		/// Update polls only while this is true and m_minigameEnded is false; both outcome
		/// coroutines clear it before anything else.
		/// </summary>
		public bool m_minigameStarted { get; set; }
		public bool m_minigameEnded { get; set; }
		public bool m_minigameSuccess { get; set; }

		/// <summary>
		/// The input helpers return only -1, 0, 1 or a sign, so any press clears this threshold and
		/// no press stays below it.
		/// </summary>
		private const float joystickSensibilityThreshold = 0.5f;

		/// <summary>
		/// Panel counts per difficulty, copied into m_panelNumber by SetPanelNumber.
		/// </summary>
		public int veryEasyPanelNumber;
		public int easyPanelNumber;
		public int normalPanelNumber;
		public int hardPanelNumber;
		public int veryHardPanelNumber;

		/// <summary>
		/// Seconds both selectors must stay on the target before success; it is compared against
		/// m_timerBeforValidation.
		/// </summary>
		public float timeToValidate = 0.5f;

		public TriggerOnAction triggerAction;
		public TriggerOnNotification triggerPing;
		public TriggerOnSuccess triggerSuccess;
		public TriggerOnFail triggerFail;
		
		/// <summary>
		/// Size of the panel ring. It keeps its previous value when SetPanelNumber gets an
		/// unmatched difficulty, and InitSeed raises it to at least 3.
		/// </summary>
		private int m_panelNumber = 5;
		/// <summary>
		/// Seconds before Update fails the round; StartMinigame replaces it only with a
		/// non-negative duration.
		/// </summary>
		private float m_minigameDuration = 10f;
		private float m_minigameTimer;
		/// <summary>
		/// Grows while CheckMinigameCompleted holds and drops to zero on any frame it does not.
		/// </summary>
		private float m_timerBeforValidation;

		/// <summary>
		/// One latch per role, so that one deflection gives one step; it clears on the first frame
		/// both inputs read within the threshold.
		/// </summary>
		private bool axisWasUsedP1;
		private bool axisWasUsedP2;

		/// <summary>
		/// Target panel index both roles must reach; -1 means none is drawn yet. It is synced over
		/// the network with dirty bit 1.
		/// </summary>
		[SyncVar]
		public int sameIndex = -1;

		/// <summary>
		/// Set by InitSeed when a seed exists and cleared in its role loop and in
		/// ResetMinigameValue; Update skips the frame while it is set.
		/// </summary>
		private bool seedCalculation;

		/// <summary>
		/// Tutorial helper: every m_timeBeforeAI seconds the computer-driven role moves one panel.
		/// </summary>
		private float m_timeBeforeAI = 4f;
		private float m_currentAITime;
		
		/// <summary>
		/// Per-role state. value is this role's panel and otherValue the partner's last panel as
		/// mirrored by MovePanel; -1 means unset. The handler and HUD are not serialized and are
		/// bound at runtime.
		/// </summary>
		[Serializable]
		public class CoopDoorInteraction : CoopGameInteraction
		{
			[NonSerialized]
			public MinigameHandler minigameHandler;

			[NonSerialized]
			public GUI.HudMGCoopDoor hud;

			[SerializeField]
			public int value = -1;
			[SerializeField]
			public int otherValue = -1;

			public CoopDoorInteraction () : base()
			{
				this.minigameHandler = null;
				this.value = -1;
				this.hud = null;
			}
		}

		/// <summary>
		/// Fills slots 0 and 1, which match the role indices used everywhere else in this class.
		/// </summary>
		protected override void InitCoopGameInteractions ()
		{
			for (int i = 0; i < 2; i++)
			{
				this.interactions[i] = new CoopDoorInteraction();
			}
		}

		public CoopDoorInteraction GetCoopDoorInteraction(int role)
		{
			// The cast depends on InitCoopGameInteractions having put a CoopDoorInteraction in
			// each slot.
			return (CoopDoorInteraction)this.GetCoopGameInteraction(role);
		}

		public override void InitMinigame (int minigameDifficulty, int seed = -1)
		{
			// Ignored while a round runs, so handlers and panel count are not swapped mid-round.
			if (this.m_minigameRunnning)
				return;

			int roleCount = 2;
			for (int roleIndex = 0; roleIndex < roleCount; roleIndex++)
			{
				CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(roleIndex);
				// Role index is cast to PCRole, so index 0 binds the Stealth player's handler and
				// 1 the Hacker's.
				currentInteraction.minigameHandler = PlayerData.GetPlayerControllerByRole((Game.Networking.NetPlayer.PCRole)roleIndex).GetComponentInChildren<MinigameHandler>();
			}

			// The difficulty's panel count is applied before base.InitMinigame draws the codes.
			this.SetPanelNumber((MinigameSelection.MinigameDifficulty)minigameDifficulty);
			base.InitMinigame(minigameDifficulty, seed);

			// Result flags and the timeout timer are cleared after the base init, ready for the
			// next round.
			this.m_minigameEnded = false;
			this.m_minigameSuccess = false;
			this.m_minigameTimer = 0;
		}

		protected override void Awake ()
		{
			base.Awake ();
			// HUD references are bound later, in HandleGameStarted.
			GameEvents.GameStarted += this.HandleGameStarted;

			this.instruction = "Find the same code.";

			this.m_minigameEnded = false;
			this.m_minigameStarted = false;
			this.m_minigameSuccess = false;
		}

		protected override void OnDestroy()
		{
			// Unsubscribing keeps the static event from calling this component after it is
			// destroyed.
			GameEvents.GameStarted -= this.HandleGameStarted;
			
			base.OnDestroy ();
		}
		
		/// <summary>
		/// For each local Stealth or Hacker player who is ready: fail on cancel or timeout, fail if
		/// the partner is not ready once a seed exists, and otherwise, after the seed arrives,
		/// check for completion and turn stick input into steps or pings.
		/// </summary>
		void Update ()
		{
			if (!this.m_minigameStarted || this.seedCalculation || this.m_minigameEnded)
				return;

			// Counts only while the round is live. With the default 10 s duration, the first frame
			// past 10 s takes the fail branch.
			this.m_minigameTimer += Time.deltaTime;

			int localPlayerCount = PlayerData.GetLocalPlayerCount();
			for (int localplayerIndex = 0; localplayerIndex < localPlayerCount; localplayerIndex++)
			{
				PCController player = PlayerData.GetPlayerControllerById((PCController.PlayerId)localplayerIndex);

				if (player == null || player.actions == null)
					continue;

				if (player.actions.role != Game.Networking.NetPlayer.PCRole.Stealth && player.actions.role != Game.Networking.NetPlayer.PCRole.Hacker)
					continue;

				int roleIndex = (int)player.actions.role;
				// Maps the partner's index: 0 gives 1 and 1 gives 0.
				int otherRoleIndex = (roleIndex + 1) % 2;

				Utility.InputHandler ctrlHandler = player.inputHandler;

				if (ctrlHandler == null)
					continue;

				CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(roleIndex);
				CoopDoorInteraction otherInteraction = this.GetCoopDoorInteraction(otherRoleIndex);

				// Players who have not joined the round are skipped, so their input does nothing.
				if (!currentInteraction.ready)
					continue;
				
				if ((!string.IsNullOrEmpty(ctrlHandler.cancel) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(ctrlHandler.cancel)) || this.m_minigameTimer > this.m_minigameDuration)
				{
					this.PlayerReady(false, roleIndex);
					this.StartCoroutine(this.OnMinigameFail());
				}
				// Wait for the other player to be ready
				else if (!otherInteraction.ready)
				{
					// m_seed is == -1 when we enter this minigame. We use this as a condition to check for the player who interacted first.
					if (this.m_seed != -1)
					{
						this.PlayerReady(false, roleIndex);
						this.StartCoroutine(this.OnMinigameFail());
					}
				}
				// The minigame is ready to begin
				else
				{
					// We wait until the seed is initialized.
					if (this.m_seed == -1)
						continue;

					// Stop waiting message after init
					if (currentInteraction.hud)
					{
						currentInteraction.hud.ForceStopWaiting();
					}

					// Watch for Minigame completion
					if (this.CheckMinigameCompleted())
					{
						// Wait before validation
						this.m_timerBeforValidation += Time.deltaTime;
						// At 60 fps with timeToValidate 0.5, success starts on roughly the 31st
						// matching frame; the return stops any further input that frame.
						if(this.m_timerBeforValidation > timeToValidate)
						{
							this.m_minigameStarted = false;
							this.StartCoroutine(this.OnMinigameSuccess());
							return;
						}
					}
					else
					{
						this.m_timerBeforValidation = 0f;
					}

					// Stealth
					if (roleIndex == 0) 
					{
						// Vertical input steps the selector and horizontal input pings the partner
						// through DoorPing; a vertical press wins when both arrive in the same
						// frame.
						float verInput = this.GetVerticalInput(ctrlHandler);
						float horiInput = this.GetHorizontalInput(ctrlHandler);
						if(verInput > joystickSensibilityThreshold || verInput < -joystickSensibilityThreshold )
						{
							if(axisWasUsedP1 == false)
							{
								// Up moves to the lower index and down to the higher, both
								// wrapping. For example, with 5 panels, up from 0 asks for 4.
								if(verInput > 0.0f)
									this.DecreaseValue(roleIndex);
								else if(verInput < 0.0f)
									this.IncreaseValue(roleIndex);

								if(triggerAction)
									triggerAction.Play(null);

								axisWasUsedP1 = true;
							}
						}
						else if(horiInput > joystickSensibilityThreshold || horiInput < -joystickSensibilityThreshold )
						{
							if(axisWasUsedP1 == false)
							{
								if(currentInteraction.minigameHandler)
									currentInteraction.minigameHandler.DoorPing(roleIndex);
							}

							axisWasUsedP1 = true;
						}
						else
						{
							axisWasUsedP1 = false;
						}
					}
					// Hacker
					else if (roleIndex == 1) 
					{
						// Same handling as the Stealth branch, with its own latch, so two local
						// players do not block each other's steps.
						float verInput = this.GetVerticalInput(ctrlHandler);
						float horiInput = this.GetHorizontalInput(ctrlHandler);
						
						if(verInput > joystickSensibilityThreshold || verInput < -joystickSensibilityThreshold )
						{
							if(axisWasUsedP2 == false)
							{
								if(verInput > 0.0f)
									this.DecreaseValue(roleIndex);
								else if(verInput < 0.0f)
									this.IncreaseValue(roleIndex);

								if(triggerAction)
									triggerAction.Play(null);

								axisWasUsedP2 = true;
							}
						}
						else if(horiInput > joystickSensibilityThreshold || horiInput < -joystickSensibilityThreshold )
						{
							if(axisWasUsedP2 == false)
							{
								if(currentInteraction.minigameHandler)
									currentInteraction.minigameHandler.DoorPing(roleIndex);
							}
							
							axisWasUsedP2 = true;
						}
						else
						{
							axisWasUsedP2 = false;
						}
					}

					// AI decision in tutorial
					if (PlayerAccount.IsStealthTutorial())
					{
						m_currentAITime += Time.deltaTime;

						if(m_currentAITime > m_timeBeforeAI)
						{
							this.IncreaseValue(1); // Move second player to right spot
							this.m_currentAITime = 0.0f;
						}
					}
					else if(PlayerAccount.IsHackerTutorial())
					{
						m_currentAITime += Time.deltaTime;
						
						if(m_currentAITime > m_timeBeforeAI)
						{
							this.IncreaseValue(0); // Move first player to right spot
							this.m_currentAITime = 0.0f;
						}
					}
				}
			}
		}

		public bool CheckMinigameCompleted()
		{
			// True only when both roles hold the same panel and that panel is sameIndex.
			if (GetCoopDoorInteraction(0).value == GetCoopDoorInteraction(1).value && GetCoopDoorInteraction(0).value == this.sameIndex)
			{
				return true;
			}

			return false;
		}

		public void StartMinigame(Transform triggerTr, MinigameSelection.MinigameDifficulty minigameDifficulty, float duration, int role)
		{
			// A negative duration keeps the current m_minigameDuration.
			if (duration >= 0)
				this.m_minigameDuration = duration;

			this.SetPanelNumber(minigameDifficulty);
			// Marks this role ready through PlayerReady.
			this.Init(role);
		}

		private void SetPanelNumber(MinigameSelection.MinigameDifficulty minigameDifficulty)
		{
			switch (minigameDifficulty) 
			{
			case MinigameSelection.MinigameDifficulty.VeryEasy:
				this.m_panelNumber = veryEasyPanelNumber;
				break;
			case MinigameSelection.MinigameDifficulty.Easy:
				this.m_panelNumber = easyPanelNumber;
				break;
			case MinigameSelection.MinigameDifficulty.Normal:
				this.m_panelNumber = normalPanelNumber;
				break;
			case MinigameSelection.MinigameDifficulty.Hard:
				this.m_panelNumber = hardPanelNumber;
				break;
			case MinigameSelection.MinigameDifficulty.VeryHard:
				this.m_panelNumber = veryHardPanelNumber;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Draws the target panel, or keeps a sameIndex already received, then a Stealth start that
		/// differs from it and a Hacker start that differs from both. Example with 5 panels and
		/// sameIndex -1: sameValue 3, answer 3, Stealth 0, and Hacker drawn from 1, 2 or 4. The
		/// HUDs and handlers receive the result.
		/// </summary>
		protected override void InitSeed (int value)
		{
			base.InitSeed (value);

			if (this.m_seed != -1)
			{
				this.seedCalculation = true;
			}
			
			int sameValue = UnityEngine.Random.Range(0, this.m_panelNumber);
			
			// Three distinct values are needed (answer, Stealth, Hacker); with fewer panels the
			// reroll loops below could never finish.
			if(this.m_panelNumber < 3)
				this.m_panelNumber  = 3;
			
			while(sameValue == this.sameIndex)
			{
				sameValue = UnityEngine.Random.Range(0, this.m_panelNumber);
			}

			int answer = (this.sameIndex == -1) ? sameValue : this.sameIndex;
			int stealthValue = UnityEngine.Random.Range(0, this.m_panelNumber);
			while(stealthValue == answer)
			{
				stealthValue = UnityEngine.Random.Range(0, this.m_panelNumber);
			}

			int hackerValue = UnityEngine.Random.Range(0, this.m_panelNumber);
			while(hackerValue == answer || hackerValue == stealthValue)
			{
				hackerValue = UnityEngine.Random.Range(0, this.m_panelNumber);
			}

			// Only a side that finds sameIndex unset publishes the target through each handler; a
			// side that already has it synced keeps the received value.
			bool needToInit = (this.sameIndex == -1);

			int roleCount = 2;
			for (int roleIndex = 0; roleIndex < roleCount; roleIndex++)
			{
				CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(roleIndex);

				if (!currentInteraction.minigameHandler)
					continue;

				if (needToInit)
				{
					currentInteraction.minigameHandler.DoorSetSameIndex(sameValue);
					this.sameIndex = sameValue;
				}

				bool isCurrentRoleFirstRole = roleIndex == 0;

				if(currentInteraction.hud)
				{
					// The seed, panel count and target let the HUD build its codes; the flag
					// passed to MoveDefault decides which selector each start value places.
					currentInteraction.hud.InitRandHex(this.m_seed, this.m_panelNumber, this.sameIndex);
					currentInteraction.hud.MoveDefault(stealthValue, isCurrentRoleFirstRole);
					currentInteraction.hud.MoveDefault(hackerValue, !isCurrentRoleFirstRole);
				}

				// The handler is told the start value only if this role has none yet; the local
				// value is overwritten just below either way.
				if (currentInteraction.value == -1)
				{
					currentInteraction.minigameHandler.DoorSetValue(isCurrentRoleFirstRole ? stealthValue : hackerValue, roleIndex);
				}

				this.seedCalculation = false;

				if (isCurrentRoleFirstRole)
				{
					currentInteraction.value = stealthValue;
				}
				else
				{
					currentInteraction.value = hackerValue;
				}
			}
		}
		
		/// <summary>
		/// Applies a new panel for a role to both HUDs, picks the animation, then stores the value
		/// for this role and as otherValue for the partner. Indices outside 0..m_panelNumber-1 are
		/// ignored.
		/// </summary>
		public void MovePanel(int index, int role, bool up)
		{
			if(index < 0 || index >= m_panelNumber)
				return;

			int otherRole = (role + 1) % 2;

			CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(role);
			CoopDoorInteraction otherInteraction   = this.GetCoopDoorInteraction(otherRole);

			if(currentInteraction == null || otherInteraction == null)
				return;

			bool isFirstPlayer = (role == 0);

			if(isFirstPlayer)
			{
				if(currentInteraction.hud)
				{
					currentInteraction.hud.stealthValue = index;
				}

				if(otherInteraction.hud)
				{
					otherInteraction.hud.stealthValue = index;
				}
			}
			else
			{
				if(currentInteraction.hud)
				{
					currentInteraction.hud.hackerValue = index;
				}
				
				if(otherInteraction.hud)
				{
					otherInteraction.hud.hackerValue = index;
				}
			}

			// With 5 panels and value 4: up=true and index 0 (the next index, wrapping) plays
			// AnimDown; up=true and index 3 plays AnimUp; up=false always plays AnimDown.
			if(!up || index == this.GetNextIndex(currentInteraction.value, this.m_panelNumber))
			{
				if(currentInteraction.hud)
				{
					currentInteraction.hud.AnimDown(isFirstPlayer);
				}

				if(otherInteraction.hud)
				{
					otherInteraction.hud.AnimDown(isFirstPlayer);
				}
			}
			else
			{
				if(currentInteraction.hud)
				{
					currentInteraction.hud.AnimUp(isFirstPlayer);
				}

				if(otherInteraction.hud)
				{
					otherInteraction.hud.AnimUp(isFirstPlayer);
				}
			}

			// The values are written only after the animation choice, because that choice compares
			// against the old value.
			currentInteraction.value = index;
			otherInteraction.otherValue = index;
		}

		/// <summary>
		/// Plays the ping for the given role on both players' HUDs, so each player sees who pinged.
		/// </summary>
		public void Ping(int role)
		{
			int otherRole = (role + 1) % 2;
			
			CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(role);
			CoopDoorInteraction otherInteraction   = this.GetCoopDoorInteraction(otherRole);
			
			if(currentInteraction != null)
			{
				if(currentInteraction.hud)
				{
					currentInteraction.hud.AnimPing(role);
				}
			}
			
			if(otherInteraction != null)
			{
				if(otherInteraction.hud)
				{
					otherInteraction.hud.AnimPing(role);
				}
			}
		}

		/// <summary>
		/// Binds each local Stealth or Hacker player to a HUD panel and gives that panel its
		/// controller. Player 1 uses HudPlayer1Parent; anyone else uses HudPlayer2Parent, searching
		/// inactive children too.
		/// </summary>
		private void HandleGameStarted()
		{
			if (!GUI.GUIManager.instance || !GUI.GUIManager.instance.HUD)
				return;

			GUI.HUD hud = GUI.GUIManager.instance.HUD.gameObject.GetComponent<GUI.HUD>();

			if(!hud)
				return;

			int localPlayerCount = PlayerData.GetLocalPlayerCount();
			for (int localplayerIndex = 0; localplayerIndex < localPlayerCount; localplayerIndex++)
			{
				PCController player = PlayerData.GetPlayerControllerById((PCController.PlayerId)localplayerIndex);

				if (player == null || player.actions == null)
					continue;

				if (player.actions.role != Game.Networking.NetPlayer.PCRole.Stealth && player.actions.role != Game.Networking.NetPlayer.PCRole.Hacker)
					continue;

				int roleIndex = (int)player.actions.role;
				
				// If player 1 has no HudPlayer1Parent, the else branch binds that player to
				// HudPlayer2Parent instead.
				if (PlayerData.IsPlayer1(player) && hud.HudPlayer1Parent)
				{
					this.GetCoopDoorInteraction(roleIndex).hud = hud.HudPlayer1Parent.GetComponentInChildren<GUI.HudMGCoopDoor>(true);
					if (this.GetCoopDoorInteraction(roleIndex).hud)
					{
						this.GetCoopDoorInteraction(roleIndex).hud.pcCtrl = player;
					}
				}
				else if (hud.HudPlayer2Parent)
				{
					this.GetCoopDoorInteraction(roleIndex).hud = hud.HudPlayer2Parent.GetComponentInChildren<GUI.HudMGCoopDoor>(true);
					if (this.GetCoopDoorInteraction(roleIndex).hud)
					{
						this.GetCoopDoorInteraction(roleIndex).hud.pcCtrl = player;
					}
				}
			}
		}

		private void Init(int role)
		{
			this.PlayerReady(true, role);
		}

		/// <summary>
		/// Marks the role joined, reports ready to its handler, and fills the HUD's two values from
		/// this role's point of view. Once the partner is also ready, it raises both selectors. A
		/// role without a handler changes nothing.
		/// </summary>
		private void PlayerReady(bool ready, int role)
		{
			int otherRole = (role + 1) % 2;

			CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(role);
			CoopDoorInteraction otherInteraction   = this.GetCoopDoorInteraction(otherRole);

			if (currentInteraction == null)
			{
				return;
			}

			if (!currentInteraction.minigameHandler)
				return;

			currentInteraction.ready = true;

			currentInteraction.minigameHandler.SetDoorPlayerReady (ready, role);

			if (currentInteraction.hud)
			{
				if (role == 0)
				{
					currentInteraction.hud.stealthValue = currentInteraction.value;
					currentInteraction.hud.hackerValue = currentInteraction.otherValue;
				} 
				else
				{
					currentInteraction.hud.hackerValue = currentInteraction.value;
					currentInteraction.hud.stealthValue = currentInteraction.otherValue;
				}

				if(otherInteraction != null && otherInteraction.ready)
				{
					currentInteraction.hud.MoveUp(true);
					currentInteraction.hud.MoveUp(false);
				}
			}
		}

		private void IncreaseValue(int role)
		{
			CoopDoorInteraction interaction = this.GetCoopDoorInteraction(role);

			// Asks the handler for the next panel instead of writing value directly. With 5
			// panels, 4 wraps to 0.
			interaction.minigameHandler.DoorSetValue((interaction.value + 1) % this.m_panelNumber, role, true);
		}

		private void DecreaseValue(int role)
		{
			CoopDoorInteraction interaction = this.GetCoopDoorInteraction(role);

			// 0 wraps to the last panel; with 5 panels that is 4.
			if (interaction.value == 0)
			{
				interaction.minigameHandler.DoorSetValue(this.m_panelNumber - 1, role, false);
			} 
			else
			{
				interaction.minigameHandler.DoorSetValue(interaction.value - 1, role, false);
			}
		}

		/// <summary>
		/// Stops polling, runs the base failure, plays the fail trigger, then starts the reset
		/// without waiting for it.
		/// </summary>
		public override IEnumerator OnMinigameFail ()
		{
			this.m_minigameStarted = false;

			yield return this.StartCoroutine(base.OnMinigameFail());

			if(this.triggerFail)
				this.triggerFail.Play(null);
			
			this.StartCoroutine(this.ResetMinigameValue(false));

			yield return null;
		}

		/// <summary>
		/// Success follows the same order as failure, with the success trigger.
		/// </summary>
		public override IEnumerator OnMinigameSuccess ()
		{
			this.m_minigameStarted = false;

			yield return this.StartCoroutine(base.OnMinigameSuccess());

			if(this.triggerSuccess)
				this.triggerSuccess.Play(null);

			this.StartCoroutine(this.ResetMinigameValue(true));

			yield return null;
		}

		/// <summary>
		/// Readiness is cleared first, so Update skips both players during the end animation. After
		/// that animation and one more frame, the handlers get -1 for target and value, the HUD
		/// text resets, and m_seed returns to -1 so the next round draws again.
		/// </summary>
		private IEnumerator ResetMinigameValue(bool win)
		{
			int roleCount = 2;
			for (int roleIndex = 0; roleIndex < roleCount; roleIndex++)
			{
				CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(roleIndex);

				currentInteraction.ready = false;
				currentInteraction.minigameHandler.SetDoorPlayerReady (false, roleIndex);
			}

			yield return this.StartCoroutine(this.MinigameEndCoroutine(win));

			yield return null;

			for (int roleIndex = 0; roleIndex < roleCount; roleIndex++)
			{
				CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(roleIndex);

				currentInteraction.minigameHandler.DoorSetSameIndex(-1);
				currentInteraction.minigameHandler.DoorSetValue(-1, roleIndex);

				if(currentInteraction.hud)
				{
					currentInteraction.hud.InitText();
				}
			}

			this.m_minigameEnded = false;
			this.m_minigameSuccess = false;
			this.seedCalculation = false;
			this.m_seed = -1;
		}

		/// <summary>
		/// Visits each role that has a HUD, and each visit drives both HUDs. A win plays the
		/// success animation, then the panel success, each followed by a timeBeforeEnd wait, before
		/// the panels close.
		/// </summary>
		private IEnumerator MinigameEndCoroutine(bool win)
		{
			int roleCount = 2;
			for (int roleIndex = 0; roleIndex < roleCount; roleIndex++)
			{
				CoopDoorInteraction currentInteraction = this.GetCoopDoorInteraction(roleIndex);
				CoopDoorInteraction otherInteraction = this.GetCoopDoorInteraction(1 - roleIndex);

				if (!currentInteraction.hud)
					continue;

				if (win)
				{
					//Success animation
					currentInteraction.hud.AnimSuccess();
					if (otherInteraction != null && otherInteraction.hud)
					{
						otherInteraction.hud.AnimSuccess();
					}

					yield return new WaitForSeconds(this.timeBeforeEnd);

					currentInteraction.hud.PanelSuccess();
					if (otherInteraction != null && otherInteraction.hud)
					{
						otherInteraction.hud.PanelSuccess();
					}

					yield return new WaitForSeconds(this.timeBeforeEnd);

					this.m_minigameEnded = true;
					this.m_minigameSuccess = true;
				} 
				else
				{
					this.m_minigameEnded = true;
					this.m_minigameSuccess = false;
				}

				currentInteraction.hud.ClosePanel();
				if (otherInteraction != null && otherInteraction.hud)
				{
					otherInteraction.hud.ClosePanel();
				}
			}
		}

		// Functions to handle neighbors on a circle
		private int GetPreviousIndex(int index, int lenght)
		{
			// Out-of-range input gives -1; otherwise it steps back around the ring, so (0, 5)
			// gives 4.
			if(index >= lenght || index < 0)
				return -1;

			if(index == 0)
				return lenght - 1;
			else 
				return index - 1;
		}

		/// <summary>
		/// (4, 5) gives 0 and (2, 5) gives 3; MovePanel uses it to choose the animation.
		/// </summary>
		private int GetNextIndex(int index, int lenght)
		{
			if(index >= lenght || index < 0)
				return -1;

			if(index == lenght - 1)
				return 0;
			else 
				return index + 1;
		}

		/// <summary>
		/// Reads press events only (GetButtonDown), so it returns 1 or -1 just on the frame a
		/// button goes down and 0 otherwise, including for a null handler.
		/// </summary>
		private float GetVerticalInput (dradelin.Game.Utility.InputHandler inputHandler)
		{
			if (!inputHandler)
				return 0.0f;

			float minigameInput = 0.0f;

			string buttonName = inputHandler.MinigameUp;
			// The down buttons are checked last, so pressing up and down in the same frame counts
			// as down. Where a pad gives both directions one axis name, its sign decides.
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = 1.0f;
			}
			buttonName = inputHandler.MinigameUp2;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = 1.0f;
			}
			
			buttonName = inputHandler.MinigameDown;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				// Mathf.Sign returns 1 for 0, so a raw axis of 0 reads as up and -0.8 reads as
				// down.
				minigameInput = buttonName == inputHandler.MinigameUp ? Mathf.Sign(Core.Singleton<Inputs.InputInterface>.instance.GetAxisRaw(buttonName)) : -1.0f;
			}
			buttonName = inputHandler.MinigameDown2;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = -1.0f;
			}

			return minigameInput;
		}

		/// <summary>
		/// Same scheme for right (1) and left (-1). There is no null check here; Update skips null
		/// handlers before calling it.
		/// </summary>
		private float GetHorizontalInput (dradelin.Game.Utility.InputHandler inputHandler)
		{
			float minigameInput = 0.0f;
			
			string buttonName = inputHandler.MinigameRight;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = 1.0f;
			}
			buttonName = inputHandler.MinigameRight2;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = 1.0f;
			}
			
			buttonName = inputHandler.MinigameLeft;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = buttonName == inputHandler.MinigameRight ? Mathf.Sign(Core.Singleton<Inputs.InputInterface>.instance.GetAxisRaw(buttonName)) : -1.0f;
			}
			buttonName = inputHandler.MinigameLeft2;
			if (!string.IsNullOrEmpty(buttonName) && Core.Singleton<Inputs.InputInterface>.instance.GetButtonDown(buttonName))
			{
				minigameInput = -1.0f;
			}

			return minigameInput;
		}

		public override void PlayerLeft (int role)
		{
			// Only the running flag is cleared; readiness and values stay as they are.
			m_minigameRunnning = false;
		}

		public int NetworksameIndex
		{
			get { return sameIndex; }
			[param: System.Runtime.InteropServices.In]
			set { SetSyncVar(value, ref sameIndex, 1u); }
		}

		/// <summary>
		/// A full update writes sameIndex alone, as a packed uint, so -1 travels as its unsigned
		/// bit pattern and is cast back on read. A delta writes the dirty mask and then sameIndex
		/// if bit 1 is set; otherwise it writes just the mask.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool wroteBase = base.OnSerialize(writer, forceAll);
			if (forceAll)
			{
				writer.WritePackedUInt32((uint)sameIndex);
				return true;
			}
			bool wroteSyncVar = false;
			if ((base.syncVarDirtyBits & 1u) != 0u)
			{
				if (!wroteSyncVar)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.WritePackedUInt32((uint)sameIndex);
			}
			if (!wroteSyncVar)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return wroteSyncVar || wroteBase;
		}

		/// <summary>
		/// Must read in the same order OnSerialize writes. The value goes straight into the field,
		/// without the NetworksameIndex setter.
		/// </summary>
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
			if (initialState)
			{
				sameIndex = (int)reader.ReadPackedUInt32();
				return;
			}
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0)
			{
				sameIndex = (int)reader.ReadPackedUInt32();
			}
		}
	}
}
