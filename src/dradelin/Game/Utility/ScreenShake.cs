/*
 * Shakes the camera on this GameObject with a DOTween position shake when the owning player is
 * seen or an alert trigger activates. Game lifecycle events are hooked in Awake and unhooked in
 * OnDestroy. The loading event caches the PCController found up the parent chain, and the
 * initializing event caches the Camera on this object; a shake requested before initialization
 * finds no camera and does nothing. PlayerInSight only shakes when the reported player is the
 * cached controller, so sightings of other players are ignored.
 */
using DG.Tweening;
using UnityEngine;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/ScreenShake")]
    public class ScreenShake : MonoBehaviour
    {
        /// <summary>
        /// These tween settings are passed straight to DOShakePosition: duration in seconds,
        /// strength, vibrato, randomness, snapping and fade-out.
        /// </summary>
        public float shakeDuration = 0.2f;
        public float shakeStenght = 0.4f;
        public int shakeVibrato = 50;
        public float shakeRandomness = 50.0f;
        public bool shakeSnapping;
        public bool shakefadeOut = true;
        private PCController m_pcCtrl;
        private Camera m_pcMainCamera;

        private void Awake()
        {
            GameEvents.GameLoading += HandleGameLoad;
            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.PlayerInSight += HandlePlayerInSight;
            GameEvents.AlertTriggerEvent += HandleAlertTriggerEvent;
            GameEvents.GameUnloading += HandleGameUnload;
        }

        private void OnDestroy()
        {
            GameEvents.GameUnloading -= HandleGameUnload;
            GameEvents.AlertTriggerEvent -= HandleAlertTriggerEvent;
            GameEvents.PlayerInSight -= HandlePlayerInSight;
            GameEvents.GameInitializing -= HandleGameInit;
            GameEvents.GameLoading -= HandleGameLoad;
        }

        public void StartShake()
        {
            if (m_pcMainCamera)
                m_pcMainCamera.transform.DOShakePosition(shakeDuration, shakeStenght, shakeVibrato, shakeRandomness, shakeSnapping, shakefadeOut);
        }

        private void HandleGameLoad()
        {
            m_pcCtrl = GetComponentInParent<PCController>();
        }

        private void HandleGameUnload()
        {
        }

        private void HandleGameInit()
        {
            m_pcMainCamera = GetComponent<Camera>();
        }

        private void HandlePlayerInSight(PCController player)
        {
            if (player != m_pcCtrl) return;
            StartShake();
        }

        private void HandleAlertTriggerEvent(bool activated)
        {
            if (activated) StartShake();
        }
    }
}
