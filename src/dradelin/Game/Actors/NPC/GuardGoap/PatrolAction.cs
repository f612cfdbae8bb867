using UnityEngine;

using dradelin.Engine.AI;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;

namespace dradelin.Game.Actors.NPC.GuardGoap
{
	/// <summary>
	/// The guard's way to its goal catchIntruder while nothing alerts it: it walks its
	/// patrolWayPoints in turn (Patrol), from its CurrentWaypointIndex, and goes on to the next one,
	/// the first after the last, each time it reaches one. A guard without waypoints has no patrol.
	/// </summary>
	public class PatrolAction : GoapAction
	{
		private bool m_patrolling = false;

		public PatrolAction()
		{
			AddPrecondition("isStun", false);
			AddPrecondition("hasTarget", false);
			AddEffect("catchIntruder", true);
		}

		public override void Reset()
		{
			m_patrolling = false;
		}

		/// <summary>
		/// The patrol goes on until the guard's world state changes.
		/// </summary>
		public override bool IsDone()
		{
			return false;
		}

		public override bool RequiresInRange()
		{
			return false;
		}

		public override bool CheckProceduralPrecondition(GameObject agent)
		{
			Transform[] wayPoints = agent.GetComponent<NPCAI>().patrolWayPoints;
			return wayPoints != null && wayPoints.Length > 0;
		}

		public override bool Perform(GameObject agent)
		{
			NPCAI npcAI = agent.GetComponent<NPCAI>();
			if (!m_patrolling)
			{
				m_patrolling = true;
				agent.SendMessage("OnPatrolling", SendMessageOptions.DontRequireReceiver);
			}

			Transform[] wayPoints = npcAI.patrolWayPoints;
			int index = npcAI.CurrentWaypointIndex % wayPoints.Length;
			if (npcAI.HasReached(wayPoints[index].position))
			{
				index = (index + 1) % wayPoints.Length;
				npcAI.CurrentWaypointIndex = index;
			}
			npcAI.SyncChangeTargetPosition(ActorPath.OnGroundPosition(wayPoints[index].position));
			return true;
		}
	}
}
