/*
 * Answers the same named queries as InputInterface from XInput gamepads polled each frame, and
 * falls back to the base class when no configured name matches. Update keeps two four-slot state
 * arrays, one for this frame and one for the previous frame. Each query override searches the
 * inspector-built controllers list for the first button or axis with a matching name and reads the
 * state slot given by that controller's playerID. Start must have allocated the arrays before any
 * query gets an answer. While the application lacks focus, every query returns 0 or false without
 * reaching the fallback.
 */
using UnityEngine;
using XInputDotNetPure; // Required in C#

namespace dradelin.Game.Inputs
{
	[AddComponentMenu("xlDev/Input/XInputInterface")]
	public class XInputInterface : InputInterface 
	{
		public enum ControllerButton
		{
			A, B, X, Y,
			DPadUp, DPadDown, DPadLeft, DPadRight,
			Back, Start, Guide,
			L3, R3,
			LB, RB
		};

		public enum ControllerAxis
		{
			LeftStickH, LeftStickV,
			RightStickH, RightStickV,
			LeftTrigger, RightTrigger
		};

		/// <summary>
		/// One configured pad: each entry in buttons and axis binds a query name to a physical
		/// control on the pad at playerID.
		/// </summary>
		[System.Serializable]
		public class xController
		{
			[Header("  ------------ GAMEPAD ------------")]
			public PlayerIndex playerID;

			[Header("  ---- BUTTONS ----")]
			public xButton[] buttons;

			[Header("   ---- AXIS ----")]
			public xAxis[] axis;
		};

		[System.Serializable]
		public class xButton
		{
			public ControllerButton button;
			public string name = string.Empty;
		};

		[System.Serializable]
		public class xAxis
		{
			public ControllerAxis axis;
			public string name = string.Empty;
		};

		public xController[] controllers;

		private GamePadState[] gamePadsState;
		private GamePadState[] gamePadsPrevState;

		/// <summary>
		/// The magnitude an analog value must exceed before GetAxisRaw reports it as -1 or 1.
		/// </summary>
		public float  axisRawThreshold = 0.5f;
		private bool m_hasFocus = true;
		// Use this for initialization
		void Start () 
		{
			// Four slots, one per PlayerIndex value 0 to 3; Update does nothing while these are
			// still null.
			gamePadsState = new GamePadState[4];
			gamePadsPrevState = new GamePadState[4];
		}
		
		// Update is called once per frame
		void Update () 
		{
			if (gamePadsState == null || gamePadsState.Length < 1)
			{
				return;
			}

			// The old array becomes the previous state and a fresh one is filled, so the two never
			// share storage; GetButtonDown and GetButtonUp compare them.
			gamePadsPrevState = gamePadsState;
			gamePadsState = new GamePadState[4];
			for (int ite = 0; ite < 4; ++ite)
			{
				PlayerIndex index = (PlayerIndex)ite;
				gamePadsState[ite] = GamePad.GetState(index);
			}
		}

		/// <summary>
		/// Stick values lie in about -1 to 1 and trigger values in 0 to 1, as XInputDotNetPure
		/// reports them.
		/// </summary>
		static float CheckAxisState(GamePadState gamePad, ControllerAxis buttonType)
		{
			switch(buttonType)
			{
			case ControllerAxis.LeftStickH:
				return gamePad.ThumbSticks.Left.X;
			case ControllerAxis.LeftStickV:
				return gamePad.ThumbSticks.Left.Y;
			case ControllerAxis.RightStickH:
				return gamePad.ThumbSticks.Right.X;
			case ControllerAxis.RightStickV:
				return gamePad.ThumbSticks.Right.Y;
			case ControllerAxis.LeftTrigger:
				return gamePad.Triggers.Left;
			case ControllerAxis.RightTrigger:
				return gamePad.Triggers.Right;
			}

			return 0.0f;
		}

		/// <summary>
		/// Returns the ButtonState cast to int, and the callers treat 0 as held and 1 as not held.
		/// The value -1 is returned only for a button outside the switch.
		/// </summary>
		static int CheckButtonState(GamePadState gamePad, ControllerButton buttonType)
		{
			switch(buttonType)
			{
			case ControllerButton.A:
				return (int)gamePad.Buttons.A;
			case ControllerButton.B:
				return (int)gamePad.Buttons.B;
			case ControllerButton.X:
				return (int)gamePad.Buttons.X;
			case ControllerButton.Y:
				return (int)gamePad.Buttons.Y;
			case ControllerButton.DPadUp:
				return (int)gamePad.DPad.Up;
			case ControllerButton.DPadDown:
				return (int)gamePad.DPad.Down;
			case ControllerButton.DPadLeft:
				return (int)gamePad.DPad.Left;
			case ControllerButton.DPadRight:
				return (int)gamePad.DPad.Right;
			case ControllerButton.Back:
				return (int)gamePad.Buttons.Back;
			case ControllerButton.Start:
				return (int)gamePad.Buttons.Start;
			case ControllerButton.Guide:
				return (int)gamePad.Buttons.Guide;
			case ControllerButton.L3:
				return (int)gamePad.Buttons.LeftStick;
			case ControllerButton.R3:
				return (int)gamePad.Buttons.RightStick;
			case ControllerButton.LB:
				return (int)gamePad.Buttons.LeftShoulder;
			case ControllerButton.RB:
				return (int)gamePad.Buttons.RightShoulder;
			}

			return -1;
		}

