using System;

namespace dradelin.Core
{
	public static class FloatExtensions
	{
		/// <summary>
		/// The multiple of unit nearest to value (a half rounds away from zero).
		/// </summary>
		public static float Snap(this float value, float unit)
		{
			return (float)Math.Round(value / unit, MidpointRounding.AwayFromZero) * unit;
		}

		/// <summary>True when a and b differ by no more than epsilon.</summary>
		public static bool Approximately(float a, float b, float epsilon)
		{
			return Math.Abs(a - b) <= epsilon;
		}
	}
}
