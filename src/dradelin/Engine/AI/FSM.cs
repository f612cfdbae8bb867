using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.AI
{
	/// <summary>
	/// A stack of states: each Update runs the state on top; pushing a state suspends the one
	/// below until it is popped again.
	/// </summary>
	public class FSM
	{
		private readonly Stack<IFSMState> m_states = new Stack<IFSMState>();

		public void Update(GameObject gameObject)
		{
			if (m_states.Count > 0)
				m_states.Peek().Update(this, gameObject);
		}

		public void PushState(IFSMState state)
		{
			m_states.Push(state);
		}

		/// <summary>Removes and returns the top state; null when the stack is empty.</summary>
		public IFSMState PopState()
		{
			return m_states.Count > 0 ? m_states.Pop() : null;
		}
	}
}
