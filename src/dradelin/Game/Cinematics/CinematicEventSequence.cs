/*
 * Key-driven delayed event: pressing F5 starts a coroutine that adds up frame time to
 * timerBeforeActivation and then fires both triggerEvent and the onTriggerOnEvent delegate list.
 * F6 stops every coroutine running on this component, which cancels any pending countdown.
 */
using UnityEngine;
using System.Collections;

namespace dradelin.Game.Cinematics
{
    [AddComponentMenu("evlaVex/Cinematics/CinematicEventSequence")]
    public class CinematicEventSequence : MonoBehaviour {

        //Timer
        [Header("Timer")] 
        public float timerBeforeActivation;
        public float currentTimer = 0f;
        public UnityEngine.Events.UnityEvent triggerEvent;

        //Action
        [Header("Action")] 
        public ReorderableEventList onTriggerOnEvent = new ReorderableEventList();
        
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F5))
            {
                currentTimer = 0f;
                StartCoroutine(WaitBeforeActivate());
            }
            if(Input.GetKeyDown(KeyCode.F6))
            {
                StopAllCoroutines();
            }
        }

        public IEnumerator WaitBeforeActivate()
        {
            currentTimer = 0f;;
            // With timerBeforeActivation at 0 or below the loop is skipped and the events fire
            // inside the StartCoroutine call itself; at 2 s and 60 fps the wait is about 120
            // frames.
            while (currentTimer < timerBeforeActivation)
            {
                currentTimer += Time.deltaTime;
                yield return null;
            }
        
            TriggerEvent();
        }

        public void TriggerEvent()
        {
            if (triggerEvent != null)
            {
                triggerEvent.Invoke();
            }
            if (onTriggerOnEvent != null && onTriggerOnEvent.List != null && onTriggerOnEvent.List.Count > 0)
                UIEventDelegate.EventDelegate.Execute(onTriggerOnEvent.List);
            
        }
        
    }
}
