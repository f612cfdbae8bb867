/*
 * Scrolls the _MainTex offset of one material on this object's renderer, once per frame, from
 * Start until the component is disabled or Stop is called. The offset is computed from Time.time,
 * not accumulated, so restarting resumes at the current time-based position.
 */
using UnityEngine;
using System.Collections; 

namespace dradelin.Engine.Effects {
	
	[ExecuteInEditMode]
	[AddComponentMenu("evlaVex/Effects/ScrollingTextureUVModifier")]
	public class ScrollingTextureUVModifier : MonoBehaviour, ISerializationCallbackReceiver {
		
		public int materialId; 
		public float speedX = 1.0f;
		public float speedY = 1.0f;
		
		/// <summary>
		/// Loop flag for Animate; clearing it ends the loop even if the coroutine is not stopped.
		/// </summary>
		private bool applied;  
		
		private Renderer m_Renderer;
		private IEnumerator m_CoModifier;
		
		public void Apply() {
			if(m_CoModifier!=null) StopCoroutine(m_CoModifier); 
			m_CoModifier = Animate();
			StartCoroutine(m_CoModifier);		
		}
		
		public void Stop() {
			applied = false; 
			if(m_CoModifier!=null) StopCoroutine(m_CoModifier); 
		}
		
		private IEnumerator Animate() {
			applied = true; 			
			Vector2 offset = new Vector2(0.0f, 0.0f);
			while(applied) {				
				// For example, at Time.time 2 with speedX 0.5 and speedY 1, the offset is (1, 2).
				offset.Set( Time.time * speedX, Time.time * speedY ); 
				m_Renderer.materials[ materialId ].SetTextureOffset( "_MainTex", offset );
				yield return null; 
			}
		}
		
		public void Start() {					
			Apply(); 		
		}
		
		/// <summary>
		/// Runs before Start, so the renderer is cached before Animate first uses it. Re-enabling
		/// does not restart scrolling; Apply must be called again.
		/// </summary>
		private void OnEnable() {
			m_Renderer = gameObject.GetComponent<Renderer>();
		}
		
		private void OnDisable() {			
			Stop(); 		
		}
		
		private void ResetEffect() {			
			if(m_Renderer==null || m_Renderer.sharedMaterials==null || m_Renderer.sharedMaterials.Length<=0) {
				return; 
			}
			// Clamps materialId into range: 5 with three materials gives 2, and -1 gives 0.
			int index = Mathf.Max(0, Mathf.Min(materialId, m_Renderer.sharedMaterials.Length-1));  
			m_Renderer.sharedMaterials[ index ].SetTextureOffset( "_MainTex", new Vector2(0, 0) );
		}
		
		
		public void OnBeforeSerialize() {
			
		}
		
		public void OnAfterDeserialize() {
			
		}
		
	}
}
