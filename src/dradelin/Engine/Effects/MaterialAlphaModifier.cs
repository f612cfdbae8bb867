/*
 * Sets the alpha of every renderer under a target object. On game initialization it defaults the
 * target to its own object, caches the renderers and enables the _ALPHABLEND_ON keyword on their
 * materials. Apply then rewrites each material's _Color alpha from the cached list.
 */
using UnityEngine;
using dradelin.Game;

namespace dradelin.Engine.Effects {
	[AddComponentMenu("evlaVex/Effects/MaterialAlphaModifier")]
	public class MaterialAlphaModifier : MonoBehaviour {
		public GameObject target; 
		
		public float targetAlphaValue;  
		public bool applyRecursivelyOnChildren; 
		
		protected Renderer[] renderers; 
		
		public virtual void Awake() {
			GameEvents.GameInitializing += HandleGameInit;
		}
		
		public virtual void OnDestroy() {
			GameEvents.GameInitializing -= HandleGameInit;
		}
		
		/// <summary>
		/// Runs once when GameEvents raises GameInitializing; Apply uses the renderer list built
		/// here.
		/// </summary>
		private void HandleGameInit() {
			
			if(target == null) {
				target = this.gameObject; 
			}
			
			BuildRenderList(); 
			foreach(Renderer r in renderers) {     
				if(r.material != null
				   && !r.material.IsKeywordEnabled("_ALPHABLEND_ON")) {
					r.material.EnableKeyword("_ALPHABLEND_ON"); 
				}
			};
		}
		
		private void BuildRenderList() {
			
			renderers = target.GetComponentsInChildren<Renderer>(); 
			
		}
		
		public virtual void Apply() {
			
			if(target==null) {
				return; 
			}
			
			foreach(Renderer r in renderers) {     
				if(r.material == null) {
					continue; 
				}
				
				Color c = r.material.GetColor("_Color"); 
				// Only alpha changes: with _Color (1, 0.5, 0, 1) and targetAlphaValue 0.3, the
				// result is (1, 0.5, 0, 0.3).
				r.material.SetColor("_Color", new Color(c.r, c.g, c.b, targetAlphaValue)); 
			};			
			
		}
		
	}

}
