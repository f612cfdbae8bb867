// Stand-in for the Unity engine (UnityEngine core): Input — keys, buttons, axes, mouse and pads fed by the start or a test (Set… members); nothing pressed by default.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed class Input
	{
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysPrev = new HashSet<KeyCode>();
		static readonly HashSet<string> s_buttons = new HashSet<string>();
		static readonly HashSet<string> s_buttonsPrev = new HashSet<string>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static Vector3 s_mousePosition;
		static string[] s_joysticks = new string[0];

		// --- feeding (stand-in only) ------------------------------------------------------------
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed) s_keys.Add(key); else s_keys.Remove(key);
		}

		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed) s_buttons.Add(buttonName); else s_buttons.Remove(buttonName);
		}

		public static void SetAxis(string axisName, float value) { s_axes[axisName] = Mathf.Clamp(value, -1f, 1f); }

		// names of the connected pads, as the engine reports them
		public static void SetJoystickNames(params string[] names) { s_joysticks = names ?? new string[0]; }

		// --- reading ----------------------------------------------------------------------------
		public static Vector3 mousePosition
		{
			get { return s_mousePosition; }
			// The setter exists only in this stub; Unity's Input.mousePosition is read-only.
			set { s_mousePosition = value; }
		}

		/// <summary>
		/// Always true in this stub, while Unity reports whether a mouse is actually present.
		/// </summary>
		public static bool mousePresent { get { return true; } }
		public static bool anyKey { get { return s_keys.Count > 0 || s_buttons.Count > 0; } }

		public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key) && !s_keysPrev.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_keys.Contains(key) && s_keysPrev.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		/// <summary>
		/// An unknown button name reads false here; Unity throws an ArgumentException for a button
		/// not set up in the Input Manager.
		/// </summary>
		public static bool GetButton(string buttonName) { return s_buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_buttons.Contains(buttonName) && !s_buttonsPrev.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return !s_buttons.Contains(buttonName) && s_buttonsPrev.Contains(buttonName); }

		public static float GetAxis(string axisName)
		{
			float v;
			// An axis that was never set reads 0, and no value is smoothed; Unity smooths
			// key-driven axes and throws an ArgumentException for an axis not set up.
			return s_axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			float v = GetAxis(axisName);
			// Only -1, 0 or 1 comes back (0.3 gives 1), whereas Unity's raw value keeps an analog
			// reading such as 0.3.
			return v > 0f ? 1f : v < 0f ? -1f : 0f;
		}

		// the pads plugged in: none unless set
		public static string[] GetJoystickNames() { return (string[])s_joysticks.Clone(); }

		// no touch screen
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		static readonly Dictionary<string, KeyCode> s_names = new Dictionary<string, KeyCode>
		{
			{ "space", KeyCode.Space }, { "return", KeyCode.Return }, { "enter", KeyCode.KeypadEnter }, { "escape", KeyCode.Escape },
			{ "tab", KeyCode.Tab }, { "backspace", KeyCode.Backspace }, { "delete", KeyCode.Delete }, { "insert", KeyCode.Insert },
			{ "home", KeyCode.Home }, { "end", KeyCode.End }, { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown },
			{ "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
			{ "left shift", KeyCode.LeftShift }, { "right shift", KeyCode.RightShift }, { "left ctrl", KeyCode.LeftControl },
			{ "right ctrl", KeyCode.RightControl }, { "left alt", KeyCode.LeftAlt }, { "right alt", KeyCode.RightAlt },
			{ "left cmd", KeyCode.LeftCommand }, { "right cmd", KeyCode.RightCommand }, { "pause", KeyCode.Pause },
		};

		static KeyCode KeyFromName(string name)
		{
			if (name == null) throw new ArgumentException("Input Key named: null is unknown");
			string n = name.ToLowerInvariant();
			KeyCode k;
			if (s_names.TryGetValue(n, out k)) return k;
			if (n.Length == 1 && ((n[0] >= 'a' && n[0] <= 'z') || (n[0] >= '0' && n[0] <= '9') || n[0] < 128)) return (KeyCode)n[0];
			if (n.StartsWith("mouse ") && n.Length == 7 && char.IsDigit(n[6])) return KeyCode.Mouse0 + (n[6] - '0');
			if (n.StartsWith("f") && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
			if (n.StartsWith("[") && n.EndsWith("]") && n.Length == 3 && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			string[] w = n.Split(' ');
			int j, b;
			if (w.Length == 3 && w[0] == "joystick" && w[1] == "button" && int.TryParse(w[2], out b) && b >= 0 && b < 20) return KeyCode.JoystickButton0 + b;
			if (w.Length == 4 && w[0] == "joystick" && int.TryParse(w[1], out j) && j >= 1 && j <= 8 && w[2] == "button" && int.TryParse(w[3], out b) && b >= 0 && b < 20)
				return KeyCode.Joystick1Button0 + (j - 1) * 20 + b;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		// --- frame bookkeeping (FrameLoop) ------------------------------------------------------
		internal static void EndFrame()
		{
			s_keysPrev.Clear();
			s_keysPrev.UnionWith(s_keys);
			s_buttonsPrev.Clear();
			s_buttonsPrev.UnionWith(s_buttons);
		}

		internal static void ResetAll()
		{
			s_keys.Clear(); s_keysPrev.Clear(); s_buttons.Clear(); s_buttonsPrev.Clear(); s_axes.Clear();
			s_mousePosition = Vector3.zero;
			s_joysticks = new string[0];
		}
	}
}
