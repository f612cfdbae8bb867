using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors;
using Pathfinding;

namespace dradelin.Game.Actors {
  /// <summary>
  /// This is a simple movement script you can use for your AI agent if you are moving in 3D space.
  /// </summary>
  [UnityEngine.RequireComponent(typeof(Seeker))][UnityEngine.AddComponentMenu("evlaVex/Actors/Actor Net Path")]
  public class ActorNetPath : AILerp, IActorPath {
	/// <summary>
	/// Tag passed to Seeker.StartPath on every search; -1 is the default, left for the pathfinding
	/// library to interpret.
	/// </summary>
	public int aiGraphTag = -1;
	public delegate void TargetReachedDelegate();

	public event TargetReachedDelegate onTargetReached;

	public float Speed { get { return speed; } set { speed = value; } }

	/// <summary>
	/// Falls back to the feet position when no target is set, so callers always get a usable point.
	/// </summary>
	public Vector3 TargetPosition {
	  get { return target != null ? target.position : GetFeetPosition(); }
	  set {
		// Setting a position without a target is silently ignored; call SetTarget first.
		if( target == null ) {
		  return;
		}

		target.position = value;
	  }
	}
	
	public Transform Target { get { return target; } }
	
	/// <summary>
	/// Reuses the given transform as the path target and moves it; newTarget must not be null or
	/// the position write throws.
	/// </summary>
	public void SetTarget( Transform newTarget, Vector3 targetPos, string targetName = null ) {
	  target = newTarget;
	  target.position = targetPos;

	  if( !string.IsNullOrEmpty( targetName ) ) {
		target.name = targetName;
	  }
	}

	public bool HasTarget() {
	  return target != null;
	}

	public override void OnTargetReached() {
	  base.OnTargetReached();

	  if( onTargetReached != null ) {
		onTargetReached();
	  }
	}

	/// <summary>
	/// The callback must be a TargetReachedDelegate or the cast throws InvalidCastException.
	/// </summary>
	public void AddTargetReachedCallback( object callback ) {
	  onTargetReached += (TargetReachedDelegate)callback;
	}

	public void RemoveTargetReachedCallback( object callback ) {
	  onTargetReached -= (TargetReachedDelegate)callback;
	}
	
	/// <summary>Force recalculation of the current path</summary>
	public override void ForceSearchPath () {
	  // Unlike Update, a search without a target is treated as a caller error.
	  if( target == null ) {
		throw new System.InvalidOperationException( "Target is null" );
	  }

	  // Stamped before the request so the repath interval counts from this search.
	  lastRepath = Time.time;

	  //This is where we should search to
	  Vector3 targetPosition = target.position;

	  //Request a path to be calculated to us
	  Vector3 start = GetFeetPosition();
	  // Starting from the current waypoint keeps the agent on its path while the new one is
	  // computed instead of snapping back to the feet position.
	  if( path != null && path.vectorPath.Count > 1 ) {
		start = path.vectorPath[currentWaypointIndex];
	  }
	  // Blocks further searches until the seeker reports this path.
	  canSearchAgain = false;
	  seeker.StartPath( start, targetPosition, null, aiGraphTag );
	}

	/** Handle rotation and send the movement action */
	protected override void Update () {
	  // Without a target no movement or rotation happens at all, not even along an old path.
	  if( target == null ) {
		return;
	  }
	  
	  if( !canMove ) {
		return;
	  }
	  
	  Vector3 direction;
	  var nextPosition = CalculateNextPosition( out direction );
	  
	  //Rotate towards targetDirection (filled in by CalculateNextPosition)
	  if( enableRotation && direction != Vector3.zero ) {
		if( rotationIn2D ) {
		  // Rotate around the Z axis in 2D
		  float angle = Mathf.Atan2( direction.x, -direction.y ) * Mathf.Rad2Deg + 180;
		  Vector3 euler = tr.eulerAngles;
		  euler.z = Mathf.LerpAngle( euler.z, angle, Time.deltaTime * rotationSpeed );
		  tr.eulerAngles = euler;
		} else {
		  Quaternion delta = tr.rotation;
		  Quaternion to = Quaternion.LookRotation( direction );

		  tr.rotation = Quaternion.Slerp( delta, to, Time.deltaTime * rotationSpeed );
		}
	  }

	  // Send a move action
	  SendMessage( "DoActionMove", new MoveActionParams( new Vector2XZ( nextPosition ), direction.magnitude, 0f ) );
	}

	#region IActorPath
	bool IActorPath.enabled {
	  get { return enabled; }
	  set { enabled = value; }
	}
	#endregion
  }
}
