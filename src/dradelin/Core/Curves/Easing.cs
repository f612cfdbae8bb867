using System;

namespace dradelin.Core.Curves
{
	/// <summary>
	/// Easing curves over t in 0..1 (0 gives 0, 1 gives 1). Step jumps at the middle; Linear is
	/// t; Sine follows a quarter sine wave; Quadratic to Quintic are powers 2 to 5 of t.
	/// </summary>
	public static class Easing
	{
		/// <summary>Starts slowly, ends fast.</summary>
		public static float EaseIn(float t, EasingType type)
		{
			switch (type)
			{
				case EasingType.Step: return t < 0.5f ? 0f : 1f;
				case EasingType.Linear: return t;
				case EasingType.Sine: return 1f - (float)Math.Cos(t * Math.PI * 0.5);
				default: return (float)Math.Pow(t, Power(type));
			}
		}

		/// <summary>Starts fast, ends slowly: the mirror of EaseIn.</summary>
		public static float EaseOut(float t, EasingType type)
		{
			return 1f - EaseIn(1f - t, type);
		}

		/// <summary>EaseIn over the first half, EaseOut over the second.</summary>
		public static float EaseInOut(float t, EasingType type)
		{
			if (t < 0.5f)
				return EaseIn(t * 2f, type) * 0.5f;
			return 0.5f + EaseOut(t * 2f - 1f, type) * 0.5f;
		}

		private static int Power(EasingType type)
		{
			// Quadratic is 3 in the enum and power 2; Quintic is 6 and power 5.
			return (int)type - 1;
		}
	}
}
