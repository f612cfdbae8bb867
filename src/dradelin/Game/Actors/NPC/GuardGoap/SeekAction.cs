using UnityEngine;

using dradelin.Engine.AI;
using dradelin.Engine.Actors.NPC;

namespace dradelin.Game.Actors.NPC.GuardGoap
{
	/// <summary>
	/// The suspicious guard looks around where it stands for seekDuration seconds (Seek); finding
	/// nobody, it drops its alert, which sends it back to its patrol (PatrolAction).
	/// </summary>
	public class SeekAction : GoapAction
	{
		public float seekDuration = 3f;

		private float m_seekStart = -1f;
		private bool m_done = false;

		public SeekAction()
		{
			AddPrecondition("isStun", false);
			AddPrecondition("suspicious", true);
			AddEffect("hasTarget", false);
			AddEffect("suspicious", false);
		}

		public override void Reset()
		{
			m_seekStart = -1f;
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

		public override bool CheckProceduralPrecondition(GameObject agent)
		{
			return true;
		}

		public override bool Perform(GameObject agent)
		{
			if (m_seekStart < 0f)
			{
				m_seekStart = Time.time;
				agent.SendMessage("OnSeeking", seekDuration, SendMessageOptions.DontRequireReceiver);
			}
			if (Time.time - m_seekStart >= seekDuration)
			{
				agent.GetComponent<NPCAI>().ResetWorldState();
				m_done = true;
			}
			return true;
		}
	}
}