		public override int GetGamePadCount()
		{
            int nb = 0;
            // Counts slots whose last polled state reports IsConnected, read from the singleton
            // instance.
            GamePadState[] c = (instance as XInputInterface).gamePadsState;
            foreach(GamePadState elem in c)
            {
                if (elem.IsConnected)
                {
                    ++nb;
                }
            }
            return nb;
		}

		public override float GetAxis(string name)
		{
			if (m_hasFocus == false)
			{
				return 0.0f;
			}
			if (controllers == null || controllers.Length < 1)
			{
				return 0.0f;
			}
			if (gamePadsState == null || gamePadsState.Length < 1)
			{
				return 0.0f;
			}
			// The first controller and entry with this name wins, whether or not its pad is
			// connected; later controllers are not checked.
			foreach (xController controller in controllers)
			{
				if (controller == null)
				{
					continue;
				}
				foreach (xAxis axis in controller.axis)
				{
					if (axis == null)
					{
						continue;
					}
					if (axis.name != name)
					{
						continue;
					}
					return CheckAxisState(gamePadsState[(int)controller.playerID], axis.axis);
				}
			}
			return base.GetAxis (name);
		}

		public override float GetAxisRaw(string name)
		{
			if (m_hasFocus == false)
			{
				return 0.0f;
			}
			if (controllers == null || controllers.Length < 1)
			{
				return 0.0f;
			}
			if (gamePadsState == null || gamePadsState.Length < 1)
			{
				return 0.0f;
			}
			foreach (xController controller in controllers)
			{
				if (controller == null)
				{
					continue;
				}
				foreach (xAxis axis in controller.axis)
				{
					if (axis == null)
					{
						continue;
					}
					if (axis.name != name)
					{
						continue;
					}
					// Example with threshold 0.5: 0.7 gives 1, -0.3 gives 0, -0.6 gives -1, and
					// exactly 0.5 gives 0 because the test is strict.
					float axisValue = CheckAxisState(gamePadsState[(int)controller.playerID], axis.axis);
					float result = 0.0f;
					if (axisValue > axisRawThreshold)
					{
						result = 1.0f;
					}
					else if (axisValue < -axisRawThreshold)
					{
						result = -1.0f;
					}
					return result;
				}
			}
			return base.GetAxisRaw(name);
		}

		public override bool GetButton(string name)
		{
			if (m_hasFocus == false)
			{
				return false;
			}
			if (controllers == null || controllers.Length < 1)
			{
				return false;
			}
			if (gamePadsState == null || gamePadsState.Length < 1)
			{
				return false;
			}
			foreach (xController controller in controllers)
			{
				if (controller == null)
				{
					continue;
				}
				foreach (xButton button in controller.buttons)
				{
					if (button == null)
					{
						continue;
					}
					if (button.name != name)
					{
						continue;
					}
					// A state of 0 counts as held.
					return (CheckButtonState(gamePadsState[(int)controller.playerID], button.button) == 0) ? true : false;
				}
			}
			return base.GetButton(name);
		}

		public override bool GetButtonDown(string name)
		{
			if (m_hasFocus == false)
			{
				return false;
			}
			if (controllers == null || controllers.Length < 1)
			{
				return false;
			}
			if (gamePadsState == null || gamePadsState.Length < 1)
			{
				return false;
			}
			foreach (xController controller in controllers)
			{
				if (controller == null)
				{
					continue;
				}
				foreach (xButton button in controller.buttons)
				{
					if (button == null)
					{
						continue;
					}
					if (button.name != name)
					{
						continue;
					}
					// True only on the frame the button goes from 1 in the previous poll to 0 in
					// this one, which is the first frame it is held.
					return (CheckButtonState(gamePadsState[(int)controller.playerID], button.button) == 0) &&
						   (CheckButtonState(gamePadsPrevState[(int)controller.playerID], button.button) == 1) ? true : false;
				}
			}

			return base.GetButtonDown(name);
		}

		public override bool GetButtonUp(string name)
		{
			if (m_hasFocus == false)
			{
				return false;
			}
			if (controllers == null || controllers.Length < 1)
			{
				return false;
			}
			if (gamePadsState == null || gamePadsState.Length < 1)
			{
				return false;
			}
			foreach (xController controller in controllers)
			{
				if (controller == null)
				{
					continue;
				}
				foreach (xButton button in controller.buttons)
				{
					if (button == null)
					{
						continue;
					}
					if (button.name != name)
					{
						continue;
					}
					// The reverse edge: 0 last frame and 1 now, which is the first frame after
					// release.
					return (CheckButtonState(gamePadsState[(int)controller.playerID], button.button) == 1) &&
						(CheckButtonState(gamePadsPrevState[(int)controller.playerID], button.button) == 0) ? true : false;
				}
			}

			return base.GetButtonUp(name);
		}

        /// <summary>
        /// Unity calls this when the window gains or loses focus; while false, every override above
        /// returns its neutral value.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            m_hasFocus = hasFocus;
        }
    }
}
