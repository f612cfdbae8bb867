/*
 * Drives the UI camera for VR players. Before the game starts, the UI camera renders into
 * VRRenderTexture; on game start this object is parented under parentGO, the camera renders
 * directly at VROrthoSize, and the two line materials swap their Activation values. From then on
 * FixedUpdate gives parentGO the negated local position and angles of this transform. For non-VR
 * players Start removes only this component and leaves the GameObject.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Game;


namespace dradelin.VR
{
    [AddComponentMenu("evlaVex/VR/VRUICamera")]
    public class VRUICamera : MonoBehaviour
    {
        public Transform parentGO;
        public Camera uiCam;
        public RenderTexture VRRenderTexture = null;
        public Material hackerLine;
        public Material hackerLineVR;

        /// <summary>
        /// 4.5 units: 90 percent of an orthographic size of 5.
        /// </summary>
        public float VROrthoSize = 5f*0.9f;

        private bool m_gameStarted;

        void Awake()
        {
            GameEvents.GameStarted += HandleGameStarted;
        }

        void Start()
        {
            if (Singleton<PlayerData>.instance && !Singleton<PlayerData>.instance.useVR)
            {
                Destroy(this);
            }
            else
            {
                if (uiCam && VRRenderTexture)
                    uiCam.targetTexture = VRRenderTexture;
            }
        }

        void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStarted;
        }

        void FixedUpdate()
        {
            if ((Singleton<PlayerData>.instance && !Singleton<PlayerData>.instance.useVR) || !m_gameStarted || !parentGO)
                return;

            // Each component is negated separately; for example, a local position of (1, 2, 0)
            // puts parentGO at (-1, -2, 0).
            parentGO.localPosition = new Vector3(-this.transform.localPosition.x, -this.transform.localPosition.y, -this.transform.localPosition.z);
            parentGO.localEulerAngles = new Vector3(-this.transform.localEulerAngles.x, -this.transform.localEulerAngles.y,-this.transform.localEulerAngles.z);
        }

        private void HandleGameStarted()
        {
            // Without parentGO nothing changes and m_gameStarted stays false, so FixedUpdate also
            // stays idle.
            if (!parentGO)
                return;

            m_gameStarted = true;

            this.transform.parent = parentGO;

            if (uiCam)
            {
                uiCam.targetTexture = null;
                uiCam.orthographicSize = VROrthoSize;
            }

            if (hackerLine != null && hackerLine.HasProperty("Activation"))
                hackerLine.SetFloat("Activation",0);

            if (hackerLineVR != null && hackerLineVR.HasProperty("Activation"))
                hackerLineVR.SetFloat("Activation", 1.0f);

        }

    }
}
