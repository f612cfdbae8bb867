/*
 * Drives a halo's Animator through named triggers and bools, and shows or hides two HUD markers
 * alongside it. On GameStarted it starts and clamps both markers, then deactivates the halo, so
 * OnDisable hides them. From then on, enabling or disabling the halo shows or hides both markers.
 * The role methods show only one marker and move the halo to the reality or virtuality layer.
 * Entering the trigger sets Inside and Green only while isStealth is true, but exiting always
 * resets them.
 */
using UnityEngine;
using dradelin.Game.GUI;
using dradelin.Game.Utility;
using dradelin.Core;

namespace dradelin.Game.Objects
{
    [AddComponentMenu("evlaVex/Objects/_old/AlarmHaloAnimation")]
    public class AlarmHaloAnimation : MonoBehaviour
    {
        public Animator animator;
        /// <summary>
        /// These mirror the Animator bools and are read only by the Switch methods. The SetAnim
        /// methods do not update them, so a Switch call toggles from the last Switch state.
        /// </summary>
        private bool OnOff;
        private bool isGreen;
        public HudCommunicationTarget hudTarget1;
        public HudCommunicationTarget hudTarget2;
        // Stealth trigger
        public bool isStealth { get; set; }

        void Awake()
        {
            // This stays false until set from outside, which disables the OnTriggerEnter reaction.
            isStealth = false;
            GameEvents.GameStarted += HandleGameStarted;
        }

        void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStarted;
        }

        void HandleGameStarted()
        {
            if (hudTarget1)
            {
                // Start is called directly here, before mustClamp is set.
                hudTarget1.Start();

                hudTarget1.mustClamp = true;
            }
            if (hudTarget2)
            {
                hudTarget2.Start();

                hudTarget2.mustClamp = true;
            }
            // Deactivating the halo fires OnDisable, which hides both markers until it is enabled
            // again.
            gameObject.SetActive(false);
        }

        void Start()
        {


            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
        }

        void OnEnable()
        {
            SetMedalsState(true);
        }

        void OnDisable()
        {
            SetMedalsState(false);
        }

        public void SetAnimInside()
        {
            if (animator != null)
            {
                animator.SetTrigger("Inside");
            }
        }

        public void SetAnimOutside()
        {
            if (animator != null)
            {
                animator.SetTrigger("Outside");
            }
        }

        public void SetAnimSmall()
        {
            // The small halo hides both markers, while Big leaves them as they are.
            SetMedalsState(false);
            if (animator != null)
                animator.SetTrigger("Small");
        }

        public void SetAnimBig()
        {
            if (animator != null)
                animator.SetTrigger("Big");
        }

        public void SetAnimStealthAgent()
        {
            // Marker 1 is shown and marker 2 hidden; SetAnimHacker does the reverse.
            SetPlayerMedalState(true, true);
            if (Layers.instance)
                SetHaloLayer(Layers.instance.reality);
            if (animator != null)
            {
                animator.SetTrigger("StealthAgent");
            }
        }

        public void SetAnimHacker()
        {
            SetPlayerMedalState(false, true);
            if (Layers.instance)
                SetHaloLayer(Layers.instance.virtuality);
            if (animator != null)
            {
                animator.SetTrigger("Hacker");
            }
        }

        public void SwitchAnimON_OFF()
        {
            if (animator != null)
            {
                OnOff = !OnOff;
                animator.SetBool("ON_OFF", OnOff);
            }
        }

        public void SetAnimON_OFF(bool activate)
        {
            // This is skipped while the Animator's object is inactive. Rebind resets the Animator
            // to its default state before the bool is applied.
            if ((animator != null) && animator.gameObject.activeInHierarchy)
            {
                animator.Rebind();
                animator.SetBool("ON_OFF", activate);
            }
        }

        public void SwitchAnimGreen()
        {
            if (animator != null)
            {
                isGreen = !isGreen;
                animator.SetBool("Green", isGreen);
            }
        }

        public void SetAnimGreen(bool activate)
        {
            if (animator != null)
            {
                animator.SetBool("Green", activate);
            }
        }

        /// <summary>
        /// isP1 picks which marker gets active, and the other marker always gets the opposite
        /// value.
        /// </summary>
        void SetPlayerMedalState(bool isP1, bool active)
        {
            if (isP1)
            {
                if (hudTarget1)
                    hudTarget1.gameObject.SetActive(active);
                if (hudTarget2)
                    hudTarget2.gameObject.SetActive(!active);
            }
            else
            {
                if (hudTarget1)
                    hudTarget1.gameObject.SetActive(!active);
                if (hudTarget2)
                    hudTarget2.gameObject.SetActive(active);
            }
        }

        void SetMedalsState(bool active)
        {
            if (hudTarget1)
                hudTarget1.gameObject.SetActive(active);
            if (hudTarget2)
                hudTarget2.gameObject.SetActive(active);
        }

        void SetHaloLayer(int layer)
        {
            // The lookup includes inactive children as well as this object's own transform.
            foreach (Transform children in GetComponentsInChildren<Transform>(true))
            {
                if (!children)
                    continue;
                children.gameObject.layer = layer;
            }

            gameObject.layer = layer;
        }

        void OnTriggerEnter(Collider other)
        {
            // Only the stealth player's own GameObject counts, not any other collider.
            if ((isStealth) && PlayerData.stealth && (PlayerData.stealth.gameObject == other.gameObject))
            {
                SetAnimInside();

                SetAnimGreen(true);
            }
        }

        void OnTriggerExit(Collider other)
        {
            // Unlike entry, this does not check isStealth.
            if (PlayerData.stealth && (PlayerData.stealth.gameObject == other.gameObject))
            {
                SetAnimOutside();

                SetAnimGreen(false);
            }
        }
    }
}
