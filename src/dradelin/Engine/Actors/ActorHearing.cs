/*
 * Tracks whether an NPC hears the stealth player and suspends hearing around catch, jail and flee
 * events. Being caught disables the component. Jailing clears the flag and starts a coroutine that
 * re-enables it after jailSecondsBeforeHearing. Fleeing cancels that wait and enables it
 * immediately. Every disable runs Reset, and every enable cancels a pending wait. Events with a
 * null player or a Hacker-role player are ignored; the trigger handlers are empty hooks for
 * subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Actors
{
	[AddComponentMenu("xlDev/Actors/ActorHearing")]
	public class ActorHearing : MonoBehaviour, IActorSense {
		#region public fields

		public float jailSecondsBeforeHearing = 5;	//	The amount of time to wait after a jail is toggled off before we can hear again.

		public LayerMask layerMask = ~(1 << 2);	//	every layer except Ignore Raycast

		/// <summary>
		/// The has sighted target.
		/// </summary>
		[NonSerialized] public bool playerInHearing = false;

		#endregion

		#region private fields
		
		/// <summary>
		/// The personal last hearing.
		/// </summary>
		private Vector3 personalLastHearing = LastPlayerSighting.InvalidPosition;

		/// <summary>
		/// The player.
		/// </summary>
		protected PCController player;

		#endregion

		#region private properties

		/// <summary>
		/// The last timer.
		/// </summary>
		protected float m_LastTimer = 0f;

		#endregion

		#region public properties

		/// <summary>
		/// Gets or sets the last position the NPC heard the player.
		/// </summary>
		/// <value>The last hearing.</value>
		public Vector3 PersonalLastSighting {
			get {
				return personalLastHearing;
			}
			// Each assignment stamps Time.time, so Timer holds the moment of the last update, not
			// an elapsed duration.
			protected set {
				personalLastHearing = value;
				m_LastTimer = Time.time;
			}
		}

		/// <summary>
		/// How long ago did the NPC hear the player?
		/// </summary>
		/// <value>The timer.</value>
		public float Timer {
			get {
				return m_LastTimer;
			}
		}

		#endregion

		#region ienum

		/// <summary>
		/// Waits in scaled game time; clearing the handle afterwards makes delayedEnable false
		/// again.
		/// </summary>
		protected IEnumerator TimeBeforeEnableSight() {
			yield return new WaitForSeconds (jailSecondsBeforeHearing);
			this.enabled = true;
			
			coTimeBeforeEnabled = null;
		}

        #endregion

        #region public methods

        public virtual void Reset()
        {
            playerInHearing = false;
            // Invalidates the field by reference, bypassing the setter, so m_LastTimer keeps its
            // earlier stamp.
            LastPlayerSighting.Invalidate(ref personalLastHearing);
        }

        #endregion public methods

        #region unity component events

        protected virtual void Awake() {
			GameEvents.GameInitializing += HandleGameInit;

			GameEvents.PlayerCaught += HandlePlayerCaught;

			GameEvents.PlayerInJail += HandlePlayerInJail;

			GameEvents.PlayerFlee += HandlePlayerFlee;
		}

		protected virtual void OnDestroy() {
			GameEvents.PlayerFlee -= HandlePlayerFlee;

			GameEvents.PlayerInJail -= HandlePlayerInJail;

			GameEvents.PlayerCaught -= HandlePlayerCaught;

			GameEvents.GameInitializing -= HandleGameInit;
		}

		protected virtual void OnEnable () {
			// Any enable, however it happens, cancels a pending delayed enable so it cannot fire
			// later.
			if (coTimeBeforeEnabled != null) {
				StopCoroutine (coTimeBeforeEnabled);
			}
			coTimeBeforeEnabled = null;
		}

		protected virtual void OnDisable () {
			// Runs on every disable, so being caught also forgets the last heard position.
			Reset();
		}

		#endregion

		protected virtual void HandleGameInit() {

			LastPlayerSighting.Invalidate(ref personalLastHearing);

			// Enabling here also cancels any jail delay left over from a previous game.
			this.enabled = true;

			// Reference to the player.
			player = PlayerData.stealth;

			playerInHearing = false;
		}

		private Coroutine coTimeBeforeEnabled;

		public bool delayedEnable {
			get { return (coTimeBeforeEnabled != null); }
		}

		private void HandlePlayerInJail(PCController pcCtrl){
			if (pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) {
				return;
			}
			playerInHearing = false;
			// Only one delay runs at a time: a second jail event restarts the full wait from zero.
			if(coTimeBeforeEnabled != null) {
				StopCoroutine (coTimeBeforeEnabled);
				coTimeBeforeEnabled = null;
			}
			coTimeBeforeEnabled = StartCoroutine (TimeBeforeEnableSight ());
		}

		private void HandlePlayerCaught(PCController pcCtrl, ActorController npcCtrl){
			if (pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) {
				return;
			}

			// OnDisable then resets hearing; it stays off until a jail delay, a flee or a game
			// init enables it.
			this.enabled = false;
		}

		private void HandlePlayerFlee(PCController pcCtrl, ActorController actorCtrl){
			if (pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) {
				return;
			}

			playerInHearing = false;
			if(coTimeBeforeEnabled != null) {
				StopCoroutine (coTimeBeforeEnabled);
				coTimeBeforeEnabled = null;
			}
			// If the component is already enabled, OnEnable does not run, which is why the
			// coroutine is stopped explicitly above.
			this.enabled = true;
		}

		public virtual void HandleTriggerStay(Collider other) {
		}

		public virtual void HandleTriggerEnter(Collider other) {
		}

		public virtual void HandleTriggerExit(Collider other) {
		}

        /// <summary>
        /// Maps onto Behaviour.enabled, so toggling through IActorSense runs OnEnable and
        /// OnDisable.
        /// </summary>
        bool IActorSense.enabled {
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }

    }
}
