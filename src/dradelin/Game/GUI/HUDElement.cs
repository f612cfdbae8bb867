using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Game;

namespace dradelin.Engine.GUI
{
	/// <summary>
	/// Base of the HUD panels. HUD (or PCHud) instantiates a panel, parents it, calls Resize and
	/// gives it the player it belongs to through pcCtrl. The cameras
	/// project world points onto the panel's canvas.
	/// </summary>
	[AddComponentMenu("")]
	public class HUDElement : MonoBehaviour
	{
		private PCController m_owner;

		/// <summary>
		/// Camera the player sees the world through.
		/// </summary>
		protected Camera mainCamera;

		/// <summary>
		/// Camera that renders this player's HUD canvas.
		/// </summary>
		protected Camera guiCamera;

		/// <summary>
		/// The player this panel belongs to. Setting it takes the player's cameras and calls
		/// OnPCControllerReady.
		/// </summary>
		public PCController pcCtrl
		{
			get { return m_owner; }
			set
			{
				m_owner = value;
				OnPCControllerReady();
			}
		}

		protected virtual void Awake()
		{
			GameEvents.MissionEnded += HandleMissionEnd;
		}

		protected virtual void OnDestroy()
		{
			GameEvents.MissionEnded -= HandleMissionEnd;
		}

		/// <summary>
		/// Game initialisation: the player's cameras exist now.
		/// </summary>
		protected virtual void HandleGameInit()
		{
			TakePlayerCameras();
		}

		/// <summary>
		/// The panel is hidden when the mission ends; panels that must stay (the end banners)
		/// override this.
		/// </summary>
		protected virtual void HandleMissionEnd(bool win)
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Called each time pcCtrl is set.
		/// </summary>
		protected virtual void OnPCControllerReady()
		{
			TakePlayerCameras();
		}

		/// <summary>
		/// Fits the panel to the parent it was just put under: the scale and offsets that
		/// SetParent kept from its old place are reset.
		/// </summary>
		public void Resize()
		{
			transform.localScale = Vector3.one;
			transform.localPosition = Vector3.zero;
			RectTransform rect = transform as RectTransform;
			if (rect)
			{
				rect.anchoredPosition3D = Vector3.zero;
				rect.sizeDelta = Vector2.zero;
			}
		}

		public void SetCameras(Camera main, Camera hud)
		{
			mainCamera = main;
			guiCamera = hud;
		}

		private void TakePlayerCameras()
		{
			if (m_owner)
			{
				SetCameras(m_owner.MainCamera, m_owner.HudCamera);
			}
		}
	}
}
