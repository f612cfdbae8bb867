using System.Collections.Generic;

namespace dradelin.Engine.AI
{
	/// <summary>
	/// What a GOAP agent asks of the actor it drives: the world state and goal to plan from, the
	/// news about the plan, and moving to an action's target.
	/// </summary>
	public interface IGoap
	{
		HashSet<KeyValuePair<string, object>> GetWorldState();

		HashSet<KeyValuePair<string, object>> CreateGoalState();

		void PlanFailed(HashSet<KeyValuePair<string, object>> failedGoal);

		void PlanFound(HashSet<KeyValuePair<string, object>> goal, Queue<GoapAction> actions);

		void ActionsFinished();

		void PlanAborted(GoapAction aborter);

		/// <summary>
		/// Moves toward the action's target; true once the agent is there.
		/// </summary>
		bool MoveAgent(GoapAction nextAction);
	}
}
