/*
 * Creates and drives the HUD marker for a world object. On Awake it asks the GUIManager's HUD to
 * instantiate the icon prefab, caches the parts found on the icon (HudTarget, progress bar, node
 * action widget, child images) and tints them with the starting color. OnEnable shows the marker,
 * OnDisable hides it, and OnDestroy asks the HUD to remove it. The public color, progress and
 * action methods forward to those cached parts and to an optional 3D icon, and most of them return
 * early when their target is missing. Members that use the HUD widgets expect Awake to have run
 * first.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using dradelin.Core;
using dradelin.Game.GUI;
using dradelin.Engine.Actors.PC;
using dradelin.Game;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("xlDev/Objects/ObjectHudIcon")]
    public class ObjectHudIcon : MonoBehaviour
    {
//      USER EDITABLE
        public bool hideIcon;

        [Tooltip("Prefab used for HUD icon visualization (ie: sprite for HUD).")]
        public GameObject prefabIcon;
        public GameObject prefabDisabledIcon;
        [Tooltip("Prefab used for HUD visualization overriding (not mandatory, will use HUD default if null).")]
		public GameObject prefabBackgroundIcon;
		/// <summary>
		/// Added to the transform position by GetPositionWithOffset.
		/// </summary>
		public Vector3 worldOffset;

        [Tooltip("Allow the hud to override the HUD icon to change its appaerance.")]
        public bool allowHudOverride = true;
        [Tooltip("Value of forced Z position for the hud element.")]
        public float forcedZPosition;
        [Tooltip("Should the HUD element keep computed z position or should it force it.")]
        public bool keepZPosition = true;
        [Tooltip("Clamp the icon position in the view space.")]
        public bool mustClamp;
		public bool useOverideColor = false;
		public Color overrideColor = Color.white;

        //		USER EDITABLE (PROPERTIES)
        public Transform icon {get; protected set;}
        public HudIcon3D hudIcon3D;
        public dradelin.Game.GUI.HudTarget hudTarget { get; set;}
        
        public UnityEngine.UI.Image[] iconImage { get; set;}        //background
        public UnityEngine.UI.Image mainIcon{ get; set;}            //in the middle
        public GUIProgressBar progress { get; set;}

		public GUINetNodeActions NetActions {  get { return netActions; } }
        

//      INTERNAL ONLY
        protected int countEnable = 0;
		protected HUD hud = null;
		protected Color color = new Color();
		/// <summary>
		/// Starting tint for the icon images, set in IntantiateHudWidgets from the HUD's disabled
		/// color or from overrideColor.
		/// </summary>
		protected Color m_normalColor = Color.white;
		protected GUINetNodeActions netActions = null;
        protected PCController player;

        public virtual void Enable() { }
        public virtual void Disable() { }

        public void Select() {
            // Does nothing until an icon exists; selection goes through the current EventSystem.
            if (icon != null) {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(icon.gameObject);
            }
        }

        public void SetNormalNodeColor()
        {
            // The 3D icon is recolored before the guard, so it still changes when there are no 2D
            // images or no HUD; every state setter gives the progress bar hud.overColor.
            if(hudIcon3D)
                hudIcon3D.SetNormalColor();
            if (iconImage == null || !hud) {
                return;
            }
            foreach ( UnityEngine.UI.Image t in iconImage) {
                if (t != null) {
                    t.color = hud.normalColor;
                }
            }
            if (progress) {
                progress.SetProgressBarColor(hud.overColor);
            }
        }

        public void SetSelectedNodeColor()
        {
            if(hudIcon3D)
                hudIcon3D.SetSelecteColor();
            if (iconImage == null || !hud) {
                return;
            }
            foreach ( UnityEngine.UI.Image t in iconImage) {
                if (t != null) {
                    t.color = hud.selectedColor;
                }
            }
            if (progress) {
                progress.SetProgressBarColor(hud.overColor);
            }
        }


        public void SetDisabledNodeColor()
        {
            if (hudIcon3D)
                hudIcon3D.SetDisabledColor();
            if (iconImage == null || !hud) {
                return;
            }
            foreach ( UnityEngine.UI.Image t in iconImage) {
                if (t != null) {
                    t.color = hud.disabledColor;
                }
            }
            if (progress) {
                progress.SetProgressBarColor(hud.overColor);
            }
        }

        /// <summary>
        /// Applies any tint to the 2D images only and leaves hudIcon3D untouched;
        /// IntantiateHudWidgets calls it once hud has been assigned.
        /// </summary>
        public void SetNodeColor(Color c){

          if(iconImage == null)
            {              
              return;
            }
            foreach ( UnityEngine.UI.Image t in iconImage) {
                if (t != null) {
                    t.color = c;
                }
            }
            if (progress) {
                progress.SetProgressBarColor(hud.overColor);
            }
        }

        public void ChangeActions(TriggerAction simpleAction, TriggerAction specialAction, TriggerAction stopAction, bool nullOverride = true) {
            // Forwarded to the action widget found on the icon; ignored when the icon has none.
            if (netActions != null) {
                netActions.ChangeActions(simpleAction,specialAction,stopAction, nullOverride);
            }
        }

        public void RemoveActions(TriggerAction simpleAction, TriggerAction specialAction, TriggerAction stopAction) {
            if (netActions != null) {
                netActions.RemoveActions(simpleAction,specialAction,stopAction);
            }
        }		

        public void RemoveAllActions(TriggerAction simpleAction, TriggerAction specialAction, TriggerAction stopAction) {
            if (netActions != null) {
                netActions.RemoveAllActions(simpleAction,specialAction,stopAction);
            }
        }     

        public void EnableProgressBar()
        {
            if (progress == null) {
                return ;
            }

            // The enabled flag is written only when it actually changes.
            if (!progress.enabled) {
                progress.enabled = true;
            }
        }

        public void DisableProgressBar()
        {
            if (progress == null) {
                return ;
            }

            if (progress.enabled) {
                progress.enabled = false;
            }
        }

        public void SetProgressBar(float value) {
			if (progress == null) {
				return ;
			}
			
			progress.value = value;
        }

        public void StopTimeProgressBar() {

            // Stops both the 3D and the 2D bar, either of which may be absent.
            if(hudIcon3D)
                hudIcon3D.StopProgressBar();
			if (progress != null) {
				progress.StopProgress();
			}
        }

        public IEnumerator ProcessTimeProgressBar(float time) {

            // The 3D bar starts without waiting, while this coroutine waits on the 2D bar's own
            // timing coroutine, so a caller yielding on it resumes after time only when a 2D bar
            // exists and at once otherwise.
            if(hudIcon3D)
                hudIcon3D.StartProgressBar(time);
			if (progress != null) {
				yield return StartCoroutine(progress.ProcessTimeProgress(time));
                
            }
        }

		public virtual void Hide()
		{
            if (icon != null)
            {
                icon.gameObject.SetActive(false);
            }
		}

		public virtual void Show()
		{
            // hideIcon blocks showing entirely, including the automatic Show from OnEnable.
            if (hideIcon) 
                return;

            if (icon != null)
			{
                // Rescaled to the HUD's current UIScale on every show, so a scale change made
                // while hidden takes effect.
                icon.localScale = Vector3.one * GUIManager.instance.HUD.GetComponent<HUD>().UIScale;
                icon.gameObject.SetActive(true);
                //make sure the images are enabled
                foreach(Image img in iconImage)
                {
                    // Only images that are already enabled are touched; disabled ones, such as a
                    // hidden disabledImage, stay off.
                    if(img && img.enabled)
                    {
                        img.gameObject.SetActive(true);
                        img.enabled = false;
                        img.enabled = true;         //why? we need to force an update, scale is updated in Update frame.
                    }
                }
			}
		}

        public virtual void ShowAndClamp()
        {
            // Needs both a HudTarget and the hacker player; otherwise nothing happens and hideIcon
            // stays as it was.
            if(!hudTarget || !PlayerData.hacker)
                return;

            hideIcon = false;
            if(!hudTarget.viewer)
                hudTarget.viewer = PlayerData.hacker;

            hudTarget.SetCameras(PlayerData.hacker);
            // Forces edge clamping and keeps the target visible while clamped, whatever this
            // component's own mustClamp says.
            hudTarget.mustClamp = true;
            hudTarget.showIfClamped = true;

            hudTarget.Show();

            // Runs as a coroutine so that isClamped is read only after this frame has placed the
            // target.
            StartCoroutine(CheckIfClamped());
            Show();
        }


        IEnumerator CheckIfClamped()
        {
            // Waiting for the end of the frame lets HudTarget settle isClamped first; only an icon
            // that is on screen, not clamped, gets the ping animation.
            yield return new WaitForEndOfFrame();
            if(!hudTarget.isClamped)
                OnUnclamped();
        }

        void OnUnclamped()
        {
            if(hudIcon3D)
                hudIcon3D.PingAnim();
        }

        public virtual void OnMouseOver() {
            // The HUD is told about the icon transform, not this world object.
            if (hud != null) {
                hud.OverUIElement(icon);
            }
        }

        public virtual void OnTouchUp() {
            if (hud != null) {
                hud.SelectUIElement(icon);
            }
        }

        public void ResetColor() {
            // Goes through the deprecated SetColor, which only logs a warning.
            SetColor((Color32)hud.normalColor);
        }

        //DEPRECIATED!
        public void SetColor(Color32 newColor) {
          Debug.LogWarning("Deprecated SetColor called.");
        }

        public Color GetColor() {
            return color;
        }

        /// <summary>
        /// Records which of the action widget's two images is showing; it changes only when both
        /// images exist.
        /// </summary>
        protected bool enabledIcon;

        public void SwitchEnableIcon()
        {
            // Toggles on enabledIcon; the 3D icon switches even when the 2D images are skipped
            // because hideIcon is set or images are missing.
            if (enabledIcon)
            {
                SetDisabledIcon();

                //we use 3d icons, change it here
                if (hudIcon3D)
                {                
                    hudIcon3D.SetDisabledIcon();
                }
            }
            else
            {
                SetEnabledIcon();

                //we use 3d icons, change it here
                if (hudIcon3D)
                {
                    hudIcon3D.SetEnabledIcon();
                }
            }
        }

        public void SetEnabledIcon()
        {
            if (hideIcon)
                return;

            if(netActions != null && netActions.enabledImage != null && netActions.disabledImage != null)
            {
                enabledIcon = true;
                netActions.enabledImage.enabled = true;
                netActions.disabledImage.enabled = false;
            }
        }

        public void SetDisabledIcon()
        {
            if (hideIcon)
                return;

            if(netActions != null && netActions.enabledImage != null && netActions.disabledImage != null)
            {
                enabledIcon = false;
                netActions.disabledImage.enabled = true; 
                netActions.enabledImage.enabled = false;  
            }
        }

        protected virtual void IntantiateHudWidgets()
        {
            //Get HUD reference
            if (GUIManager.instance == null || GUIManager.instance.HUD == null)
            {
                Debug.LogWarning("GUI or HUD not found");
                // Disabling the component triggers OnDisable, whose Hide does nothing because no
                // icon exists yet.
                this.enabled = false;
                return;
            }

            Component HUD = GUIManager.instance.HUD;

            //Get the HUD.
            hud = HUD.GetComponent<HUD>();

            // Icons start in the HUD's disabled tint unless useOverideColor supplies
            // overrideColor.
            m_normalColor = hud.disabledColor;

            if (useOverideColor)
                m_normalColor = overrideColor;
			
            if (prefabIcon != null)
            {
                // The HUD builds the prefab for this GameObject; OnDestroy removes it through the
                // same HUD.
                icon = hud.AddUIElementByPrefab(prefabIcon, this.gameObject);
                
                if(icon != null && icon.GetComponent<Canvas>() != null)
                {
                    // A canvas on the icon renders through the camera on the object tagged
                    // GUICamera, which must exist.
                    icon.GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("GUICamera").GetComponent<Camera>();
                }
               
                if(icon == null)
                {
                    Debug.LogError(this.GetType().Name + " " + this.gameObject.name + " (IID:" + this.gameObject.GetInstanceID() + ") failed to create HUD icon");
                }
                else if(icon.GetComponent<HudTarget>())
                {
                    hudTarget = icon.GetComponent<HudTarget>();
                    if(hudTarget)
                        mainIcon = hudTarget.mainImage;
                }
            }

            // Without an icon none of the widgets below are cached, so progress, netActions and
            // iconImage stay null and the forwarding methods do nothing.
            if(icon == null)
            {
                Debug.LogWarning(this.GetType().Name + " " + this.gameObject.name + " (IID:" + this.gameObject.GetInstanceID() + ") has no HUD icon");
                return;
            }

            progress = icon.GetComponent<GUIProgressBar>();
            netActions = icon.GetComponent<GUINetNodeActions>();

            // The disabled-state image starts hidden; enabledIcon is not updated here.
            if (netActions != null && netActions.disabledImage != null)
                netActions.disabledImage.enabled = false;


            DisableProgressBar();

            // Collected after the prefab is built, so every nested Image is tinted and, when
            // hideIcon is set, deactivated.
            iconImage = icon.GetComponentsInChildren<Image>();
            SetNodeColor(m_normalColor);

            if (hideIcon) {
				foreach (Image img in iconImage) {
					if (img) {
						img.gameObject.SetActive(false);
					}
				}
			}
        }

        protected virtual void Awake() {
            IntantiateHudWidgets();
        }
        
        protected virtual void OnDestroy() {
            if (hud != null) {
                hud.RemoveUIElement(icon);
            }
        }
        

        protected void OnEnable()
        {
        	// Runs right after Awake, so a newly created icon is shown at once unless hideIcon is
        	// set.
        	Show();
        }
        
        protected void OnDisable()
        {
            Hide();
        }

        public Vector3 GetPositionWithOffset()
        {
            return transform.position + worldOffset;
        }
    }
}
