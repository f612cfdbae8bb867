/*
 * Positions a UI element each LateUpdate at the screen projection of a target Transform. It can
 * clamp that position inside the GUI camera's view and rotate child elements to point from the
 * clamped spot toward the real target. The target setter rejects targets without a Collider and
 * caches any ObjectHudIcon, whose Z and clamp settings replace the inspector values whenever
 * HandleGameInit runs. HandleGameInit runs on the GameInitializing event, through Init, or lazily
 * on the first LateUpdate that has a target. It looks up cameras, collider and oriented elements
 * only while neither camera is set. The main camera projects the world point to viewport space,
 * and the GUI camera turns it back into a world position for the element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using dradelin.Engine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Actors.PC;
using dradelin.Game.Objects;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// Oriented Hud element toward a target.
	/// </summary>
	[AddComponentMenu("xlDev/UI/HudTarget")]
	public class HudTarget : MonoBehaviour
	{
		public Image mainImage;
		/// <summary>
		/// Filled from HudTargetOrientedElement children in HandleGameInit when left empty; the
		/// elements are only rotated or toggled when mustClamp is true.
		/// </summary>
		[Tooltip("UI Element to be oriented toward the target.")]
		public UIBehaviour[] orientedElements;
		[Tooltip("Should the HUD element keep computed z position or should it force it (overriden by ObjectHudIcon if any).")]
		public bool keepZPosition = true;
		[Tooltip("Value of forced Z position for the hud element (overriden by ObjectHudIcon if any).")]
		public float forcedZPosition;
		[Tooltip("Clamp the icon position in the view space (overriden by ObjectHudIcon if any).")]
		public bool mustClamp;
		
		// required references, just set at start but included in inspector for easy setup
		public Transform m_target;
		public PCController m_viewer;
		protected RectTransform rectTransform;
		protected Collider targetCollider;
		protected UnityEngine.Events.UnityAction mTargetCallback;
		protected Camera mainCamera;
		protected Camera guiCamera;
		
		/// <summary>
		/// Set at the start of HandleGameInit even when it returns early, so LateUpdate triggers
		/// the lazy call only once.
		/// </summary>
		private bool hasCalledGameInit;
		
		/// <summary>
		/// Reset each LateUpdate that reaches the projection; set true only when clamping moved the
		/// point by more than 0.01 in viewport units.
		/// </summary>
		public bool isClamped
		{
			get;
			set;
		}

		public ObjectHudIcon mHudIcon
		{
			get;
			set;
		}

		/// <summary>
		/// Forced false in Awake; when true, LateUpdate deactivates the GameObject on any frame
		/// where the element ends up unclamped.
		/// </summary>
		public bool showIfClamped
		{
			get;
			set;
		}

		/// <summary>
		/// Target this element should orient itself toward
		/// </summary>
		public virtual Transform target
		{
			get { return m_target; }
			set
			{
				var tr = value;
				// A target without a Collider is logged and replaced by null, which also clears
				// mHudIcon below.
				if (tr != null && tr.gameObject.GetComponent<Collider>() == null)
				{
					Debug.LogError("HUDTarget target gameObject must have a Collider.");
					tr = null;
				}

				m_target = tr;

				if (m_target != null)
				{
					mHudIcon = m_target.GetComponent<ObjectHudIcon>();
				}
				else
				{
					mHudIcon = null;
				}
			}
		}

		/// <summary>
		///     Player viewscreen to use for clamping
		/// </summary>
		public PCController viewer
		{
			get { return m_viewer; }
			set { m_viewer = value; }
		}

		/// <summary>
		///     Use the cameras of the given player for positioning
		/// </summary>
		public void SetCameras(PCController pcctrl)
		{
			// A null controller leaves the current cameras unchanged.
			if (!pcctrl)
			{
				return;
			}
			mainCamera = pcctrl.MainCamera;
			guiCamera = pcctrl.HudCamera;
		}

		public void Show()
		{
			if(mHudIcon && (!mHudIcon.enabled))
			{
				mHudIcon.enabled = true;
			}
		}

		public void Hide()
		{
			if (mHudIcon && (mHudIcon.enabled))
			{
				mHudIcon.enabled = false;
			}
		}

		public void Awake()
		{
			showIfClamped = false;
			isClamped = false;

			// Subscribed here and removed in OnDestroy so the static events keep no reference to a
			// destroyed component.
			GameEvents.GameInitializing += HandleGameInit;
			GameEvents.PlayerInJail += HandlePlayerInJail;
			GameEvents.PlayerEscaped += HandlePlayerEscaped;
		}

		public void OnDestroy()
		{
			GameEvents.PlayerEscaped -= HandlePlayerEscaped;
			GameEvents.PlayerInJail -= HandlePlayerInJail;
			GameEvents.GameInitializing -= HandleGameInit;
		}

		public void Init()
		{
			HandleGameInit();
		}

		private void HandleGameInit()
		{
			hasCalledGameInit = true;
			if (target == null)
			{
				return;
			}
			// Icon settings are copied before the camera check, so they refresh on every call even
			// after cameras are known.
			if (mHudIcon != null)
			{
				keepZPosition = mHudIcon.keepZPosition;
				forcedZPosition = mHudIcon.forcedZPosition;
				mustClamp = mHudIcon.mustClamp;
			}
			// Once either camera is set, for example through SetCameras, the lookups below are
			// skipped; targetCollider then stays unset and rectTransform is fetched lazily in
			// LateUpdate.
			if ((guiCamera != null) || (mainCamera != null))
			{
				return;
			}
			guiCamera = GameObject.FindGameObjectWithTag("GUICamera").GetComponent<Camera>();
			rectTransform = GetComponent<RectTransform>();
			if (rectTransform)
			{
				rectTransform.position = Vector3.zero;
				rectTransform.sizeDelta = Vector3.zero;
				rectTransform.anchoredPosition3D = Vector3.zero;
			}

			targetCollider = target.gameObject.GetComponent<Collider>();
			// A MainCamera-tagged camera is taken only when exactly one exists; an assigned
			// viewer's cameras then override both cameras.
			GameObject[] cams = GameObject.FindGameObjectsWithTag("MainCamera");
			if (cams.Length == 1)
			{
				mainCamera = cams[0].GetComponent<Camera>();
			}
			if (m_viewer)
			{
				mainCamera = m_viewer.MainCamera;
				guiCamera = m_viewer.HudCamera;
			}

			if ((orientedElements == null) || (orientedElements.Length < 1))
			{
				HudTargetOrientedElement[] elements = GetComponentsInChildren<HudTargetOrientedElement>(true);
				orientedElements = new UIBehaviour[elements.Length];
				for (int i = 0; i < elements.Length; i++)
				{
					orientedElements[i] = elements[i].GetComponent<UIBehaviour>();
				}
			}
		}

		private void HandlePlayerEscaped(PCController player)
		{
			if (!player || !target)
			{
				return;
			}

			if (player.gameObject != target.gameObject)
			{
				return;
			}
		}

		private void HandlePlayerInJail(PCController player)
		{
			if (!player || !target)
			{
				return;
			}

			if (player.gameObject != target.gameObject)
			{
				return;
			}
		}

		public void AttachCallback(Button button)
		{
			if (button == null)
			{
				return;
			}
			NetNode nodeOwner = target.GetComponent<NetNode>();
			if (nodeOwner == null)
			{
				return;
			}
			// The lambda captures the NetNode found now, so a later target change does not
			// retarget the button.
			button.onClick.AddListener(() => nodeOwner.Select());
		}

		public void TouchTarget()
		{
			if (target != null)
			{
				// DontRequireReceiver avoids an error when nothing on the target handles
				// OnTouchDown.
				target.SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
			}
		}

		public virtual void IsClamped()
		{
		}

		public virtual void LateUpdate()
		{
			if (target == null)
			{
				return;
			}

			if (!hasCalledGameInit)
			{
				HandleGameInit();
			}
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			// zPos is the forced value unless keepZPosition keeps the element's current world Z;
			// it is applied only outside VR.
			float zPos = forcedZPosition;
			bool forced = false;
			if (keepZPosition)
			{
				zPos = transform.position.z;
			}
			Vector3 pos;
			// Position source priority: the icon's offset position, then the collider bounds
			// centre, then the target's own position.
			if (mHudIcon != null)
			{
				pos = mHudIcon.GetPositionWithOffset();
				PCController target_player = target.GetComponent<PCController>();
				if (target_player && target_player.actions)
				{
					PCHackerAction hackerAction = target_player.actions as PCHackerAction;
					// A hacker target with a selected node marks the position as forced, so the
					// arrows point down when unclamped; only when this HUD's viewer is the stealth
					// player does the point move to the node at height -0.5 plus the icon offset.
					if (hackerAction && hackerAction.SelectedNode)
					{
						forced = true;
						if (viewer && (viewer == PlayerData.stealth))
						{
							pos = new Vector3(hackerAction.SelectedNode.transform.position.x, -0.5f,
								hackerAction.SelectedNode.transform.position.z) + mHudIcon.worldOffset;
						}
					}
				}
			}
			else if (targetCollider != null)
			{
				pos = targetCollider.bounds.center;
			}
			else if (m_target != null)
			{
				pos = m_target.position;
			}
			else
			{
				pos = transform.position;
				Debug.LogError("NO TARGET POSITION");
				return;
			}
			// An exact zero position is treated as unset, and the element keeps last frame's
			// placement.
			if (pos == Vector3.zero)
			{
				return;
			}
			if (!mainCamera)
			{
				return;
			}
			Vector3 wTargetScreenPos = mainCamera.WorldToViewportPoint(pos);
			isClamped = false;
			if (mustClamp)
			{
				Vector3 wTargetWorldPos = guiCamera.ViewportToWorldPoint(wTargetScreenPos);
                // World Z offset from the GUI camera, reused as the depth at which the view edges
                // are measured.
                float wZ = (wTargetWorldPos - guiCamera.transform.position).z;

				if (!rectTransform)
				{
					rectTransform = GetComponent<RectTransform>();
				}
				// Half extents in world units so the element's whole rectangle stays inside the
				// view, not just its position.
				float halfWidth = ((rectTransform.rect.width / 2) * rectTransform.lossyScale.x);
				float halfHeight = ((rectTransform.rect.height / 2) * rectTransform.lossyScale.y);

				// Example: if the view spans x -5..5 at that depth and halfWidth is 0.5, x is
				// clamped to -4.5..4.5.
				float xMin = guiCamera.ViewportToWorldPoint(new Vector3(0, 0, wZ)).x + halfWidth;
				float xMax = guiCamera.ViewportToWorldPoint(new Vector3(1, 0, wZ)).x - halfWidth;
				float yMin = guiCamera.ViewportToWorldPoint(new Vector3(0, 0, wZ)).y + halfHeight;
				float yMax = guiCamera.ViewportToWorldPoint(new Vector3(0, 1, wZ)).y - halfHeight;

				wTargetWorldPos = new Vector3(Mathf.Clamp(wTargetWorldPos.x, xMin, xMax), Mathf.Clamp(wTargetWorldPos.y, yMin, yMax),
					wTargetWorldPos.z);
				Vector3 wCameraClampedTargetScreenPos = guiCamera.WorldToViewportPoint(wTargetWorldPos);

				// Points from the clamped spot toward the unclamped projection; z is dropped so
				// only on-screen direction counts.
				Vector3 dir = wTargetScreenPos - wCameraClampedTargetScreenPos;
				dir.z = 0;
				if (dir.magnitude > 0.01)
				{
					isClamped = true;
				}

				if (orientedElements != null)
				{
					foreach (UIBehaviour element in orientedElements)
					{
						if (element == null)
						{
							continue;
						}
						element.enabled = true;
						// Unclamped and forced flips the element to point down; unclamped and not
						// forced hides it; clamped rotates it toward the target.
						if ((isClamped == false) && forced)
						{
							RectTransform rtrf = element.GetComponent<RectTransform>();
							rtrf.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.down);
						}
						else if ((isClamped == false) && (forced == false))
						{
							element.enabled = false;
						}
						else
						{
							RectTransform rtrf = element.GetComponent<RectTransform>();
							if (rtrf)
							{
								rtrf.rotation = Quaternion.FromToRotation(Vector3.up, dir.normalized);
							}
						}
					}
				}
				// The clamped viewport point replaces the raw one for the final placement below.
				wTargetScreenPos = wCameraClampedTargetScreenPos;
			}

			Vector3 screenPos = guiCamera.ViewportToWorldPoint(wTargetScreenPos);
			// In VR the GUI camera's projected depth is kept instead of zPos.
			if (!PlayerData.instance || !PlayerData.instance.useVR)
			{
				screenPos.z = zPos;
			}
			if (!rectTransform)
			{
				rectTransform = GetComponent<RectTransform>();
			}
			rectTransform.position = screenPos;
			// Deactivating stops LateUpdate until something reactivates the object.
			if (showIfClamped && (isClamped == false))
			{
				gameObject.SetActive(false);
			}
		}
	}
}
