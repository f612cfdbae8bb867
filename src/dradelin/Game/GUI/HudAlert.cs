/*
 * Switches a HUD alert between its "Alert" and "Empty" states and toggles an "Alarm" flag through
 * one Animator. Start takes that Animator from the same GameObject when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine.GUI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudAlert")]
    public class HudAlert : HUDElement
    {
        void Start()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
        }

        void Update()
        {

        }

        public void SetAlert()
        {
            if (animator != null)
            {
                animator.SetTrigger("Alert");
            }
        }

        public void SetEmpty()
        {
            if (animator != null)
            {
                animator.SetTrigger("Empty");
            }
        }

        public void SetAlarm(bool b)
        {
            // When PlayerData reports VR use, the alarm bool is not changed and keeps its last
            // value.
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR) { return; }
            if (animator != null)
            {
                animator.SetBool("Alarm",b);
            }
        }

        //inspector fields

        public Animator animator;
    }
}
