/*
 * Drives the local stealth player's character: each frame Update reads the player's input for the
 * configured control type and turns it into move, walk, run or cancel requests on the sibling
 * PCStealthAI, and SpawnSoundvolume emits periodic noise volumes while running. Global game events
 * and Unity messages (touch, trigger, minigame and hack callbacks) update the shared disabled,
 * pausedDisabled and caught flags and the player's HUD widgets. Hack stop and medal notifications
 * travel as a networked command from the owning client to the server and then as an RPC to every
 * client; in local multiplayer they skip the network and update the HUD directly. CoPostUpdate
 * runs after every frame's Update to age the per-frame use flags.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

using System.Collections;

using dradelin.Core;
using dradelin.Game.FX;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Utility;
using dradelin.Game.Objects;
using dradelin.Game.Networking;

using dradelin.Engine;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.Sense;
using Object = UnityEngine.Object;

//----------------------------------------------------------------------------------------------------------------------------

namespace dradelin.Game.Actors.PC
{
[AddComponentMenu("xlDev/Actors/PC/Stealth Action")]
public class PCStealthAction : PCAction
{
	/// <summary>
	/// Holds the stealth player's passive upgrade values; the only effect shown is shrinking the
	/// run noise footprint through SetSneakyStepPercent.
	/// </summary>
	public class PassiveStealthSkillUpgrade : PassiveSkillUpgrade
	{
		public bool stubborn = false;

		//----------------------------------------------------------------------------------------------------------------------------

		protected float sneakyStepPercent;

		//----------------------------------------------------------------------------------------------------------------------------

		public float GetSneakyStepPercent()
		{
			return sneakyStepPercent;
		}

		/// <summary>
		/// Stores the percent and, when an action is given, applies it at once as a multiplier on
		/// that action's runNoiseMaxSize.
		/// </summary>
		public void SetSneakyStepPercent(PCStealthAction stealthAction, float percent)
		{
			sneakyStepPercent = percent;
			// With a null action only the stored value changes and the noise size is left as it
			// is.
			if (!stealthAction) return;

			// The multiplier builds on whatever scaling came before, so calling this twice with
			// 0.5 leaves a quarter of the original X and Z size.
			stealthAction.ReduceNoiseVoluleSize(sneakyStepPercent);
		}
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public HudMedalProgressBar		hudMedalProgress { get; set; }

	//----------------------------------------------------------------------------------------------------------------------------

	public float doubleClickRunThreshold = 1.1f;

	/// <summary>
	/// Seconds of running between two noise volumes; FormerlySerializedAs lets data saved under the
	/// name hearingVolumeInterval load into this field.
	/// </summary>
	[FormerlySerializedAs("hearingVolumeInterval")]
	public float noiseVolumeInterval = 0.2f;

	/// <summary>
	/// Size handed to each spawned run noise volume; X and Z can be scaled down by the passive
	/// upgrade while Y is never changed.
	/// </summary>
	public Vector3 runNoiseMaxSize = new Vector3(6.0f, 1.0f, 6.0f);

	[FormerlySerializedAs("showWalkVolume")]
	public bool showWalkNoise = true;

	[FormerlySerializedAs("showRunVolume")]
	public bool showRunNoise = true;

	//----------------------------------------------------------------------------------------------------------------------------

	private const float turningSpeed = 5.0f;

	//----------------------------------------------------------------------------------------------------------------------------

	public bool isRunning { get; set; }

	/// <summary>
	/// isWalking and isRunning are kept mutually exclusive by every branch that sets one of them
	/// true.
	/// </summary>
	public bool isWalking { get; set; }

	/// <summary>
	/// True only during the frame in which the use button went down; CoPostUpdate clears it at the
	/// end of that frame.
	/// </summary>
	public bool isUsing { get; set; }

	/// <summary>
	/// Mirrors whether the use button is being held, as read in Update.
	/// </summary>
	public bool usePressed { get; set; }

	/// <summary>
	/// Value of usePressed as it stood at the end of the previous frame, copied by CoPostUpdate.
	/// </summary>
	public bool useWasPressed { get; set; }

	public PassiveStealthSkillUpgrade passiveSkillUpgrade { get; set; }

	//----------------------------------------------------------------------------------------------------------------------------

	protected Collider								col;
	protected HUD									m_Hud = null;
	protected HudMail								m_HudMail = null;
	protected HudActionPanel						m_HUDActionPanel = null;

	/// <summary>
	/// Set by DoActionCrouch and read back through Sneaking; OnEnable clears it.
	/// </summary>
	private bool									wasSneaking = false;
	/// <summary>
	/// Holds isUsing from the previous frame, so it is true during the frame after a use press.
	/// </summary>
	public bool 									wasUsing = false;
	/// <summary>
	/// Last right-button state in gamepad type 2, so walk is requested only when the button changes
	/// to pressed, not while it is held.
	/// </summary>
	private bool									wasGamePadWalking = false;
	/// <summary>
	/// Last right-trigger value in gamepad type 2, compared the same way to detect a change to a
	/// full press.
	/// </summary>
	private float									wasGamePadRunning = 0f;

	/// <summary>
	/// Update calls methods on GPSettings and stealthAI without null checks, so both components
	/// must sit on the same GameObject.
	/// </summary>
	private PCGamePadSettings						GPSettings = null;
	private PCStealthAI								stealthAI = null;
	/// <summary>
	/// Source of reusable noise volumes; without it no run noise is spawned.
	/// </summary>
	private NoiseVolumePool							noisePool = null;

	/// <summary>
	/// Set in control type 3 when the stick moved this frame, so the next frame first recentres the
	/// target before applying the new input.
	/// </summary>
	private bool									t3moved = false;

	private FXManager								m_fxManager = null;

	//----------------------------------------------------------------------------------------------------------------------------

	private IEnumerator								m_CoPostUpdate = null;
	/// <summary>
	/// Non-null while MinigameStartCoroutine runs, which keeps DoTriggerMinigame from starting a
	/// second one.
	/// </summary>
	private Coroutine								InputComboCR = null;

	/// <summary>
	/// Seconds of running accumulated since the last noise volume; it is not reset when running
	/// stops.
	/// </summary>
	private float									noiseVolumeTimer = 0f;

	/// <summary>
	/// True when the last movement came from a gamepad, false after keyboard movement or any touch
	/// input.
	/// </summary>
	public bool												gamePadUsed;

	/// <summary>
	/// Message ids for the two commands and two RPCs, set in the static constructor and used both
	/// to send and to route incoming messages.
	/// </summary>
	private static int kCmdCmdStopHack;
	private static int kRpcRpcStopHack;
	private static int kCmdCmdNotifyMedalAction;
	private static int kRpcRpcNotifyMedalAction;

	//----------------------------------------------------------------------------------------------------------------------------

	public bool Sneaking
	{
		// Reports the last state passed to DoActionCrouch.
		get	{ return wasSneaking; }
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public IEnumerator CoPostUpdate()
	{
		// Waiting for the end of the frame places each loop pass after every Update, so isUsing
		// stays true for the whole frame it was set in.
		yield return new WaitForEndOfFrame();

		// Ends once the component is disabled; OnDisable also stops the coroutine directly.
		while (this.enabled)
		{
			// Order matters: the previous-frame copies are taken before isUsing is cleared,
			// otherwise wasUsing would always read false.
			useWasPressed = usePressed;
			wasUsing = isUsing;
			isUsing = false;

			yield return new WaitForEndOfFrame();
		}
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public void OnEnable()
	{
		// Resets movement and use state so a re-enabled component does not resume stale walking,
		// running or using.
		isRunning = false;
		isWalking = false;
		wasSneaking = false;
		wasUsing = isUsing = false;

		// The enumerator is kept so OnDisable can stop this exact coroutine instance.
		this.m_CoPostUpdate = CoPostUpdate();
		StartCoroutine(this.m_CoPostUpdate);
	}

	/// <summary>
	/// Stopping here keeps a disabled component from leaving a coroutine behind that a later
	/// OnEnable would run alongside its own.
	/// </summary>
	public void OnDisable()
	{
		if (this.m_CoPostUpdate != null) StopCoroutine(this.m_CoPostUpdate);
		this.m_CoPostUpdate = null;
	}

	//----------------------------------------------------------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();

		// These are static events, so each subscription must be removed in OnDestroy; otherwise
		// handlers would still be called on a destroyed component.
		GameEvents.GameEnded += HandleGameEnded;
		GameEvents.EndMissionDialog += HandleGameEnded;

		GameEvents.PlayerInJail += this.HandlePlayerInJail;
		GameEvents.PlayerEscaped += this.HandlePlayerEscaped;

		GameEvents.PlayerInSight += this.HandlePlayerInSight;
		GameEvents.PlayerCaught += this.HandlePlayerCaught;

		GameEvents.PausePlayerCtrl += HandlePausePlayerCtrl;
		GameEvents.ResumePlayerCtrl += HandleResumePlayerCtrl;

		// A fresh upgrade object per component, with a sneaky step percent of zero until
		// SetSneakyStepPercent is called.
		this.passiveSkillUpgrade = new PassiveStealthSkillUpgrade();
	}

	/// <summary>
	/// Unsubscribes every handler added in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		GameEvents.ResumePlayerCtrl -= HandleResumePlayerCtrl;
		GameEvents.PausePlayerCtrl -= HandlePausePlayerCtrl;

		GameEvents.PlayerCaught -= this.HandlePlayerCaught;
		GameEvents.PlayerInSight -= this.HandlePlayerInSight;

		GameEvents.PlayerEscaped -= this.HandlePlayerEscaped;
		GameEvents.PlayerInJail -= this.HandlePlayerInJail;

		GameEvents.EndMissionDialog -= HandleGameEnded;
		GameEvents.GameEnded -= HandleGameEnded;

		base.OnDestroy();
	}

	/// <summary>
	/// Outside the hacker tutorial, pausing pulls the movement target back onto the character and
	/// blocks input through pausedDisabled.
	/// </summary>
	private void HandlePausePlayerCtrl()
	{
		if (PlayerAccount.IsHackerTutorial())
			return;

		this.stealthAI.TargetToCharacter();
		pausedDisabled = true;
	}

	/// <summary>
	/// Only clears the pause flag; the target stays where pausing left it.
	/// </summary>
	private void HandleResumePlayerCtrl()
	{
		pausedDisabled = false;
	}

	/// <summary>
	/// Looks up the HUD and sibling components once the scene is built; HandleGameStart and the
	/// minigame coroutine can choose the HUD again later.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		// GetComponent runs twice, once to test and once to assign; without a HUD component m_Hud
		// stays null and the HUD handlers later return early.
		if (GUIManager.instance != null && GUIManager.instance.HUD.GetComponent<HUD>()) m_Hud = GUIManager.instance.HUD.GetComponent<HUD>();

		// Player 1 takes the stealth agent widget under the player-1 HUD parent, anyone else the
		// one under the player-2 parent; a widget set earlier is kept.
		if (PlayerData.IsPlayer1(this.m_pcCtrl))
		{
			if (!this.currentPlayerHUD && m_Hud)
				this.currentPlayerHUD = this.m_Hud.HudPlayer1Parent.GetComponentInChildren<HudStealthAgent>(true);
		}
		else
		{
			if (!this.currentPlayerHUD && m_Hud)
				this.currentPlayerHUD = this.m_Hud.HudPlayer2Parent.GetComponentInChildren<HudStealthAgent>(true);
		}

		this.GPSettings = GetComponent<PCGamePadSettings> ();
		this.stealthAI = GetComponent<PCStealthAI> ();
		this.noisePool = GetComponent<NoiseVolumePool> ();
		this.m_fxManager = GetComponent<FXManager> ();

		// Clears the edge-detection memory so the first press after start counts as a change.
		this.wasGamePadWalking = false;
		this.wasGamePadRunning = 0f;
		this.gamePadUsed = false;
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public override void Update()
	{
		base.Update();

		// Only the owning client reads input; remote copies only run the base update.
		if (!isLocalPlayer) return;

		// Input is ignored unless the AI is in its Controlled state.
		if (this.stealthAI.ActionState != PCStealthAI.AIState.Controlled) return;

		// While disabled or paused no input is read, and isUsing is forced false so a use cannot
		// be registered.
		if (this.disabled || this.pausedDisabled)
		{
			this.isUsing = false;
			return;
		}
	
		// An empty or missing binding leaves usePressed at its last value and only clears isUsing.
		string usePressedInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.use : string.Empty;
		if (usePressedInput != null && usePressedInput != string.Empty)
		{
			this.isUsing = InputInterface.instance.GetButtonDown(usePressedInput);
			this.usePressed = InputInterface.instance.GetButton(usePressedInput);
		}
		else
			this.isUsing = false;

		// set actions
		if (GPSettings.isType1() || GPSettings.isType2())
		{
			// Types 1 and 2 move a target with the stick; a nonzero axis moves it, while a stick
			// at rest makes the target come back unless disableTargetComingBack is set.
			float horizontal = InputInterface.instance.GetAxis (m_pcCtrl.inputHandler.horizontal);
			float vertical = InputInterface.instance.GetAxis (m_pcCtrl.inputHandler.vertical);

			if (horizontal < 1 || horizontal > -1 || vertical < 1 || vertical > -1) { 
				float[] moveArray = new float[2];
				moveArray [ 0 ] = horizontal;
				moveArray [ 1 ] = vertical;

				// gamePadUsed follows isKeyboard, which checks specific held keys rather than
				// which device produced the axis.
				if ( horizontal != 0 || vertical != 0 ) {
					if (this.isKeyboard ()) {
						this.gamePadUsed = false;
					}
					else {
						this.gamePadUsed = true;
					}
					this.stealthAI.DoActionMoveGamePadTarget ( moveArray );
				}
				else if ( horizontal == 0 && vertical == 0 && !GPSettings.disableTargetComingBack ) {
					this.stealthAI.NoGamePadAction ( moveArray );
				}
				// Type 1 repeats the walk or run request every frame the button is held or the
				// trigger is at exactly 1.
				if ( GPSettings.isType1() ) {
					bool rightButton = false;
					string rightButtonInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.rightButton : string.Empty;
					if (rightButtonInput != null && rightButtonInput != string.Empty) {
						rightButton = InputInterface.instance.GetButton(rightButtonInput);
					}
					// A walk request wins over a run only when the trigger is not also fully
					// pressed, since the trigger check runs after it and overwrites the flags.
					if ( rightButton ) {
						this.stealthAI.DoActionGamePadClicToWalk ();
						this.isWalking = true;
						this.isRunning = false;
					}

					float triggerRight = 0f;
					string rightTrigerInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.rightTrigger : string.Empty;
					if (rightTrigerInput != null && rightTrigerInput != string.Empty)
					{
						triggerRight = InputInterface.instance.GetAxis(rightTrigerInput);
					}
					// Only an exact reading of 1 counts; a partly pressed trigger does nothing.
					if ( triggerRight == 1f ) {
						this.stealthAI.DoActionGamePadClicToRun ();
						this.isRunning = true;
						this.isWalking = false;
					}
				}
				else if ( GPSettings.isType2() ) {
					bool rightButton = false;
					string rightButtonInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.rightButton : string.Empty;
					if (rightButtonInput != null && rightButtonInput != string.Empty) {
						rightButton = InputInterface.instance.GetButton(rightButtonInput);
					}
					// Type 2 reacts only to changes: holding the button sends one walk request,
					// and releasing only updates the stored state.
					if ( rightButton != this.wasGamePadWalking ) {
						this.wasGamePadWalking = rightButton;
						if ( rightButton ) {
							this.stealthAI.DoActionGamePadClicToWalk ();
							this.isWalking = true;
							this.isRunning = false;
						}
					}

					float triggerRight = 0f;
					string rightTrigerInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.rightTrigger : string.Empty;
					if (rightTrigerInput != null && rightTrigerInput != string.Empty)
					{
						triggerRight = InputInterface.instance.GetAxis(rightTrigerInput);
					}
					// A trigger moving from 0.5 to 1 sends a run request, but staying at 1 sends
					// nothing more.
					if (  triggerRight != this.wasGamePadRunning ) {
						this.wasGamePadRunning = triggerRight;
						if ( triggerRight == 1f ) {
							this.stealthAI.DoActionGamePadClicToRun ();
							this.isRunning = true;
							this.isWalking = false;
						}
					}
				}

				// Holding cancel recentres the target on the character and stops both walking and
				// running, for types 1 and 2 alike.
				string cancelInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.cancel : string.Empty;
				if (cancelInput != null && cancelInput != string.Empty)
				{
					if (InputInterface.instance.GetButton(cancelInput))
					{
						this.stealthAI.TargetToCharacter();
						this.isWalking = false;
						this.isRunning = false;
					}
				}

				// The left button recentres only the gamepad target, leaving walk and run flags
				// untouched.
				string gamePadTargetInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.leftButton : string.Empty;
				if (gamePadTargetInput != null && gamePadTargetInput != string.Empty)
				{
					if (InputInterface.instance.GetButton(gamePadTargetInput))
					{
						this.stealthAI.GamePadTargetToCharacter();
					}
				}
			}
		}
		// Type 3 steers the character directly: the stick drives walk or run each frame and the
		// target is recentred between frames.
		if ( GPSettings.isType3() ) {
			// Left Shift acts as a run modifier alongside the right trigger.
			bool shift = Input.GetKey (KeyCode.LeftShift);

			float triggerRight = 0f;
			string rightTrigerInput = m_pcCtrl.inputHandler.rightTrigger;
			if (rightTrigerInput != null && rightTrigerInput != string.Empty)
			{
				// Any nonzero result counts as pressed in the branch below.
				triggerRight = this.ProcessXboxPS4Trigger(rightTrigerInput);
			}

			float horizontal = 0f;
			string horizontalInput = m_pcCtrl.inputHandler.horizontal;
			if (horizontalInput != null && horizontalInput != string.Empty)
			{
				horizontal = InputInterface.instance.GetAxis(horizontalInput);
			}

			float vertical = 0f;
			string verticalInput = m_pcCtrl.inputHandler.vertical;
			if (verticalInput != null && verticalInput != string.Empty)
			{
				vertical = InputInterface.instance.GetAxis(verticalInput);
			}

			if (horizontal < 1 || horizontal > -1 || vertical < 1 || vertical > -1) 
			{
				float[] moveArray = new float[2];
				moveArray [ 0 ] = horizontal;
				moveArray [ 1 ] = vertical;
				
				// Runs the frame after movement: it clears walk and run and recentres the target,
				// so releasing the stick stops the character within one frame.
				if ( t3moved ) {
					if (this.isKeyboard ()) {
						this.gamePadUsed = false;
					}
					else {
						this.gamePadUsed = true;
					}
					this.isWalking = false;
					this.isRunning = false;
					this.stealthAI.TargetToCharacter();
					this.t3moved =false;
				}
				// With the stick still moved, the recentre above is followed at once by a new walk
				// or run request, and t3moved is set again for the next frame.
				if (horizontal != 0 || vertical != 0) 
				{
					if (this.isKeyboard ()) {
						this.gamePadUsed = false;
					}
					else {
						this.gamePadUsed = true;
					}
					this.t3moved =true;
					// With autoRun set this walk branch is taken whatever the trigger or Shift
					// show, so the run branch below never applies.
					if ( ( triggerRight == 0f && !shift ) || GPSettings.autoRun ) {
						this.isWalking = true;
						this.isRunning = false;
						this.stealthAI.DoActionGamePadWalk ( moveArray );
					}
					else if ( triggerRight != 0f || shift ) {
						if (!GPSettings.autoRun) {
							this.isWalking = false;
							this.isRunning = true;
							this.stealthAI.DoActionGamePadRun ( moveArray );
						}
					}
				}
			}
		}

		// Runs after all input handling so a run started this frame already counts toward the
		// noise timer.
		SpawnSoundvolume ();
	}

	/// <summary>
	/// With PlayStation device icons the axis is shifted up by 1, so a reading of -1 gives 0 and a
	/// reading of 0 gives 1; other devices return the axis as read.
	/// </summary>
	private float ProcessXboxPS4Trigger(string inputName) {
		if (PlayerData.instance.deviceIcons == PlayerData.DeviceIcons.Playstation) {
			return 1.0f + InputInterface.instance.GetAxis(inputName);
		}
		else {
			return InputInterface.instance.GetAxis(inputName);
		}
	}

	protected override void HandleGameStart()
	{
		base.HandleGameStart();

		// Set the correct HUD instance here
		if (PlayerData.IsPlayer1(m_pcCtrl)) {

			// Player 1 keeps a HUD widget that was already set, while player 2 always takes the
			// one under the player-2 parent.
			if (!this.currentPlayerHUD && GUIManager.instance && GUIManager.instance.HUD && GUIManager.instance.HUD.GetComponent<HUD>()) {
				this.currentPlayerHUD = GUIManager.instance.HUD.GetComponent<HUD>().HudPlayer1Parent.GetComponentInChildren<HudStealthAgent>(true);
			}
		}
		else {
			if (GUIManager.instance && GUIManager.instance.HUD && GUIManager.instance.HUD.GetComponent<HUD>()) {
				this.currentPlayerHUD = GUIManager.instance.HUD.GetComponent<HUD>().HudPlayer2Parent.GetComponentInChildren<HudStealthAgent>(true);
			}
		}

		if (GUIManager.instance && GUIManager.instance.HUD && GUIManager.instance.HUD.GetComponent<HUD>()) {
			// The action panel index comes from PlayerData.stealth, not from this component's
			// controller: 0 when that is player 1, otherwise 1.
			int idx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;
			this.m_HUDActionPanel = GUIManager.instance.HUD.GetComponent<HUD>().hudActionPanel[idx];
		}
	}

	protected override void HandleGameInit()
	{
		base.HandleGameInit();

		// Physics.IgnoreLayerCollision changes a setting for the whole physics scene, so on
		// non-owning clients player and enemy layers pass through walls, doors, furniture and
		// Default, while the owner restores collisions; the last instance to run this decides the
		// state.
		if (!isLocalPlayer) {
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("wall"), true);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("door"), true);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("Default"), true);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("furniture"), true);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("enemy"), LayerMask.NameToLayer("Default"), true);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("enemy"), LayerMask.NameToLayer("furniture"), true);
		} else {
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("wall"), false);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("door"), false);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("Default"), false);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("player"), LayerMask.NameToLayer("furniture"), false);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("enemy"), LayerMask.NameToLayer("Default"), false);
			Physics.IgnoreLayerCollision (LayerMask.NameToLayer("enemy"), LayerMask.NameToLayer("furniture"), false);
		}
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void HandlePlayerInSight(PCController pcCtrl)
	{
		// Any stealth-role player being seen clears disabled on this component, even when that
		// player is a different one.
		if (pcCtrl.actions != null && pcCtrl.actions.role == NetPlayer.PCRole.Stealth) this.disabled = false;

		// The alarm only turns on when the seen player is this one.
		if (pcCtrl.actions == this)
		{
			int pIdx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;
			if (this.m_Hud && this.m_Hud.hudAlert != null && this.m_Hud.hudAlert [pIdx] != null) 
				this.m_Hud.hudAlert[pIdx].SetAlarm(true);
		}
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void HandlePlayerInJail(PCController pcCtrl)
	{
		// Starts the jail's stealth timer for any stealth-role player, only when a jail manager is
		// present.
		if (pcCtrl.actions != null && pcCtrl.actions.role == NetPlayer.PCRole.Stealth && m_JailMgr) m_JailMgr.StartStealthTimer();
	}

	private void HandlePlayerEscaped(PCController pcCtrl)
	{
		// Clearing caught lets OnCaught run again the next time this player is caught.
		this.caught = false;

		if (pcCtrl.actions != null && pcCtrl.actions.role == NetPlayer.PCRole.Stealth && m_JailMgr) m_JailMgr.StealthUncaught(this.transform);

		int pIdx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;
		if (this.m_Hud && this.m_Hud.hudAlert != null && this.m_Hud.hudAlert [pIdx] != null) 
			this.m_Hud.hudAlert[pIdx].SetAlarm(false);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void HandleGameEnded()
	{
		// Without a HUD nothing happens, including the stop-use message below.
		if (m_Hud == null) return;

		int pIdx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;

		// Sends DoActionUse false to every component on this GameObject to end any ongoing use.
		SendMessage("DoActionUse", false);

		if (this.m_Hud && this.m_Hud.hudAlert != null && this.m_Hud.hudAlert [pIdx] != null) 
			this.m_Hud.hudAlert[pIdx].SetAlarm(false);
	}

	protected void HandlePlayerCaught(PCController pcCtrl, ActorController npcCtrl)
	{
		// Ignores events with no controller or a controller without actions.
		if (pcCtrl == null || !pcCtrl.actions) return;

		// A caught hacker only shows a mate-caught notice on the owning client and does not touch
		// this player's use state.
		if (pcCtrl.actions.role == NetPlayer.PCRole.Hacker)
		{
			int pIdx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;

			if (this.isLocalPlayer && this.m_Hud && this.m_Hud.hudNotificationText != null) this.m_Hud.hudNotificationText[pIdx].SetMateCaught();
			return;
		}

		// Every other caught player, stealth role included, ends this player's use action.
		SendMessage("DoActionUse", false);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public void OnCaught()
	{
		// Guard against repeated calls: caught stays true until HandlePlayerEscaped clears it, so
		// the HUD and jail manager are told once per capture.
		if (this.caught) return;
		this.caught = true;

		Debug.Log ("Stealth action OnCaught");

		// Without a HUD the method returns before the jail manager is told.
		if (m_Hud == null) return;

		int pIdx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;

		// The owner sees the caught notice, while other clients show the same player as the caught
		// mate.
		if (this.isLocalPlayer && this.m_Hud.hudNotificationText != null && this.m_Hud.hudNotificationText[pIdx] != null) this.m_Hud.hudNotificationText[pIdx].SetCaught();
		if (!this.isLocalPlayer && this.m_Hud.hudNotificationText != null && this.m_Hud.hudNotificationText[pIdx] != null) this.m_Hud.hudNotificationText[pIdx].SetMateCaught();
		if (this.m_Hud.hudAlert != null && this.m_Hud.hudAlert[pIdx] != null) this.m_Hud.hudAlert[pIdx].SetAlarm(true);

		if (m_JailMgr) m_JailMgr.StealthCaught(this.transform);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public void OnControlled()
	{
		// Clears the owner's notification text; unlike the other handlers it does not check
		// GUIManager or its HUD for null.
		HUD h = GUIManager.instance.HUD.GetComponent<HUD>();

		if (this.isLocalPlayer)
		{
			int pIdx = PlayerData.IsPlayer1 (PlayerData.stealth) ? 0 : 1;

			if (h && h.hudNotificationText != null && h.hudNotificationText[pIdx] != null) h.hudNotificationText[pIdx].SetEmpty();
		}
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public void DoActionCrouch(bool isSneaking)
	{
		// Only records the state; Sneaking reports it back.
		wasSneaking = isSneaking;
	}

	/// <summary>
	/// Reports keyboard use when any of Q, S, D, Z or Left Shift is held; a keyboard move with
	/// other keys counts as gamepad.
	/// </summary>
	public bool isKeyboard() {
		if (!Input.GetKey (KeyCode.Q) && !Input.GetKey (KeyCode.S) && !Input.GetKey (KeyCode.D) &&
		    !Input.GetKey (KeyCode.Z) && !Input.GetKey (KeyCode.LeftShift)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Turns toward dir around the vertical axis only, easing by a fraction of the remaining angle
	/// each frame.
	/// </summary>
	protected virtual void RotateTowards(Vector3 dir)
	{
		// A zero direction has no look rotation, so the call is skipped.
		if (dir == Vector3.zero) return;

		Quaternion rotation = transform.rotation;
		Quaternion toTarget = Quaternion.LookRotation(dir);

		// The fraction is turningSpeed times deltaTime: at 60 frames per second, 5 × 0.0167 ≈
		// 0.083 of the remaining turn per frame; Slerp clamps values above 1.
		rotation = Quaternion.Slerp(rotation, toTarget, turningSpeed * Time.deltaTime);

		// Transform back to euler and set z to 0
		Vector3 euler = rotation.eulerAngles;
		// Zeroing pitch and roll keeps the character upright even if dir points up or down.
		euler.z = 0;
		euler.x = 0;

		// Transform back to quaternion and load into rotation
		rotation = Quaternion.Euler(euler);

		transform.rotation = rotation;
	}

	/// <summary>
	/// Rotates v around the Y axis by angle degrees and drops its Y component.
	/// </summary>
	public Vector3 RotateVectorY(Vector3 v, float angle) 
	{
		// Degrees to radians before calling Cos and Sin.
		float ang = 0.0174532924f * angle;
		float cosinus = (float)System.Math.Cos((double)ang);
		float sinus = (float)System.Math.Sin((double)ang);
		// Standard 2D rotation in the XZ plane: v = (1, 5, 0) rotated by 90 gives roughly (0, 0,
		// 1).
		float x = (v.x * cosinus) - (v.z * sinus);
		float z = (v.x * sinus) + (v.z * cosinus);
		return new Vector3(x, 0.0f, z);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void OnTouchDown()
	{
		// Touch input always marks the gamepad as unused, even when the AI is not Controlled.
		this.gamePadUsed = false;

		if (this.stealthAI.ActionState != PCStealthAI.AIState.Controlled) return;

		// A single touch always requests walking and then moves the target to the pointer.
		SendMessage("DoActionWalk", SendMessageOptions.DontRequireReceiver);

		this.stealthAI.UpdateTargetPositionAgainstMouse(false);

		if (m_fxManager == null) return;

		if (m_fxManager != null && stealthAI.Target != null) m_fxManager.playClicFX(stealthAI.Target);
	}

	/// <summary>
	/// While a touch is held, run is requested only if run is set and the target is at least
	/// doubleClickRunThreshold away.
	/// </summary>
	private void OnTouchStay(bool run)
	{
		if (this.stealthAI == null) return;

		this.gamePadUsed = false;

		if (this.stealthAI.ActionState != PCStealthAI.AIState.Controlled) return;

		if (this.stealthAI == null) return;

		float distance = Vector3.Distance(transform.position, this.stealthAI.TargetPosition);

		// With the default threshold of 1.1, a target 0.8 away makes the character walk even while
		// running is asked for.
		if (!run || distance < this.doubleClickRunThreshold) SendMessage("DoActionWalk", SendMessageOptions.DontRequireReceiver);
		else SendMessage("DoActionRun", SendMessageOptions.DontRequireReceiver);

		this.stealthAI.UpdateTargetPositionAgainstMouse(true);
	}

	/// <summary>
	/// A double touch asks to run unless the target is closer than doubleClickRunThreshold, then
	/// moves the target like a single touch.
	/// </summary>
	private void OnDoubleTouchDown()
	{
		this.gamePadUsed = false;

		if (this.stealthAI == null) return;
		if (this.stealthAI.ActionState != PCStealthAI.AIState.Controlled) return;

		float distance = Vector3.Distance(transform.position, this.stealthAI.TargetPosition);

		if (distance < this.doubleClickRunThreshold) SendMessage("DoActionWalk", SendMessageOptions.DontRequireReceiver);
		else SendMessage("DoActionRun", SendMessageOptions.DontRequireReceiver);

		this.stealthAI.UpdateTargetPositionAgainstMouse(false);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void DoActionWalk()
	{
		// Receiver of the DoActionWalk messages sent by the touch handlers and OnTargetReached.
		this.isWalking = true;
		this.isRunning = false;
	}

	private void DoActionRun()
	{
		this.isWalking = false;
		this.isRunning = true;
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public override void OnTargetReached()
	{
		base.OnTargetReached();

		// DoActionWalk clears isRunning and the next line clears isWalking, so on arrival the
		// character neither walks nor runs.
		SendMessage("DoActionWalk");
		this.isWalking = false;
	}
	
	//----------------------------------------------------------------------------------------------------------------------------

	private void SpawnSoundvolume()
	{
		// Noise is only made by a running, uncaught player whose AI is Controlled and who has a
		// noise pool.
		if (this.stealthAI.ActionState != PCStealthAI.AIState.Controlled) return;
		if (!this.isRunning) return;
		if (noisePool == null) return;
		if (this.caught) return;

		// The timer grows only while running; at 60 frames per second and an interval of 0.2 a
		// volume spawns about every thirteenth frame, since it must go past the interval.
		this.noiseVolumeTimer += Time.deltaTime;

		// Resetting to zero instead of subtracting the interval drops the leftover time of each
		// spawn.
		if (this.noiseVolumeTimer > this.noiseVolumeInterval)
		{
			this.noiseVolumeTimer = 0f;

			// Footsteps play even when the pool has no free volume, because the pool check comes
			// after.
			SendMessage("PlayFootsteps", SendMessageOptions.DontRequireReceiver);

			NoiseVolume freeNoiseVolume = this.noisePool.GetFreeNoiseVolume();
			// With every pooled volume busy this step makes no noise and the timer still restarts.
			if (freeNoiseVolume == null) return;

			freeNoiseVolume.Owner = this.m_pcCtrl;
			freeNoiseVolume.SpawnNoiseVolume(transform, this.runNoiseMaxSize);
		}
	}
	
	//----------------------------------------------------------------------------------------------------------------------------

	public void DoTriggerMinigameWaiting(bool waiting)
	{
		// Blocks input while waiting for a minigame; only the owner is affected, and the argument
		// is not read.
		if (!isLocalPlayer) return;
		this.disabled = true;
	}
	
	/// <summary>
	/// Re-enables input after waiting; the argument is not read.
	/// </summary>
	public void DoTriggerStopMinigameWaiting(bool waiting)
	{
		if (!isLocalPlayer) return;
		this.disabled = false;
	}

	/// <summary>
	/// Stops all movement by recentring both targets, then starts the minigame coroutine.
	/// </summary>
	public void DoTriggerMinigame(MinigameSelection messageParameter)
	{
		if (!isLocalPlayer) return;

		if (this.stealthAI != null)
		{
			this.stealthAI.TargetToCharacter();
			this.stealthAI.GamePadTargetToCharacter();
		}

		// A second trigger while a minigame coroutine is running is ignored.
		if (this.InputComboCR == null) this.InputComboCR = StartCoroutine(MinigameStartCoroutine(messageParameter));
	}

	/// <summary>
	/// Runs one minigame on the owning client, solo or co-op, with input disabled and the use
	/// action on until it ends.
	/// </summary>
	protected IEnumerator MinigameStartCoroutine(MinigameSelection messageParameter)
	{
		if (!isLocalPlayer) { yield break; }

		if ( PlayerData.IsPlayer1(m_pcCtrl) ) {
			if (GUIManager.instance && GUIManager.instance.HUD && GUIManager.instance.HUD.GetComponent<HUD>()) {
				this.currentPlayerHUD = GUIManager.instance.HUD.GetComponent<HUD>().HudPlayer1Parent.GetComponentInChildren<HudStealthAgent>(true);
			}
		}
		else {
			if (GUIManager.instance && GUIManager.instance.HUD && GUIManager.instance.HUD.GetComponent<HUD>()) {
				this.currentPlayerHUD = GUIManager.instance.HUD.GetComponent<HUD>().HudPlayer2Parent.GetComponentInChildren<HudStealthAgent>(true);
			}
		}

		this.disabled = true;

		// Send a message to the player to hack the terminal
		SendMessage ("DoActionUse", true);

		// Both branches frame the minigame with the same panel states; only the coroutine from
		// m_minigameHandler differs.
		if ( !messageParameter.syncMinigame )
		{
			if( m_HUDActionPanel )
				m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.MinigameState,false,false,false);

			yield return StartCoroutine(this.m_minigameHandler.MinigameCoroutine(messageParameter, this.currentPlayerHUD));

			if( m_HUDActionPanel )
				m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close,false,false,false);
		}
		else
		{
			if( m_HUDActionPanel )
				m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.MinigameState,false,false,false);

			yield return StartCoroutine(this.m_minigameHandler.CoopMinigameCoroutine(messageParameter, this.currentPlayerHUD));

			if( m_HUDActionPanel )
				m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close,false,false,false);
		}

		// Clearing InputComboCR last lets DoTriggerMinigame start a new minigame from here on.
		disabled = false;
		SendMessage ("DoActionUse", false);
		InputComboCR = null;
	}

	//----------------------------------------------------------------------------------------------------------------------------

	public void OnStartHack(NetNode node, float delay, int triggerId)
	{
		// Starts the HUD progress bar with the hack delay when the widget is a HudStealthAgent.
		if ( currentPlayerHUD as HudStealthAgent != null) {
			(currentPlayerHUD as HudStealthAgent).SetProgressBar(delay);
		}
		SendMessage ("DoActionUse", true);

		// Online the medal bar update goes through the server to the other clients; in local
		// multiplayer it is applied on this machine straight away.
		if ( !PlayerData.IsLocalMultiplayer() ) {
			CallCmdNotifyMedalAction (true, MedalProgressBarNeeded (node), delay, true);
		}
		else {
			LocalNotifyMedalAction (true, MedalProgressBarNeeded (node), delay, true);
		}
	}

	/// <summary>
	/// Runs on the server and relays the stop to every client through RpcStopHack.
	/// </summary>
	[Command]
	private void CmdStopHack(NetworkInstanceId netId, int triggerId)
	{
		CallRpcStopHack(netId, triggerId);
	}

	[ClientRpc]
	private void RpcStopHack(NetworkInstanceId netId, int triggerId)
	{
		// The node is found by its network id on this client; if it or its NetNode is missing, the
		// stop is only logged.
		GameObject netObj = ClientScene.FindLocalObject(netId);
		if (!netObj) { Debug.LogWarning("[PCStealthAction] StopHack GameObject[" + netId + "] not found"); return; }

		NetNode node = netObj.GetComponent<NetNode>();
		if (!node) { Debug.LogWarning("[PCStealthAction] StopHack NetNode[" + netObj + "] not found"); return; }

		Hackable trigger = null;

		// Copy the list to avoid modifying it while triggering something
		Hackable[] triggereds = netObj.GetComponents<Hackable>();
		// Takes the first Hackable whose triggerId matches and stops there.
		for (int i = 0; i < triggereds.Length && trigger == null; i++)
		{
			if (triggereds[i] == null || triggereds[i].triggerId != triggerId) continue;
			trigger = triggereds[i];
		}
		
		if ( trigger ) {
			trigger.StopTriggerActivation(this.m_pcCtrl);
		}

		// A failed hack still spawns noise and an imprint at the node and counts a FailedHack
		// score for the stealth role.
		NoiseVolumeSpawner.SpawnSoundvolume (node.transform, -1);
		ImprintVolumeSpawer.SpawnImprintVolume (node, false);
		ScoreManager.UpdateScore (ScoreManager.ScoreType.FailedHack, node.transform.position, NetPlayer.PCRole.Stealth, 1);

		if (currentPlayerHUD as HudStealthAgent != null) {
			(currentPlayerHUD as HudStealthAgent).StopProgressBar (1);
		}
		LocalNotifyMedalAction (false, false, 0, true);
		SendMessage ("DoActionUse", false);
	}

	public void OnStopHack(NetNode node, int triggerId)
	{
		if ( !node ) { return; }

		SendMessage ("DoActionUse", false);

		Hackable[] allTriggers = node.GetComponents<Hackable> ();
		for ( int i = 0; i < allTriggers.Length; i++ )
		{
			// Sends one stop command for each Hackable on the node that matches the trigger id and
			// this action's dimension; none matching sends nothing.
			if ( allTriggers[i] == null || !allTriggers[i].HasCompatibleDimension(dimension) || allTriggers[i].triggerId != triggerId) continue;
			CallCmdStopHack(node.netId, allTriggers[i].triggerId);
		}
	}

	public void OnHackSuccess(NetNode node)
	{
		// The panel closes even when node is null, since that check comes after.
		if( m_HUDActionPanel )
			m_HUDActionPanel.SetPanelState(HudActionPanel.PanelState.Close,false,false,false);

		if ( !node ) { return; }

		SendMessage ("DoActionUse", false);

		// Only a Firewall device earns the OpenDoor score.
		if (node.deviceType == NetDeviceType.Firewall) ScoreManager.UpdateScore (ScoreManager.ScoreType.OpenDoor, node.transform.position, this.role, 1);

		// Online only the owner sends the medal command, so one notification reaches the server
		// per hack.
		if (!PlayerData.IsLocalMultiplayer()) {
			if (this.isLocalPlayer) {
				CallCmdNotifyMedalAction (false, false, 0, true);
			}
		}
		else {
			LocalNotifyMedalAction (false, false, 0, true);
		}
	}

	/// <summary>
	/// Runs on the server and passes the medal update on to all clients.
	/// </summary>
	[Command]
	private void CmdNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
	{
		CallRpcNotifyMedalAction (doEnable, progressNeeded, delay, isStealth);
	}

	[ClientRpc]
	private void RpcNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
	{
		// Skipped on the owning client and wherever this player has no medal progress bar.
		if ( this.isLocalPlayer || !this.hudMedalProgress ) return;

		this.hudMedalProgress.NotifyAction (doEnable, progressNeeded, delay, isStealth);
	}

	/// <summary>
	/// Applies the medal update on this machine only, when a progress bar is attached.
	/// </summary>
	private void LocalNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
	{
		if ( !this.hudMedalProgress ) return;
		this.hudMedalProgress.NotifyAction (doEnable, progressNeeded, delay, isStealth);
	}

	/// <summary>
	/// A progress bar is needed only for PC devices; a null node gives false.
	/// </summary>
	private bool MedalProgressBarNeeded(NetNode node) {
		if ( node && node.deviceType == NetDeviceType.PC ) {
			return true;
		}
		return false;
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void ReduceNoiseVoluleSize(float percent)
	{
		// Scales the current size, not a stored base size, so repeated calls compound; with the
		// default (6, 1, 6) and 0.5 the result is (3, 1, 6 × 0.5) = (3, 1, 3).
		this.runNoiseMaxSize = new Vector3 (this.runNoiseMaxSize.x * percent, this.runNoiseMaxSize.y, this.runNoiseMaxSize.z * percent);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	void OnTriggerStay(Collider other)
	{
		// Only the owner reacts to interactive colliders in range.
		if (!isLocalPlayer || !other) return;

		// Colliders on other layers are ignored, and nothing runs until the Layers singleton
		// exists.
		if (Singleton<Layers>.instance == null || other.gameObject.layer != Singleton<Layers>.instance.interactive) return;

		DigitalOverElement digitalOverElement = other.GetComponentInChildren<DigitalOverElement>();

		// The scanner prompt shows only when the element's scanner can be deactivated and the
		// player is in control; in every other case it is hidden.
		if (digitalOverElement && digitalOverElement.scannerOnElement && digitalOverElement.scannerOnElement.CanBeDeactivate() &&
		    this.stealthAI.ActionState == PCStealthAI.AIState.Controlled && !this.disabled && !this.pausedDisabled)
		{
			(currentPlayerHUD as HudStealthAgent).HudDisableScanner(true);

			// A press of forceUse while inside the trigger turns the scanner off temporarily.
			string forceUseInput = m_pcCtrl.inputHandler != null ? m_pcCtrl.inputHandler.forceUse : string.Empty;
			if (forceUseInput != null && forceUseInput != string.Empty)
			{
				if (InputInterface.instance.GetButtonDown(forceUseInput))
				{
					digitalOverElement.scannerOnElement.DeactivateTemporarily();
				}
			}
		}
		else if(currentPlayerHUD as HudStealthAgent)
		{
			(currentPlayerHUD as HudStealthAgent).HudDisableScanner(false);
		}
	}
	
	/// <summary>
	/// Leaving any interactive collider hides the scanner prompt.
	/// </summary>
	void OnTriggerExit(Collider other)
	{
		if (!isLocalPlayer || !other) return;

		if (Singleton<Layers>.instance == null || other.gameObject.layer != Singleton<Layers>.instance.interactive) return;

		if (currentPlayerHUD && currentPlayerHUD as HudStealthAgent)
			(currentPlayerHUD as HudStealthAgent).HudDisableScanner(false);
	}

	//----------------------------------------------------------------------------------------------------------------------------

	private void UNetVersion()
	{
	}

	/// <summary>
	/// This component has no synced variables of its own, so it reports only what the base class
	/// wrote.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool wroteSyncVars = false;
		bool flag2 = base.OnSerialize(writer, forceAll);
		return wroteSyncVars | flag2;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}

	/// <summary>
	/// Server-side handler for an incoming CmdStopHack; it reads the arguments in the order
	/// CallCmdStopHack wrote them, and the two must be changed together.
	/// </summary>
	protected static void InvokeCmdCmdStopHack(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdStopHack called on client.");
			return;
		}
		((PCStealthAction) obj).CmdStopHack(reader.ReadNetworkId(), (int) reader.ReadPackedUInt32());
	}

	protected static void InvokeCmdCmdNotifyMedalAction(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdNotifyMedalAction called on client.");
			return;
		}
		((PCStealthAction) obj).CmdNotifyMedalAction(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadBoolean());
	}

	/// <summary>
	/// Sends CmdStopHack from a client; a host that is also the server runs the command directly,
	/// with no message.
	/// </summary>
	public void CallCmdStopHack(NetworkInstanceId netId, int triggerId)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdStopHack called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdStopHack(netId, triggerId);
		}
		else
		{
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short) 0);
			writer.Write((short) 5);
			writer.WritePackedUInt32((uint) kCmdCmdStopHack);
			// The sender's own network id comes before the arguments so the receiving side can
			// find this component.
			writer.Write(GetComponent<NetworkIdentity>().netId);
			writer.Write(netId);
			writer.WritePackedUInt32((uint) triggerId);
			base.SendCommandInternal(writer, 0, "CmdStopHack");
		}
	}

	/// <summary>
	/// Same pattern as CallCmdStopHack: the write order of the four values must match what
	/// InvokeCmdCmdNotifyMedalAction reads.
	/// </summary>
	public void CallCmdNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdNotifyMedalAction called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdNotifyMedalAction(doEnable, progressNeeded, delay, isStealth);
		}
		else
		{
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short) 0);
			writer.Write((short) 5);
			writer.WritePackedUInt32((uint) kCmdCmdNotifyMedalAction);
			writer.Write(GetComponent<NetworkIdentity>().netId);
			writer.Write(doEnable);
			writer.Write(progressNeeded);
			writer.Write(delay);
			writer.Write(isStealth);
			base.SendCommandInternal(writer, 0, "CmdNotifyMedalAction");
		}
	}

	/// <summary>
	/// Client-side handler for RpcStopHack; it reads values in the order CallRpcStopHack writes
	/// them.
	/// </summary>
	protected static void InvokeRpcRpcStopHack(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcStopHack called on server.");
			return;
		}
		((PCStealthAction) obj).RpcStopHack(reader.ReadNetworkId(), (int) reader.ReadPackedUInt32());
	}

	protected static void InvokeRpcRpcNotifyMedalAction(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcNotifyMedalAction called on server.");
			return;
		}
		((PCStealthAction) obj).RpcNotifyMedalAction(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadBoolean());
	}

	/// <summary>
	/// Server-only sender of the stop RPC, writing the sender's id, the node's id and the trigger
	/// id in that order.
	/// </summary>
	public void CallRpcStopHack(NetworkInstanceId netId, int triggerId)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcStopHack called on client.");
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short) 0);
		writer.Write((short) 2);
		writer.WritePackedUInt32((uint) kRpcRpcStopHack);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(netId);
		writer.WritePackedUInt32((uint) triggerId);
		this.SendRPCInternal(writer, 0, "RpcStopHack");
	}

	public void CallRpcNotifyMedalAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcNotifyMedalAction called on client.");
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short) 0);
		writer.Write((short) 2);
		writer.WritePackedUInt32((uint) kRpcRpcNotifyMedalAction);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(doEnable);
		writer.Write(progressNeeded);
		writer.Write(delay);
		writer.Write(isStealth);
		this.SendRPCInternal(writer, 0, "RpcNotifyMedalAction");
	}

	/// <summary>
	/// Registers each command and RPC id with its Invoke handler, so an incoming message carrying
	/// one of these ids reaches the matching method on this type.
	/// </summary>
	static PCStealthAction()
	{
		kCmdCmdStopHack = -487945079;
		NetworkBehaviour.RegisterCommandDelegate(typeof(PCStealthAction), kCmdCmdStopHack, new NetworkBehaviour.CmdDelegate(PCStealthAction.InvokeCmdCmdStopHack));
		kCmdCmdNotifyMedalAction = 1978886526;
		NetworkBehaviour.RegisterCommandDelegate(typeof(PCStealthAction), kCmdCmdNotifyMedalAction, new NetworkBehaviour.CmdDelegate(PCStealthAction.InvokeCmdCmdNotifyMedalAction));
		kRpcRpcStopHack = -539329953;
		NetworkBehaviour.RegisterRpcDelegate(typeof(PCStealthAction), kRpcRpcStopHack, new NetworkBehaviour.CmdDelegate(PCStealthAction.InvokeRpcRpcStopHack));
		kRpcRpcNotifyMedalAction = -922571672;
		NetworkBehaviour.RegisterRpcDelegate(typeof(PCStealthAction), kRpcRpcNotifyMedalAction, new NetworkBehaviour.CmdDelegate(PCStealthAction.InvokeRpcRpcNotifyMedalAction));
		// Registers this behaviour with NetworkCRC under the name PCStealthAction with channel
		// value 0.
		NetworkCRC.RegisterBehaviour("PCStealthAction", 0);
	}
}
}
