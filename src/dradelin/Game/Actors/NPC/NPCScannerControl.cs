/*
 * Switches the ActorController on each listed scanner's object off or on, skipping null slots in
 * the array.
 */
using dradelin.Engine.Networking;
using dradelin.Game.AI.NPC;
using UnityEngine;

namespace dradelin.Game.Actors.NPC {
  /// <summary>
  /// Controller to manage scanners
  /// </summary>
  [AddComponentMenu("evlaVex/Actors/NPC/Scanner Control")]
  public class NPCScannerControl : NetBehaviour {
	public NPCScannerAI[] scanners;

	/// <summary>
	/// Only the ActorController is toggled; the NPCScannerAI component itself is left as it is.
	/// </summary>
	public void DeactivateScanners() {
	  foreach( var scanner in scanners ) {
		if( scanner == null ) {
		  continue;
		}
		var ctrl = scanner.GetComponent<Engine.Actors.ActorController>();
		ctrl.enabled = false;
	  }
	}
	
	public void ActivateScanners() {
	  foreach( var scanner in scanners ) {
		if( scanner == null ) {
		  continue;
		}
		var ctrl = scanner.GetComponent<Engine.Actors.ActorController>();
		ctrl.enabled = true;
	  }
	}
  }
}
