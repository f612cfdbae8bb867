/*
 * Runs a timed directional-combo minigame: it draws a random sequence of key entries, shows one
 * image per entry on the player's HUD, and checks each directional press against the next entry in
 * order. A match advances the count. A wrong press fails the round, unless the false-mistake
 * passive grants one pass. A cancel press or running out of time also fails it. HandleGameStarted
 * binds the local player's HudInputCombo, and one of the Start methods then rebuilds the combo
 * with InitCombo and launches InputComboCoroutine. The coroutine reports progress to the base
 * class and ends the round by setting minigameCompleted or minigameFailed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Inputs;
using dradelin.Game.Utility;
using dradelin.Core;
using dradelin.Game.GUI;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.Objects
{
	[AddComponentMenu("xlDev/Objects/InputCombo")]
	public class InputCombo : Minigame
	{
		#region Defines
		/// <summary>
		/// Stick or button readings beyond ±0.5 count as a direction; the input readers below
		/// return only -1, 0 or 1, so any press clears it.
		/// </summary>
		private const float joystickSensibilityThreshold = 0.5f;
		/// <summary>
		/// Duration used by Start until StartInputCombo or StartMinigame overrides it.
		/// </summary>
		private const float defaultTimer = 5f;

		#endregion
		
		#region Public variables
		[System.Serializable]
		public class PossibleInputs
		{
			/// <summary>
			/// Only inputs[0] is compared with the player's direction, and it is compared against
			/// arrow KeyCodes, so it must be one of the four arrows to ever match.
			/// </summary>
			public KeyCode[] inputs;
			public PossibleInputs()
			{

			}
		}
		public class DifficultyTable
		{
			public MinigameSelection.MinigameDifficulty minigameDifficulty;
		}

		/// <summary>
		/// SetDifficulty copies one of these into m_comboLenght; with the experiencedHack upgrade
		/// each difficulty uses the value one level below it.
		/// </summary>
		public int veryEasyComboLenght;
		public int easyComboLenght;
		public int normalComboLenght;
		public int hardComboLenght;
		public int veryHardComboLenght;

		public float failDuration = 2;
		public GameObject m_ImageGO;
		/// <summary>
		/// Index-parallel with spr: GenerateKey uses one random index for both arrays, so spr needs
		/// at least as many sprites as this array has entries.
		/// </summary>
		public PossibleInputs[] m_possibleInputs;
		public Sprite[] spr;
		#endregion
		#region Properties

		#region Private Vars 
		
		
		#endregion
		
		#region Public Vars
		
		
		#endregion
		
		#region Private Get Set

		#endregion

		#endregion 

		#region Private Vars
		private HudInputCombo hudInputCombo = null;
		/// <summary>
		/// Latch so that one press is handled once; further non-neutral readings are ignored until
		/// a frame reads neutral on both axes.
		/// </summary>
		private bool axisWasUsed = false;
		/// <summary>
		/// Set by the first wrong press when the false-mistake passive is active; InitCombo clears
		/// it, so the pass applies once per combo.
		/// </summary>
		private bool failedOnce = false;
		/// <summary>
		/// Starts at 4 and is changed by StartInputCombo or SetDifficulty; a value below 1 makes
		/// InitCombo return without rebuilding.
		/// </summary>
		private int m_comboLenght = 4;
		#endregion
		#region Public Get Set
		public List<PossibleInputs> m_comboList { get; set; }
		public List<GameObject> m_ImageArray { get; set; }
		/// <summary>
		/// Index in m_comboList of the next expected entry, which is also the number of entries
		/// already accepted.
		/// </summary>
		public int actualCount { get; set; }
		#endregion

		protected override void Awake()
		{
			base.Awake();
			instruction = ExternalFilesManager.FindTextFromTagInFile("IngameActions", "IG_INSTRUCTION_INPUTCOMBO");
		}

		/// <summary>
		/// Only the local player binds a HUD: player 1 uses HudPlayer1Parent and any other player
		/// uses HudPlayer2Parent, and the true argument lets it find an inactive HudInputCombo.
		/// </summary>
		protected override void HandleGameStarted()
		{
			base.HandleGameStarted();
			if (!m_pcCtrl || !m_pcCtrl.actions || !(m_pcCtrl.actions.isLocalPlayer))
				return;
			if (PlayerData.IsPlayer1(GetComponentInParent<PCController>()))
			{
				if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>()) {
					hudInputCombo = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer1Parent.GetComponentInChildren<HudInputCombo>(true);
				}
			}
			else
			{
				if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>()) {
					hudInputCombo = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer2Parent.GetComponentInChildren<HudInputCombo>(true);
				}
			}
			if (hudInputCombo == null) {
				Debug.LogError("CANT FIND HUD INPUT COMBO");
			}

			if (hudInputCombo != null)
				hudInputCombo.Init(this);
		}
		// Use this for initialization
		void Start()
		{
			// Builds a combo with the default time but starts no coroutine, so no input is read
			// until a Start method runs.
			m_minigameDuration = defaultTimer;

			InitCombo();
		}

		#region Properties Methods
		#endregion

		#region Methods
		public void StartInputCombo(float comboDuration)
		{
			m_minigameDuration = comboDuration;
			InitCombo();
			StartCoroutine(InputComboCoroutine());
		}

		/// <summary>
		/// A negative duration or a length of 0 or less keeps the previous value; for example (0,
		/// 3f) keeps the length and sets 3 seconds.
		/// </summary>
		public void StartInputCombo(int comboLenght, float comboDuration)
		{
			if (comboDuration >= 0)
			{
				m_minigameDuration = comboDuration;
			}
			if (comboLenght > 0)
			{
				m_comboLenght = comboLenght;
			}
			InitCombo();
			StartCoroutine(InputComboCoroutine());
		}

		public override void StartMinigame(MinigameSelection.MinigameDifficulty minigameDifficulty, float duration)
		{
			if (duration >= 0)
			{
				m_minigameDuration = duration;
			}

			SetDifficulty(minigameDifficulty);

			InitCombo();
			StartCoroutine(InputComboCoroutine());
		}

		/// <summary>
		/// With experiencedHack, Easy uses veryEasyComboLenght, Normal uses easy, Hard uses normal
		/// and VeryHard uses hard, while VeryEasy is unchanged; any other value keeps the current
		/// length.
		/// </summary>
		void SetDifficulty(MinigameSelection.MinigameDifficulty minigameDifficulty)
		{
			if (SkillUpgraded())
			{
				switch (minigameDifficulty)
				{
					case MinigameSelection.MinigameDifficulty.VeryEasy:
						m_comboLenght = veryEasyComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.Easy:
						m_comboLenght = veryEasyComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.Normal:
						m_comboLenght = easyComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.Hard:
						m_comboLenght = normalComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.VeryHard :
						m_comboLenght = hardComboLenght;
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
						m_comboLenght = veryEasyComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.Easy:
						m_comboLenght = easyComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.Normal:
						m_comboLenght = normalComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.Hard:
						m_comboLenght = hardComboLenght;
						break;
					case MinigameSelection.MinigameDifficulty.VeryHard :
						m_comboLenght = veryHardComboLenght;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// False when the controller, its actions or the upgrade data is missing; otherwise returns
		/// the experiencedHack flag.
		/// </summary>
		bool SkillUpgraded()
		{
			if (!m_pcCtrl || !m_pcCtrl.actions || m_pcCtrl.actions.passiveSkillUpgrade == null)
				return false;

			return m_pcCtrl.actions.passiveSkillUpgrade.experiencedHack;
		}

		/// <summary>
		/// Same guard as SkillUpgraded, but it reads the falseMistake flag that enables the
		/// one-time pass.
		/// </summary>
		bool CanFailOnce()
		{
			if (!m_pcCtrl || !m_pcCtrl.actions || m_pcCtrl.actions.passiveSkillUpgrade == null)
				return false;

			return m_pcCtrl.actions.passiveSkillUpgrade.falseMistake;
		}

		/// <summary>
		/// Resets the round state, then destroys the image objects from the previous round before
		/// making a new list, so stale images do not stay on the HUD.
		/// </summary>
		void InitCombo()
		{
			if (m_comboLenght < 1)
				return;

			minigameCompleted = false;
			minigameFailed = false;
			failedOnce = false;
			actualCount = 0;
			m_comboList = new List<PossibleInputs>();
			m_comboList.Clear();
			if (m_ImageArray != null && m_ImageArray.Count > 0) {
				for (int i = 0; i < m_ImageArray.Count; i++)
				{
					Destroy(m_ImageArray[i]);
				}
			}
			m_ImageArray = new List<GameObject>();
			m_ImageArray.Clear();

			// Each call to GenerateKey also adds one image when m_ImageGO is set, so the images
			// line up with m_comboList by index.
			for (int i = 0; i < m_comboLenght; i++)
			{
				m_comboList.Add(GenerateKey(i));
			}

			// Re-running Init lets the HUD pick up the new list and images before it resizes them.
			if (hudInputCombo != null) {
				hudInputCombo.Init(this);
				hudInputCombo.ResizeHUDElements();
			}
		}

		/// <summary>
		/// Returns null when no inputs are configured. Random.Range with ints excludes the upper
		/// bound, so with 3 entries the index is 0, 1 or 2.
		/// </summary>
		PossibleInputs GenerateKey(int i)
		{
			if (m_possibleInputs == null || m_possibleInputs.Length == 0)
				return null;

			int sprNum = Random.Range(0, m_possibleInputs.Length);
			if (m_ImageGO != null)
			{
				GameObject go = Instantiate(m_ImageGO) as GameObject;
				// Without a HUD rect the image is left unparented.
				if (hudInputCombo && hudInputCombo.rect)
				{
                    go.transform.SetParent(hudInputCombo.rect.transform);
				}
				if (go.GetComponent<UnityEngine.UI.Image>() != null) {
					go.GetComponent<UnityEngine.UI.Image>().sprite = spr[sprNum];
					go.GetComponent<UnityEngine.UI.Image>().color = Color.white;
				}

				m_ImageArray.Add(go);

			}
			return m_possibleInputs[sprNum];

		}

		
		IEnumerator InputComboCoroutine()
		{
			// Waits one frame before starting the HUD timer and bar.
			yield return null;
			if (hudInputCombo != null)
			{
				hudInputCombo.StartTimer();
				hudInputCombo.StartCompletionBar();
			}

			float duration = m_minigameDuration;
			float v = 0;
			float h = 0;
			axisWasUsed = false;
		
			string inputName = string.Empty;

			// The countdown keeps running while paused; pausing only stops the input checks.
			while (!minigameCompleted && !minigameFailed && duration > 0)
			{
				duration -= Time.deltaTime;
				if (m_comboList == null || m_comboList.Count == 0 || m_possibleInputs == null || m_possibleInputs.Length == 0)
				{
					yield break;
				}
				if (m_pcCtrl)
					inputName = (m_pcCtrl.inputHandler != null) ? m_pcCtrl.inputHandler.cancel : string.Empty;
				
				// Releasing cancel fails the round at once, without the failDuration wait used for
				// a wrong press.
				if(!m_paused && !string.IsNullOrEmpty(inputName) && InputInterface.instance.GetButtonUp(inputName))
				{
					hudInputCombo.SendMessage("OnInputComboFail", SendMessageOptions.DontRequireReceiver);
					OnInputComboFail();
					yield return null;
					if (hudInputCombo)
						hudInputCombo.ClosePanel();

					minigameFailed = true;
					yield break;
				}

				// These read button-down events, so they are nonzero only on the frame a button
				// goes down.
				v = GetVerticalInput(m_pcCtrl.inputHandler);
				h = GetHorizontalInput(m_pcCtrl.inputHandler);

				if (!m_paused && (v > joystickSensibilityThreshold || v < -joystickSensibilityThreshold || h > joystickSensibilityThreshold || h < -joystickSensibilityThreshold))
				{
					if (!axisWasUsed)
					{
						if (!minigameFailed)
						{
							// KeyCode.A marks a neutral axis; the check passes when either axis
							// shows a direction, and if both do, a match on either one counts.
							if (GetInputKeyCodeVertical(v) != KeyCode.A || GetInputKeyCodeHorizontal(h) != KeyCode.A)
							{
								if(GetInputKeyCodeVertical(v) == m_comboList[actualCount].inputs[0] || GetInputKeyCodeHorizontal(h) == m_comboList[actualCount].inputs[0])
								{
									if(OnGoodInput())
									{
										yield break;
									}
								}
								else if (CanFailOnce() && !failedOnce)
								{
									// The wrong press is accepted and advances actualCount as if
									// it matched.
									failedOnce = true;
									if(OnGoodInput(true))
									{
										yield break;
									}

								}
								else
								{
									if (hudInputCombo)
                                        hudInputCombo.OnInputComboFail();

									OnInputComboFail();
									// Keeps the failure on screen for failDuration seconds before
									// the panel closes and the failure flag is set.
									yield return new WaitForSeconds(failDuration);
									if (hudInputCombo)
										hudInputCombo.ClosePanel();

									minigameFailed = true;
									yield break;
								}
							}
						}
						// Set even when no direction qualified, so the same held reading cannot be
						// tested twice.
						axisWasUsed = true;
					}

				}
				else
				{
					axisWasUsed = false;
				}
				yield return null;
			}
			// Reached only when the time runs out or a flag is set from elsewhere, because every
			// other exit inside the loop uses yield break.
			if (hudInputCombo)
				hudInputCombo.SendMessage("OnInputComboFail", SendMessageOptions.DontRequireReceiver);
			OnInputComboFail();
			if (hudInputCombo)
				hudInputCombo.ClosePanel();

			minigameFailed = true;
		}

		/// <summary>
		/// Maps a value to an arrow, with KeyCode.A meaning inside the dead zone; for example 0.8
		/// gives UpArrow, -0.8 gives DownArrow and 0 gives A.
		/// </summary>
		private KeyCode GetInputKeyCodeVertical(float value)
		{
			if (value > joystickSensibilityThreshold)
				return KeyCode.UpArrow;

			if (value < - joystickSensibilityThreshold)
				return KeyCode.DownArrow;

			return KeyCode.A;
		}

		private KeyCode GetInputKeyCodeHorizontal(float value)
		{
			if (value > joystickSensibilityThreshold)
				return KeyCode.RightArrow;

			if (value < - joystickSensibilityThreshold)
				return KeyCode.LeftArrow;

			return KeyCode.A;
		}

		/// <summary>
		/// Counts the press first, then compares the count with the list size. With 4 entries, the
		/// fourth good press makes actualCount 4, which sets minigameCompleted and returns true so
		/// the coroutine stops. A false-mistake pass uses its own HUD call instead of the
		/// good-input message.
		/// </summary>
		bool OnGoodInput(bool falseMistake = false)
		{
            actualCount++;

			if (!falseMistake) {
				hudInputCombo.SendMessage ("OnInputComboGoodInput", SendMessageOptions.DontRequireReceiver);
			}
			else {
				hudInputCombo.OnFasleMistake();
			}
                OnInputComboGoodInput ();
			if (m_comboList.Count == actualCount)
			{
				minigameCompleted = true;
				hudInputCombo.SendMessage ("OnInputComboSuccess", SendMessageOptions.DontRequireReceiver);
				OnInputComboSuccess ();
				return true;
			}
			return false;
		}

		float GetVerticalInput(InputHandler inputHandler)
		{
			if (!inputHandler)
				return .0f;

			// When several buttons are held, the later checks win, so down overrides up in this
			// method and left overrides right in the one below. Where a pad gives both directions
			// one axis name, the sign of that axis tells them apart.
			float value = .0f;
			string tmp = inputHandler.MinigameUp;

			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(inputHandler.MinigameUp))
				{
					value = 1;
				}
			}
			tmp = inputHandler.MinigameUp2;
			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					value = 1;
				}
			}
			tmp = inputHandler.MinigameDown;
			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					// When down and up share one axis name, the raw axis sign decides the
					// direction; for example -0.9 gives -1 and 0.7 gives 1.
					value = tmp == inputHandler.MinigameUp ? Mathf.Sign(InputInterface.instance.GetAxisRaw(tmp)) : -1;
				}
			}
			tmp = inputHandler.MinigameDown2;
			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					value = -1;
				}
			}
			return value;
		}

		float GetHorizontalInput(InputHandler inputHandler)
		{
			if (!inputHandler)
				return .0f;

			float value = .0f;
			string tmp = inputHandler.MinigameRight;

			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					value = 1;
				}
			}
			tmp = inputHandler.MinigameRight2;
			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					value = 1;
				}
			}
			tmp = inputHandler.MinigameLeft;
			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					value = tmp == inputHandler.MinigameRight ? Mathf.Sign(InputInterface.instance.GetAxisRaw(tmp)) : -1;
				}
			}
			tmp = inputHandler.MinigameLeft2;
			if (!string.IsNullOrEmpty(tmp))
			{
				if (InputInterface.instance.GetButtonDown(tmp))
				{
					value = -1;
				}
			}
			return value;
		}

		void OnInputComboGoodInput()
		{
			// Reports the fraction done, for example 1 of 4 gives 0.25; m_comboLenght equals the
			// list count after a successful InitCombo.
			ProgressionUpdate((float)actualCount/(float)m_comboLenght);

		}

		void OnInputComboSuccess ()
		{
		}

		void OnInputComboFail()
		{
		}

		#endregion
		
		#region Private Methods
		
		#endregion 
	}
}
