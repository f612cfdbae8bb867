using System.Collections;
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Objects;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
	/// <summary>Script that create a sound on activation.</summary>
	[AddComponentMenu("evlaVex/Camera/PhoneRing")]
	public class PhoneRing : MonoBehaviour
	{
		/// <summary>Sound played when the effect is on.</summary>
		public TriggerOnAction triggerOnAction;
		/// <summary>Trigger played when ringing effect stop.</summary>
		public TriggerOnStop triggerOnStop;
		/// <summary>Shortcut to the noise volume.</summary>
		public NoiseVolumeSpawner noiseSpawner;

		/// <summary>Animator that ring the agent's phone.</summary>
		public Animator virtualPhoneAnim;
		/// <summary>Animator that ring the phone prop</summary>
		public Animator realPhoneAnim;

		/// <summary>Sound ringing routine.</summary>
		private Coroutine m_phoneCR = null;

		/// <summary>Delai between imprint volume.</summary>
		public float ringInterval = 6.0f;

		/// <summary>Duration in seconds of the effect.</summary>
		public float duration = 6.0f;

		/// <summary>Play ringing sound and animation during a determinate duration.</summary>
		public void RingPhone(float diameter)
		{
			//Reset routine in case script is used twice.
			if (m_phoneCR != null)
			{
				// Restarting does not play triggerOnStop. The new routine sets the animators back
				// to true.
				StopCoroutine(m_phoneCR);
				m_phoneCR = null;
			}

			//Play sound and make Agent and prop wave their phone.
			m_phoneCR = StartCoroutine(CoRingPhoneCoroutine(diameter));
		}

		/// <summary>Update sound in the environement at certain interval.</summary>
		private IEnumerator CoRingPhoneCoroutine(float diameter)
		{
			float timer = 0.0f;
			float intervalTimer = 0.0f;

			//Set animator
			if (virtualPhoneAnim)
			{
				virtualPhoneAnim.SetBool("Phone", true);
			}
			if (realPhoneAnim)
			{
				realPhoneAnim.SetBool("Phone", true);
			}
			//Play sound and spawn first volume.
			if (triggerOnAction)
			{
				triggerOnAction.Play(gameObject);
			}
			// The same diameter is used for every noise volume in this ring.
			NoiseVolumeSpawner.SpawnSoundvolume(transform, diameter);

			// With the defaults of 6 and 6, at most one more volume can spawn, on the last frame.
			while (timer < duration)
			{
				intervalTimer += Time.deltaTime;

				///Spawn next volume
				if (intervalTimer > ringInterval)
				{
					NoiseVolumeSpawner.SpawnSoundvolume(transform, diameter);
					intervalTimer = 0.0f;
				}

				timer += Time.deltaTime;
				yield return null;
			}

			//Set animator.
			if (virtualPhoneAnim)
			{
				virtualPhoneAnim.SetBool("Phone", false);
			}
			if (realPhoneAnim)
			{
				realPhoneAnim.SetBool("Phone", false);
			}

			// When the ring ends on its own, triggerOnStop is not played. Only an interruption by
			// an enemy plays it.
			m_phoneCR = null;
		}

		/// <summary>Stop the coroutine diring sound if target engaged in combat.</summary>
		protected void OnTriggerEnter(Collider other)
		{
			// Only colliders on the enemy layer that also have a CapsuleCollider stop the ring.
			if (other.gameObject.layer != Singleton<Layers>.instance.enemy)
			{
				return;
			}
			CapsuleCollider _other = other.gameObject.GetComponent<CapsuleCollider>();
			if (_other == null)
			{
				return;
			}
			//End sound and animation if enemy is near.
			if (m_phoneCR != null)
			{
				StopCoroutine(m_phoneCR);

				//Set animators
				if (virtualPhoneAnim)
				{
					virtualPhoneAnim.SetBool("Phone", false);
				}
				if (realPhoneAnim)
				{
					realPhoneAnim.SetBool("Phone", false);
				}

				//Play triggerOnStop
				if (triggerOnStop)
				{
					triggerOnStop.Play(gameObject);
				}

				// Clearing the handle means a later enemy entry or RingPhone does not stop a dead
				// routine.
				m_phoneCR = null;
			}
		}
	}
}
