/*
 * Runs a guard's goal-oriented planning through a stack-based FSM with Idle, PerformAction and
 * MoveTo states. Idle gets the world state and goal from the data provider, plans with GoapPlanner
 * and, on success, replaces itself with PerformAction. PerformAction works through the queued
 * actions front to back and pushes MoveTo when an action lacks the range it needs; MoveTo pops
 * back once the provider reports arrival. A failed, aborted or finished plan puts Idle back on
 * top, so the next execution replans. The IGoap members build the world state from NPCAI flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using dradelin.Core;
using dradelin.Game;

using dradelin.Game.Actors;
using dradelin.Game.Actors.PC;
using dradelin.Game.Actors.NPC;

using dradelin.Engine;
using dradelin.Engine.AI;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Actors.NPC
{
	[AddComponentMenu("xlDev/Actors/NPC/NPC Guard Agent")]
	[RequireComponent (typeof(NPCAI))]
	public class NPCGuardAgent : NPCAgent, IGoap
	{
		private enum EGuardFSMState
		{
			Idle,
			MoveTo,
			PerformAction,
		}

		public class FSMStateIdle : FSMState
		{
			public FSMStateIdle() : base((int)EGuardFSMState.Idle) { }

			public FSMStateIdle(OnEnter _enter, OnExecute _update, OnExit _exit) : base((int)EGuardFSMState.Idle, _enter, _update, _exit) { }
		}

		public class FSMStateMoveTo : FSMState
		{
			public FSMStateMoveTo() : base((int)EGuardFSMState.MoveTo) { }

			public FSMStateMoveTo(OnEnter _enter, OnExecute _update, OnExit _exit) : base((int)EGuardFSMState.MoveTo, _enter, _update, _exit) { }
		}

		public class FSMStatePerformAction : FSMState
		{
			/// <summary>
			/// Snapshot of the world state taken when the current plan was made. PerformAction
			/// compares against it to detect change.
			/// </summary>
			public HashSet<KeyValuePair<string, object>> worldState;

			public FSMStatePerformAction() : base((int)EGuardFSMState.PerformAction) { }

			public FSMStatePerformAction(OnEnter _enter, OnExecute _update, OnExit _exit) : base((int)EGuardFSMState.PerformAction, _enter, _update, _exit) { }
		}

		protected override void CreateFSM()
		{
			FSMStateIdle idleState = new FSMStateIdle();
			FSMStatePerformAction performActionState = new FSMStatePerformAction();
			FSMStateMoveTo moveToState = new FSMStateMoveTo();

			idleState.onExecute = delegate(FSM fsm, GameObject gameObj) {
				
				// GOAP: make a plan
				HashSet<KeyValuePair<string, object>> worldState = this.dataProvider.GetWorldState();
				performActionState.worldState = worldState;
				
				HashSet<KeyValuePair<string, object>> goal = this.dataProvider.CreateGoalState();
				
				Queue<GoapAction> plan = GoapPlanner.Plan(base.gameObject, this.availableActions, worldState, goal);
				
				if (plan != null)
				{
					this.currentActions = plan;
					this.dataProvider.PlanFound(goal, plan);
					
					// Popping and then pushing replaces the top state rather than stacking
					// PerformAction over Idle.
					fsm.PopState();	// move to PerformAction state
					fsm.PushState(performActionState);
				}
				else
				{
					// ask for another goal that may have a plan
					this.dataProvider.PlanFailed(goal);
					// Idle replaces itself, so the next execution tries planning again with
					// whatever goal the provider returns.
					fsm.PopState();
					fsm.PushState(idleState);
				}
				
				return;
			};
			
			performActionState.onExecute = (FSM fsm, GameObject gameObj) => {
				
				HashSet<KeyValuePair<string, object>> currentState = this.dataProvider.GetWorldState();
				// SetEquals compares the key/value pairs, so a change in any one flag empties the
				// queue. For example, isStun going from false to true sends the FSM back to Idle
				// at the next check.
				if (!performActionState.worldState.SetEquals(currentState))
				{
					// world state has changed. Recalculating to better plan from here
					this.currentActions.Clear();
				}
				
				// no more actions to execute?
				if (!this.HasActionPlan())
				{
					fsm.PopState();
					fsm.PushState(idleState);
					this.dataProvider.ActionsFinished();
					return;
				}
				
				GoapAction action = null;
				
				// Drops finished actions from the front. With [A done, B done, C running] it
				// dequeues A and B and stops at C; if all are done, the queue ends up empty.
				do
				{
					action = this.currentActions.Peek();
					
					if (action.IsDone())
					{
						this.currentActions.Dequeue();
					}
				} while(this.HasActionPlan() && action.IsDone());
				
				if (this.HasActionPlan())
				{
					// Execute current action
					
					action = this.currentActions.Peek();
					// Actions that don't require range count as in range.
					bool inRange = action.RequiresInRange() ? action.IsInRange() : true;
					
					if (inRange)
					{
						// Execute action
						bool success = action.Perform(gameObj);
						
						if (!success)
						{
							// action failed, replan
							fsm.PopState();
							// On failure, PerformAction is replaced by Idle, so planning starts
							// over from the current world.
							fsm.PushState(idleState);
							this.dataProvider.PlanAborted(action);
						}
					}
					else
					{
						// Move agent to action's target
						fsm.PushState(moveToState);
					}
				}
				else
				{
					// action queue is done - no planned actions left
					fsm.PopState();
					fsm.PushState(idleState);
					this.dataProvider.ActionsFinished();
				}
				
				return;
			};
			
			moveToState.onExecute = (FSM fsm, GameObject gameObj) => {
				
				GoapAction action = this.currentActions.Peek();
				if (action.RequiresInRange() && action.target == null)
				{
					// ERROR: we need to know where to move to
					fsm.PopState(); // move
					fsm.PopState(); // perform
					fsm.PushState(idleState);	// move back to idle
					return;
				}
				
				// MoveAgent here always returns true, so MoveTo is popped after its first
				// execution and PerformAction retries the action.
				if (this.dataProvider.MoveAgent(action))
				{
					// Done
					fsm.PopState();
				}
				
				return;
			};
			
			// Idle starts at the bottom of the stack, so the first execution makes a plan.
			stateMachine.PushState(idleState);
		}

		protected void ResetWorldState()
		{
			if( m_npcAI )
			{
				m_npcAI.ResetWorldState();
			}
		}

		public HashSet<KeyValuePair<string, object>> GetWorldState()
		{
			HashSet<KeyValuePair<string, object>> worldData = new HashSet<KeyValuePair<string, object>>();

            // A target counts as acquired only when it carries a PCController.
            bool hasAcquiredTarget = m_npcAI.AcquiredTarget != null && m_npcAI.AcquiredTarget.GetComponent<PCController>() != null;
            bool hasTarget = m_npcAI.Alerted;
            bool isStun = m_npcAI.Stun;
            bool isSuspicious = m_npcAI.Suspicious;

			worldData.Add(new KeyValuePair<string, object>("isStun", isStun));
			worldData.Add(new KeyValuePair<string, object>("hasAcquiredTarget", hasAcquiredTarget));
			worldData.Add(new KeyValuePair<string, object>("hasTarget", hasTarget));
			worldData.Add(new KeyValuePair<string, object>("hasGun", false));
			worldData.Add(new KeyValuePair<string, object>("suspicious", isSuspicious));

			return worldData;
		}

		public HashSet<KeyValuePair<string, object>> CreateGoalState()
		{
			// The single goal handed to the planner is catchIntruder set to true.
			HashSet<KeyValuePair<string, object>> goalData = new HashSet<KeyValuePair<string, object>>() {
				new KeyValuePair<string, object>("catchIntruder" , true)
			};
			
			return goalData;
		}

		public void PlanFailed(HashSet<KeyValuePair<string, object>> failedGoal)
		{
			ResetWorldState ();
			// DontRequireReceiver keeps SendMessage silent when no component on this GameObject
			// defines DoSheatheGun.
			SendMessage ("DoSheatheGun", SendMessageOptions.DontRequireReceiver);
		}

		public void PlanFound(HashSet<KeyValuePair<string, object>> goal, Queue<GoapAction> actions)
		{
		}

		public void ActionsFinished()
		{
			Debug.Log("<color=blue>Actions completed</color>");
			SendMessage ("DoSheatheGun", SendMessageOptions.DontRequireReceiver);
		}

		public void PlanAborted(GoapAction aborter)
		{
			Debug.Log("<color=red>Plan Aborted</color> " + GoapAgent.PrettyPrint(aborter));
			SendMessage ("DoSheatheGun", SendMessageOptions.DontRequireReceiver);
		}

		public bool MoveAgent(GoapAction nextAction)
		{
			// Reports arrival at once; no movement is done here.
			return true;
		}

		private void DoActionAim(AimActionParams aimParams)
		{
			// Receives DoActionAim messages, such as those NPCHearing sends, and relays them to
			// brainActions when it is assigned.
			if (brainActions)
			{
				brainActions.SendMessage ("DoActionAim", aimParams, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
