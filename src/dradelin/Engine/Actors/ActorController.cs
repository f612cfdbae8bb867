/*
 * Ties an actor's child components (path follower, AI, movement, interaction) to game lifecycle
 * events and to the GameObject's enable state. Lazy getters search the children on first access,
 * and HandleGameLoad refreshes all four cached references at once. Enabling or disabling this
 * controller toggles the path, AI, movement and every gathered renderer. A game end or end-mission
 * dialog stops only path, AI and movement, leaving renderers visible. Termination disables the
 * controller itself, which then runs OnDisable.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using XInputDotNetPure;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Engine;
using dradelin.Engine.Networking;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Actors {
	[AddComponentMenu("xlDev/Actors/Actor Controller")]
	public class ActorController : MonoBehaviour {

		#region private properties

		// the components attached to the npc.
		protected ActorAI m_ActorAI = null;
		protected ActorMovement m_ActorMovement = null;
		protected IActorPath m_ActorPath = null;
		protected ActorInteraction m_ActorInteractions = null;
		protected Renderer[] m_Renderers = new Renderer[0];
		protected ObjectHudIcon[] m_HudIcons = new ObjectHudIcon[0];

		#endregion private properties

		#region public properties

		/// <summary>
		/// Gets the NPC AI.
		/// </summary>
		/// <value>The NPC AI.</value>
		public ActorAI Ai {
			// The lookup repeats on every access while it finds nothing, and Unity's null check is
			// also true for a destroyed component, so a destroyed AI is searched for again.
			get {
				if(null == m_ActorAI) {
					m_ActorAI = GetComponentInChildren<ActorAI>();
				}
				return m_ActorAI;
			}
		}

		/// <summary>
		/// Gets the movement.
		/// </summary>
		/// <value>The movement.</value>
		public ActorMovement Movement {
			get {
				if(null == m_ActorMovement) {
					m_ActorMovement = GetComponentInChildren<ActorMovement>();
				}
				return m_ActorMovement;
			}
		}

		/// <summary>
		/// Gets NPC Interactions .
		/// </summary>
		/// <value>The interactions.</value>
		public ActorInteraction Interactions {
			get {
				if(null == m_ActorInteractions) {
					m_ActorInteractions = GetComponentInChildren<ActorInteraction>();
				}
				return m_ActorInteractions;
			}
		}

		#endregion public properties

		#region initialize

		protected virtual void Awake() {
			GameEvents.GameLoading += HandleGameLoad;

			GameEvents.GameEnded += HandleGameEnded;

			GameEvents.EndMissionDialog += HandleGameEnded;

			GameEvents.GameTerminating += HandleGameTerm;

			// Gathered once here, so renderers or HUD icons added to the children later are never
			// toggled.
			m_Renderers = gameObject.GetComponentsInChildren<Renderer> ();
			m_HudIcons = gameObject.GetComponentsInChildren<ObjectHudIcon> ();
		}

		protected virtual void OnDestroy() {
			GameEvents.GameTerminating -= HandleGameTerm;

			GameEvents.EndMissionDialog -= HandleGameEnded;

			GameEvents.GameEnded -= HandleGameEnded;

			GameEvents.GameLoading -= HandleGameLoad;
		}

		protected virtual void OnEnable() {
			// The path reference has no lazy getter and is only set by HandleGameLoad, so before
			// the game loads this step does nothing.
			if (m_ActorPath != null && !m_ActorPath.enabled) {
				m_ActorPath.enabled = true;
			}
			if ((m_ActorAI != null) && !m_ActorAI.enabled) {
				m_ActorAI.enabled = true;
			}

			if ((m_ActorMovement != null) && !m_ActorMovement.enabled) {
				m_ActorMovement.enabled = true;
			}
			foreach (var renderer in m_Renderers) {
				// The implicit bool check skips renderers destroyed since Awake.
				if (renderer) {
					renderer.enabled = true;
				}
			}

			var gm = GameStateManager.instance;
			if (gm == null) {
				return;
			}            
		}

		protected virtual void OnDisable() {
			if (m_ActorPath != null && m_ActorPath.enabled) {
				m_ActorPath.enabled = false;
			}
			if ((m_ActorAI != null) && m_ActorAI.enabled) {
				m_ActorAI.enabled = false;
			}

			if ((m_ActorMovement != null) && m_ActorMovement.enabled) {
				m_ActorMovement.enabled = false;
			}
			foreach (var renderer in m_Renderers) {
				if (renderer) {
					renderer.enabled = false;
				}
			}

			var gm = GameStateManager.instance;
			if (gm == null) {
				return;
			}

		}

		/// <summary>
		/// Overwrites anything the lazy getters cached, so running it again after the hierarchy
		/// changes picks up replacement components.
		/// </summary>
		protected virtual void HandleGameLoad() {
			m_ActorPath = GetComponentInChildren<IActorPath>();
			m_ActorAI = GetComponentInChildren<ActorAI>();
			m_ActorMovement = GetComponentInChildren<ActorMovement>();
			m_ActorInteractions = GetComponentInChildren<ActorInteraction>();
		}

		/// <summary>
		/// Unlike OnDisable, renderers stay visible and the interaction component is left alone.
		/// </summary>
		protected void HandleGameEnded() {
			if (m_ActorPath != null && m_ActorPath.enabled) {
				m_ActorPath.enabled = false;
			}
			if ((m_ActorAI != null) && m_ActorAI.enabled) {
				m_ActorAI.enabled = false;
			}

			if ((m_ActorMovement != null) && m_ActorMovement.enabled) {
				m_ActorMovement.enabled = false;
			}
		}

		protected void HandleGameTerm() {
			// Disabling the controller triggers OnDisable, which also hides the renderers.
			this.enabled = false;
		}

		#endregion initialize

		#region networking

		/// <summary>
		/// Looks only on this GameObject, not on children or parents, and returns Invalid when no
		/// NetworkIdentity is there.
		/// </summary>
		public NetworkInstanceId GetNetId() {
			var netId = GetComponent<NetworkIdentity> ();
			if (netId) {
				return netId.netId;
			} else {
				return NetworkInstanceId.Invalid;
			}
		}

		#endregion networking

	}
}
