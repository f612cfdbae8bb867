/*
 * Swaps the material on this object's renderer for newMaterial when Apply is called.
 */
using UnityEngine;

namespace dradelin.Engine.Effects {
	[AddComponentMenu("evlaVex/Effects/MaterialModifier")]
	public class MaterialModifier : MonoBehaviour {
		
		public Material newMaterial; 
		
		private Renderer rdr; 
		
		private void OnEnable() {
			// Cached on each enable for Apply to use.
			rdr = this.gameObject.GetComponent<Renderer>();
		}
		
		private void Start() {

		}
		
		public void Apply() {
			rdr.material = newMaterial;  
		}
		
	}

}
