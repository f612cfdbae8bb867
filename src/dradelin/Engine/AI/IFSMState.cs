/*
 * State contract whose Update receives an FSM instance and a GameObject.
 */
using UnityEngine;

namespace dradelin.Engine.AI
{
	public interface IFSMState
	{
		void Update (FSM fsm, GameObject gameObject); 
	}
}
