namespace dradelin.Core.Curves
{
	public static class MathHelper
	{
		/// <summary>from at t = 0, to at t = 1 (not clamped).</summary>
		public static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * t;
		}
	}
}
