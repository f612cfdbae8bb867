using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.AI
{
	/// <summary>
	/// One step a GOAP agent can plan with: it needs its preconditions to hold in the world state
	/// and makes its effects true. The planner prefers the cheapest chain of steps.
	/// </summary>
	public abstract class GoapAction : MonoBehaviour
	{
		/// <summary>
		/// Planning cost of the step; the planner picks the plan with the lowest sum.
		/// </summary>
		public float cost = 1f;

		/// <summary>
		/// What the agent has to reach before Perform, when RequiresInRange is true.
		/// </summary>
		public GameObject target;

		private readonly Dictionary<string, object> m_preconditions = new Dictionary<string, object>();
		private readonly Dictionary<string, object> m_effects = new Dictionary<string, object>();
		private bool m_inRange = false;

		public Dictionary<string, object> Preconditions { get { return m_preconditions; } }

		public Dictionary<string, object> Effects { get { return m_effects; } }

		public void AddPrecondition(string key, object value)
		{
			m_preconditions[key] = value;
		}

		public void AddEffect(string key, object value)
		{
			m_effects[key] = value;
		}

		/// <summary>
		/// Clears the run state before a new plan is made.
		/// </summary>
		public void DoReset()
		{
			m_inRange = false;
			target = null;
			Reset();
		}

		public bool IsInRange()
		{
			return m_inRange;
		}

		/// <summary>
		/// Clears the action's own run state.
		/// </summary>
		public abstract void Reset();

		public abstract bool IsDone();

		/// <summary>
		/// Checks what the world state cannot tell, and may pick the target; false keeps the
		/// action out of the plan.
		/// </summary>
		public abstract bool CheckProceduralPrecondition(GameObject agent);

		/// <summary>
		/// Runs one tick of the action; false aborts the plan.
		/// </summary>
		public abstract bool Perform(GameObject agent);

		public abstract bool RequiresInRange();
	}
}
