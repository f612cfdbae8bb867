/*
 * Drives a help-menu Animator through named triggers, with one setter per panel state and two
 * methods that alternate between controller and keyboard transitions. Start falls back to the
 * Animator on this object when none is assigned, and every method does nothing while no Animator
 * is available. MovePanelLeft and MovePanelRight share the isController flag: each call fires the
 * trigger for the current mode and then flips the flag, so repeated moves alternate between the
 * two modes.
 */
using UnityEngine;


namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HudHelpMenuAnim")]
    public class HudHelpMenuAnim : MonoBehaviour
    {
        public Animator   anim;
        public GameObject keyboardGO;
        public GameObject controllerGO;
        /// <summary>
        /// Read and flipped by both move methods. Starting at true, a first MovePanelRight fires
        /// ControllerRight, and a second fires KeyboardRight.
        /// </summary>
        public bool       isController = true;


        void Start ()
        {
            // An Animator assigned in the inspector takes precedence; the lookup only fills an
            // empty slot.
            if (anim == null) {
                anim = GetComponent<Animator> ();
            }
        }

        public void SetIdle ()
        {
            if (anim) {
                anim.SetTrigger ("Idle");
            }
        }

        public void SetControllerLeft ()
        {
            if (anim) {
                anim.SetTrigger ("ControllerLeft");
            }
        }

        public void SetControllerRight ()
        {
            if (anim) {
                anim.SetTrigger ("ControllerRight");
            }
        }

        public void SetKeyboardLeft ()
        {
            if (anim) {
                anim.SetTrigger ("KeyboardLeft");
            }
        }

        public void SetKeyboardRight ()
        {
            if (anim) {
                anim.SetTrigger ("KeyboardRight");
            }
        }

        public void MovePanelRight ()
        {
            if (!anim) {
                return;
            }

            // The flag is flipped after the trigger fires, so the next move uses the other mode's
            // trigger in either direction.
            if (isController) {
                anim.SetTrigger ("ControllerRight");
                isController = false;
            } else {
                anim.SetTrigger ("KeyboardRight");
                isController = true;
            }
        }

        public void MovePanelLeft ()
        {
            if (!anim) {
                return;
            }

            if (isController) {
                anim.SetTrigger ("ControllerLeft");
                isController = false;
            } else {
                anim.SetTrigger ("KeyboardLeft");
                isController = true;
            }
        }
    }
}
