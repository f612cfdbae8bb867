/*
 * Shows a 3D HUD icon whose colours and circular progress fill are driven through shader
 * properties on one renderer's material. Start caches the HUD and this renderer's material, copies
 * the HUD palette into the material and leaves the icon in the disabled colour. The colour setters
 * record the last state colour so that a temporary danger colour can be undone. StartProgressBar
 * runs a single coroutine that fills the circle over a given time and resets it when done.
 */
using UnityEngine;

using System.Collections;

using dradelin.Game.GUI;
using dradelin.Game;
using dradelin.Core;

namespace dradelin.Engine.Objects
{
    /// <summary>
    /// HUD 3D Icon is a 3D HUD indicator with a circle progress behind it.
    /// </summary>
    
	[AddComponentMenu("xlDev/Objects/HudIcon3D")]
	public class HudIcon3D : MonoBehaviour
	{
        /// <summary>
        /// Renderer whose material is driven; Start falls back to this object's Renderer when none
        /// is assigned.
        /// </summary>
        public UnityEngine.Renderer rend;
        public UnityEngine.Color iconColor = Color.white;
        public UnityEngine.Color circleColor = Color.green;
        public UnityEngine.Vector3 localOffset = Vector3.zero;
        public bool overrideColor = false;
        public UnityEngine.Texture defaultTexture;
        public UnityEngine.Texture disabledTexture;

        private HUD m_hud;
        private Material m_material;
        /// <summary>
        /// Last normal, selected or disabled colour, restored by StopDangerColor after
        /// SetDangerColor.
        /// </summary>
        private UnityEngine.Color m_stateColor = Color.white;
        /// <summary>
        /// Handle of the running progress coroutine, kept so that only one fill runs at a time.
        /// </summary>
        private UnityEngine.Coroutine m_progressCoroutine = null;
        private Animator m_anim;

        private void Awake()
        {
            GameEvents.GameStarted += HandleGameStart;
        }

        private void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStart;
        }

        private void HandleGameStart()
        {
            // With overrideColor set, the inspector icon colour is applied again at game start.
            if (overrideColor && m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", this.iconColor);

            m_anim = GetComponent<Animator>();
        }
        // Use this for initialization
        void Start()
		{
            // The HUD component supplies the normal, over, selected, disabled and danger colours
            // used throughout.
            m_hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();

			if(!rend)
				rend = GetComponent<Renderer>();

			// Renderer.material returns a per-renderer instance, so colour changes here do not
			// spread to other icons that share the asset.
			m_material = rend.material;

			if(!rend || !m_hud || !m_material)
            {
                Debug.LogError("ERROR ON 3D UI MISSING COMPONENT");
                return;
            }

            // Without overrideColor, the icon colour follows the HUD normal colour; the circle
            // colour always comes from the HUD over colour, replacing the inspector value.
            if (!overrideColor)
                this.iconColor = m_hud.normalColor;
            this.circleColor = m_hud.overColor;

            if(m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", this.iconColor);

            if(m_material.HasProperty("_ColorCircle"))
                m_material.SetColor("_ColorCircle", this.circleColor);

            m_stateColor = this.iconColor;

            this.transform.localPosition = localOffset;

            // Ends in the disabled colour, so the icon starts disabled and m_stateColor holds the
            // HUD disabled colour.
            SetDisabledColor();
        }
		
        /// <summary>
        /// Update this instance.
        /// </summary>
		void Update()
		{
            // Re-applied every frame to pin the icon at the offset from its parent.
            transform.localPosition = localOffset;
                
		}

        /// <summary>
        /// Pings the animation.
        /// </summary>
        public void PingAnim()
        {
            if(m_anim)
                m_anim.SetTrigger("Ping");
        }

        public void SetEnabledIcon()
        {
            if (!defaultTexture)
                return;
            if (m_material.HasProperty("_MainTex"))
                m_material.SetTexture("_MainTex", defaultTexture);
        }

        public void SetDisabledIcon()
        {
            if (!disabledTexture)
                return;
            if (m_material.HasProperty("_MainTex"))
                m_material.SetTexture("_MainTex", disabledTexture);
        }

        public void SetSelecteColor()
        {
            if (!m_hud)
                return;

            if (m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", m_hud.selectedColor);

            m_stateColor = m_hud.selectedColor;
        }

        public void SetNormalColor()
        {
            if (!m_hud)
                return;

            if (m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", m_hud.normalColor);

            m_stateColor = m_hud.normalColor;
        }

        public void SetDisabledColor()
        {
            if (!m_hud)
                return;

            if (m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", m_hud.disabledColor);

            m_stateColor = m_hud.disabledColor;
        }

        public void SetDangerColor()
        {
            if (m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", m_hud.dangerColor);
        }

        public void StopDangerColor()
        {
            if (m_material.HasProperty("_ColorIcon"))
                m_material.SetColor("_ColorIcon", m_stateColor);
        }

        public UnityEngine.Color GetColor()
        {
            if (m_material && m_material.HasProperty("_ColorIcon"))
                return m_material.GetColor("_ColorIcon");
            else
                return Color.white;
        }

        /// <summary>
        /// Function activates the hud progress bar for certain duration
        /// </summary>
        public void StartProgressBar(float duration)
        {
            // Any running fill is stopped first, so a new call restarts the fill from zero.
            if (m_progressCoroutine != null)
            {
                StopCoroutine(m_progressCoroutine);
                m_progressCoroutine = null;
            }
            m_progressCoroutine = StartCoroutine(ProcessProgressBar(duration));
        }

        public void StopProgressBar()
        {
            if (m_material.HasProperty("_Circle"))
                m_material.SetFloat("_Circle", 0.0f);

            if (m_progressCoroutine != null)
                StopCoroutine(m_progressCoroutine);

            m_progressCoroutine = null;
        }

        IEnumerator ProcessProgressBar(float duration)
        {
            if (!m_material)
                yield break;

            // A negative duration leaves the circle as it is; a duration of zero skips the loop
            // and only resets the circle to 0.
            if (duration < 0.0f)
                yield break;

            float timer = 0.0f;
            while (timer < duration)
            {
                // The fill is elapsed time over duration: with a duration of 2 s, after 1 s the
                // value is 0.5; it stays below 1 and is reset to 0 when the loop ends.
                if (m_material.HasProperty("_Circle"))
                    m_material.SetFloat("_Circle", timer / duration);
                timer += Time.deltaTime;
                yield return null;
            }

            if (m_material.HasProperty("_Circle"))
                m_material.SetFloat("_Circle", 0);

            m_progressCoroutine = null;
        }
	}
}
