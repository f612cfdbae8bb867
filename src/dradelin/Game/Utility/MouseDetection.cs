using UnityEngine;
using dradelin.Core;
using dradelin.Game.Inputs;

namespace dradelin.Game.Utility
{
	/// <summary>
	/// Tells which device the player used last: a gamepad, or the keyboard and mouse. On each
	/// change it raises GameEvents.SwitchToJoystick or SwitchToKeyboard, so prompts can show the
	/// right icons.
	/// </summary>
	[AddComponentMenu("evlaVex/Utility/MouseDetection")]
	public class MouseDetection : MonoBehaviour
	{
		public enum eInputState
		{
			KeyBoard,
			Controller
		}

		public eInputState m_State = eInputState.KeyBoard;

		/// <summary>Gamepad axes (Input Manager names without the pad suffix).</summary>
		public string[] controllerAxes = { "Move_Horizontal", "Move_Vertical", "Camera_Horizontal", "Camera_Vertical" };
		/// <summary>Gamepad buttons (Input Manager names without the pad suffix).</summary>
		public string[] controllerButtons = { "Use", "Cancel", "Hack", "Skill", "FastTravel_Right", "FastTravel_Left", "Run", "Dialog", "Start", "Help", "HelpLeft", "HelpRight" };
		/// <summary>One suffix per pad, as in InputHandler.</summary>
		public string[] padSuffixes = { "_P1", "_P2" };
		/// <summary>An axis counts as used beyond this value.</summary>
		public float axisThreshold = 0.5f;

		private Vector3 m_lastMousePosition;
		private bool m_hasMousePosition;

		private void Update()
		{
			InputInterface input = Singleton<InputInterface>.instance;
			if (!input)
				return;

			bool controller = ControllerUsed(input);
			Vector3 mouse = input.mousePosition;
			bool mouseMoved = m_hasMousePosition && mouse != m_lastMousePosition;
			m_lastMousePosition = mouse;
			m_hasMousePosition = true;
			// A key press counts for the keyboard only when no gamepad input explains it.
			bool keyboard = mouseMoved || (!controller && input.AnyKey());

			if (controller && m_State != eInputState.Controller)
			{
				m_State = eInputState.Controller;
				GameEvents.TriggerSwitchToJoystick();
			}
			else if (keyboard && m_State != eInputState.KeyBoard)
			{
				m_State = eInputState.KeyBoard;
				GameEvents.TriggerSwitchToKeyboard();
			}
		}

		private bool ControllerUsed(InputInterface input)
		{
			foreach (string suffix in padSuffixes)
			{
				foreach (string axis in controllerAxes)
				{
					if (Mathf.Abs(input.GetAxisRaw(axis + suffix)) > axisThreshold)
						return true;
				}
				foreach (string button in controllerButtons)
				{
					if (input.GetButton(button + suffix))
						return true;
				}
			}
			return false;
		}
	}
}
