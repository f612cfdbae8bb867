/*
 * Turns controller input into clicks on Unity UI Buttons. Each frame Update hands the Controller
 * mappings chosen for each player to CheckInputs, which asks InputInterface about every named
 * button or axis and, on a new press, invokes onClick on the last Button in that player's matching
 * list. AddButtonSet and RemoveButtonSet fill and empty those per-player lists, so the most
 * recently added set is the one that answers. AssignControls and ResetControls choose which
 * inspector Controller feeds which player, and each Controller's isAxisInUse flags turn held
 * sticks into single presses.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using dradelin.Core;
using dradelin.Game.Inputs;

namespace dradelin.Game.GUI
{
	[UnityEngine.AddComponentMenu("xlDev/UI/HUD/MenuInputHandler")]
	public class MenuInputHandler : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// One list per action; CheckInputs only ever activates the last element, so each list
		/// behaves like a stack where the newest registered Button responds and removing it lets
		/// the previous one respond again.
		/// </summary>
		[System.Serializable]
		public class Buttons
		{
			// These are lists since we might use the same buttons in multiple menu's
			public List<Button> AButtons;
			public List<Button> BButtons;
			public List<Button> XButtons;
			public List<Button> YButtons;
			[UnityEngine.Space(7)]
			public List<Button> startButtons;
			public List<Button> selectButtons;
			[UnityEngine.Space(7)]
			public List<Button> LBButtons;
			public List<Button> RBButtons;
			[UnityEngine.Space(7)]
			public List<Button> leftStickUps;
			public List<Button> leftStickDowns;
			public List<Button> leftStickLefts;
			public List<Button> leftStickRights;
			[UnityEngine.Space(7)]
			public List<Button> rightStickUps;
			public List<Button> rightStickDowns;
			public List<Button> rightStickLefts;
			public List<Button> rightStickRights;
			[UnityEngine.Space(7)]
			public List<Button> dPadUps;
			public List<Button> dPadDowns;
			public List<Button> dPadLefts;
			public List<Button> dPadRights;
			[UnityEngine.Space(7)]
			public List<Button> LTButtons;
			public List<Button> RTButtons;
			[UnityEngine.Space(7)]
			public List<Button> skillPanels;
		}


		/// <summary>
		/// One Button per action as filled in the inspector; AddButtonSet pushes each non-null
		/// field onto the matching Buttons list and RemoveButtonSet takes it back out.
		/// </summary>
		[System.Serializable]
		public class ButtonSet
		{
			public Button AButton;
			public Button BButton;
			public Button XButton;
			public Button YButton;
			[UnityEngine.Space(7)]
			public Button startButton;
			public Button selectButton;
			[UnityEngine.Space(7)]
			public Button LBButton;
			public Button RBButton;
			[UnityEngine.Space(7)]
			public Button leftStickUp;
			public Button leftStickDown;
			public Button leftStickLeft;
			public Button leftStickRight;
			[UnityEngine.Space(7)]
			public Button rightStickUp;
			public Button rightStickDown;
			public Button rightStickLeft;
			public Button rightStickRight;
			[UnityEngine.Space(7)]
			public Button dPadUp;
			public Button dPadDown;
			public Button dPadLeft;
			public Button dPadRight;
			[UnityEngine.Space(7)]
			public Button LTButton;
			public Button RTButton;
			[UnityEngine.Space(7)]
			public Button skillPanel;
		}


		/// <summary>
		/// Holds the input names handed to InputInterface for each action; a null or empty name
		/// makes CheckButtonDown and CheckAxisDown return false, so that action is never triggered
		/// for this controller.
		/// </summary>
		[System.Serializable]
		public class Controller        //  We will add an instance of this class per controller that we want to support
		{
			public string AButton;
			public string BButton;
			public string XButton;
			public string YButton;
			[UnityEngine.Space(7)]
			public string startButton;
			public string selectButton;
			[UnityEngine.Space(7)]
			public string LBButton;
			public string RBButton;
			[UnityEngine.Space(7)]
			public string leftStickUp;
			public string leftStickDown ;
			public string leftStickLeft ;
			public string leftStickRight ;
			[UnityEngine.Space(7)]
			public string altLeftStickUp;
			public string altLeftStickDown ;
			public string altLeftStickLeft ;
			public string altLeftStickRight ;
			[UnityEngine.Space(7)]
			public string rightStickUp;
			public string rightStickDown ;
			public string rightStickLeft ;
			public string rightStickRight ;
			[UnityEngine.Space(7)]
			public string dPadUp;
			public string dPadDown ;
			public string dPadLeft ;
			public string dPadRight ;
			[UnityEngine.Space(7)]
			public string LTButton;
			public string RTButton ;
			[UnityEngine.Space(7)]
			public string skillPanel ;

			public bool isController { get; set; }
			public int playerIndex { get; set; }
			/// <summary>
			/// Indexed by the axis ids CheckInputs passes, 0 to 15, which the 20 slots cover;
			/// GetAxisDown indexes it without a null check, so InitAxisInUse must run before Update
			/// polls this controller.
			/// </summary>
			public bool[] isAxisInUse { get; set; }

			public void InitAxisInUse()
			{
				isAxisInUse = new bool[20];
				for (int i = 0; i < isAxisInUse.Length; ++i)
				{
					isAxisInUse[i] = false;
				}
			}
		}

		/// <summary>
		/// Picks which of the three inspector Controller instances AssignControls hands to a
		/// player.
		/// </summary>
		public enum ControllerType
		{
			keyboard,
			Joystick1,
			Joystick2,
		}


		// List of differents controllers that we want to detect
		public Controller firstController ;
		public Controller secondController ;
		public Controller keyboardController;     // For keyboard we will detect the up, down, left, right, and confirm keys. Same For P1 and P2

		/// <summary>
		/// Per-player registered Buttons, created in Awake; an AddButtonSet or RemoveButtonSet call
		/// before Awake finds null and returns without doing anything.
		/// </summary>
		private Buttons m_firstControllerButtons;     // private to be globaly accessible
		private Buttons m_secondControllerButtons;     // private to be globaly accessible
		private Controller m_firstController;
		private Controller m_secondController;
		private Controller m_keyboardController;
		private bool[] m_isAxisInUseP2;
	

		/// <summary>
		/// When true, Update also checks the keyboard mapping against player one's lists, on top of
		/// whatever m_firstController is.
		/// </summary>
		public bool keyboardIsP1 { get; set; }

		/// <summary>
		/// ResetControls must come before the InitAxisInUse calls, because it points the m_ fields
		/// at the inspector Controllers whose flag arrays are then allocated.
		/// </summary>
		void Awake()
		{
			m_firstControllerButtons = new Buttons();
			m_secondControllerButtons = new Buttons();
			keyboardIsP1 = true;
			ResetControls();

			m_firstController.InitAxisInUse();
			m_secondController.InitAxisInUse();
			m_keyboardController.InitAxisInUse();
		}

		/// <summary>
		/// False on the first frame and again after every AddButtonSet, making Update skip exactly
		/// one frame, so the press that opened a menu isn't also delivered to the buttons it just
		/// registered.
		/// </summary>
		bool alreadyEnabled;
		void Update()
		{
			if (!alreadyEnabled)    //    fix temporaire du bug qui faisait que ça validait quand on changeait de scène 
			{
				alreadyEnabled = true;
				return;
			}


			// With keyboardIsP1 the keyboard is polled against player one's lists too; if it and
			// the first controller press the same action in one frame, the button is invoked
			// twice. The else branch leaves m_keyboardController out; after AssignControls it is
			// null anyway, and the keyboard is polled only if it was assigned to a player slot.
			if (keyboardIsP1)
			{
				CheckInputs(m_firstController, m_firstControllerButtons);
				CheckInputs(m_keyboardController, m_firstControllerButtons);
				CheckInputs(m_secondController, m_secondControllerButtons);
			}
			else
			{
				CheckInputs(m_firstController, m_firstControllerButtons);
				CheckInputs(m_secondController, m_secondControllerButtons);
			}			
		}



		// API
		public void AssignControls( ControllerType ctrlType, bool isP1 )        // Called from outside to determine which input will control which player
		{
			// Clearing the keyboard slot and flag means the keyboard drives a player only when
			// passed as ctrlType. Only the chosen player's slot changes: after
			// AssignControls(keyboard, true) player one reads keyboardController while player two
			// keeps whatever it had, which may be the same Controller if it was assigned there
			// too.
			keyboardIsP1 = false;
			m_keyboardController = null;

			switch (ctrlType)
			{
				case ControllerType.keyboard:
					if (isP1)
					{
						m_firstController = keyboardController;
					}
					else
					{
						m_secondController = keyboardController;
					}
					break;
				case ControllerType.Joystick1:
					if (isP1)
					{
						m_firstController = firstController;
					}
					else
					{
						m_secondController = firstController;
					}
					break;
				case ControllerType.Joystick2:
					if (isP1)
					{
						m_firstController = secondController;
					}
					else
					{
						m_secondController = secondController;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Restores the default routing: first joystick for player one, second for player two, and
		/// the keyboard also for player one. It leaves the isAxisInUse flags as they are.
		/// </summary>
		public void ResetControls()
		{
			keyboardIsP1 = true;
			m_firstController = firstController;
			m_secondController = secondController;
			m_keyboardController = keyboardController;
		}

		// Add / Remove buttonSets
		public void AddButtonSet(ButtonSet buttonSet, bool isPlayer1, bool overrideAllControlls)
		{
			// isPlayer1 picks the list set. With overrideAllControlls each list is replaced by a
			// new one holding only this set's button, so earlier registrations are dropped and a
			// list whose ButtonSet field is null ends up empty.
			if (buttonSet == null)
			{
				return;
			}

			Buttons controllerButtons = null;
			if (isPlayer1)
			{
				controllerButtons = m_firstControllerButtons;
			}
			else
			{
				controllerButtons = m_secondControllerButtons;
			}

			if (controllerButtons == null)
			{
				return;
			}

			// Makes the next Update return early so the input that enabled this set isn't applied
			// to it.
			alreadyEnabled = false;

			// Adding and checking for lists validity is done in a private method
			AddInList(ref controllerButtons.BButtons, buttonSet.BButton, overrideAllControlls);         // ref is used to modify the adress directly
			AddInList(ref controllerButtons.XButtons, buttonSet.XButton, overrideAllControlls);
			AddInList(ref controllerButtons.YButtons, buttonSet.YButton, overrideAllControlls);
			AddInList(ref controllerButtons.AButtons, buttonSet.AButton, overrideAllControlls);
			AddInList(ref controllerButtons.startButtons, buttonSet.startButton, overrideAllControlls);
			AddInList(ref controllerButtons.selectButtons, buttonSet.selectButton, overrideAllControlls);
			AddInList(ref controllerButtons.LBButtons, buttonSet.LBButton, overrideAllControlls);
			AddInList(ref controllerButtons.RBButtons, buttonSet.RBButton, overrideAllControlls);

			AddInList(ref controllerButtons.leftStickUps, buttonSet.leftStickUp, overrideAllControlls);
			AddInList(ref controllerButtons.leftStickDowns, buttonSet.leftStickDown, overrideAllControlls);
			AddInList(ref controllerButtons.leftStickLefts, buttonSet.leftStickLeft, overrideAllControlls);
			AddInList(ref controllerButtons.leftStickRights, buttonSet.leftStickRight, overrideAllControlls);

			AddInList(ref controllerButtons.rightStickUps, buttonSet.rightStickUp, overrideAllControlls);
			AddInList(ref controllerButtons.rightStickDowns, buttonSet.rightStickDown, overrideAllControlls);
			AddInList(ref controllerButtons.rightStickLefts, buttonSet.rightStickLeft, overrideAllControlls);
			AddInList(ref controllerButtons.rightStickRights, buttonSet.rightStickRight, overrideAllControlls);

			AddInList(ref controllerButtons.dPadUps, buttonSet.dPadUp, overrideAllControlls);
			AddInList(ref controllerButtons.dPadDowns, buttonSet.dPadDown, overrideAllControlls);
			AddInList(ref controllerButtons.dPadLefts, buttonSet.dPadLeft, overrideAllControlls);
			AddInList(ref controllerButtons.dPadRights, buttonSet.dPadRight, overrideAllControlls);

			AddInList(ref controllerButtons.LTButtons, buttonSet.LTButton, overrideAllControlls);
			AddInList(ref controllerButtons.RTButtons, buttonSet.RTButton, overrideAllControlls);

			AddInList(ref controllerButtons.skillPanels, buttonSet.skillPanel, overrideAllControlls);
		}
		/// <summary>
		/// Takes each of the set's buttons out of the matching list with List.Remove, which drops
		/// only the first equal entry. Example: sets A then B added; removing B puts A's buttons
		/// back on top, while removing A first leaves B in charge.
		/// </summary>
		public void RemoveButtonSet(ButtonSet buttonSet, bool isPlayer1, bool overrideAllControlls)
		{
			if (buttonSet == null)
			{
				return;
			}

			Buttons controllerButtons = null;
			if (isPlayer1)
			{
				controllerButtons = m_firstControllerButtons;
			}
			else
			{
				controllerButtons = m_secondControllerButtons;
			}

			if (controllerButtons == null)
			{
				return;
			}

			RemoveInList(ref controllerButtons.AButtons, buttonSet.AButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.BButtons, buttonSet.BButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.XButtons, buttonSet.XButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.YButtons, buttonSet.YButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.startButtons, buttonSet.startButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.selectButtons, buttonSet.selectButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.LBButtons, buttonSet.LBButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.RBButtons, buttonSet.RBButton, overrideAllControlls);

			RemoveInList(ref controllerButtons.leftStickUps, buttonSet.leftStickUp, overrideAllControlls);
			RemoveInList(ref controllerButtons.leftStickDowns, buttonSet.leftStickDown, overrideAllControlls);
			RemoveInList(ref controllerButtons.leftStickLefts, buttonSet.leftStickLeft, overrideAllControlls);
			RemoveInList(ref controllerButtons.leftStickRights, buttonSet.leftStickRight, overrideAllControlls);

			RemoveInList(ref controllerButtons.rightStickUps, buttonSet.rightStickUp, overrideAllControlls);
			RemoveInList(ref controllerButtons.rightStickDowns, buttonSet.rightStickDown, overrideAllControlls);
			RemoveInList(ref controllerButtons.rightStickLefts, buttonSet.rightStickLeft, overrideAllControlls);
			RemoveInList(ref controllerButtons.rightStickRights, buttonSet.rightStickRight, overrideAllControlls);

			RemoveInList(ref controllerButtons.dPadUps, buttonSet.dPadUp, overrideAllControlls);
			RemoveInList(ref controllerButtons.dPadDowns, buttonSet.dPadDown, overrideAllControlls);
			RemoveInList(ref controllerButtons.dPadLefts, buttonSet.dPadLeft, overrideAllControlls);
			RemoveInList(ref controllerButtons.dPadRights, buttonSet.dPadRight, overrideAllControlls);

			RemoveInList(ref controllerButtons.LTButtons, buttonSet.LTButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.RTButtons, buttonSet.RTButton, overrideAllControlls);
			RemoveInList(ref controllerButtons.skillPanels, buttonSet.skillPanel, overrideAllControlls);
		}


		/// <summary>
		/// Polls one Controller against one player's lists. Each action fires on its own, except
		/// that start is checked only when A did not fire, and each left-stick axis stops at the
		/// first check that fires: analog up or left first, then the other analog direction, then
		/// both names read as buttons. The alt names are tried only on an axis where the primary
		/// mapping fired nothing.
		/// </summary>
		void CheckInputs(Controller ctrl, Buttons buttons)        // We will compare the controller's inputs to the registered buttons
		{
			if (ctrl == null || buttons == null)
			{
				return;
			}
					
			// Check all if all the inputs used in the lists generated from our 'ButtonSet'
			if (!CheckButtonDown(buttons.AButtons, ctrl.AButton))
			{
				CheckButtonDown(buttons.startButtons, ctrl.startButton);
			}			
			CheckButtonDown(buttons.BButtons, ctrl.BButton);
			CheckButtonDown(buttons.XButtons, ctrl.XButton);
			CheckButtonDown(buttons.YButtons, ctrl.YButton);
			CheckButtonDown(buttons.selectButtons, ctrl.selectButton);
			CheckButtonDown(buttons.LBButtons, ctrl.LBButton);
			CheckButtonDown(buttons.RBButtons, ctrl.RBButton);
			CheckButtonDown(buttons.skillPanels, ctrl.skillPanel);
			CheckButtonDown(buttons.LTButtons, ctrl.LTButton);
			CheckButtonDown(buttons.RTButtons, ctrl.RTButton);
			// Record whether the primary left-stick mapping fired on each axis, so the alt mapping
			// can't add a second move in the same frame.
			bool navigHorizontalUsed = false;
			bool navigVerticalUsed = false;
			// Axis ids 0 to 15 index isAxisInUse; each direction has its own slot so a held stick
			// fires once. Up and right count as positive.
			if (!(navigVerticalUsed = CheckAxisDown(buttons.leftStickUps, ctrl.leftStickUp, 0, true, ctrl)))
			{
				if (!(navigVerticalUsed = CheckAxisDown(buttons.leftStickDowns, ctrl.leftStickDown, 1, false, ctrl)))
				{
					if (!(navigVerticalUsed = CheckButtonDown(buttons.leftStickUps, ctrl.leftStickUp)))
					{
						navigVerticalUsed = CheckButtonDown(buttons.leftStickDowns, ctrl.leftStickDown);
					}
				}
			}
			if (!(navigHorizontalUsed = CheckAxisDown(buttons.leftStickLefts, ctrl.leftStickLeft, 2, false, ctrl)))
			{
				if (!(navigHorizontalUsed = CheckAxisDown(buttons.leftStickRights, ctrl.leftStickRight, 3, true, ctrl)))
				{
					if (!(navigHorizontalUsed = CheckButtonDown(buttons.leftStickLefts, ctrl.leftStickLeft)))
					{
						navigHorizontalUsed = CheckButtonDown(buttons.leftStickRights, ctrl.leftStickRight);
					}
				}
			}


			// checking ALT if freeset in preferences has changed buttons ids
			if (!navigVerticalUsed && !CheckAxisDown(buttons.leftStickUps, ctrl.altLeftStickUp, 12, true, ctrl))
			{
				// Alt directions use ids 12 to 15 so their held state stays apart from the primary
				// stick's 0 to 3. When the primary vertical mapping fired, the alt up check is
				// skipped by short-circuit and its flag isn't updated this frame.
				if (!CheckAxisDown(buttons.leftStickDowns, ctrl.altLeftStickDown, 13, false, ctrl))
				{
					if (!CheckButtonDown(buttons.leftStickUps, ctrl.altLeftStickUp))
					{
						CheckButtonDown(buttons.leftStickDowns, ctrl.altLeftStickDown);
					}
				}
			}
			if (!navigHorizontalUsed && !CheckAxisDown(buttons.leftStickLefts, ctrl.altLeftStickLeft, 14, false, ctrl))
			{
				if (!CheckAxisDown(buttons.leftStickRights, ctrl.altLeftStickRight, 15, true, ctrl))
				{
					if (!CheckButtonDown(buttons.leftStickLefts, ctrl.altLeftStickLeft))
					{
						CheckButtonDown(buttons.leftStickRights, ctrl.altLeftStickRight);
					}
				}
			}

			// Right-stick directions are checked independently, so a diagonal can fire both an up
			// or down and a left or right button in one frame; each falls back to a button read
			// when its axis check returns false.
			if (!CheckAxisDown(buttons.rightStickUps, ctrl.rightStickUp, 4, true, ctrl))
			{
				CheckButtonDown(buttons.rightStickUps, ctrl.rightStickUp);
			}
			if (!CheckAxisDown(buttons.rightStickDowns, ctrl.rightStickDown, 5, false, ctrl))
			{
				CheckButtonDown(buttons.rightStickDowns, ctrl.rightStickDown);
			}
			if (!CheckAxisDown(buttons.rightStickLefts, ctrl.rightStickLeft, 6, false, ctrl))
			{
				CheckButtonDown(buttons.rightStickLefts, ctrl.rightStickLeft);
			}
			if (!CheckAxisDown(buttons.rightStickRights, ctrl.rightStickRight, 7, true, ctrl))
			{
				CheckButtonDown(buttons.rightStickRights, ctrl.rightStickRight);
			}

			// DPAD
			if (InputInterface.instance is XInputInterface)     // if we detect a gamepad, use button input, else revert to trigger / axis input
			{
				// With XInputInterface the d-pad names are read as buttons; otherwise as axes with
				// ids 8 to 11, using the same one-shot logic as the sticks.
				CheckButtonDown(buttons.dPadUps, ctrl.dPadUp);
			}
			else
			{
				CheckAxisDown(buttons.dPadUps, ctrl.dPadUp, 8, true, ctrl);
			}

			if (InputInterface.instance is XInputInterface)     // if we detect a gamepad, use button input, else revert to trigger / axis input
			{
				CheckButtonDown(buttons.dPadDowns, ctrl.dPadDown);
			}
			else
			{
				CheckAxisDown(buttons.dPadDowns, ctrl.dPadDown, 9, false, ctrl);
			}

			if (InputInterface.instance is XInputInterface)     // if we detect a gamepad, use button input, else revert to trigger / axis input
			{
				CheckButtonDown(buttons.dPadLefts, ctrl.dPadLeft);
			}
			else
			{
				CheckAxisDown(buttons.dPadLefts, ctrl.dPadLeft, 10, false, ctrl);
			}

			if (InputInterface.instance is XInputInterface)     // if we detect a gamepad, use button input, else revert to trigger / axis input
			{
				CheckButtonDown(buttons.dPadRights, ctrl.dPadRight);
			}
			else
			{
				CheckAxisDown(buttons.dPadRights, ctrl.dPadRight, 11, true, ctrl);
			}
		}


		/// <summary>
		/// True means the input was taken: the name is set, the list has a Button, and
		/// InputInterface reports the press this frame. It stays true even when the top Button is
		/// not interactable, so a pressed A still blocks the start check.
		/// </summary>
		bool CheckButtonDown(List<Button> buttonList, string inputName)
		{
			if (string.IsNullOrEmpty(inputName) || ListIsNullOrEmpty(buttonList))
			{
				return false;
			}

			if (!InputInterface.instance.GetButtonDown(inputName))
			{
				return false;
			}
			
			ActivateButton(LastbuttonInList(buttonList));
			return true;
		}


		/// <summary>
		/// Same guard as CheckButtonDown, but the press comes from GetAxisDown's edge detection for
		/// the given slot id and direction.
		/// </summary>
		bool CheckAxisDown(List<Button> buttonList, string inputName, int id, bool pos, Controller ctrl)
		{
			if (string.IsNullOrEmpty(inputName) || ListIsNullOrEmpty(buttonList))
			{
				return false;
			}

			if (!GetAxisDown(inputName, id, pos, ctrl) )
		    {
				return false;
			}	

			ActivateButton(LastbuttonInList(buttonList));			
			return true;
		}

		/// <summary>
		/// onClick fires only for an interactable Button, so a greyed-out top Button swallows the
		/// input instead of passing it to older entries.
		/// </summary>
		void ActivateButton(Button button)
		{
			if (button == null)			// if jamais le input est mal rentré dans l'inspecteur
			{
				return;
			}

			if (button.onClick != null && button.interactable)
			{
				button.onClick.Invoke();
			}
		}

		// Axis Input
		bool GetAxisDown(string axisName, int id, bool pos, Controller ctrl)
		{
			// Turns an axis into a one-shot press. The condition reads (raw > 0.2 and pos) or (raw
			// < -0.2 and not pos). Example with pos true: raw 0.5 and a clear flag sets the flag
			// and returns true; 0.5 next frame returns false; 0.1 keeps the flag; only a reading
			// of exactly 0 clears it, so the stick must come back to rest before this direction
			// fires again.
			if (ctrl == null)
			{
				return false;
			}
		
			if (InputInterface.instance.GetAxisRaw(axisName) > 0.2 && pos || InputInterface.instance.GetAxisRaw(axisName) < -0.2 && !pos)
			{
				if (!ctrl.isAxisInUse[id])
				{
					ctrl.isAxisInUse[id] = true;
					return true;
				}
			}

			if (InputInterface.instance.GetAxisRaw(axisName) == 0)
			{
				ctrl.isAxisInUse[id] = false;
			}
			return false;
		}

		// DOing this here to protect undestinetionnal button set that might come if we forget to put a field in the inspector
		void AddInList(ref List<Button> list, Button button, bool overrideList)
		{
			// list is passed by ref, so the new List replaces the field inside the Buttons object
			// itself. overrideList empties the list on every call, so only this set's button
			// survives; a null button then leaves it empty.
			if (list == null || overrideList)				// instanciate it if there is nothing to work with
			{
				list = new List<Button>();
				list.Clear();
			}

			if (button == null)
			{
				return;
			}

			list.Add(button);
		}

		void RemoveInList(ref List<Button> list, Button button, bool overrideList)
		{
			// A null list is swapped for an empty one and there is nothing to remove, so the call
			// ends there.
			if (list == null)				// instanciate it if there is nothing to work with
			{
				list = new List<Button>();
				list.Clear();
				return;
			}

			if (button == null)
			{
				return;
			}

			list.Remove(button);
		}

		/// <summary>
		/// The newest registration is the one activated; null for a missing or empty list, which
		/// ActivateButton ignores.
		/// </summary>
		Button LastbuttonInList(List<Button> list)
		{
			if (list==null || list.Count<1)
			{
				return null;
			}
			return list[list.Count-1];
		}


		bool ListIsNullOrEmpty(List<Button> list)
		{
			if (list == null || list.Count < 1)
			{
				return true;
			}
			return false;
		}

	}
}
