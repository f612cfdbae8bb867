/*
 * Keeps an actor's own copy of the hacker's last sighting and switches sight off and on around
 * capture and jail. Update watches the LastPlayerSighting component found on the hacker and, when
 * its position changes, copies it and stamps the time. Game events drive enabled: a capture
 * disables sight, jail re-enables it after jailSecondsBeforeSight, and fleeing re-enables it at
 * once.
 */
using UnityEngine;
using System;
using System.Collections;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors;
using dradelin.Game.Actors.PC;

namespace dradelin.Game.Actors {
  /// <summary>
  /// Base sight sense of an actor.
  /// Tracks the last sighting of the hacker player
  /// and temporarily disables sight while the player is caught or in jail.
  /// </summary>
  public class ActorNetView : MonoBehaviour, IActorSense {
	[System.NonSerialized]
	public bool playerInSight;

	public float jailSecondsBeforeSight = 3f;
	public LayerMask layerMask = (LayerMask)(-5); // Everything except the Ignore Raycast layer
	
	protected PCHackerAction m_hackerActions;
	protected PCHackerAI m_hackerAI;
	protected LastPlayerSighting m_lastPlayerSighting;
	protected PCController m_hackerCtrl;
	
	protected float m_LastTimer;	
	/// <summary>
	/// previousSighting holds the shared position seen on the last Update, so a difference between
	/// frames marks a fresh sighting.
	/// </summary>
	protected Vector3 previousSighting = LastPlayerSighting.InvalidPosition;
	protected Vector3 personalLastSighting = LastPlayerSighting.InvalidPosition;

	public Vector3 PersonalLastSighting { get { return personalLastSighting; } }
	public float Timer { get { return m_LastTimer; } }
	public bool IsTemporaryDisabled { get { return coTimeBeforeEnabled != null; } }
	
	private Coroutine coTimeBeforeEnabled = null;
	
	/// <summary>
	/// Waits jailSecondsBeforeSight seconds, then turns sight back on and clears the handle so
	/// IsTemporaryDisabled and delayedEnable read false again.
	/// </summary>
	protected IEnumerator TimeBeforeEnableSight() {
	  yield return new WaitForSeconds( jailSecondsBeforeSight );
	  enabled = true;
	  coTimeBeforeEnabled = null;
	}

	public virtual void Reset() {
	  playerInSight = false;
	  LastPlayerSighting.Invalidate( ref previousSighting );
	  LastPlayerSighting.Invalidate( ref personalLastSighting );
	}
	
	public bool delayedEnable { get { return coTimeBeforeEnabled != null; } }

	private void Awake() {
	  // Subscribed in Awake and removed only in OnDestroy, so these handlers still run while the
	  // component is disabled, which lets them switch it back on.
	  GameEvents.GameInitializing += HandleGameInit;
	  GameEvents.PlayerReady += HandlePlayerReady;
	  GameEvents.PlayerCaught += HandlePlayerCaught;
	  GameEvents.PlayerInJail += HandlePlayerInJail;
	  GameEvents.PlayerFlee += HandlePlayerFlee;
	}
	
	private void OnDestroy() {
	  GameEvents.PlayerFlee -= HandlePlayerFlee;
	  GameEvents.PlayerInJail -= HandlePlayerInJail;
	  GameEvents.PlayerCaught -= HandlePlayerCaught;
	  GameEvents.PlayerReady -= HandlePlayerReady;
	  GameEvents.GameInitializing -= HandleGameInit;
	}
	
	/// <summary>
	/// Any re-enable cancels a pending delayed enable so it cannot fire later.
	/// </summary>
	protected virtual void OnEnable() {
	  if( coTimeBeforeEnabled != null ) {
		StopCoroutine( coTimeBeforeEnabled );
	  }
	  coTimeBeforeEnabled = null;
	}
	
	/// <summary>
	/// Going blind clears playerInSight and both sightings, so stale positions are not kept.
	/// </summary>
	protected virtual void OnDisable() {
	  Reset();
	}

	public void Update() {
	  if( m_hackerCtrl == null || m_lastPlayerSighting == null ) {
		return;
	  }
	  
	  // Got a new sighting from our player,
	  // catch its own net view
	  if( m_lastPlayerSighting.Position != previousSighting ) {
		// For example, with previousSighting invalid and the shared position now (3, 0, 5), the
		// actor copies (3, 0, 5) and records Time.time; next frame the values match and nothing
		// changes.
		personalLastSighting = m_lastPlayerSighting.Position;
		m_LastTimer = Time.time;
	  }
	  previousSighting = m_lastPlayerSighting.Position;
	}

	private void HandleGameInit() {
	  if( PlayerData.hacker != null ) {
		m_hackerCtrl = PlayerData.hacker;
		m_hackerActions = (PCHackerAction)m_hackerCtrl.actions;
		m_lastPlayerSighting = m_hackerCtrl.GetComponent<LastPlayerSighting>();
	  }
	  
	  LastPlayerSighting.Invalidate( ref previousSighting );
	  LastPlayerSighting.Invalidate( ref personalLastSighting );
	  
	  enabled = true;
	}

	private void HandlePlayerReady() {
	  playerInSight = false;
	}
	
	private void HandlePlayerCaught( PCController pcCtrl, ActorController npcCtrl ) {
	  // A null controller or a player in the Stealth role leaves this sight untouched.
	  if( pcCtrl == null || pcCtrl.actions.role == Networking.NetPlayer.PCRole.Stealth ) {
		return;
	  }
	  
	  enabled = false;
	}

	private void HandlePlayerInJail( PCController pcCtrl ) {
	  if( pcCtrl == null || pcCtrl.actions.role == Networking.NetPlayer.PCRole.Stealth ) {
		return;
	  }
	  
	  playerInSight = false;
	  
	  // Enable again after several seconds
	  if( coTimeBeforeEnabled != null ) {
		StopCoroutine( coTimeBeforeEnabled );
		coTimeBeforeEnabled = null;
	  }
	  // Restarting the timer means only the latest jail event decides when sight returns.
	  coTimeBeforeEnabled = StartCoroutine( TimeBeforeEnableSight() );
	}

	private void HandlePlayerFlee( PCController pcCtrl, ActorController actorCtrl ) {
	  if( pcCtrl == null || pcCtrl.actions.role == Networking.NetPlayer.PCRole.Stealth ) {
		return;
	  }
	  
	  playerInSight = false;
	  
	  if( coTimeBeforeEnabled != null ) {
		StopCoroutine( coTimeBeforeEnabled );
		coTimeBeforeEnabled = null;
	  }
	  enabled = true;
	}

	#region Sense
	public virtual void HandleTriggerStay( Collider other ) {
	}

	public virtual void HandleTriggerEnter( Collider other ) {
	}
	
	public virtual void HandleTriggerExit( Collider other ) {
	}
	#endregion

	#region IActorSense
	/// <summary>
	/// Maps onto MonoBehaviour.enabled, so callers through IActorSense toggle the same flag the
	/// game events use.
	/// </summary>
	bool IActorSense.enabled {
	  get { return enabled; }
	  set { enabled = value; }
	}
	#endregion
  }
}
