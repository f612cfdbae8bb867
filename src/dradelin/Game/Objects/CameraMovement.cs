/*
 * Drives the local player's camera in a top-down view that follows the player, zooms in and out,
 * and shifts toward the right stick while a cursor projector marks what the view centre points at.
 * HandleGameInit runs on the GameInitializing event: it finds the controller, records the offset
 * and near clip, sets up split screen, and places the normal and zoom anchors. It then detaches
 * the camera for the local player and deactivates it for anyone else. FixedUpdate moves both
 * anchors with the player each tick and acts according to m_cameraState. The zoom coroutines own
 * the camera's position until they set the next state. In VR most of this is skipped, and a
 * separate rig object follows the player instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
	//! CameraMovement class
	/*! Control camera placement on local players.
	 *
	 * Camera follow player position with a pre-calculated placement at the beginning of the game.
	 * Camera smoothing movement.
	 * Camera zoom in on a player position.
	 * Camera can translates position for projecting a cursor.
	 */
	[AddComponentMenu("xlDev/Camera/Movement")]
	public class CameraMovement : MonoBehaviour
	{
		/// <summary>
		/// Normal and Zoom make FixedUpdate follow cameraNormalPos or cameraZoomPos. Zooming and
		/// ZoomBack hand position to a coroutine, which ends by setting Zoom or Normal. While in
		/// Zooming, ZoomBack or Target, FixedUpdate only pins the cursor to the player.
		/// </summary>
		enum CameraState{Normal, Zooming, Zoom, ZoomBack, Target, Fixed};
		
	    [Header("VR Configs")]
	    public Vector3 VRCameraPos;

	    public Vector3 VRRotationGO;

	    public GameObject VRPosGO;

	    public Camera[] VRdisabledCam;

	    public float VRNear = 0.1f;
	    public float VRFar = 100f;
	    public float VREdgeExp = 0.88f;

        [Header("Camera Configs")]
        public float smooth = 12f;                              //!< Camera smoothing factor when following player
		public float camMoveSmooth = 2f;						//!< Camera smoothing factor when translating position
		public float cameraMoveMaxDist = 10f;					//!< Max allowed distance of the camera when moving
		public float localCoopFieldOfView = 14f;				//!< Field Of View for the camera when in local coop mode
        public float localCoopEdgePostFxEdgeExp = 0.49f;        //!< Edge Detection effect configuration when in local coop mode
        public float localCoopEdgePostFxLumThreshold = 0.056f;  //!< Edge Detection effect configuration when in local coop mode

        public Camera[]     cameras;                            //!< Array of all 3 cameras in the scene 
        public Camera       cam;                                //!< Camera of the local player
        public Camera       Hudcam;                             //!< HUD Camera of the local player
        public Transform    tweenTarget;                        //!< Target of the DoTween transitions
        public Transform    cameraNormalPos;                    //!< Normal position for this camera
        public Transform    cameraZoomPos;                      //!< Zoom position for this camera

        public float zoomPercent = 0.5f;
        public GameObject projectorPrefab;                      //!< Prefab used for the mouse cursor

        public float moveSpeed = 1;                             //!< Movement speed of the camera

        public float joystickDeadZone = 0.2f;                   //!< Dead zone of the camera move joystick
		public LayerMask projectorCollisionMask = ~(1 << 2);	//!< Layermask on which a raycast will be fired used by the cursor prefab (all but "Ignore Raycast")

		public Vector3		 ProjectorOffset = Vector3.zero;	//!< Offset of the cursor
		
		protected Transform   playerTransform;                  //!< Transform of the local player
        /// <summary>
        /// Captured once in CalibrateCamera from the scene placement, then added to the player
        /// position every FixedUpdate to rebuild the normal anchor.
        /// </summary>
        private Vector3       relCameraPos;                     //!< Position of the camera relative to the local player
        private Vector3       newPos;                           //!< Next position of the camera

        public List<int>      snapLayers;        				//!< Layer exceptions for a cursor collider
                                                                // raycast.
        private float m_defaultNearClip            = 0;
        private float m_defaultMoveDuration         = 0;

        /// <summary>
        /// The single running zoom coroutine, so starting a new zoom or zoom back can stop the
        /// previous one, and ending the game can stop it too.
        /// </summary>
        private Coroutine     m_zoomCR              = null;
		private GameObject    m_projector           = null;
        private hudCommunicationWheel m_comWheel            = null;
        private PCController  m_pcCtrl              = null;
        private CameraState   m_cameraState         = CameraState.Normal;

        private GameObject    m_VRCamGO                    = null;

        /// <summary>
        /// Calibrate camera position and Field Of View when starting the game
        /// </summary>
        void
		CalibrateCamera()
		{
			// Camera has to be placed with some distance
			relCameraPos = transform.position - playerTransform.position;

            // default cam
            if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().isStealthTuto && PlayerData.hacker == m_pcCtrl)
            {
                // When the selected character runs the stealth tutorial, the camera and HUD camera
                // on the hacker's controller are switched off.
                if (cam)
                {
                    cam.enabled = false;
                }
                if (Hudcam)
                {
                    Hudcam.enabled = false;
                }
            }
            else if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().isHackerTuto && PlayerData.stealth == m_pcCtrl)
            {
                // Mirror case: in the hacker tutorial, the stealth controller's cameras are
                // switched off.
                if (cam)
                {
                    cam.enabled = false;
                }
                if (Hudcam)
                {
                    Hudcam.enabled = false;
                }
            }
            else if (PlayerData.IsLocalMultiplayer())
            {
                // Because it is a local MP game, we adjust the screen dimensions
                // and make it smaller by 50% to fit both IN GAME screens.
                // Then we adjust the FOV because, well, of the smaller aspect.

                if (PlayerAccount.GetSelectedCharacterLocal() == null || !PlayerAccount.GetSelectedCharacterLocal().IsTutorial())
                {
                    // Tutorial characters skip the split, keeping the camera's existing rect and
                    // field of view.
                    if (cam)
                    {
                        cam.fieldOfView = localCoopFieldOfView;
                        if (PlayerData.IsPlayer1(m_pcCtrl))
                        {
                            // Player 1 draws in the left half of the screen: x from 0, width 0.5.
                            cam.rect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                        }
                        else if (PlayerData.IsPlayer2(m_pcCtrl))
                        {
                            cam.rect = new Rect(0.5f, 0.0f, 1.0f, 1.0f);
                        }

                        // Edge detection is retuned with the coop-specific values from the
                        // inspector when the component exists.
                        EdgeDetection edgePostFx = cam.GetComponent<EdgeDetection>();
                        if (edgePostFx)
                        {
                            edgePostFx.lumThreshold = localCoopEdgePostFxLumThreshold;
                            edgePostFx.edgeExp = localCoopEdgePostFxEdgeExp;
                        }
                    }

                    if (Hudcam)
                    {
                        if (PlayerData.IsPlayer1(m_pcCtrl))
                        {
                            Hudcam.rect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                        }
                        else if (PlayerData.IsPlayer2(m_pcCtrl))
                        {
                            Hudcam.rect = new Rect(0.5f, 0.0f, 1.0f, 1.0f);
                        }
                    }
                }                
            }
		}

        Vector3 RotateVectorY(Vector3 v, float angle)
		{
			// Degrees to radians, e.g. 90 becomes about 1.5708.
			float rad = (float)Math.PI/180 * angle;
			
			float cosAngle = (float)Math.Cos(Convert.ToDouble(rad));
			float sinAngle = (float)Math.Sin(Convert.ToDouble(rad));
			
			// Standard rotation in the XZ plane with y kept, e.g. (10,0,0) at 90 degrees gives
			// (0,0,10).
			float vx = v.x*cosAngle - v.z*sinAngle;
			float vz = v.x*sinAngle + v.z*cosAngle;
			
			return new Vector3(vx, v.y, vz);
		}
		
		float GetCameraAngle()
		{
			Vector3 vecDir = transform.forward;
			vecDir.y = 0.0f;
			// Vector3.Angle is unsigned (0 to 180), so the result lies in -180 to 0. For example,
			// a camera facing -Z gives 0 and one facing +X gives -90.
			return Vector3.Angle(new Vector3(0.0f, 0.0f, 1.0f), vecDir) - 180.0f; 
		}

        /// <summary>
        /// Move to a transform in a smoothing way
        /// </summary>
        /// <param name="tr">The target transform</param>
        void MoveToTransform(Transform tr, float tweenDuration )
		{
            // In VR the camera hangs under VRPosGO, so the positional moves here are skipped.
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {                
                return;
            }

            if (tr == null)
			{
				return;
			}

			transform.DOMove( tr.position, tweenDuration ); 
		}

        IEnumerator ZoomBackCoroutine(float duration)
        {
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                yield break;
            }

            float timer = 0;
            // Start position is snapshotted so the interpolation runs from a fixed origin rather
            // than compounding on the current position.
            Vector3 temp = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            
            while (timer < duration)
            {
                // The target is re-read each frame, so it follows a moving player. SmoothStep
                // eases the progress: with a duration of 1 and a timer of 0.25 the blend is
                // 0.15625, and at 0.5 it is 0.5. The loop ends before reaching 1, so the last step
                // need not land exactly on the anchor.
                transform.position = Vector3.Lerp(temp, cameraNormalPos.position, Mathf.SmoothStep(0f, 1f, timer / duration));

                foreach(Camera cam in cameras)
                {
                    if (cam != null)
                    {
                        // Every listed camera's near clip is forced to 20 while the transition
                        // runs.
                        cam.nearClipPlane = 20;
                    }                    
                }

                timer += Time.deltaTime;
                yield return null;
            }

            foreach (Camera cam in cameras)
            {
                if (cam != null)
                {
                    // Restores the near clip recorded in HandleGameInit.
                    cam.nearClipPlane = m_defaultNearClip;
                }
            }

            // Returning to Normal lets FixedUpdate resume smooth following.
            m_cameraState = CameraState.Normal;
        }

		IEnumerator ZoomCoroutine(float duration)
		{
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                yield break;
            }

            float timer		= 0;
			Vector3 temp 	= new Vector3(transform.position.x, transform.position.y, transform.position.z);
			          
			while (timer < duration)
			{
                transform.position = Vector3.Lerp(temp, cameraZoomPos.position, Mathf.SmoothStep(0f, 1f, timer / duration));

                foreach (Camera cam in cameras)
                {
                    if (cam != null)
                    {
                        cam.nearClipPlane = 20;
                    }
                }

                timer += Time.deltaTime;
				yield return null;
			}

            // The near clip stays at 20 while zoomed; of the shown code, only ZoomBackCoroutine
            // puts the recorded value back.
            m_cameraState = CameraState.Zoom;
        }

		public void SetZoomPosition(float percent, float tweenDuration)
		{
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                return;
            }

            // Zooming makes FixedUpdate leave the camera position to the coroutine.
            m_cameraState   = CameraState.Zooming;
			
            // A zero duration becomes one second, which keeps both moveSpeed and the coroutine's
            // timer/duration from dividing by zero.
            if (tweenDuration == 0)
            {
                tweenDuration = 1.0f;
            }

            // Inverse of the duration, e.g. 0.5 seconds gives 2.
            moveSpeed   = 1.0f / tweenDuration;
            // Read by FixedUpdate to place the zoom anchor between the normal anchor and the
            // player; 0.5 puts it halfway.
            zoomPercent = percent;


			// Launch coroutine
			if (m_zoomCR != null)
			{
				StopCoroutine(m_zoomCR);
			}
            // A coroutine cannot be started on an inactive object. In that case only a warning is
            // logged, and the state stays Zooming, so the camera stops following until another Set
            // call.
            if (isActiveAndEnabled)
            {
                m_zoomCR = StartCoroutine(ZoomCoroutine(tweenDuration));
            }
            else
            {
                Debug.LogWarning("[CameraMovement] SetZoomPosition call on inactive object. Network issue?");
            }
        }

        public void SetZoomBackPosition(float tweenDuration)
        {
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                return;
            }

            m_cameraState = CameraState.ZoomBack;

            if (tweenDuration == 0)
            {
                tweenDuration = 1.0f;
            }

            moveSpeed       = 1.0f / tweenDuration;

            // Only stops the previous coroutine when active, since a new one is started under the
            // same condition.
            if (m_zoomCR != null && isActiveAndEnabled)
            {
                StopCoroutine(m_zoomCR);
            }

            if (isActiveAndEnabled)
            {
                m_zoomCR = StartCoroutine(ZoomBackCoroutine(tweenDuration));
            }
        }

        public void SetNormalPosition(float tweenDuration)
        {
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {                
                return;
            }

            // No coroutine here: switching to Normal lets FixedUpdate's lerp carry the move, and
            // the near clip is left as it is.
            m_cameraState = CameraState.Normal;

            if (tweenDuration == 0)
            {
                tweenDuration = 1.0f;
            }

            moveSpeed = 1.0f / tweenDuration;
        }

        /// <summary>
        /// Translate camera position of a reticle and returns a computed offset
        /// </summary>
        /// <returns>Translation offset depending on joystick position</returns>
        Vector3 MoveCamera()
		{
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                return Vector3.zero;
            }

            float horizontal 	= 0.0f;
			float vertical 		= 0.0f;

			if (m_pcCtrl && m_pcCtrl.inputHandler)
			{
				// Axis names come from the controller's input handler; an empty or null name
				// leaves that axis at 0.
				string input = m_pcCtrl.inputHandler.rightHorizontal;
				if (input != null && input != string.Empty)
				{
					// Both axes are negated before scaling.
					horizontal 		= -InputInterface.instance.GetAxis(input);
				}
				
				input 			= m_pcCtrl.inputHandler.rightVertical;
				if (input != null && input != string.Empty)
				{
					vertical 		= -InputInterface.instance.GetAxis(input);
				}
			}
			
			// The dead zone applies to the pair: one axis beyond it is enough, and the other then
			// counts even if small. With a dead zone of 0.2 and a max distance of 10, axes of -0.5
			// and 0.1 give (-5,0,1) before rotation.
			if (horizontal < joystickDeadZone && vertical < joystickDeadZone && horizontal > -joystickDeadZone && vertical > -joystickDeadZone)
			{
				return Vector3.zero;
			}
			
			Vector3 vecOffset = new Vector3(horizontal * cameraMoveMaxDist, 0.0f, vertical * cameraMoveMaxDist);
			
			// Rotating by the negated camera angle turns the stick offset to match the camera's
			// heading on the ground plane.
			return RotateVectorY(vecOffset, -GetCameraAngle());
		}

		void Awake()
		{
			// Each subscription is removed again in OnDestroy.
			GameEvents.GameInitializing 	+= HandleGameInit;
			GameEvents.GameStarted			+= HandleGameStarted;
			GameEvents.EndMissionDialog		+= HandleGameEnded;
            GameEvents.GameEnded            += HandleGameEnded;
            
			// Create and deactivate crosshair
			if (projectorPrefab)
			{
				// The cursor is created unparented and hidden; MoveCameraAndCursor shows it only
				// while the stick is pushed.
				m_projector 		= Instantiate (projectorPrefab) as GameObject;
				m_projector.SetActive(false);
			}

			// Without PlayerData the object is retagged and deactivated, but the event
			// subscriptions above stay until OnDestroy.
			if (Singleton<PlayerData>.instance == null)
			{
				Debug.LogError("PlayerData not found");
				gameObject.tag = "default";
				gameObject.SetActive(false);
				return;
			}
        }
		
		void OnDestroy()
		{
			GameEvents.GameEnded			-= HandleGameEnded;
            GameEvents.EndMissionDialog 	-= HandleGameEnded;
			GameEvents.GameStarted			-= HandleGameStarted;
			GameEvents.GameInitializing 		-= HandleGameInit;
		}
		
		void FixedUpdate()
		{
			// playerTransform is set only in HandleGameInit, so nothing moves before
			// initialisation.
			if (playerTransform == null || !enabled)
			{
				return;
			}

            // ROOM GO for VR
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR && VRPosGO)
            {
                // The VR rig closes a fraction of the gap each tick. Inside FixedUpdate,
                // Time.deltaTime is the fixed step, so smooth 12 with a 0.02 step moves it 24% of
                // the remaining distance. The rig's rotation is held fixed.
                VRPosGO.transform.position = Vector3.Lerp(VRPosGO.transform.position, playerTransform.position + VRCameraPos, smooth * Time.deltaTime);
                VRPosGO.transform.localEulerAngles = VRRotationGO;

                return;
            }  

            if (cameraNormalPos)
            {
                cameraNormalPos.position = playerTransform.position + relCameraPos;
            }
			
			if (cameraZoomPos && cameraNormalPos)
			{
				// Zoom anchor example: with zoomPercent 0.5 it sits midway between the normal
				// anchor and the player.
				cameraZoomPos.position = Vector3.Lerp(cameraNormalPos.transform.position, playerTransform.transform.position, zoomPercent);
			}

			switch (m_cameraState)
			{
			case CameraState.Normal: 	MoveCameraAndCursor(cameraNormalPos); 	break;
			case CameraState.Zoom: 		MoveCameraAndCursor(cameraZoomPos); 	break;
			
			case CameraState.Zooming:
			case CameraState.ZoomBack:
			case CameraState.Target:
				// During transitions the cursor is parked on the player without changing whether
				// it is shown.
				if (m_projector && playerTransform)
				{
					m_projector.transform.position = playerTransform.position;
				}
				break;
			case CameraState.Fixed: break;
			default: break;	
			}
		}

		/// <summary>
		/// Waits one frame before returning to Normal.
		/// </summary>
		IEnumerator NormalStateCR()
		{
			yield return null;
			m_cameraState = CameraState.Normal;	
		}
		
		/// <summary>
		/// Move the camera and the cursor.
		/// Move the camera to the interpolated destination transform and translates it in function of joystick position.
		/// Move the cursor depending if the joystick is moving and if the direction hit an interactive object or not
		/// </summary>
		/// <param name="destination">Transform the camera moves toward</param>
		void MoveCameraAndCursor(Transform destination)
		{
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                return;
            }

            if (!cam) return;
			// Ray through the centre of the viewport. It is built before this tick's move, so it
			// reflects the previous camera position.
			Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
			RaycastHit hit;

            Vector3 movementOffset = MoveCamera();

			// A zero offset means the stick is inside the dead zone. The camera then eases back
			// toward the anchor at camMoveSmooth rate, the cursor hides, and the com wheel targets
			// the player.
			if (movementOffset == Vector3.zero)
			{
                // Smooth between camera placement on the player and targeted camera placement
                transform.position = Vector3.Lerp(transform.position, destination.position, camMoveSmooth * Time.deltaTime);

				if (m_projector)
				{
					m_projector.SetActive(false);
				}
			
				if (m_comWheel)
				{
					m_comWheel.hitPosition = playerTransform.position;
				}
			}
			else
			{
				// Without a cursor object the stick does not shift the camera at all.
				if (m_projector == null)
				{
					return;
				}

                // Smooth Moving camera toward joystick direction
				transform.position = Vector3.Lerp(transform.position, destination.position + movementOffset, smooth * Time.deltaTime);
			
                // Cursor Pointing
				if (Physics.Raycast(ray, out hit, 50, projectorCollisionMask, QueryTriggerInteraction.Collide))
				{
					// The raycast reaches 50 units and includes triggers. On the interactive or
					// door layers, the cursor snaps to the SphereCollider centre. An object
					// without one leaves the cursor in its previous state and position.
					if (hit.transform.gameObject.layer == Singleton<Game.Utility.Layers>.instance.interactive || hit.transform.gameObject.layer == Singleton<Game.Utility.Layers>.instance.door)
					{
                        // Cursor position is snapped to object position
						if (hit.transform.GetComponent<SphereCollider>())
						{
							m_projector.SetActive(true);
							Vector3 center = hit.transform.TransformPoint(hit.transform.GetComponent<SphereCollider>().center);
							// Height is ignored: y becomes 0 plus the offset's y.
							m_projector.transform.position = new Vector3(center.x + ProjectorOffset.x, 0.0f + ProjectorOffset.y,
                                                                         center.z + ProjectorOffset.z);
                        }
					}
					else
					{
                        // Cursor position is hit straight ahead
                        m_projector.SetActive(true);
						// Any other surface places the cursor at the hit point plus the offset.
						m_projector.transform.position 	= hit.point + ProjectorOffset;
					}
					
					if (m_comWheel)
					{
                        // Com wheel position is hit straight ahead with a constant Y 
                        m_comWheel.hitPosition 			= new Vector3(m_projector.transform.position.x, 0.0f, m_projector.transform.position.z);
						// The com wheel gets the cursor position flattened to y=0 and is enabled.
						// A raycast miss updates neither cursor nor wheel.
						m_comWheel.enabled 				= true;
					}
				}
			}
		}

		void HandleGameInit()
		{
			// The controller must be on this object or a parent, because the assignment after
			// DOTween.Init dereferences it.
			m_pcCtrl 		= GetComponentInParent<PCController>();
			cam 			= GetComponent<Camera>();
			
			DOTween.Init();
			playerTransform = m_pcCtrl.transform;
			if (playerTransform == null)
			{
				Debug.LogWarning("Null player object");
				return;
			}
            
            if (GetComponent<Camera>())
			{
                // Recorded before any zoom changes it, so ZoomBackCoroutine can restore it.
                m_defaultNearClip = GetComponent<Camera>().nearClipPlane;
            }

			// Must run after playerTransform is set, since calibration measures the camera's
			// offset from the player.
			CalibrateCamera();

			if (cameraNormalPos)
			{
				cameraNormalPos.transform.position = transform.position;
			}

		    if (cameraZoomPos)
		    {
		        // Initial zoom anchor is the player position plus half the camera's local offset,
		        // e.g. local (0,20,-10) adds (0,10,-5). The next FixedUpdate replaces it using
		        // zoomPercent.
		        cameraZoomPos.position = playerTransform.transform.position +
                                                new Vector3(transform.localPosition.x / 2f, transform.localPosition.y / 2f, transform.localPosition.z / 2f);
		    }

            // Only the local player's camera stays active: it is linked to the network root when
            // it has a NetworkIdentity, otherwise detached from the player.
            if (m_pcCtrl && m_pcCtrl.net && m_pcCtrl.net.isLocalPlayer)
			{
                if (GetComponent<NetworkIdentity>())
                {
                    m_pcCtrl.net.LinkToRoot(gameObject);
                }
                else
                {
                    transform.parent = null;
                }
            }
			else
			{
                gameObject.SetActive(false);
            }
        }
		
		void HandleGameStarted()
		{
			if (m_pcCtrl && m_pcCtrl.net && m_pcCtrl.net.isLocalPlayer)
			{
                enabled = true;
            }
			
			if (GUIManager.instance && GUIManager.instance.HUD && GUIManager.instance.HUD.GetComponent<HUD>())
			{
                // Player 1 takes the first communication wheel; every other controller takes the
                // second.
                int targetIndex = PlayerData.IsPlayer1(m_pcCtrl) ? 0 : 1;
				m_comWheel = GUIManager.instance.HUD.GetComponent<HUD>().hudCommunicationWheel[targetIndex];
			}

            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR && VRPosGO)
            {
                // The VR rig is detached and reset to the origin with unit scale, then the camera
                // becomes its child so FixedUpdate can move the rig instead.
                VRPosGO.transform.parent = null;
                VRPosGO.transform.position = Vector3.zero;
                VRPosGO.transform.localScale = Vector3.one;
                VRPosGO.transform.localEulerAngles = Vector3.zero;

                transform.parent = VRPosGO.transform;

                foreach (Camera cam in cameras)
                {
                    if (cam)
                    {
                        cam.nearClipPlane = VRNear;
                        cam.farClipPlane = VRFar;
                    }
                }

                if (GetComponent<NoiseAndGrain>())
                {
                    GetComponent<NoiseAndGrain>().enabled = false;
                }

                if (GetComponent<EdgeDetection>())
                {
                    GetComponent<EdgeDetection>().edgeExp = VREdgeExp;
                }

                // Cameras listed for VR are turned off by deactivating their objects.
                foreach (Camera cam in VRdisabledCam)
                {
                    if (cam)
                    {
                        cam.gameObject.SetActive(false);
                    }
                }
            }
		}

		void HandleGameEnded()
		{
			// Disabling a component does not stop its coroutines, so the zoom coroutine is stopped
			// explicitly before FixedUpdate is switched off.
			if (m_zoomCR != null)
			{
				StopCoroutine(m_zoomCR);
				m_zoomCR = null;
			}
			enabled = false;
		}
	}
}
