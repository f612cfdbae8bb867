/*
 * Moves a gun between a holster and a hand anchor and starts or stops its particle effect to
 * match.
 */
using UnityEngine;

namespace dradelin.Game.Actors.NPC {
  /// <summary>
  /// NPC Gun Control
  /// </summary>
  [AddComponentMenu("evlaVex/Actors/NPC/Gun")]
  public class NPCGun : MonoBehaviour {
	public Transform holsterAnchor;
	public Transform handAnchor;
	public ParticleSystem gunFX;
	
	protected Transform m_transformAnchor;

	protected void Awake() {
	  // With an anchor missing the component disables itself, so Unity skips Start and the gun is
	  // not sheathed at startup.
	  if( holsterAnchor == null || handAnchor == null ) {
		Debug.LogWarning( "Anchors not set" );
		enabled = false;
		return;
	  }
	}

	// Use this for initialization
	protected void Start () {
	  if( gunFX != null ) {
		gunFX.enableEmission = false;
		if( gunFX.isPlaying ) {
		  gunFX.Stop();
		}
		gunFX.gameObject.SetActive( false );
	  }

	  Sheathe();
	}

	public void Sheathe() {
	  m_transformAnchor = holsterAnchor;
	  if( gunFX != null && gunFX.isPlaying ) {
		gunFX.enableEmission = false;
		gunFX.Stop();
		gunFX.gameObject.SetActive( false );
	  }

	  Move();
	}
	
	public void Point() {
	  m_transformAnchor = handAnchor;
	  if( gunFX != null && !gunFX.isPlaying ) {
		gunFX.gameObject.SetActive( true );
		gunFX.enableEmission = true;
		gunFX.Play();
	  }

	  Move();
	}

	private void Move() {
	  // Reparenting and resetting the local transform snaps the gun exactly onto the anchor's
	  // position, rotation and scale.
	  transform.SetParent( m_transformAnchor );
	  transform.localPosition = Vector3.zero;
	  transform.localRotation = Quaternion.identity;
	  transform.localScale = Vector3.one;
	}
  }
}
