/*
 * Plays a one-shot effect at the target's position. An optional effect hierarchy is shown and a
 * particle system is played; after a shared duration the hierarchy is hidden and the particles are
 * paused (Play) or stopped (PlayAndStop). Only one play coroutine is tracked at a time, and
 * starting again cancels the previous one first.
 */
using UnityEngine;
using System.Collections;


namespace dradelin.Engine.Effects {

	public class FXTarget : MonoBehaviour {
		
		public Transform target; 
		
		public Transform effectTransform; 
		public ParticleSystem particleSystem; 

		/// <summary>
		/// Longest duration among the particle systems under effectTransform and particleSystem,
		/// computed once in Awake; for example, systems of 1.5, 2.0 and 3.0 seconds give a 3.0
		/// second wait.
		/// </summary>
		protected float duration; 

		
		/// <summary>
		/// Running play coroutine, or null when idle; the coroutine clears it itself when it
		/// finishes.
		/// </summary>
		private Coroutine m_playCR;
		
		protected void Awake() {
			if(effectTransform) {
				// Kept hidden until a play coroutine activates it.
				effectTransform.gameObject.SetActive(false); 
				ParticleSystem[] particles = effectTransform.GetComponentsInChildren<ParticleSystem>(); 
				foreach(ParticleSystem particles_item in particles) {
					duration = Mathf.Max(particles_item.duration, duration); 
				}
			}
			if(particleSystem) {
				// Configured so nothing emits until a play coroutine turns emission back on.
				particleSystem.loop = false; 
				particleSystem.playOnAwake = false; 
				particleSystem.enableEmission = false; 
				
				duration = Mathf.Max(particleSystem.duration, duration); 
			}
		}

		public void Play() {

			//set position			
			if(effectTransform && target) {
				effectTransform.position = target.position; 
			}
			if(particleSystem && target) {
				particleSystem.transform.position = target.position; 
			}

			//fx
			if(m_playCR!=null) {
				// Cancelling skips the old coroutine's stop step, so emission is switched off and
				// the system stopped here instead.
				StopCoroutine(m_playCR); 
				m_playCR = null;
				if(particleSystem) {
					particleSystem.enableEmission  = false; 
					particleSystem.Stop ();
				}
			}
			m_playCR = StartCoroutine(PlayFX()); 

		}
		
		
		/// <summary>
		/// Same sequence as Play, except the coroutine ends with Stop instead of Pause.
		/// </summary>
		public void PlayAndStop() {
			
			//set position			
			if(effectTransform && target) {
				effectTransform.position = target.position; 
			}
			if(particleSystem && target) {
				particleSystem.transform.position = target.position; 
			}
			
			//fx
			if(m_playCR!=null) {
				StopCoroutine(m_playCR); 
				m_playCR = null;
				if(particleSystem) {
					particleSystem.enableEmission  = false; 
					particleSystem.Stop ();
				}
			}
			m_playCR = StartCoroutine(PlayFXAndStop()); 

		}
		
		
		
		protected IEnumerator PlayFX() {
			
			//start
			if(effectTransform) {
				effectTransform.gameObject.SetActive(true); 
			}
			if(particleSystem) {
				// Clear removes particles left from an earlier run, so each play starts empty.
				particleSystem.Clear ();
				particleSystem.enableEmission = true; 
				particleSystem.loop = false; 
				particleSystem.Play(); 
			}
			
			//wait
			yield return new WaitForSeconds(duration);
			
			//stop 
			if(effectTransform) {
				effectTransform.gameObject.SetActive(false); 
			}
			if(particleSystem 
			   && particleSystem.enableEmission) {
				// Pause freezes live particles in place rather than letting them finish.
				particleSystem.Pause(); 
			}
			// Marks the component idle so the next call does not stop a coroutine that has already
			// ended.
			m_playCR = null; 
			
			
		}
		
		protected IEnumerator PlayFXAndStop() {
			
			//start
			if(effectTransform) {
				effectTransform.gameObject.SetActive(true); 
			}
			if(particleSystem) {
				particleSystem.Clear ();
				particleSystem.enableEmission = true; 
				particleSystem.loop = false; 
				particleSystem.Play(); 
			}
			
			//wait
			yield return new WaitForSeconds(duration);
			
			//stop 
			if(effectTransform) {
				effectTransform.gameObject.SetActive(false); 
			}
			if(particleSystem 
			   && particleSystem.enableEmission) {
				particleSystem.Stop (); 
			}
			m_playCR = null; 
			
			
		}
		
	}

}
