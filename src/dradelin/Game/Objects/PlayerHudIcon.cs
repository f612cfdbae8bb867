using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.GUI;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
	/// <summary>The hud icons are the 3D representations of what the player sees of the environment.</summary>
	[AddComponentMenu("evlaVex/Objects/PlayerHudIcon")]
	public class PlayerHudIcon : ObjectHudIcon
	{
		/// <summary>Player icon image.</summary>
		public Sprite playerIcon;
		/// <summary>Save if thisicon must be instantiated when the game start in local 2 player coop.</summary>
		public bool localCoopSecondIcon = false;
		/// <summary>Shortcut to the hudJailIcon script.</summary>
		private HudJailIcon m_jailIcon = null;

		/// <summary>Awake method.</summary>
		protected override void Awake()
		{
            // Icon creation waits for GameStarted, and base.Awake is not called here.
            GameEvents.GameStarted += HandleGameStarted;
        }

        /// <summary>Unsuscribe delegates and remove icon from the heads up display.</summary>
        protected override void OnDestroy()
		{
            //Remove the icon from the headsUp display
            GameEvents.GameStarted -= HandleGameStarted;
            // hud is set only once widgets are created, so a null value means there is no icon to
            // remove.
            if (hud != null)
			{
				hud.RemoveUIElement(icon);
			}
		}

		/// <summary>Start the instatiation of hud when game start.</summary>
		private void HandleGameStarted()
        {
        	// The second icon exists only in local multiplayer. Destroy(this) removes only this
        	// component, and OnDestroy unsubscribes it.
        	if (!PlayerData.IsLocalMultiplayer() && localCoopSecondIcon)
        	{
        		Destroy(this);
        		return;
        	}

			if (prefabIcon)
			{
				// This changes the prefab itself, not an instance, so the sprite has to be set
				// before IntantiateHudWidgets copies the prefab.
				m_jailIcon = prefabIcon.GetComponent<HudJailIcon>();
			}
			if (m_jailIcon && m_jailIcon.playerIcon && playerIcon)
			{
				m_jailIcon.playerIcon.sprite = playerIcon;
			}

			IntantiateHudWidgets();
        }

		/// <summary>Instantiate the hud icon linked to this object.</summary>
		protected override void IntantiateHudWidgets()
		{
			if (player == null)
			{
				player = GetComponent<PCController>();
			}
			PCController otherPlayer;
			// otherPlayer is whichever of stealth and hacker this player is not.
			if (player == PlayerData.stealth)
			{
				otherPlayer = PlayerData.hacker;
			}
			else
			{
				otherPlayer = PlayerData.stealth;
			}

			//Error if player or GUI manager not instantiated.
			if (Singleton<GUIManager>.instance == null || Singleton<GUIManager>.instance.HUD == null)
			{
				Debug.LogWarning("GUI or HUD not found");
				enabled = false;
				return;
			}

			hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();
			// The HUD's disabled color is the default, and overrideColor replaces it when
			// useOverideColor is set.
			m_normalColor = hud.disabledColor;

			if (useOverideColor)
			{
				m_normalColor = overrideColor;
			}

			//Instantiate the UI during the Externalization Phase
			if (prefabIcon != null)
			{
				if (!localCoopSecondIcon)
				{
					// The first icon always goes under the player 1 parent. It passes this player
					// when it is player 1 and the other player otherwise.
					if (PlayerData.IsPlayer1(player))
					{
						icon = hud.AddUIElementByPrefab(prefabIcon, gameObject, hud.HudPlayer1MedalParent, player);
					}
					else
					{
						icon = hud.AddUIElementByPrefab(prefabIcon, gameObject, hud.HudPlayer1MedalParent, otherPlayer);
					}

					//if icon have a camera mode
					if (icon.GetComponent<Canvas>() != null)
					{
						// The first icon renders with this player's HUD camera. The second icon
						// uses the other player's camera.
						icon.GetComponent<Canvas>().worldCamera = player.HudCamera;
					}
				}
				else //localCoopSecondIcon == true
				{
					// The second icon goes under the player 2 parent and passes whichever player
					// is player 2.
					if (PlayerData.IsPlayer2(otherPlayer))
					{
						icon = hud.AddUIElementByPrefab(prefabIcon, gameObject, hud.HudPlayer2MedalParent, otherPlayer);
					}
					else
					{
						icon = hud.AddUIElementByPrefab(prefabIcon, gameObject, hud.HudPlayer2MedalParent, player);
					}

					//if icon have a camera mode
					if (icon.GetComponent<Canvas>() != null)
					{
						icon.GetComponent<Canvas>().worldCamera = otherPlayer.HudCamera;
					}
				}

				//Error if no icon.
				if (icon == null)
				{
					Debug.LogError(GetType().Name + " " + gameObject.name + " (IID:" + gameObject.GetInstanceID() + ") failed to create HUD icon");
				}
				else if (icon.GetComponent<HudTarget>())
				{
					hudTarget = icon.GetComponent<HudTarget>();
				}
			}

			if (icon == null)
			{
				Debug.LogWarning(GetType().Name + " " + gameObject.name + " (IID:" + gameObject.GetInstanceID() + ") has no HUD icon");
				return;
			}

			// The position is reset after parenting so the icon sits at its parent's origin.
			icon.transform.localPosition = new Vector3(0f, 0f, 0f);

			//Initialization
			hudTarget.mHudIcon = this;
			hudTarget.Init();

			progress = icon.GetComponent<GUIProgressBar>();
			netActions = icon.GetComponent<GUINetNodeActions>();

			if (netActions != null && netActions.disabledImage != null)
			{
				netActions.disabledImage.enabled = false;
			}

			DisableProgressBar();

			//Find all the image component for further manipulation
			iconImage = icon.GetComponentsInChildren<Image>();

			//This is the right moment to manipulate Image variables as they are now instantiated
			SetNodeColor(m_normalColor);
			if (hideIcon)
			{
				foreach (Image _img in iconImage)
				{
					if (_img)
					{
						_img.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
