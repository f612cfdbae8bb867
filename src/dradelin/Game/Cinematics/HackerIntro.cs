/*
 * Plays an intro camera move for the hacker once the game starts. Awake subscribes to GameStarted
 * and disables the component; HandleGameStart gathers the hacker's main camera and the HUD, stops
 * that camera's CameraMovement and enables the component, whose OnEnable snaps the camera to from
 * and the HUD scale to scaleUIFrom. Update then holds for waitTime seconds, blends camera and HUD
 * scale towards to and scaleUITo over timeTo seconds, and disables itself at the end.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Game.GUI;
using dradelin.Game.Objects;

namespace dradelin.Game.Cinematics
{
    [AddComponentMenu("evlaVex/Cinematics/HackerIntro")]
    public class HackerIntro : MonoBehaviour
    {
        // == PUBLIC MEMBERS ==
        public Camera from;
        public Camera to;

        // == PROTECTED MEMBERS ==
        protected Camera mainCamera;
        protected HUD hud;

        // == PRIVATE MEMBERS ==
        private float startTime;
        private float elapsedTime;
        private bool ending;

        // == PUBLIC SETTINGS ==
        public float scaleUIFrom = 0.8f;
        public float scaleUITo = 0.1f;
        public float timeTo = 1.0f;
        public float waitTime = 2.0f;

        // === METHODS ===
        void HandleGameStart()
        {
            mainCamera = PlayerData.hacker.MainCamera;

            // Without a main camera or either endpoint camera there is nothing to blend, so the
            // component stays off.
            if ( mainCamera == null || from == null || to == null )
            { 
                enabled = false; 
                return; 
            }

            CameraMovement cm = mainCamera.GetComponent< CameraMovement >();

            if (cm)
            {
                cm.enabled = false;
            }

            // hud has to be set before the next line, because enabling runs OnEnable, which writes
            // hud.UIScale.
            hud = dradelin.Core.Singleton<GUIManager>.instance.HUD.GetComponent< HUD >();
			
            enabled = true;
        }

        protected void Awake ()
        {
            GameEvents.GameStarted += HandleGameStart;

			// Being disabled in Awake, OnEnable does not run at load, only once HandleGameStart
			// has filled mainCamera and hud.
			enabled = false;
        }

        protected void OnEnable()
        {
            startTime = 0.0f;
            elapsedTime = 0.0f;
            ending = false;

            InitCamera();
        }

        protected void OnDestroy ()
        {
            GameEvents.GameStarted -= HandleGameStart;
        }

        protected void Update()
        {
            startTime += Time.deltaTime;

            if ( startTime < waitTime ) { return; }

            // Example: with timeTo 1 at 60 fps this adds about 0.0167 per frame once waitTime has
            // passed, crossing 1 after about 60 frames; a timeTo of 0 yields infinity and jumps
            // straight to the end.
            elapsedTime += Time.deltaTime / timeTo;

            if ( elapsedTime > 1.0f )
            {
                elapsedTime = 1.0f;
                ending      = true;
            }

            UpdateCamera();

            if (ending)
            {
                enabled = false;
            }
        }

        private void InitCamera()
        {
            mainCamera.transform.position    = from.transform.position;
            mainCamera.transform.rotation    = from.transform.rotation;
            mainCamera.fieldOfView           = from.fieldOfView;
            mainCamera.nearClipPlane         = from.nearClipPlane; 
            mainCamera.farClipPlane          = from.farClipPlane;

            hud.UIScale = scaleUIFrom;
        }

        private void UpdateCamera()
        {
            mainCamera.transform.position    = Vector3.Lerp( from.transform.position, to.transform.position, elapsedTime );
            mainCamera.transform.rotation    = Quaternion.Slerp( from.transform.rotation, to.transform.rotation, elapsedTime );
            mainCamera.fieldOfView           = Mathf.Lerp( from.fieldOfView, to.fieldOfView, elapsedTime );
            mainCamera.nearClipPlane         = Mathf.Lerp( from.nearClipPlane, to.nearClipPlane, elapsedTime );
            mainCamera.farClipPlane          = Mathf.Lerp( from.farClipPlane, to.farClipPlane, elapsedTime );

            hud.UIScale = Mathf.Lerp( scaleUIFrom, scaleUITo, elapsedTime );
        }
    }
}
