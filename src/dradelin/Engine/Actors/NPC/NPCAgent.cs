using System.Collections.Generic;
using UnityEngine;
using dradelin.Engine.AI;

namespace dradelin.Engine.Actors.NPC
{
	/// <summary>
	/// Base of the NPCs' GOAP brains: gathers the GoapAction components (on brainActions, or on
	/// this object), builds the state machine of the subclass and runs it every frame.
	/// </summary>
	[RequireComponent(typeof(NPCAI))]
	public abstract class NPCAgent : MonoBehaviour
	{
		/// <summary>
		/// The object holding the GOAP actions; it also receives the senses' DoActionAim.
		/// </summary>
		public GameObject brainActions = null;

		protected FSM stateMachine = null;
		protected HashSet<GoapAction> availableActions = new HashSet<GoapAction>();
		protected Queue<GoapAction> currentActions = new Queue<GoapAction>();
		protected IGoap dataProvider = null;
		protected NPCAI m_npcAI = null;

		protected virtual void Start()
		{
			m_npcAI = GetComponent<NPCAI>();
			dataProvider = this as IGoap;
			if (dataProvider == null)
			{
				dataProvider = GetComponent<IGoap>();
			}

			GameObject actionHolder = brainActions ? brainActions : gameObject;
			foreach (GoapAction action in actionHolder.GetComponents<GoapAction>())
			{
				availableActions.Add(action);
			}

			stateMachine = new FSM();
			CreateFSM();
		}

		protected virtual void Update()
		{
			if (stateMachine != null)
			{
				stateMachine.Update(gameObject);
			}
		}

		/// <summary>
		/// Builds the states and pushes the first one on stateMachine.
		/// </summary>
		protected abstract void CreateFSM();

		public bool HasActionPlan()
		{
			return currentActions.Count > 0;
		}
	}
}
