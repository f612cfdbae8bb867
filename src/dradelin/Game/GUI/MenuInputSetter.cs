/*
 * While enabled, registers its ButtonSet with a MenuInputHandler for player one, player two or
 * both, as flagged, and unregisters it on disable. The handler comes from the inspector or else
 * the nearest one on this object or its parents; with none found, each call returns early.
 */
using UnityEngine;
using UnityEngine.UI;


namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/MenuInputSetter")]
	public class MenuInputSetter : MonoBehaviour
	{
	
		public MenuInputHandler menuInputHandler;
		public MenuInputHandler.ButtonSet buttons;

		public bool overrideAllButtons;
		public bool isPlayer1 = true;
		public bool isPlayer2 = false;
		[Tooltip("Shall the keyboard act like Player 1?")] public bool keyboardIsPlayer1 = true;

		void Start()
		{
			if (!SetMenuHandler())
			{
				return;
			}

		}

		void OnEnable()
		{
			SetButtons();
		}

		void OnDisable()
		{
			Removebuttons();
		}

		public void SetButtons()
		{
			if (!SetMenuHandler())
			{
				return;
			}

			if (isPlayer1)
			{
				menuInputHandler.AddButtonSet(buttons, true, overrideAllButtons);
			}
			if (isPlayer2)
			{
				menuInputHandler.AddButtonSet(buttons, false, overrideAllButtons);
			}
		}

		public void Removebuttons()
		{
			if (!SetMenuHandler())
			{
				return;
			}

			if (isPlayer1)
			{
				menuInputHandler.RemoveButtonSet(buttons, true, overrideAllButtons);
			}
			if (isPlayer2)
			{
				menuInputHandler.RemoveButtonSet(buttons, false, overrideAllButtons);
			}
		}


		bool SetMenuHandler()
		{
			// The ! test uses Unity's object null check, so a destroyed handler also triggers a
			// fresh GetComponentInParent search of this object and its ancestors.
			if (!menuInputHandler)
			{
				menuInputHandler = this.GetComponentInParent<MenuInputHandler>();
			}
			return (menuInputHandler != null);
		}

	}
}
