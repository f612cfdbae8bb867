/*
 * One-shot trigger volume plus helpers for driving the stealth player from events. When a collider
 * carrying a PCController enters, it raises tutorial dialog event 1, deactivates its own
 * GameObject so it cannot fire again, then invokes triggerEvent. Each public helper does nothing
 * when no stealth player exists.
 */
using UnityEngine;

using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Cinematics
{
    [AddComponentMenu("evlaVex/Cinematics/CinematicTrigger")]
    public class CinematicTrigger : MonoBehaviour
    {
        //==========
        //   VARS 
        //==========
        [Header("OnEnableAction")]
        public UnityEngine.Events.UnityEvent triggerEvent;

        //==========
        //   METHODS 
        //==========

        void Start ()
        {

        }

        void Update ()
        {

        }

        public void ForceStealthUse()
        {
            if (PlayerData.stealth == null)
                return;

            // Actions are switched off while DoActionUse is forced on; StopStealthUse switches
            // them back on as it sends false.
            PlayerData.stealth.actions.enabled = false;
            PlayerData.stealth.SendMessage("DoActionUse", true);
        }

        public void StopStealthUse()
        {
            if (PlayerData.stealth == null)
                return;

            PlayerData.stealth.actions.enabled = true;
            PlayerData.stealth.SendMessage("DoActionUse", false);
        }

        public void SetCharacterPosition(Vector3 pos)
        {
            if (PlayerData.stealth == null)
                return;

            PlayerData.stealth.transform.position = pos;
            PlayerData.stealth.transform.eulerAngles = Vector3.zero;
        }

        public void SetCharacterTargetPosition(Vector3 pos)
        {
            if (PlayerData.stealth == null)
                return;

            PlayerData.stealth.Ai.ChangeTargetPosition(pos);
        }

        void TriggerEvent()
        {
            if (triggerEvent != null)
            {
                triggerEvent.Invoke();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // GetComponent looks only at the entering collider's own GameObject, so a PCController
            // on a parent object does not count.
            if (!other || !other.GetComponent<PCController>())
                return;
           
            GameEvents.TriggerTutoDialogEvent(1);
            gameObject.SetActive(false);
            TriggerEvent();
        }
    }
}
