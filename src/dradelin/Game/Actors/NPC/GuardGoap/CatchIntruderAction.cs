using UnityEngine;
using UnityEngine.Networking;

using dradelin.Game;

using dradelin.Engine.AI;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Actors.NPC.GuardGoap
{
	/// <summary>
	/// The guard's way to its goal catchIntruder, for the player it has acquired: it runs to where
	/// the player was last seen (Chase), catches him once he is in its sight within aiming range
	/// (Aim, PlayerCaught), then escorts him (Escort, PlayerEscorted) until he is in jail. The
	/// triggers go through the player's PCAction.SetPlayerTrigger with this guard's net id, so every
	/// peer raises them with this guard as the actor; the peer where that player is local sends them.
	/// A player not found where he was last seen is dropped, and CheckAction looks there.
	/// </summary>
	public class CatchIntruderAction : GoapAction
	{
		private enum EStep
		{
			None,
			Chase,
			Caught,
			Escort,
		}

		private EStep m_step = EStep.None;
		private bool m_done = false;
		private GameObject m_agent = null;
		private PCController m_captive = null;

		public CatchIntruderAction()
		{
			AddPrecondition("isStun", false);
			AddPrecondition("hasAcquiredTarget", true);
			AddEffect("catchIntruder", true);
		}

		private void Awake()
		{
			GameEvents.PlayerInJail += HandlePlayerInJail;
		}

		private void OnDestroy()
		{
			GameEvents.PlayerInJail -= HandlePlayerInJail;
		}

		/// <summary>
		/// A guard that leaves the chase or the escort is back to idle, which lets its audio and
		/// danger counters go back down.
		/// </summary>
		public override void Reset()
		{
			if (m_step != EStep.None && m_agent)
			{
				m_agent.SendMessage("OnIdling", SendMessageOptions.DontRequireReceiver);
			}
			m_step = EStep.None;
			m_done = false;
			m_agent = null;
			m_captive = null;
		}

		public override bool IsDone()
		{
			return m_done;
		}

		public override bool RequiresInRange()
		{
			return false;
		}

		/// <summary>
		/// The acquired target must be a player not caught yet; it becomes the action's target.
		/// </summary>
		public override bool CheckProceduralPrecondition(GameObject agent)
		{
			NPCAI npcAI = agent ? agent.GetComponent<NPCAI>() : null;
			GameObject intruder = npcAI ? npcAI.AcquiredTarget : null;
			PCController pcCtrl = intruder ? intruder.GetComponent<PCController>() : null;
			if (pcCtrl == null || pcCtrl.actions == null || pcCtrl.actions.caught)
			{
				return false;
			}
			target = intruder;
			return true;
		}

		public override bool Perform(GameObject agent)
		{
			NPCAI npcAI = agent.GetComponent<NPCAI>();
			PCController pcCtrl = target ? target.GetComponent<PCController>() : null;
			if (npcAI == null || pcCtrl == null || pcCtrl.actions == null)
			{
				return false;
			}
			m_agent = agent;
			ActorController guard = agent.GetComponent<ActorController>();
			NetworkInstanceId guardId = guard ? guard.GetNetId() : NetworkInstanceId.Invalid;

			switch (m_step)
			{
			case EStep.None:
				m_step = EStep.Chase;
				agent.SendMessage("OnChasing", SendMessageOptions.DontRequireReceiver);
				goto case EStep.Chase;

			case EStep.Chase:
				if (!npcAI.HasTargetInSight)
				{
					Vector3 sighting = npcAI.CheckSightingPosition();
					npcAI.SyncChangeTargetPosition(sighting);
					// Nobody where the player was last seen: the guard, still alerted, has lost him.
					if (npcAI.HasReached(sighting))
					{
						npcAI.AcquiredTarget = null;
					}
					break;
				}
				m_step = EStep.Caught;
				m_captive = pcCtrl;
				agent.SendMessage("DoPointGun", SendMessageOptions.DontRequireReceiver);
				agent.SendMessage("OnAiming", SendMessageOptions.DontRequireReceiver);
				pcCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerCaught, guardId);
				break;

			case EStep.Caught:
				m_step = EStep.Escort;
				agent.SendMessage("OnEscorting", SendMessageOptions.DontRequireReceiver);
				pcCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscorted, guardId);
				goto case EStep.Escort;

			case EStep.Escort:
				npcAI.SyncChangeTargetPosition(ActorPath.OnGroundPosition(pcCtrl.transform.position));
				break;
			}
			return true;
		}

		private void HandlePlayerInJail(PCController pcCtrl)
		{
			if (m_step == EStep.Escort && pcCtrl != null && pcCtrl == m_captive)
			{
				m_done = true;
			}
		}
	}
}
