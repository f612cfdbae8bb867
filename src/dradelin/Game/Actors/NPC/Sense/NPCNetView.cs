using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Actors.PC;

namespace dradelin.Game.Actors.NPC.Sense {
  /// <summary>
  /// Sight sense of an NPC.
  /// Records a sighting and sends an aim action
  /// when a visible target enters the view trigger.
  /// </summary>
  [AddComponentMenu("evlaVex/Actors/NPC/NetView")]
  public class NPCNetView : ActorNetView {
	/// <summary>
	/// Check if the game object is our invisible hacker
	/// </summary>
	/// <returns><c>true</c> if is invisible hacker the specified other; otherwise, <c>false</c>.</returns>
	/// <param name="other">Other.</param>
	protected bool IsInvisibleHacker( Collider other ) {
	  // A hacker counts as invisible only while its invisibility coroutine is running.
	  if( other && other.GetComponent<PCHackerAction>() && other.GetComponent<PCHackerAction>().invisibilityRoutine != null ) {
		return true;
	  }
	  
	  return false;
	}
	
	public override void HandleTriggerEnter( Collider other ) {
	  if( !enabled ) {
		return;
	  }
	  
	  // Bit test against the layer mask; objects on excluded layers are not seen.
	  if( ( layerMask & ( 1 << other.gameObject.layer ) ) == 0 ) {
		// Out of the layerMask at that point
		return;
	  }
	  
	  // Is the hacker invisible ?
	  if( IsInvisibleHacker( other ) ) {
		return;
	  }
	  
	  // We can see him !
	  var caughtTarget = other.GetComponent<IPCImprint>();	
	  // An imprint is aimed as the ignore target, any other collider as the prelate target, never
	  // both.
	  GameObject ignoreTarget = caughtTarget == null ? null : caughtTarget.gameObject;
	  GameObject prelateTarget = caughtTarget == null ? other.gameObject : null;
	  
	  // Imprints with a start position report that point as the sighting rather than the
	  // collider's current position.
	  if( caughtTarget != null && caughtTarget.startPosition != Vector3.zero ) {
		playerInSight = true;
		m_lastPlayerSighting.Position = new Vector2XZ( caughtTarget.startPosition );
		// prelate reset
		SendMessage( "DoActionAim", new AimActionParams( prelateTarget, playerInSight, null ) );
	  } else {
		playerInSight = true;
		m_lastPlayerSighting.Position = other.transform.position;
		// ignore target
		SendMessage( "DoActionAim", new AimActionParams( prelateTarget, playerInSight, ignoreTarget ) );
	  }
	}
	
	public override void HandleTriggerStay( Collider other ) {
	}

	/// <summary>
	/// Exit does not check enabled, so leaving the view always clears playerInSight.
	/// </summary>
	public override void HandleTriggerExit( Collider other ) {
	  if( ( layerMask & ( 1 << other.gameObject.layer ) ) == 0 ) {
		// Out of the layerMask at that point.
		return;
	  }
	  
	  playerInSight = false;
	}
  }
}
