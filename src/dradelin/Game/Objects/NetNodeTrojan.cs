using System.Collections;
using UnityEngine;
using dradelin.Engine.Objects;

namespace dradelin.Game.Objects
{
	/// <summary>Node that reveal users and stationary units.</summary>
	[AddComponentMenu("evlaVex/Objects/NetNodeTrojan")]
	public class NetNodeTrojan : MonoBehaviour
	{
		/// <summary>Shortcut to node component.</summary>
		private NetNode m_node;

		/// <summary>Activation routine.</summary>
		private Coroutine activationRoutine = null;

		/// <summary>Trigger played when activated.</summary>
		public TriggerOnAction triggerOnStart = null;
		/// <summary>Trigger played when deactivated.</summary>
		public TriggerOnStop triggerOnStop = null;
		/// <summary>animator script</summary>
		public Animator anim;

		/// <summary>Delai between imprint volume.</summary>
		public float ringInterval = 6.0f;

		/// <summary>Duration in seconds of the effect.</summary>
		public float duration = 6.0f;

		/// <summary>Activate the routine.</summary>
		public void Activate()
		{
			//Reset routine in case script is used twice.
			if (activationRoutine != null)
			{
				// A routine stopped here skips triggerOnStop. Only a routine that runs to the end
				// plays it.
				StopCoroutine(activationRoutine);
				activationRoutine = null;
			}

			// Restarting resets both timers, and the animation trigger fires again on every call.
			activationRoutine = StartCoroutine(ActivationRoutine());
			SetAnim();
		}

		/// <summary>Set the anim</summary>
		private void SetAnim()
		{
			if (!anim)
			{
				anim = GetComponentInChildren<Animator>();
			}
			if (!anim)
			{
				return;
			}

			anim.SetTrigger("TrojanPing");
		}

		/// <summary>Start method.</summary>
		private void Start()
		{
			if (!m_node)
			{
				m_node = GetComponent<NetNode>();
			}
			if (!m_node)
			{
				m_node = GetComponentInChildren<NetNode>();
			}
		}

		/// <summary>Spawn imprints with Interval.</summary>
		private IEnumerator ActivationRoutine()
		{
			float timer = 0.0f;
			float intervalTimer = 0.0f;

			//Play sound and spawn first volume.
			if (triggerOnStart)
			{
				triggerOnStart.Play(triggerOnStart.gameObject);
			}
			// The first pulse fires at once, and the next ones fire after each full ringInterval.
			// With duration 10 and interval 3, pulses come at about 0, 3, 6 and 9 seconds.
			ImprintVolumeSpawer.SpawnImprintVolume(m_node, true);
			//Loop Imprint spawning
			while (timer < duration)
			{
				intervalTimer += Time.deltaTime;

				///Spawn next volume
				if (intervalTimer > ringInterval)
				{
					ImprintVolumeSpawer.SpawnImprintVolume(m_node, true);
					intervalTimer = 0.0f;
				}

				timer += Time.deltaTime;
				yield return null;
			}

			//Play trigger on end routine.
			if (triggerOnStop)
			{
				triggerOnStop.Play(triggerOnStop.gameObject);
			}
			// Clearing the handle stops a later Activate from stopping a finished routine.
			activationRoutine = null;
		}
	}
}
