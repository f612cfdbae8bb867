/*
 * Spawns a copy of the FXGO prefab at an offset from a given transform, and can also switch on the
 * FX particle system itself. The offset in FXPosition is read in the target's local axes by
 * calculateVector, and each spawned copy is parented under this handler.
 */
using UnityEngine;

namespace dradelin.Game.FX {
	[AddComponentMenu("xlDev/Game/FX/FXHandler")]
	
	/// <summary>
	/// FXHandler.cs
	/// 
	/// Manages fx in the scene.
	/// Add only one FXHandler per object.
	/// </summary>
	
	public class FXHandler : MonoBehaviour {
		public ParticleSystem FX;
		public Vector3 FXPosition;
		public bool upOriented = true;
		public GameObject FXGO;
		
		Vector3 FXPos;

		void Start () {
			if(FX == null)
				return;
			FX.enableEmission = false;
			if (FX.isPlaying)FX.Stop();
		}
		
		/// <summary>
		/// Maps vect.x onto tr.forward, vect.y onto tr.up and vect.z onto tr.right; for example
		/// (1,2,0) gives tr.forward + 2*tr.up.
		/// </summary>
		Vector3 calculateVector(Transform tr, Vector3 vect)
		{
			return Vector3.Scale(tr.forward,new Vector3(vect.x,vect.x,vect.x)) + Vector3.Scale(tr.up,new Vector3(vect.y,vect.y,vect.y)) + Vector3.Scale(tr.right,new Vector3(vect.z,vect.z,vect.z)) ;
		}

		public void playFXOnTransform(Transform tr)
		{
			if(FX == null || FXGO == null)
				return;
			FXPos = tr.position + calculateVector(tr,FXPosition);
			// With upOriented the copy's forward follows tr.up and its up follows tr.forward;
			// otherwise it keeps tr's own orientation.
			GameObject newFX = (GameObject)Instantiate(FXGO, FXPos, upOriented ? Quaternion.LookRotation(tr.up, tr.forward) : Quaternion.LookRotation(tr.forward, tr.up));
			newFX.transform.parent = transform;
			newFX.GetComponent<ParticleSystem>().Play();
		}

		public void ActivateFXGameObject()
		{
			FX.gameObject.SetActive(true);
			FX.enableEmission = true;
			FX.Play();
		}
	}
}
