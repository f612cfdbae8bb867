/*
 * Converts the NPC's AI state changes into seen, chase and escort counters on the shared
 * AudioManager, one set per interaction dimension. Each On callback first calls a ChangeFor method
 * and only then stores the new m_curState, because SwapStates inside ChangeFor must copy the
 * still-old state into m_prevState. The states form four groups: Idle/Patrol,
 * Suspicious/Check/Seek, Chase and Aim/Escort. Leaving a group decrements its counter and entering
 * a new one increments that one. HandleGameInit must run first, since every ChangeFor dereferences
 * m_AudioMgr and m_localInteraction.
 */
using UnityEngine;
using dradelin.Game;

using dradelin.Core;
using dradelin.Engine;

using dradelin.Game.Utility;
using dradelin.Engine.Audio;

using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Actors.NPC
{
	[AddComponentMenu("xlDev/Actors/NPC/NPCAudio")]
	public class NPCAudio : MonoBehaviour
	{
		/// <summary>
		/// Passed only to AudioManager.ChangeForSeen.
		/// </summary>
		public TriggerOnAction triggerOnAction;

		protected AudioManager m_AudioMgr;
		protected ActorInteraction m_localInteraction;

		protected PCController m_localPcCtrl;
		protected PCController m_targetPcCtrl;

		protected NPCAI m_npcAI;

		/// <summary>
		/// The switch statements read this as the state being left; only SwapStates and ResetStates
		/// write it.
		/// </summary>
		protected NPCAI.AIState m_prevState;
		protected NPCAI.AIState m_curState;

		public bool IsLocalPlayerTarget()
		{
			// Returns false when no local player controller was found; otherwise true only when it
			// is the same object as m_targetPcCtrl.
			return m_localPcCtrl != null ? m_localPcCtrl == m_targetPcCtrl : false;
		}

		protected virtual void Awake()
		{
			// HandleGameInit caches its references when GameInitializing fires, and OnDestroy
			// removes the handler again.
			GameEvents.GameInitializing += HandleGameInit;
		}

		protected virtual void OnDestroy()
		{
			GameEvents.GameInitializing -= HandleGameInit;
		}

		public void OnIdling()
		{
			ChangeForNormal ();

			m_curState = NPCAI.AIState.Idle;
		}

		public void OnPatrolling()
		{
			ChangeForNormal ();

			m_curState = NPCAI.AIState.Patrol;
		}

		public void OnSuspicious()
		{
			ChangeForSeen ();

			m_curState = NPCAI.AIState.Suspicious;
		}

		public void OnCheking()
		{
			ChangeForSeen ();

			m_curState = NPCAI.AIState.Check;
		}

		public void OnSeeking(float seekDuration)
		{
			ChangeForSeen ();

			m_curState = NPCAI.AIState.Seek;
		}

		public void OnChasing()
		{
			ChangeForChase ();

			m_curState = NPCAI.AIState.Chase;
		}

		public void OnAiming()
		{
			// Aim and Escort share one group, so going from Aim to Escort changes no counter.
			ChangeForEscort ();

			m_curState = NPCAI.AIState.Aim;
		}

		public void OnEscorting()
		{
			ChangeForEscort ();

			m_curState = NPCAI.AIState.Escort;
		}

		protected virtual void ResetStates()
		{
			// Both states start at Idle, so the first transition counts as leaving the normal
			// group.
			this.m_prevState = this.m_curState = NPCAI.AIState.Idle;
		}

		protected void SwapStates()
		{
			this.m_prevState = this.m_curState;
		}

		/// <summary>
		/// Example: going from Chase to Idle makes SwapStates set m_prevState to Chase, runs
		/// DecChase and returns AudioManager.ChangeForNormal's result. Coming from Idle or Patrol,
		/// nothing is touched and the method returns false.
		/// </summary>
		protected virtual bool ChangeForNormal()
		{
			SwapStates ();

			switch (this.m_prevState) {
			case NPCAI.AIState.Seek:
			case NPCAI.AIState.Suspicious:
			case NPCAI.AIState.Check:
				this.m_AudioMgr.DecSeen (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Chase:
				this.m_AudioMgr.DecChase (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Aim:
			case NPCAI.AIState.Escort:
				this.m_AudioMgr.DecEscort (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Idle:
			case NPCAI.AIState.Patrol:
			default:
				return false;	// NO NEED TO CHANGE
			}

			return this.m_AudioMgr.ChangeForNormal (this.m_localInteraction.dimension);
		}

		protected virtual bool ChangeForSeen()
		{
			SwapStates ();

			// Seek is not listed, so it falls to default: moving between Seek, Suspicious and
			// Check leaves the seen counter as it is.
			switch (this.m_prevState) {
			case NPCAI.AIState.Idle:
			case NPCAI.AIState.Patrol:
				this.m_AudioMgr.IncSeen (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Chase:
				this.m_AudioMgr.DecChase (this.m_localInteraction.dimension);
				this.m_AudioMgr.IncSeen (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Aim:
			case NPCAI.AIState.Escort:
				this.m_AudioMgr.DecEscort (this.m_localInteraction.dimension);
				this.m_AudioMgr.IncSeen (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Suspicious:
			case NPCAI.AIState.Check:
			default:
				return false;	// NO NEED TO CHANGE
			}

			return this.m_AudioMgr.ChangeForSeen (this.m_localInteraction.dimension, this.triggerOnAction);
		}

		protected virtual bool ChangeForChase()
		{
			SwapStates ();

			// A repeated Chase lands in default and returns false, so the chase counter is raised
			// only once per entry.
			switch (this.m_prevState) {
			case NPCAI.AIState.Idle:
			case NPCAI.AIState.Patrol:
				this.m_AudioMgr.IncChase (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Seek:
			case NPCAI.AIState.Suspicious:
			case NPCAI.AIState.Check:
				this.m_AudioMgr.DecSeen (this.m_localInteraction.dimension);
				this.m_AudioMgr.IncChase (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Aim:
			case NPCAI.AIState.Escort:
				this.m_AudioMgr.DecEscort (this.m_localInteraction.dimension);
				this.m_AudioMgr.IncChase (this.m_localInteraction.dimension);
				break;
			default:
				return false;	// NO NEED TO CHANGE
			}

			return this.m_AudioMgr.ChangeForChase (this.m_localInteraction.dimension);
		}

		protected virtual bool ChangeForEscort()
		{
			SwapStates ();

			switch (this.m_prevState) {
			case NPCAI.AIState.Idle:
			case NPCAI.AIState.Patrol:
				this.m_AudioMgr.IncEscort (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Seek:
			case NPCAI.AIState.Suspicious:
			case NPCAI.AIState.Check:
				this.m_AudioMgr.DecSeen (this.m_localInteraction.dimension);
				this.m_AudioMgr.IncEscort (this.m_localInteraction.dimension);
				break;
			case NPCAI.AIState.Chase:
				this.m_AudioMgr.DecChase (this.m_localInteraction.dimension);
				this.m_AudioMgr.IncEscort (this.m_localInteraction.dimension);
				break;
			default:
				return false;	// NO NEED TO CHANGE
			}

			return this.m_AudioMgr.ChangeForEscort (this.m_localInteraction.dimension);
		}

		protected virtual void HandleGameInit()
		{
			this.m_AudioMgr = Singleton<AudioManager>.instance;
			this.m_localInteraction = GetComponent<ActorInteraction>();

			this.m_localPcCtrl = PlayerData.GetPlayerControllerById (PCController.PlayerId.Player1);

			m_npcAI = GetComponent<NPCAI> ();

			ResetStates ();
		}
	}
}
