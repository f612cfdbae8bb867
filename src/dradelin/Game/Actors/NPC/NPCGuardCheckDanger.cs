/*
 * Tracks each guard's AI state and keeps counters, shared by every guard, of how many are in seen,
 * chase or escort states, so the jail manager's alarm level changes only when the guards agree.
 * Each FSM event first calls a Change method, which copies the old m_curState into m_prevState to
 * pick the counter to leave, and only then stores the new state. The jail manager is told only
 * when no guard still holds a higher level.
 */
using UnityEngine;
using dradelin.Engine.Actors.NPC;

namespace dradelin.Game.Actors.NPC {
  /// <summary>
  /// Class to handle the global AI state of all NPC Guards
  /// </summary>
  [AddComponentMenu("evlaVex/Actors/NPC/NPCGuardCheckDanger")]
  public class NPCGuardCheckDanger : NPCCheckDanger {
	protected NPCAI.AIState m_prevState;
	protected NPCAI.AIState m_curState;
	
	/// <summary>
	/// Static, so one set of counts spans all guards; NPCScannerCheckDanger keeps its own separate
	/// set.
	/// </summary>
	static private int ms_SeenCount = 0;
	static private int ms_ChaseCount = 0;
	static private int ms_EscortCount = 0;
	static private int ms_InJailCount = 0;

	protected override void Start() {
	  base.Start();
	  
	  // Set after base.Start so the stealth player is the one reported to the jail manager.
	  pc_ctrl = PlayerData.stealth;
	}

	public int GlobalSeenCount { get { return GetGlobalSeenCount(); } protected set { SetGlobalSeenCount( value ); } }
	public int GlobalChaseCount { get { return GetGlobalChaseCount(); } protected set { SetGlobalChaseCount( value ); } }
	public int GlobalEscortCount { get { return GetGlobalEscortCount(); } protected set { SetGlobalEscortCount( value ); } }
	public int GlobalInJailCount { get { return GetGlobalInJailCount(); } protected set { SetGlobalInJailCount( value ); } }
	
	public int GetGlobalSeenCount() {
	  return ms_SeenCount;
	}

	protected void SetGlobalSeenCount( int value ) {
	  ms_SeenCount = value;
	}
	
	public int GetGlobalChaseCount() {
	  return ms_ChaseCount;
	}

	protected void SetGlobalChaseCount( int value ) {
	  ms_ChaseCount = value;
	}
	
	public int GetGlobalEscortCount() {
	  return ms_EscortCount;
	}

	protected void SetGlobalEscortCount( int value ) {
	  ms_EscortCount = value;
	}
	
	public int GetGlobalInJailCount() {
	  return ms_InJailCount;
	}

	protected void SetGlobalInJailCount( int value ) {
	  ms_InJailCount = value;
	}

	#region FSM Events
	public void OnIdling() {
	  ChangeForNormal();
	  m_curState = NPCAI.AIState.Idle;
	}

	public void OnPatrolling() {
	  ChangeForNormal();
	  m_curState = NPCAI.AIState.Patrol;
	}

	public void OnSuspicious() {
	  ChangeForSeen();
	  m_curState = NPCAI.AIState.Suspicious;
	}

	public void OnCheking() {
	  ChangeForSeen();
	  m_curState = NPCAI.AIState.Check;
	}

	public void OnSeeking( float seekDuration ) {
	  ChangeForSeen();
	  m_curState = NPCAI.AIState.Seek;
	}

	public void OnChasing() {
	  ChangeForAlert();
	  m_curState = NPCAI.AIState.Chase;
	}
	#endregion
	
	#region AI Danger
	protected virtual void ResetStates() {
	  m_prevState = NPCAI.AIState.Idle;
	  m_curState = NPCAI.AIState.Idle;
	  ms_SeenCount = 0;
	  ms_ChaseCount = 0;
	  ms_EscortCount = 0;
	  ms_InJailCount = 0;
	}

	protected void SwapStates() {
	  m_prevState = m_curState;
	}

	/// <summary>
	/// Leaving a seen, chase or escort state decrements that counter; coming from Idle or Patrol
	/// changes nothing and returns false. Example: two guards chasing give a chase count of 2; the
	/// first to patrol drops it to 1 and returns false, the second drops it to 0 and, with the
	/// other counts also 0, sets the normal state.
	/// </summary>
	protected virtual bool ChangeForNormal() {
	  SwapStates();

	  switch( m_prevState ) {
		case NPCAI.AIState.Seek:
		case NPCAI.AIState.Suspicious:
		case NPCAI.AIState.Check:
		  GlobalSeenCount--;
		  break;
		case NPCAI.AIState.Chase:
		  GlobalChaseCount--;
		  break;
		case NPCAI.AIState.Aim:
		case NPCAI.AIState.Escort:
		  GlobalEscortCount--;
		  break;
		case NPCAI.AIState.Idle:
		case NPCAI.AIState.Patrol:
		default:
		  return false;
	  }
	  
	  if( GlobalSeenCount > 0 || GlobalChaseCount > 0 || GlobalEscortCount > 0 || GlobalInJailCount > 0 ) {
		// None of the guards can be set to NORMAL state yet
		return false;
	  }
	  
	  if( m_jailMgr ) {
		m_jailMgr.SetNormalState( pc_ctrl );
	  }
	  return true;
	}

	/// <summary>
	/// Moving between seen states returns false with no change, so a guard switching from
	/// Suspicious to Check is counted once. Suspicion is reported only when no guard chases or
	/// escorts.
	/// </summary>
	protected virtual bool ChangeForSeen() {
	  SwapStates();

	  switch( m_prevState ) {
		case NPCAI.AIState.Idle:
		case NPCAI.AIState.Patrol:
		  GlobalSeenCount++;
		  break;
		case NPCAI.AIState.Chase:
		  GlobalChaseCount--;
		  GlobalSeenCount++;
		  break;
		case NPCAI.AIState.Aim:
		case NPCAI.AIState.Escort:
		  GlobalEscortCount--;
		  GlobalSeenCount++;
		  break;
		case NPCAI.AIState.Seek:
		case NPCAI.AIState.Suspicious:
		case NPCAI.AIState.Check:
		default:
		  return false;
	  }
	  
	  if( GlobalChaseCount > 0 || GlobalEscortCount > 0 ) {
		// None of the guards can be set to SUSPICIOUS state yet
		return false;
	  }

	  if( m_jailMgr ) {
		m_jailMgr.SetSuspiciousState( pc_ctrl );
	  }
	  return true;
	}

	/// <summary>
	/// A guard already chasing falls to default, so repeated chase events do not count it twice;
	/// only an escorting guard holds back the alert.
	/// </summary>
	protected virtual bool ChangeForAlert() {
	  SwapStates();

	  switch( m_prevState ) {
		case NPCAI.AIState.Idle:
		case NPCAI.AIState.Patrol:
		  GlobalChaseCount++;
		  break;
		case NPCAI.AIState.Seek:
		case NPCAI.AIState.Suspicious:
		case NPCAI.AIState.Check:
		  GlobalSeenCount--;
		  GlobalChaseCount++;
		  break;
		case NPCAI.AIState.Aim:
		case NPCAI.AIState.Escort:
		  GlobalEscortCount--;
		  GlobalChaseCount++;
		  break;
		default:
		  return false;
	  }
	  
	  if( GlobalEscortCount > 0 ) {
		// None of the guards can be set to CHASE state yet
		return false;
	  }
	  
	  if( m_jailMgr ) {
		m_jailMgr.SetAlertState( pc_ctrl );
	  }
	  return true;
	}
	#endregion
  }
}
