/*
 * Fires a UnityEvent and a list of event delegates when a player character enters or stays in its
 * trigger collider, when a tutorial dialog with a matching ID ends, or when TriggerEvent is called
 * from outside. TriggerEvent counts activations and, once activationNeeded is reached, waits delay
 * seconds in a coroutine before firing. With isUpdateEvent set, the first firing lets Update fire
 * again every frame. Disabling the component after a firing, which activeOnce or colliderOnce do,
 * blocks every later firing because each entry point checks enabled.
 */
using UnityEngine;
using System.Collections;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Actors.PC;
using UnityEngine.Events;

namespace dradelin.Game.Cinematics
{
	// Callback on enter
	// Trigger Tuto UI
	// Set Game Object Active
	[AddComponentMenu("xlDev/Cinematics/TutorialTrigger")]
	public class TutorialTrigger : MonoBehaviour
	{
        /// <summary>
        /// Stealth ignores colliders carrying PCHackerAction, Hacker ignores those carrying
        /// PCStealthAction, and Both filters neither; a PCController is required in every case.
        /// </summary>
        public enum ColliderType { 
            Both,
            Stealth,
            Hacker      
        }

		public bool isCollider = false;
		public bool isColliderStay = false;
        public bool colliderOnce = false;
        public ColliderType colliderType = ColliderType.Both;
		public bool isUpdateEvent = false;
        public bool activeOnce = false;

		public int activationNeeded = 1;
		public float delay = 0.0f;
        
        [Header("Action")]
		public UnityEvent triggerEvent;
        public int onDialogEndID = -1;

        public ReorderableEventList triggerEventList = new ReorderableEventList();

		private int m_acticationCount = 0;
		private bool m_canUpdate = false;

		void OnEnable()
		{
			// onDialogEndID is checked here and again in OnDisable, so it should keep the same
			// value while the component is enabled for subscribe and unsubscribe to pair up.
			if (onDialogEndID != -1)
			{
				GameEvents.TutoDialogEventEnd += HandleTutoDialogEventEnd;
			}
		}

		void OnDisable ()
		{
			if (onDialogEndID != -1)
			{
				GameEvents.TutoDialogEventEnd -= HandleTutoDialogEventEnd;
			}

			m_canUpdate = false;
		}

		void HandleTutoDialogEventEnd (int obj)
		{
			if (onDialogEndID != obj)
			{
				return;
			}
			TriggerEvent();
		}

		void Update()
		{
			if (isUpdateEvent == false)
				return;

			if (m_canUpdate == false)
				return;

			OnTriggerEvent();
		}

		public void TriggerTutorialDialog(int id)
		{
			GameEvents.TriggerTutoDialogEvent(id);
		}

		public void ActivateGO(bool activate)
		{
			this.gameObject.SetActive(activate);
		}

		public void TriggerEvent()
		{
			if (enabled == false)
				return;

			// The count is never reset, so once activationNeeded is reached every later call fires
			// again: with 3, the third and fourth calls both start the delayed firing.
			m_acticationCount++;
			if (m_acticationCount >= activationNeeded)
			{
				StartCoroutine(TriggerEventRoutine());
			}
		}

		IEnumerator TriggerEventRoutine()
		{
			yield return new WaitForSeconds(delay);

			// Disabling the component does not stop a running coroutine, so enabled is checked
			// again after the wait to drop a firing that was disabled during the delay.
			if (enabled == false)
				yield break;

			OnTriggerEvent();
		}

		void OnTriggerEvent()
		{
			if (isUpdateEvent == true)
				m_canUpdate = true;

			if (triggerEvent != null)
			{
				triggerEvent.Invoke();
			}

			if(triggerEventList != null && triggerEventList.List != null && triggerEventList.List.Count > 0)
			{
				UIEventDelegate.EventDelegate.Execute(triggerEventList.List);
			}

            if (activeOnce)
                enabled = false;

            if (isCollider && colliderOnce)
                enabled = false;
		}

		void OnTriggerEnter(Collider other)
		{
			if (isColliderStay == true)
				return;

			if (enabled == false)
				return;

			if (isCollider == false)
				return;

            if (colliderType == ColliderType.Stealth && other.GetComponent<PCHackerAction>())
                return; 

            if (colliderType == ColliderType.Hacker && other.GetComponent<PCStealthAction>())
                return; 

			if (!other || other.GetComponent<PCController>() == null)
				return;

			TriggerEvent();
		}

        void OnTriggerStay(Collider other)
        {
            if (isColliderStay == false)
                return;

            if (enabled == false)
                return;

            if (isCollider == false)
                return;

            if (colliderType == ColliderType.Stealth && other.GetComponent<PCHackerAction>())
                return;

            if (colliderType == ColliderType.Hacker && other.GetComponent<PCStealthAction>())
                return;

            if (!other || other.GetComponent<PCController>() == null)
                return;
			
			// Skips the activation count and delay, firing on each physics step while a matching
			// player stays inside.
			OnTriggerEvent();
        }		
	}
}
