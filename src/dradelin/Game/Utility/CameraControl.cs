/*
 * Zooms the owning player's camera in response to game events and minigame calls. pcCtrl must be
 * assigned before GameStarted fires: HandleGameStart reads that player's main camera and caches
 * its CameraMovement, and until then ZoomCamera and SetNormalPosition do nothing. Being caught or
 * jailed zooms in for the stealth player only. Escaping, or a minigame ending, zooms back over
 * zoomBackDuration. Handlers are added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using dradelin.Game.Objects;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/CameraControl")]
    public class CameraControl : MonoBehaviour
    {
        public Engine.Actors.PC.PCController pcCtrl
        {
            get;
            set;
        }

        private Camera m_mainCam;
        private CameraMovement m_cameraMovement;

        /// <summary>
        /// Percent and duration pairs are passed unchanged to CameraMovement.SetZoomPosition.
        /// zoomBackDuration is used for every return to the normal position.
        /// </summary>
        public float zoomBackDuration = 0.2f;
        public float zoomPercentOnCaught = 0.5f;
        public float zoomDurationOnCaught = 2f;
        public float zoomPercentInJail = 0.6f;
        public float zoomDurationInJail = 2f;

        public float zoomPercentOnFocus = 0.2f;
        public float zoomDurationOnMinigame = 5f;

        public float zoomPercentOnGrab = 0.1f;

        void Awake()
        {
            GameEvents.GameStarted += HandleGameStart;
            GameEvents.PlayerCaught += HandlePlayerCaught;
            GameEvents.PlayerEscaped += HandlePlayerEscaped;
            GameEvents.PlayerInJail += HandlePlayerInJail;

            GameEvents.GameUnloading += HandleGameUnload;
        }

        void OnDestroy()
        {
            GameEvents.PlayerInJail -= HandlePlayerInJail;
            GameEvents.PlayerEscaped -= HandlePlayerEscaped;
            GameEvents.PlayerCaught -= HandlePlayerCaught;
            GameEvents.GameStarted -= HandleGameStart;

            GameEvents.GameUnloading -= HandleGameUnload;
        }

        private void HandleGameUnload()
        {
            // Only the component is destroyed. Its OnDestroy still runs and unsubscribes all
            // handlers.
            Destroy(this);
        }

        /// <summary>
        /// Public hook for minigame code. It zooms by zoomPercentOnFocus over
        /// zoomDurationOnMinigame, and OnMinigameEnd undoes it.
        /// </summary>
        public void OnMinigameStart()
        {
            ZoomCamera(zoomPercentOnFocus, zoomDurationOnMinigame);
        }

        public void OnMinigameEnd()
        {
            SetNormalPosition(zoomBackDuration);
        }


        private void HandleGameStart()
        {
            m_mainCam = pcCtrl.MainCamera;
            // Without a camera, m_cameraMovement is not assigned, so every later zoom call returns
            // early.
            if (!m_mainCam)
                return; //No reference

            m_cameraMovement = m_mainCam.GetComponent<CameraMovement>();
        }

        private void HandlePlayerCaught(Engine.Actors.PC.PCController player, Engine.Actors.ActorController actor)
        {
            // Catch and jail events fire for every player. Only the player this component follows
            // moves its camera.
            if (player != pcCtrl)
                return; //Not controlling the camera

            // The hacker's camera does not zoom on a catch.
            if (player == PlayerData.hacker)
                return; //Ignore catch for hacker

            ZoomCamera(zoomPercentOnCaught, zoomDurationOnCaught);
        }

        private void HandlePlayerInJail(Engine.Actors.PC.PCController player)
        {
            if (player != pcCtrl)
                return; //Not controlling the camera

            if (player == PlayerData.hacker)
                return; //Ignore catch for hacker

            ZoomCamera(zoomPercentInJail, zoomDurationInJail);
        }

        private void HandlePlayerEscaped(Engine.Actors.PC.PCController player)
        {
            // Unlike catch and jail, escaping resets the zoom for the hacker as well.
            if (player != pcCtrl)
                return; //Not controlling the camera

            SetNormalPosition(zoomBackDuration);
        }

        public void ZoomCamera(float percent, float duration)
        {
            // Guards against calls made before GameStarted or when the camera has no
            // CameraMovement.
            if (!m_cameraMovement)
                return;

            m_cameraMovement.SetZoomPosition(percent, duration);
        }

        public void SetNormalPosition(float duration)
        {
            if (!m_cameraMovement)
                return;

            m_cameraMovement.SetZoomBackPosition(duration);
        }
    }
}
