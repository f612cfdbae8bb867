using UnityEngine;

namespace dradelin.Engine.AI
{
	public delegate void OnEnter(FSM fsm, GameObject gameObject);

	public delegate void OnExecute(FSM fsm, GameObject gameObject);

	public delegate void OnExit(FSM fsm, GameObject gameObject);

	/// <summary>
	/// A state of the FSM stack built from delegates; the id tells the states of one machine apart.
	/// Each Update runs onExecute while the state is on top of the stack.
	/// </summary>
	public class FSMState : IFSMState
	{
		public readonly int id;

		public OnEnter onEnter;
		public OnExecute onExecute;
		public OnExit onExit;

		public FSMState(int id)
		{
			this.id = id;
		}

		public FSMState(int id, OnEnter enter, OnExecute execute, OnExit exit)
		{
			this.id = id;
			onEnter = enter;
			onExecute = execute;
			onExit = exit;
		}

		public void Update(FSM fsm, GameObject gameObject)
		{
			if (onExecute != null)
			{
				onExecute(fsm, gameObject);
			}
		}
	}
}
