/*
 * Runs a timed button-mashing minigame in which each release of the configured button adds to a
 * counter and the counter drains over time. The round succeeds when the counter reaches the number
 * of inputs set for the difficulty. A cancel release or running out of time makes it fail.
 * HandleGameStarted binds the local player's HudInputSpam, and StartMinigame then sets the target,
 * resets state with Init and starts InputSpamCoroutine. The coroutine reports progress to the base
 * class through OnMinigameGoodInput.
 */
using UnityEngine;
using System.Collections;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Inputs;
using dradelin.Core;
using dradelin.Game.GUI;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.Objects
{
	[AddComponentMenu("xlDev/Objects/InputSpam")]
	public class InputSpam : Minigame
	{
		#region Defines
		private const float defaultTimer = 5f;
		#endregion
		
		#region Public variables
		public int veryEasyInputNumber;
		public int easyInputNumber;
		public int normalInputNumber;
		public int hardInputNumber;
		public int veryHardInputNumber;

		/// <summary>
		/// The counter drains by deltaTime / emptyRatePerSec each frame, which is 1/emptyRatePerSec
		/// per second; for example 2 drains 0.5 per second, and 0 turns draining off.
		/// </summary>
		public float emptyRatePerSec = 1f;
		public float failDuration = 2f;
		/// <summary>
		/// Only A and X have branches in the coroutine, so with Y no press is ever counted.
		/// </summary>
		public UsedButton usedButton = UsedButton.X;
		#endregion
		#region Properties

		#region Private Vars 
		#endregion
		
		#region Public Vars
		public enum UsedButton
		{
			A,
			X,
			Y
		}
		#endregion
		
		#region Private Get Set
		#endregion

		#endregion 
		
		#region Private Vars
		HudInputSpam hudInputSpam = null;

		bool m_buttonPressed;
		#endregion
		#region Public Get Set
		/// <summary>
		/// A float because draining subtracts fractions every frame.
		/// </summary>
		public float actualCount {get; set;}
		public int inputNeeded {get; set;}
		#endregion
		protected override void Awake()
		{
			base.Awake();
			instruction = ExternalFilesManager.FindTextFromTagInFile("IngameActions", "IG_INSTRUCTION_INPUTSPAM");
		}

		/// <summary>
		/// Binds the HUD the same way as the combo minigame: the local player only, with player 1
		/// or player 2 choosing the HUD parent.
		/// </summary>
		protected override void HandleGameStarted()
		{
			base.HandleGameStarted();
			if (!m_pcCtrl || !m_pcCtrl.actions || !(m_pcCtrl.actions.isLocalPlayer))
				return;
			if (PlayerData.IsPlayer1(GetComponentInParent<PCController>()))
			{
				if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>()) {
					hudInputSpam = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer1Parent.GetComponentInChildren<HudInputSpam>(true);
				}
			}
			else
			{
				if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>()) {
					hudInputSpam = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer2Parent.GetComponentInChildren<HudInputSpam>(true);
				}
			}

			if (hudInputSpam == null) {
				Debug.LogError("CANT FIND HUD INPUT SPAM");
			}

			if (hudInputSpam != null)
				hudInputSpam.Init(this);

			// Init returns at once while inputNeeded is below 1, which is the case until a
			// difficulty has set it.
			Init ();

		}

		// Use this for initialization
		void Start()
		{
			m_minigameDuration = defaultTimer;
		}

		#region Properties Methods

		#endregion
		public override void StartMinigame(MinigameSelection.MinigameDifficulty minigameDifficulty, float duration)
		{
			if (duration >= 0)
			{
				m_minigameDuration = duration;
			}

			SetDifficulty(minigameDifficulty);
			Init();
			StartCoroutine(InputSpamCoroutine());
		}

		/// <summary>
		/// With extraPusher, each difficulty takes the count one level below (Easy uses
		/// veryEasyInputNumber, VeryHard uses hardInputNumber); any other difficulty keeps the
		/// current target.
		/// </summary>
		void SetDifficulty(MinigameSelection.MinigameDifficulty minigameDifficulty)
		{
			if (SkillUpgraded())
			{
				switch (minigameDifficulty)
				{
					case MinigameSelection.MinigameDifficulty.VeryEasy:
						inputNeeded = veryEasyInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.Easy:
						inputNeeded = veryEasyInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.Normal:
						inputNeeded = easyInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.Hard:
						inputNeeded = normalInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.VeryHard:
						inputNeeded = hardInputNumber;
						break;
					default:
						break;
				}
			}
			else
			{
				switch (minigameDifficulty)
				{
					case MinigameSelection.MinigameDifficulty.VeryEasy:
						inputNeeded = veryEasyInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.Easy:
						inputNeeded = easyInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.Normal:
						inputNeeded = normalInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.Hard:
						inputNeeded = hardInputNumber;
						break;
					case MinigameSelection.MinigameDifficulty.VeryHard:
						inputNeeded = veryHardInputNumber;
						break;
					default:
						break;
				}
			}
		}

		bool SkillUpgraded()
		{
			if (!m_pcCtrl || !m_pcCtrl.actions || m_pcCtrl.actions.passiveSkillUpgrade == null)
				return false;

			return m_pcCtrl.actions.passiveSkillUpgrade.extraPusher;
		}

		/// <summary>
		/// Leaves all state untouched when inputNeeded is below 1.
		/// </summary>
		void Init()
		{
			if (inputNeeded < 1)
				return;

			minigameCompleted = false;
			minigameFailed = false;
			actualCount = 0;
			if (hudInputSpam != null)
				hudInputSpam.Init(this);
		}

