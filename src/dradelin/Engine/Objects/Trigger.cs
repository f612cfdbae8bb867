/*
 * Runs a networked interactive trigger that switches between an off and an on state when a user
 * activates it. Activation runs as coroutines: TriggerOn passes through BeginTriggerOn, records
 * the user, then either runs a minigame or waits out a progress delay. It then sets the state,
 * runs inspector events and audio, and finishes in EndTriggerOn, which can schedule an automatic
 * TriggerOff. The server keeps the list of users, and the controlling actor travels as a synced
 * network id whose hook resolves it to a PCController on each peer. Subscribers can cancel any
 * transition through the ref-bool Pre and On events, and OnSerialize/OnDeserialize send the synced
 * fields under dirty bits 1, 2 and 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;
using UnityEngine.Networking;

using dradelin.Game;
using PC = dradelin.Engine.Actors.PC;
using GUI = dradelin.Game.GUI;
using NetPlayer = dradelin.Game.Networking.NetPlayer;
using NetBehaviour = dradelin.Engine.Networking.NetBehaviour;

#pragma warning disable 0618

namespace dradelin.Engine.Objects
{
	[AddComponentMenu("")]
	public class Trigger : NetBehaviour
	{
		#region Fields

        /// <summary>
        /// Bit mask of game spaces the trigger belongs to. Enable and Disable only change HUD
        /// actions for a local cyber hacker whose dimension shares a bit with this mask.
        /// </summary>
        [BitMask(typeof(GameTypes.GameSpaceEnum))]
		public GameTypes.GameSpaceEnum dimension;

        public string triggerOnLabel = "TriggerOn";
		/// <summary>
		/// Base seconds of the on delay. Start copies it into modifiedDelay, and EndTriggerOn
		/// restores it after every attempt.
		/// </summary>
		public float triggerOnDelay = 0.0f;
		public Color triggerOnColor = Color.white;
        public Engine.Audio.AudioTrigger triggerOnStartAudio;
		public Engine.Audio.AudioTrigger triggerOnAudio;
		public Engine.Audio.AudioTrigger triggerOnFailAudio;

		public string triggerOffLabel = "TriggerOff";
		public float triggerOffDelay = 0.0f;
		/// <summary>
		/// Replaced in Start by the HUD's normal colour, or gray when no HUD is found.
		/// </summary>
		protected Color triggerOffColor = Color.green;
		public Engine.Audio.AudioTrigger triggerOffStartAudio;
		public Engine.Audio.AudioTrigger triggerOffAudio;
		public Engine.Audio.AudioTrigger triggerOffFailAudio;

		/// <summary>
		/// Run on each completed transition, and once at game init according to stateOnStart.
		/// </summary>
		public ReorderableEventList	onTriggerOnEvent = new ReorderableEventList();
		public ReorderableEventList	onTriggerOffEvent = new ReorderableEventList();

		/// <summary>
		/// Passed straight to ObjectHudIcon.ChangeActions when the trigger is enabled.
		/// </summary>
		public bool nullActionOverride = false;
        /// <summary>
        /// When false, Disable leaves the HUD icon's actions in place.
        /// </summary>
        public bool removeActions = true;
		/// <summary>
		/// When set, a completed transition locks the trigger. TriggerOff and ForceTriggerOn then
		/// exit, and CanTriggerOn rejects while the state is on.
		/// </summary>
		public bool changeOnce = false;
		protected bool changedOnceAlready = false;
        public ETriggerState stateOnStart = ETriggerState.TriggerOff;
		/// <summary>
		/// Above zero, a successful on starts AutoTriggerOff with this many seconds. Its wait is
		/// skipped when the value is 0.01 or less.
		/// </summary>
		public float autoTriggerOffDelay = 0.0f;

		[SyncVar] public int triggerId;


		[Header("Minigame")]
		public bool useMinigame = false;
		/// <summary>
		/// When set, the minigame runs only while minigame.playerFree is false, and a won minigame
		/// sets playerFree back to true.
		/// </summary>
		public bool minigameOnAlert = false;
		/// <summary>
		/// Together with minigameOnceAlready, skips the minigame after the first completed on. That
		/// flag is set by both TriggerOn and ForceTriggerOn.
		/// </summary>
		public bool minigameOnce = false;
		protected bool minigameOnceAlready = false;
		public dradelin.Game.Objects.MinigameSelection minigame = null;
		public ReorderableEventList	onMinigameFail = new ReorderableEventList();


		/// <summary>
		/// Actors currently using the trigger. Only the server adds or removes entries, and clients
		/// receive the list through InvokeSyncListusers.
		/// </summary>
		[HideInInspector] public ActorSyncList users = new ActorSyncList();
		[HideInInspector] public PC.PCController currentActor = null;
		/// <summary>
		/// Set only through NetworkcurrentUserNetIId so that OnChangeUserNetIId keeps currentActor
		/// in step on every peer.
		/// </summary>
		[HideInInspector] [SyncVar(hook="OnChangeUserNetIId")] public NetworkInstanceId currentUserNetIId;


		/// <summary>
		/// Each event starts with a default handler that leaves the result unchanged. This keeps
		/// the events non-null unless that handler is removed.
		/// </summary>
		public event PreTriggerOnHandler	PreTriggerOn = DefaultPreTriggerOn;
		public event TriggerOnHandler		OnTriggerOn = DefaultTriggerOn;
		public event PreTriggerOffHandler	PreTriggerOff = DefaultPreTriggerOff;
		public event TriggerOffHandler		OnTriggerOff = DefaultTriggerOff;

		protected ETriggerState triggerState = ETriggerState.TriggerOff;

		protected ObjectHudIcon				objHudLink = null;

		/// <summary>
		/// Filled in HandleGameInit. Minigames, awareness messages and use counting apply only to
		/// these two actors.
		/// </summary>
		protected PC.PCController			stealthPlayer = null;
		protected PC.PCController			hackerPlayer = null;

		/// <summary>
		/// Handed to the HUD icon in Enable and Disable, and cleared in OnDestroy.
		/// </summary>
		protected TriggerAction clickTriggerOn = null;
		protected TriggerAction clickTriggerOff = null;
		protected TriggerAction clickForceTriggerOn = null;

		/// <summary>
		/// True from a successful BeginTriggerOn until EndTriggerOn. It blocks new activations and
		/// lets StopTriggerActivation request a stop.
		/// </summary>
		public bool currentyTriggering
		{
			get;
			set;
		}

		/// <summary>
		/// True while HandleMinigame is polling. With a synced minigame it lets other players join
		/// through CanJoinCoopTrigger.
		/// </summary>
		public bool coProcessMinigame
		{
			get;
			set;
		}

		/// <summary>
		/// Read only by the Grabbable/Hackable delay loop in TriggerOn, which clears it after
		/// stopping.
		/// </summary>
		protected bool StopTrigger = false;

        /// <summary>
        /// Counts successful ons by the stealth or hacker player. A stealth use counts only while
        /// that player's AI is in the Controlled state.
        /// </summary>
        public int playerUseCount
        {
            get;
            set;
        }

		/// <summary>
		/// Delay for the current attempt after the actor's bonus is applied. OnMinigameStart uses
		/// it as the default minigame duration.
		/// </summary>
		public float modifiedDelay
		{
			get;
			set;
		}

		protected Game.GUI.HudPC currentPlayerHUD;

		protected IEnumerator coProcessTriggerOn;

		#endregion

		#region Initialization Methods

		/// <summary>
		/// Subscribes to game init and binds the users sync list to its registered id. That id is
		/// set by the static constructor before any instance exists.
		/// </summary>
		protected virtual void Awake()
		{
			currentyTriggering = false;
			objHudLink = GetComponent<ObjectHudIcon>();
			coProcessMinigame = false;

            GameEvents.GameInitializing += HandleGameInit;
			
			users.InitializeBehaviour(this, kListusers);
		}

        /// <summary>
        /// Unsubscribes from the static event so a destroyed trigger no longer receives game init.
        /// </summary>
        protected virtual void OnDestroy()
        {
            GameEvents.GameInitializing -= HandleGameInit;

            clickTriggerOn = null;
            clickTriggerOff = null;
            clickForceTriggerOn = null;
        }

		protected override void Start ()
		{
            base.Start();

            var gm = Game.GUI.GUIManager.instance;
			var hud = gm != null && gm.HUD != null ? gm.HUD.GetComponent<Game.GUI.HUD>() : null;

			triggerOffColor = hud != null ? hud.normalColor : Color.gray;

			// Applies the designer's initial state here. The matching events run later in
			// HandleGameInit.
			triggerState = stateOnStart;
			modifiedDelay = triggerOnDelay;
		}

		/// <summary>
		/// Caches both role players, then runs the event list for the starting state so connected
		/// objects match it when the game begins.
		/// </summary>
		protected virtual void HandleGameInit()
		{
			stealthPlayer = PlayerData.GetPlayerControllerByRole(NetPlayer.PCRole.Stealth);
			hackerPlayer = PlayerData.GetPlayerControllerByRole(NetPlayer.PCRole.Hacker);
            
            if (stateOnStart == ETriggerState.TriggerOn)
            {
                // it was created with trigger On, execute event on start game
                if (onTriggerOnEvent != null && onTriggerOnEvent.List != null && onTriggerOnEvent.List.Count > 0)
                {
                    UIEventDelegate.EventDelegate.Execute(onTriggerOnEvent.List);
                }
            }
            else
            {
                // it was created with trigger Off, execute event on start game
                if (onTriggerOffEvent != null && onTriggerOffEvent.List != null && onTriggerOffEvent.List.Count > 0)
                {
                    UIEventDelegate.EventDelegate.Execute(onTriggerOffEvent.List);
                }
            }
		}

		#endregion

		#region Enabling and Disabling Methods
		
		/// <summary>
		/// True when any bit is shared. For example, dimension 0b011 and other 0b010 give 0b010, so
		/// the result is true.
		/// </summary>
		public bool HasCompatibleDimension(GameTypes.GameSpaceEnum otherDim)
		{
			return (dimension & otherDim) != 0;
		}

		/// <summary>
		/// True when every bit of dimension is also in other. For example, 0b011 against 0b010
		/// gives 0b010, which is not 0b011, so false; against 0b111 it is true. A zero dimension
		/// always matches.
		/// </summary>
		public bool HasExactDimension(GameTypes.GameSpaceEnum otherDim)
		{
			return (dimension & otherDim) == dimension;
		}

		/// <summary>
		/// The HUD action update runs before the early return, so a trigger that is already enabled
		/// still refreshes its actions.
		/// </summary>
		public virtual void Enable()
		{
			if (hackerPlayer && hackerPlayer.actions && hackerPlayer.actions.isLocalPlayer && hackerPlayer.actions.dimension == GameTypes.GameSpaceEnum.CYBER
				&& (hackerPlayer.actions.dimension&dimension) != 0 && objHudLink != null)
			{
				objHudLink.ChangeActions(clickTriggerOn, clickForceTriggerOn, clickTriggerOff, nullActionOverride);
			}

			if (enabled)
				return;

			enabled = true;

			if (objHudLink != null)
				objHudLink.Enable();
		}

		/// <summary>
		/// As in Enable, actions are removed before the enabled check, so an already disabled
		/// trigger still clears them.
		/// </summary>
		public virtual void Disable()
		{
			if (hackerPlayer && hackerPlayer.actions && hackerPlayer.actions.isLocalPlayer && hackerPlayer.actions.dimension == GameTypes.GameSpaceEnum.CYBER 
				&& (hackerPlayer.actions.dimension&dimension) != 0 && objHudLink != null && removeActions)
			{
				objHudLink.RemoveActions(clickTriggerOn, clickForceTriggerOn, clickTriggerOff);
			}

			if (!enabled)
				return;

			enabled = false;

			if (objHudLink != null)
				objHudLink.Disable();
		}
		
		#endregion

		#region User Management

		/// <summary>
		/// Sync hook for the user id. An equal value means it was already applied, so it returns.
		/// Otherwise the id is resolved through the client or server object table, and a missing
		/// object leaves currentActor null.
		/// </summary>
		protected void OnChangeUserNetIId(NetworkInstanceId userNetIId)
		{
			if (currentUserNetIId == userNetIId)
				return;

			GameObject userInstance = null;

			if (isClient)
			{
				userInstance = ClientScene.FindLocalObject(userNetIId);
			}
			else
			{
				userInstance = NetworkServer.FindLocalObject(userNetIId);
			}
			
			currentActor = userInstance ? userInstance.GetComponent<PC.PCController>() : null;
			NetworkcurrentUserNetIId = userNetIId;
		}

		/// <summary>
		/// Only the server appends to users. Locally, only the first user with a PCController
		/// becomes currentActor, and later users don't replace it.
		/// </summary>
		protected void AddTriggerUser(GameObject user)
		{
			if (!user)
				return;

			if (isServer)
			{
				users.Add(new TriggerActor(user));
			}

			if (!currentActor)
			{
				var triggerPC = user.GetComponent<PC.PCController>();

				if (triggerPC != null)
				{
					currentActor = triggerPC;

					NetworkIdentity net = user.GetComponent<NetworkIdentity>();

					if (net)
					{
						NetworkcurrentUserNetIId = net.netId;
					}
				}
			}
		}

		/// <summary>
		/// Finds the user's entry by resolving each stored id. Only the server removes it. If the
		/// removed user was the current one, control passes to the first remaining user with a
		/// PCController, or becomes Invalid when there is none.
		/// </summary>
		protected virtual void RemoveTriggerUser(GameObject user)
		{
			if (!user)
				return;

			NetworkIdentity net = user.GetComponent<NetworkIdentity>();

			if (!net)
				return;
			
			bool isInside = false;
			int removeId = 0;

			// When a match is found the loop breaks, leaving removeId at that index for RemoveAt.
			for (; removeId < users.Count; ++removeId)
			{
				if (users[removeId].GetActor(isClient) == user)
				{
					isInside = true;
					break;
				}
			}
			
			if (isInside == true)
			{
				if (isServer)
				{
					users.RemoveAt(removeId);
				}

				// A user who was not the current one leaves currentActor untouched.
				if (net.netId == currentUserNetIId)
				{
					PC.PCController newControlActor = null;

					for (int i = 0; i < users.Count; ++i)
					{
						var userGo = users[i].GetActor(isClient);

						if (userGo)
						{
							newControlActor = userGo.GetComponent<PC.PCController>();

							if (newControlActor != null)
								break;
						}
					}

					currentActor = newControlActor;
					NetworkcurrentUserNetIId = newControlActor ? newControlActor.GetComponent<NetworkIdentity>().netId : NetworkInstanceId.Invalid;
				}
			}
		}

		#endregion

		#region Smart Trigger Methods
		
		public bool IsTriggeredOn()
		{
			return triggerState == ETriggerState.TriggerOn;
		}
		
		public bool IsTriggeredOff()
		{
			return triggerState == ETriggerState.TriggerOff;
		}

		/// <summary>
		/// Skips BeginTriggerOn, the minigame and the delay, and does not set currentyTriggering.
		/// Only the changeOnce lock can stop it.
		/// </summary>
		protected virtual IEnumerator ForceTriggerOn(GameObject user)
		{
			if (changeOnce && changedOnceAlready)
				yield break;

			if (triggerOnStartAudio)
				triggerOnStartAudio.Play();

			AddTriggerUser(user);
			ForceAddUser(user);

			if (currentActor != null && currentActor == stealthPlayer)
			{
				currentActor.SendMessage("UpdateAwarness", transform.position, SendMessageOptions.DontRequireReceiver);
			}
			
			triggerState = ETriggerState.TriggerOn;
			changedOnceAlready = true;
			minigameOnceAlready = true;

			// Event TriggerOn
			if (onTriggerOnEvent != null && onTriggerOnEvent.List != null && onTriggerOnEvent.List.Count > 0)
			{
				UIEventDelegate.EventDelegate.Execute(onTriggerOnEvent.List);
			}
			TriggerOnSuccess();

			RemoveTriggerUser(user);
            ForceRemoveUser();

            EndTriggerOn(user);
		}

        /// <summary>
        /// Only the current actor can cancel, and only while an activation is running. The request
        /// takes effect in TriggerOn's interruptible delay loop.
        /// </summary>
        public void StopTriggerActivation(PC.PCController pcctrl)
        {
            if (pcctrl != currentActor)
                return;

            if (currentyTriggering)
            {
                StopTrigger = true;
            }
        }

		/// <summary>
		/// Makes this user the actor even when AddTriggerUser kept an earlier one, so the rest of
		/// the activation acts for the caller.
		/// </summary>
		protected void ForceAddUser(GameObject user)
		{
			if (user == null)
				return;

            PC.PCController pc = user.GetComponent<PC.PCController>();

			if (!pc || currentActor == pc)
				return;

			currentActor = pc;
		}

        protected void ForceRemoveUser()
        {
            if (currentActor != null)
                currentActor = null;
        }

		/// <summary>
		/// A full activation runs in this order: eligibility, user registration, awareness message,
		/// delay calculation, then either a minigame or a timed delay, then the state change and
		/// events. Every exit path ends in EndTriggerOn, which clears currentyTriggering.
		/// </summary>
		protected virtual IEnumerator TriggerOn(GameObject user)
		{
			if (!BeginTriggerOn(user))
				yield break;

			if (triggerOnStartAudio)
				triggerOnStartAudio.Play();

			AddTriggerUser(user);
			ForceAddUser(user);

			// this is for stealth
			if (currentActor != null && currentActor == stealthPlayer)
			{
				currentActor.SendMessage("UpdateAwarness", transform.position, SendMessageOptions.DontRequireReceiver);
			}

			// Recalculated for the actor now set, so a download bonus applies to this attempt
			// only.
			modifiedDelay = GetModifiedTriggerOnDelay(currentActor);

			bool minigamePlayed = false;

			// this is for stealth or hacker only
			if (currentActor == stealthPlayer || currentActor == hackerPlayer)
			{
				// Example: with minigameOnAlert false and minigameOnce false, the minigame always
				// runs. With minigameOnAlert true and playerFree true, it is skipped and the delay
				// path is used instead.
				if (minigame != null
                    && (!minigameOnAlert || !minigame.playerFree)
                    && (!minigameOnceAlready || !minigameOnce) )
				{
					yield return StartCoroutine(HandleMinigame(user));

					// Leaving is not a failure. The flag is cleared so the next attempt starts
					// clean, and no fail events or audio run.
					if (minigame.minigameLeft)
					{
						minigame.minigameLeft = false;

						RemoveTriggerUser(user);
                        ForceRemoveUser();

						EndTriggerOn(user);

						yield break;
					}
					else if (!minigame.minigameSuccess)
					{
						// For a minigame that isn't synced, the user's PCController is put back if
						// currentActor was cleared meanwhile, so the fail handling runs with an
						// actor.
						if (!minigame.syncMinigame && !currentActor && user)
							currentActor = user.GetComponent<PC.PCController>();

						if (onMinigameFail != null && onMinigameFail.List != null && onMinigameFail.List.Count > 0)
						{
							UIEventDelegate.EventDelegate.Execute(onMinigameFail.List);
						}
						
						this.TriggerOnFail();

						RemoveTriggerUser(user);
                        ForceRemoveUser();

						EndTriggerOn(user);

						yield break;
					}

					if (minigameOnAlert)
					{
						minigame.playerFree = true;
					}

					minigamePlayed = true;
				}
			}
			
			float currTime = 0;
			// The timed delay runs only when no minigame was played, the delay is over 0.01
			// seconds and a HUD icon exists to show progress.
			if (!minigamePlayed && modifiedDelay > 0.01f && objHudLink != null)
			{
				StartCoroutine(objHudLink.ProcessTimeProgressBar(modifiedDelay));

				// Only Grabbable and Hackable triggers can be interrupted. Other types always wait
				// out the full delay.
				if (this is Grabbable || this is Hackable)
				{
					// Example: a 2-second delay at a deltaTime of 0.02 takes about 100 frames, and
					// StopTrigger is checked each frame.
					while (currTime < modifiedDelay)
					{
						currTime += Time.deltaTime;
						
						if (StopTrigger)
						{
							// If the stop lands on the frame where currTime has just passed the
							// delay, the fail sound is skipped.
							if (currTime < modifiedDelay)
                            {
								TriggerOnFail();
							}
							objHudLink.StopTimeProgressBar();
							// A cancelled attempt must not count toward the changeOnce lock.
							changedOnceAlready = false;

							RemoveTriggerUser(user);
                            ForceRemoveUser();

							EndTriggerOn(user);

							StopTrigger = false;
							yield break;
						}
							
						yield return null;	
					}
				}
				else
				{
					while (currTime < modifiedDelay)
					{
						currTime += Time.deltaTime;
						yield return null;
					}
				}
			}
			
			// Both lock flags are set only after success, so failed or left attempts can be
			// retried.
			triggerState = ETriggerState.TriggerOn;
			changedOnceAlready = true;
			minigameOnceAlready = true;

			// Event TriggerOn
			if (onTriggerOnEvent != null && onTriggerOnEvent.List != null && onTriggerOnEvent.List.Count > 0)
			{
				UIEventDelegate.EventDelegate.Execute(onTriggerOnEvent.List);
			}

			TriggerOnSuccess();
			
			RemoveTriggerUser(user);
            ForceRemoveUser();

			EndTriggerOn(user);
		}

		/// <summary>
		/// Resets the minigame, asks the actor to open it and polls once per frame. The loop ends
		/// when OnMinigameEnd marks it completed or OnMinigameLeft marks it left.
		/// </summary>
		protected virtual IEnumerator HandleMinigame(GameObject user)
		{
            OnMinigameStart();

            // hackable
			if (currentActor)
				currentActor.SendMessage("DoTriggerMinigame", minigame, SendMessageOptions.DontRequireReceiver);
				
			coProcessMinigame = true;

			while (!minigame.minigameCompleted)
			{
				if (minigame.minigameCompleted)
				{
					coProcessMinigame = false;
					yield break;
				}
				
				if (minigame.minigameLeft)
				{
					coProcessMinigame = false;
					yield break;
				}

				yield return null;
			}

            coProcessMinigame = false;
		}

		/// <summary>
		/// A joinable coop minigame bypasses every other check. Otherwise it rejects when
		/// changeOnce has locked the on state, an activation is running, or an actor already holds
		/// the trigger.
		/// </summary>
		public virtual bool CanTriggerOn(GameObject user = null)
		{
			if (CanJoinCoopTrigger())
				return true;

			if (triggerState == ETriggerState.TriggerOn && changeOnce && changedOnceAlready)
				return false;

			if (currentyTriggering)
				return false;

			if (currentActor != null)
				return false;
			
			return true;
		}

		public virtual bool CanJoinCoopTrigger()
		{
			if (minigame && minigame.syncMinigame && coProcessMinigame)
				return true;

			return false;
		}

		/// <summary>
		/// A coop join always returns false. The local player only has the shared minigame opened,
		/// while the first player's coroutine keeps ownership. A normal start can be cancelled by
		/// PreTriggerOn before currentyTriggering is set.
		/// </summary>
		protected virtual bool BeginTriggerOn(GameObject user)
		{
			if (!CanTriggerOn(user))
				return false;
			
			if (CanJoinCoopTrigger())
			{
				if (user == null)
					return false;

				PC.PCController pc = user.GetComponent<PC.PCController>();

				if (!pc || !pc.net || !pc.net.isLocalPlayer)
					return false;

				if (pc != currentActor)
					pc.SendMessage("DoTriggerMinigame", minigame, SendMessageOptions.DontRequireReceiver);

				return false;
			}

            bool result = true;

            if (PreTriggerOn != null)
                PreTriggerOn(ref result);

			if (!result)
				return false;

            currentyTriggering = true;

			return true;
		}

		/// <summary>
		/// Always clears the in-progress flag and restores the base delay, even after failure.
		/// OnTriggerOn and the auto-off run only when the state actually became on.
		/// </summary>
		protected virtual bool EndTriggerOn(GameObject user)
		{	
			currentyTriggering = false;
			modifiedDelay = triggerOnDelay;

			if (triggerState == ETriggerState.TriggerOff)
				return false;

            bool result = true;

            if (OnTriggerOn != null)
                OnTriggerOn(ref result);

			if (!result)
				return false;
			
			if (autoTriggerOffDelay > 0)
            {
				StartCoroutine(AutoTriggerOff(autoTriggerOffDelay, user));
			}

			return true;
		}

		protected virtual void TriggerOnFail()
		{
			if (triggerOnFailAudio)
				triggerOnFailAudio.Play();
		}
		
		/// <summary>
		/// Plays the success audio at this object first. The checks below decide only whether the
		/// use is counted.
		/// </summary>
		protected virtual void TriggerOnSuccess()
		{
			if (triggerOnAudio != null)
			{
				triggerOnAudio.Play(gameObject);
			}

			// The use count goes up only for the two players. The stealth player also has to be in
			// the Controlled state.
			if (!currentActor)
				return;
			
			if (currentActor == stealthPlayer && ((dradelin.Game.Actors.PC.PCStealthAI)stealthPlayer.Ai).ActionState != dradelin.Game.Actors.PC.PCStealthAI.AIState.Controlled)
				return;
			
			// le stealth player sur le poste vole des données
			if (currentActor == stealthPlayer || currentActor == hackerPlayer)
            {
				playerUseCount++;
            }
		}

		/// <summary>
		/// Waits, then runs a full TriggerOff, so its checks and cancel events still apply.
		/// </summary>
		protected IEnumerator AutoTriggerOff(float time, GameObject user)
		{
			if (time > 0.01f)
			{
                yield return new WaitForSeconds(time);
			}

			yield return StartCoroutine(TriggerOff(user));
		}

		/// <summary>
		/// Unlike TriggerOn, it does not set currentyTriggering and has no minigame. The delay
		/// waits until the HUD progress bar finishes.
		/// </summary>
		protected virtual IEnumerator TriggerOff(GameObject user)
		{
			if (!BeginTriggerOff(user))
				yield break;
			
			if (triggerOffStartAudio)
				triggerOffStartAudio.Play();
			
			if (triggerOffDelay > 0.01f)
			{
                yield return StartCoroutine(objHudLink.ProcessTimeProgressBar(triggerOffDelay));
			}
			
			AddTriggerUser(user);

			triggerState = ETriggerState.TriggerOff;
			// Also set after turning off, so with changeOnce the trigger locks after its first
			// transition in either direction.
			changedOnceAlready = true;

			// Event TriggerOff
			if (onTriggerOffEvent != null && onTriggerOffEvent.List != null && onTriggerOffEvent.List.Count > 0)
			{
				UIEventDelegate.EventDelegate.Execute(onTriggerOffEvent.List);
			}
			TriggerOffSuccess();
			
			RemoveTriggerUser(user);
            ForceRemoveUser();

			EndTriggerOff(user);
		}
		
		public PC.PCController GetCurrentUser()
		{
			return currentActor;
		}

		/// <summary>
		/// Rejects when already off or when the changeOnce lock is set.
		/// </summary>
		public virtual bool CanTriggerOff(GameObject user = null)
		{
			if (triggerState == ETriggerState.TriggerOff || (changeOnce && changedOnceAlready))
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Subscribers to PreTriggerOff can cancel by setting result to false.
		/// </summary>
		protected virtual bool BeginTriggerOff(GameObject user)
		{
			if (!CanTriggerOff(user))
				return false;

            bool result = true;

            if (PreTriggerOff != null)
                PreTriggerOff(ref result);

			if (!result)
				return false;

			return true;
		}
		
		/// <summary>
		/// Returns false if the state is on again, for example after an overlapping TriggerOn.
		/// Otherwise OnTriggerOff subscribers decide the result.
		/// </summary>
		protected virtual bool EndTriggerOff(GameObject user)
		{
			if (triggerState == ETriggerState.TriggerOn)
				return false;

            bool result = true;

			if (OnTriggerOff != null)
                OnTriggerOff(ref result);

			if (!result)
				return false;
			
			return true;
		}

		protected virtual void TriggerOffFail()
		{
			if (triggerOffFailAudio)
				triggerOffFailAudio.Play();
		}
		
		protected virtual void TriggerOffSuccess()
		{
			if (triggerOffAudio != null)
			{
				triggerOffAudio.Play();
			}
		}

		#endregion

		#region Data Download Overlocking Methods

		/// <summary>
		/// The bonus scales the delay only for a NetNode of device type PC. Example: bonus 0.5 on a
		/// 4-second delay gives 2 seconds. Any missing actor, actions or upgrade falls back to the
		/// base delay.
		/// </summary>
		protected virtual float GetModifiedTriggerOnDelay(PC.PCController pcctrl)
		{
			if (!pcctrl || !pcctrl.actions || pcctrl.actions.passiveSkillUpgrade == null)
				return triggerOnDelay;
			
            NetNode node = GetComponent<NetNode>();

            // look at the device type (PC or gateway?)
            if (node && node.deviceType == NetDeviceType.PC)
            {
				return pcctrl.actions.passiveSkillUpgrade.dataDownloadBonus * triggerOnDelay;
            }

            return triggerOnDelay;
		}

		#endregion

		#region Minigame Methods

		/// <summary>
		/// A duration of zero or less defaults to this attempt's delay. Progress and result flags
		/// are reset, and the minigame is linked back to this trigger.
		/// </summary>
		protected void OnMinigameStart()
		{
			if (minigame.minigameDuration <= 0)
				minigame.minigameDuration = modifiedDelay;

			minigame.Networkprogress = 0;
			minigame.NetworkminigameSuccess = false;
			minigame.NetworkminigameCompleted = false;

			minigame.trigger = this;
		}

		/// <summary>
		/// Server only. Setting completed ends the HandleMinigame loop, and success decides whether
		/// TriggerOn continues or fails.
		/// </summary>
		public virtual void OnMinigameEnd(bool success)
		{
			if (!isServer || !minigame) // net
				return;

			minigame.NetworkminigameSuccess = success;
			minigame.NetworkminigameCompleted = true;
		}

		/// <summary>
		/// Server only. TriggerOn sees this flag after HandleMinigame returns and ends quietly.
		/// </summary>
		public virtual void OnMinigameLeft()
		{
			if (!isServer || !minigame)
				return;

			minigame.minigameLeft = true;
		}

		#endregion

		#region Suscribe Delegate in Inspector Private

		/// <summary>
		/// Leaves result unchanged, so it never cancels a transition.
		/// </summary>
		private static void DefaultPreTriggerOn(ref bool result)
		{
			result = result && true;
		}

		private static void DefaultTriggerOn(ref bool result)
		{
			result = result && true;
		}

		private static void DefaultPreTriggerOff(ref bool result)
		{
			result = result && true;
		}

		private static void DefaultTriggerOff(ref bool result)
		{
			result = result && true;
		}

		#endregion

        #region Dynamic Networking

        /// <summary>
        /// Registration id for the users sync list, assigned in the static constructor.
        /// </summary>
        private static int kListusers;

        /// <summary>
        /// Writing through this property marks dirty bit 1 so triggerId is sent to clients.
        /// </summary>
        public int NetworktriggerId
        {
            get { return triggerId; }
            [param: In]
            set { SetSyncVar(value, ref triggerId, 1u); }
        }

        /// <summary>
        /// On a host with an active local client, the hook runs directly, guarded against re-entry,
        /// before the value is stored under dirty bit 4.
        /// </summary>
        public NetworkInstanceId NetworkcurrentUserNetIId
        {
            get { return currentUserNetIId; }
            [param: In]
            set
            {
                var pNetIIDValue = value;
                uint dirtyBit = 4u;

                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnChangeUserNetIId(value);
                    syncVarHookGuard = false;
                }

                SetSyncVar(pNetIIDValue, ref currentUserNetIId, dirtyBit);
            }
        }

        /// <summary>
        /// Routes incoming users list messages to InvokeSyncListusers and registers the behaviour
        /// name for the network channel check.
        /// </summary>
        static Trigger()
        {
            kListusers = -1670290578;

            RegisterSyncListDelegate(typeof(Trigger), Trigger.kListusers, new NetworkBehaviour.CmdDelegate(InvokeSyncListusers));

            NetworkCRC.RegisterBehaviour("Trigger", 0);
        }

        /// <summary>
        /// Applies a list change on a client. If no client is active, it logs an error and ignores
        /// the message.
        /// </summary>
        protected static void InvokeSyncListusers(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("SyncList users called on server.");
                return;
            }
            ((Trigger)obj).users.HandleMsg(reader);
        }

        /// <summary>
        /// Stores a network id instead of a GameObject so the entry can be serialized. Without a
        /// NetworkIdentity the entry gets an Invalid id and Failed status.
        /// </summary>
        [Serializable]
        public struct TriggerActor
        {
            public NetworkInstanceId actorNetId;
            public ETriggerActionStatus status;

            public TriggerActor(GameObject goActor)
            {
                var identity = goActor.GetComponent<NetworkIdentity>();

                if (identity)
                {
                   actorNetId = goActor.GetComponent<NetworkIdentity>().netId;
                   status = ETriggerActionStatus.Pending;
                }
                else
                {
                    actorNetId = NetworkInstanceId.Invalid;
                    status = ETriggerActionStatus.Failed;
                }
            }

            /// <summary>
            /// Resolves the id through the client or server object table. It returns null for
            /// Invalid, empty or unknown ids, for example an object already destroyed.
            /// </summary>
            public GameObject GetActor(bool isClient)
            {
                if (actorNetId == NetworkInstanceId.Invalid || actorNetId.IsEmpty())
                    return null;

                NetworkIdentity identity = null;

                if (isClient)
                {
                    if (!ClientScene.objects.TryGetValue(actorNetId, out identity))
                    {
                        return null;
                    }
                }
                else
                {
                    if (!NetworkServer.objects.TryGetValue(actorNetId, out identity))
                    {
                        return null;
                    }
                }

                return identity.gameObject;
            }
        }

        /// <summary>
        /// The wire format is the net id followed by the status as an int32, and DeserializeItem
        /// reads them back in the same order.
        /// </summary>
        public class ActorSyncList : SyncListStruct<TriggerActor>
        {
            public override void SerializeItem(NetworkWriter writer, TriggerActor item)
            {
                writer.Write(item.actorNetId);
                writer.Write((int) item.status);
            }

            public override TriggerActor DeserializeItem(NetworkReader reader)
            {
                return new TriggerActor
                {
                    actorNetId = reader.ReadNetworkId(),
                    status = (ETriggerActionStatus) reader.ReadInt32()
                };
            }
        }

        /// <summary>
        /// With forceAll, all three fields are written without a mask. Otherwise the mask is
        /// written once, before the first dirty field, followed by fields in bit order. Example:
        /// bits 5 writes the mask 5, triggerId, then the user id. With nothing dirty, a zero mask
        /// is still written so the reader stays aligned.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseWritten = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)triggerId);
                Unity.GeneratedNetworkCode._WriteActorSyncList_Trigger(writer, users);
                writer.Write(currentUserNetIId);
                return true;
            }
            bool dirtyBitsWritten = false;
            if ((syncVarDirtyBits & 1u) != 0u)
            {
                if (!dirtyBitsWritten)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    dirtyBitsWritten = true;
                }
                writer.WritePackedUInt32((uint)triggerId);
            }
            if ((syncVarDirtyBits & 2u) != 0u)
            {
                if (!dirtyBitsWritten)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    dirtyBitsWritten = true;
                }
                Unity.GeneratedNetworkCode._WriteActorSyncList_Trigger(writer, users);
            }
            if ((syncVarDirtyBits & 4u) != 0u)
            {
                if (!dirtyBitsWritten)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    dirtyBitsWritten = true;
                }
                writer.Write(currentUserNetIId);
            }
            if (!dirtyBitsWritten)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            return dirtyBitsWritten || baseWritten;
        }

        /// <summary>
        /// Must read in the same order OnSerialize writes. The initial state is assigned directly
        /// without the hook, while later user id changes go through OnChangeUserNetIId so
        /// currentActor is resolved.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                triggerId = (int)reader.ReadPackedUInt32();
                users = Unity.GeneratedNetworkCode._ReadActorSyncList_Trigger(reader);
                currentUserNetIId = reader.ReadNetworkId();
                return;
            }
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                triggerId = (int)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 2) != 0)
            {
                users = Unity.GeneratedNetworkCode._ReadActorSyncList_Trigger(reader);
            }
            if ((dirtyBits & 4) != 0)
            {
                OnChangeUserNetIId(reader.ReadNetworkId());
            }
        }
        #endregion

        #region Structures and Enumerations

        public enum ETriggerType
		{
			Trigger,
			Connectable,
			Lockable,
			Openable,
			Hackable,
			Grabbable,
			AlarmDisabler
		}

		public enum ETriggerState
		{
			TriggerOff,
			TriggerOn
		}

		public enum ETriggerActionStatus
		{
			Pending,
			Succeeded,
			Failed
		}

		/// <summary>
		/// Every handler receives the same ref bool. Any handler can set it to false to cancel the
		/// transition, and the default handlers keep the value they receive.
		/// </summary>
		public delegate void PreTriggerOffHandler(ref bool resultPrefTriggerOff);
		public delegate void PreTriggerOnHandler(ref bool resultPreTriggerOn);
		public delegate void TriggerOffHandler(ref bool resultTriggerOff);
		public delegate void TriggerOnHandler(ref bool resultTriggerOn);

		#endregion
	}
}

#pragma warning restore 0618
