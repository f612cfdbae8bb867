// Stand-in for XInputDotNetPure (XInput gamepads): no pad device here, so every pad reads as disconnected unless a test sets its state.
namespace XInputDotNetPure
{
	public enum PlayerIndex
	{
		One,
		Two,
		Three,
		Four
	}

	// As in XInputDotNetPure, Pressed is 0 and Released is 1.
	public enum ButtonState
	{
		Pressed,
		Released
	}

	public struct GamePadButtons
	{
		ButtonState start, back, leftStick, rightStick, leftShoulder, rightShoulder, guide, a, b, x, y;

		public GamePadButtons(ButtonState start, ButtonState back, ButtonState leftStick, ButtonState rightStick,
			ButtonState leftShoulder, ButtonState rightShoulder, ButtonState guide,
			ButtonState a, ButtonState b, ButtonState x, ButtonState y)
		{
			this.start = start;
			this.back = back;
			this.leftStick = leftStick;
			this.rightStick = rightStick;
			this.leftShoulder = leftShoulder;
			this.rightShoulder = rightShoulder;
			this.guide = guide;
			this.a = a;
			this.b = b;
			this.x = x;
			this.y = y;
		}

		public ButtonState Start { get { return start; } }
		public ButtonState Back { get { return back; } }
		public ButtonState LeftStick { get { return leftStick; } }
		public ButtonState RightStick { get { return rightStick; } }
		public ButtonState LeftShoulder { get { return leftShoulder; } }
		public ButtonState RightShoulder { get { return rightShoulder; } }
		public ButtonState Guide { get { return guide; } }
		public ButtonState A { get { return a; } }
		public ButtonState B { get { return b; } }
		public ButtonState X { get { return x; } }
		public ButtonState Y { get { return y; } }
	}

	public struct GamePadDPad
	{
		ButtonState up, down, left, right;

		public GamePadDPad(ButtonState up, ButtonState down, ButtonState left, ButtonState right)
		{
			this.up = up;
			this.down = down;
			this.left = left;
			this.right = right;
		}

		public ButtonState Up { get { return up; } }
		public ButtonState Down { get { return down; } }
		public ButtonState Left { get { return left; } }
		public ButtonState Right { get { return right; } }
	}

	public struct GamePadThumbSticks
	{
		public struct StickValue
		{
			float x, y;

			public StickValue(float x, float y)
			{
				this.x = x;
				this.y = y;
			}

			public float X { get { return x; } }
			public float Y { get { return y; } }
		}

		StickValue left, right;

		public GamePadThumbSticks(StickValue left, StickValue right)
		{
			this.left = left;
			this.right = right;
		}

		public StickValue Left { get { return left; } }
		public StickValue Right { get { return right; } }
	}

	public struct GamePadTriggers
	{
		/// <summary>
		/// With no constructor here, a GamePadTriggers built in this stub holds only its default 0
		/// and 0, while the real library fills both from the pad, so no state set here can press a
		/// trigger.
		/// </summary>
		float left, right;

		public float Left { get { return left; } }
		public float Right { get { return right; } }
	}

	public struct GamePadState
	{
		bool isConnected;
		GamePadButtons buttons;
		GamePadDPad dPad;
		GamePadThumbSticks thumbSticks;
		GamePadTriggers triggers;

		public GamePadState(bool isConnected, GamePadButtons buttons, GamePadDPad dPad, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
		{
			this.isConnected = isConnected;
			this.buttons = buttons;
			this.dPad = dPad;
			this.thumbSticks = thumbSticks;
			this.triggers = triggers;
		}

		public bool IsConnected { get { return isConnected; } }
		public GamePadButtons Buttons { get { return buttons; } }
		public GamePadDPad DPad { get { return dPad; } }
		public GamePadThumbSticks ThumbSticks { get { return thumbSticks; } }
		public GamePadTriggers Triggers { get { return triggers; } }
	}

	public static class GamePad
	{
		static readonly GamePadState?[] pads = new GamePadState?[4];

		// A pad with no device answers as XInput does for an empty slot: not connected, nothing pressed.
		static readonly GamePadState disconnected = new GamePadState(false,
			new GamePadButtons(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released,
				ButtonState.Released, ButtonState.Released, ButtonState.Released,
				ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
			new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
			new GamePadThumbSticks(), new GamePadTriggers());

		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			GamePadState? state = pads[(int)playerIndex];
			return state.HasValue ? state.Value : disconnected;
		}

		// Not in XInputDotNetPure: the stand-in's only device, for tests. null unplugs the pad again.
		public static void SetState(PlayerIndex playerIndex, GamePadState? state)
		{
			// The slot is static and keeps its state until replaced or cleared, so a state set in
			// one test is still read by GetState in the next, unchanged on every poll.
			pads[(int)playerIndex] = state;
		}
	}
}
