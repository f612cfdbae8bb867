using UnityEngine;

namespace dradelin.Game.Actors.NPC {
  /// <summary>
  /// NPC Guard Gun.
  /// </summary>
  public class NPCGuardGun : MonoBehaviour {
	public NPCGun gun;

	/// <summary>
	/// Points the gun.
	/// </summary>
	/// <remarks>
	/// This function is called by the animation state
	/// </remarks>
	public void PointGun() {
	  if( gun == null ) {
		return;
	  }
	  
	  gun.Point();
	}
	
	/// <summary>
	/// Sheathes the gun.
	/// </summary>
	/// <remarks>
	/// This function is called by the animation state
	/// </remarks>
	public void SheatheGun() {
	  if( gun == null ) {
		return;
	  }
	  
	  gun.Sheathe();
	}
  }
}
