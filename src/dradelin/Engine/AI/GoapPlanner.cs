using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace dradelin.Engine.AI
{
	/// <summary>
	/// Plans a GOAP agent's actions: searches from the world state through the actions whose
	/// preconditions hold, applying their effects, for the cheapest chain that makes the goal true.
	/// </summary>
	public static class GoapPlanner
	{
		private class Node
		{
			public Node parent;
			public float runningCost;
			public Dictionary<string, object> state;
			public GoapAction action;
		}

		/// <summary>
		/// Returns the actions in the order to run them, an empty queue when the goal already
		/// holds, or null when no chain of the usable actions reaches the goal.
		/// </summary>
		public static Queue<GoapAction> Plan(GameObject agent, HashSet<GoapAction> availableActions,
			HashSet<KeyValuePair<string, object>> worldState, HashSet<KeyValuePair<string, object>> goal)
		{
			if (availableActions == null || goal == null)
			{
				return null;
			}

			List<GoapAction> usableActions = new List<GoapAction>();
			foreach (GoapAction action in availableActions)
			{
				if (action == null)
				{
					continue;
				}
				action.DoReset();
				if (action.CheckProceduralPrecondition(agent))
				{
					usableActions.Add(action);
				}
			}

			Node start = new Node();
			start.state = new Dictionary<string, object>();
			if (worldState != null)
			{
				foreach (KeyValuePair<string, object> pair in worldState)
				{
					start.state[pair.Key] = pair.Value;
				}
			}

			// Uniform-cost search: the cheapest open node is expanded first, so the first node
			// that satisfies the goal ends the cheapest plan.
			List<Node> open = new List<Node>();
			HashSet<string> closed = new HashSet<string>();
			open.Add(start);
			while (open.Count > 0)
			{
				int cheapest = 0;
				for (int i = 1; i < open.Count; i++)
				{
					if (open[i].runningCost < open[cheapest].runningCost)
					{
						cheapest = i;
					}
				}
				Node node = open[cheapest];
				open.RemoveAt(cheapest);

				if (InState(goal, node.state))
				{
					return BuildPlan(node);
				}
				if (!closed.Add(StateKey(node.state)))
				{
					continue;
				}

				foreach (GoapAction action in usableActions)
				{
					if (!InState(action.Preconditions, node.state))
					{
						continue;
					}
					Dictionary<string, object> nextState = new Dictionary<string, object>(node.state);
					foreach (KeyValuePair<string, object> effect in action.Effects)
					{
						nextState[effect.Key] = effect.Value;
					}
					if (closed.Contains(StateKey(nextState)))
					{
						continue;
					}
					Node next = new Node();
					next.parent = node;
					next.runningCost = node.runningCost + action.cost;
					next.state = nextState;
					next.action = action;
					open.Add(next);
				}
			}
			return null;
		}

		private static Queue<GoapAction> BuildPlan(Node last)
		{
			List<GoapAction> actions = new List<GoapAction>();
			for (Node node = last; node != null && node.action != null; node = node.parent)
			{
				actions.Insert(0, node.action);
			}
			return new Queue<GoapAction>(actions);
		}

		/// <summary>
		/// True when every key/value of the conditions holds in the state.
		/// </summary>
		private static bool InState(IEnumerable<KeyValuePair<string, object>> conditions, Dictionary<string, object> state)
		{
			foreach (KeyValuePair<string, object> condition in conditions)
			{
				object value;
				if (!state.TryGetValue(condition.Key, out value) || !Equals(value, condition.Value))
				{
					return false;
				}
			}
			return true;
		}

		private static string StateKey(Dictionary<string, object> state)
		{
			List<string> keys = new List<string>(state.Keys);
			keys.Sort(System.StringComparer.Ordinal);
			StringBuilder sb = new StringBuilder();
			foreach (string key in keys)
			{
				sb.Append(key).Append('=').Append(state[key]).Append(';');
			}
			return sb.ToString();
		}
	}
}