IEnumerator InputSpamCoroutine()
		{
			yield return null;
			// Forces the modifier to 1, replacing any value given to SetModifier before the round
			// started, so each press adds exactly 1.
			m_modifier = 1f;
			
			if (hudInputSpam != null)
			{
				hudInputSpam.StartTimer();
				hudInputSpam.StartCompletionBar();
			}
			float duration = m_minigameDuration;
			string inputName = string.Empty;

			while (!minigameCompleted && !minigameFailed && duration > 0)
			{
				duration -= Time.deltaTime;
				
				// Pausing skips only the input reading; the countdown and the drain below still
				// run.
				if (!m_paused)
				{				
					if (m_pcCtrl)
                        inputName = (m_pcCtrl.inputHandler != null) ? m_pcCtrl.inputHandler.cancel : string.Empty;

					if(inputName != null && inputName != string.Empty && InputInterface.instance.GetButtonUp(inputName)) {
						OnMinigameFail ();
						yield return null;
						minigameFailed = true;
						yield break;
					}
					
					// Cleared every frame, so a press counts only on the frame its button is
					// released.
					m_buttonPressed = false;
					if (usedButton == UsedButton.A) {
						if (m_pcCtrl && m_pcCtrl.inputHandler) {				
							inputName = m_pcCtrl.inputHandler.use;
							if(inputName != null && inputName != string.Empty)
								m_buttonPressed = InputInterface.instance.GetButtonUp(inputName);
						}
					}
					else if (usedButton == UsedButton.X) {
						if (m_pcCtrl)
                            inputName = (m_pcCtrl.inputHandler) ? m_pcCtrl.inputHandler.forceUse : string.Empty;
						
						if(inputName != null && inputName != string.Empty)
							m_buttonPressed = InputInterface.instance.GetButtonUp(inputName);
					}
	
	                if (m_buttonPressed)
	                {
		        	   	actualCount += 1f * m_modifier;

        	            OnMinigameGoodInput();
	                    // For example, with inputNeeded 10 the tenth press (with no drain in
	                    // between) reaches 10 and ends the round.
	                    if (actualCount >= inputNeeded)
	                    {
	                        minigameCompleted = true;
			                OnMinigameSuccess();
		                    yield return null;
							minigameFailed = true;
							yield break;
	                    }
	                }
				}
                // Drain is applied after a press, so a press and one frame of drain can happen in
                // the same frame.
                if (emptyRatePerSec != 0)
                {
                    actualCount -= Time.deltaTime/emptyRatePerSec;
                }
                if (actualCount < 0)
                {
                    actualCount = 0;
                }
                yield return null;
			}
			// Reached only when the time runs out or a flag is set from elsewhere.
			OnMinigameFail();
			minigameFailed = true;
		}

		void OnMinigameGoodInput()
		{
			// Progress is the fill fraction, for example 5 of 10 gives 0.5.
			ProgressionUpdate(actualCount/inputNeeded);
		}
		
		void OnMinigameSuccess()
		{
			if (hudInputSpam)
				hudInputSpam.OnInputSpamSuccess();
		}

		void OnMinigameFail()
		{
			if (hudInputSpam)
				hudInputSpam.OnInputSpamFail();
		}

		#region Methods
		#endregion
		
		#region Private Methods
		#endregion 
	} 
}
