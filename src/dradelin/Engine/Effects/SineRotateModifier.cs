/*
 * Rocks the object about its local up axis along a sine wave, overwriting its local rotation each
 * frame.
 */
using UnityEngine;

namespace dradelin.Engine.Effects {
	[AddComponentMenu("evlaVex/Effects/SineRotateModifier")]
	public class SineRotateModifier : MonoBehaviour {
		private const float constant = Mathf.PI * 2f;
		private float time = 0;
		
		public float period = 1.0f;	
		public float magnitude = 1.0f;	
		
		private void Update() {		
			if(Time.deltaTime==0) return; 
			time += Time.deltaTime;
			// The period field scales the frequency: with period 1 and magnitude 30, at time 0.25
			// the angle is 30 degrees.
			float delta = Mathf.Sin(time * period * constant) * magnitude; 						
			transform.localRotation = Quaternion.AngleAxis(delta, Vector3.up); 
		}
		
		
	}
}
