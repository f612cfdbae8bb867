using UnityEngine;

using dradelin.Engine.AI;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Actors.NPC.GuardGoap
{
	/// <summary>
	/// The guard alerted with no player acquired (it heard him, or lost him from sight) goes where
	/// it last saw or heard him (Check). There it is suspicious, which SeekAction follows up.
	/// </summary>
	public class CheckAction : GoapAction
	{
		private bool m_checking = false;
		private bool m_done = false;

		public CheckAction()
		{
			AddPrecondition("isStun", false);
			AddPrecondition("hasTarget", true);
			AddPrecondition("hasAcquiredTarget", false);
			AddEffect("suspicious", true);
		}

		public override void Reset()
		{
			m_checking = false;
			m_done = false;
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
		/// The guard needs a place where the player was seen or heard.
		/// </summary>
		public override bool CheckProceduralPrecondition(GameObject agent)
		{
			return LastPlayerSighting.IsValid(agent.GetComponent<NPCAI>().CheckSightingPosition());
		}

		/// <summary>
		/// A newer sighting or noise on the way moves the place; losing it (the senses reset)
		/// aborts the check.
		/// </summary>
		public override bool Perform(GameObject agent)
		{
			NPCAI npcAI = agent.GetComponent<NPCAI>();
			Vector3 sighting = npcAI.CheckSightingPosition();
			if (LastPlayerSighting.IsInvalid(sighting))
			{
				return false;
			}
			if (!m_checking)
			{
				m_checking = true;
				agent.SendMessage("OnCheking", SendMessageOptions.DontRequireReceiver);
			}

			npcAI.SyncChangeTargetPosition(sighting);
			if (npcAI.HasReached(sighting))
			{
				npcAI.Suspicious = true;
				m_done = true;
			}
			return true;
		}
	}
}
