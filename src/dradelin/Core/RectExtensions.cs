using UnityEngine;

namespace dradelin.Core
{
	public static class RectExtensions
	{
		/// <summary>
		/// The common part of both rects. When they don't meet, the result is inversed (negative
		/// width or height); when they only touch, it is a line or a point.
		/// </summary>
		public static Rect OverlappingRect(this Rect a, Rect b)
		{
			return Rect.MinMaxRect(Mathf.Max(a.xMin, b.xMin), Mathf.Max(a.yMin, b.yMin),
			                       Mathf.Min(a.xMax, b.xMax), Mathf.Min(a.yMax, b.yMax));
		}

		/// <summary>True when width or height is negative.</summary>
		public static bool IsInversed(this Rect r)
		{
			return r.width < 0f || r.height < 0f;
		}

		/// <summary>True when the rects share a part, a side or a corner.</summary>
		public static bool OverlapsOrTouches(this Rect a, Rect b)
		{
			return a.xMin <= b.xMax && b.xMin <= a.xMax && a.yMin <= b.yMax && b.yMin <= a.yMax;
		}

		public static float Area(this Rect r)
		{
			return r.width * r.height;
		}

		/// <summary>r with its sides moved inside bounds (it may shrink to a line on a side of bounds).</summary>
		public static Rect Clamped(this Rect r, Rect bounds)
		{
			return Rect.MinMaxRect(Mathf.Clamp(r.xMin, bounds.xMin, bounds.xMax), Mathf.Clamp(r.yMin, bounds.yMin, bounds.yMax),
			                       Mathf.Clamp(r.xMax, bounds.xMin, bounds.xMax), Mathf.Clamp(r.yMax, bounds.yMin, bounds.yMax));
		}

		/// <summary>The smallest rect holding both.</summary>
		public static Rect Expanded(this Rect a, Rect b)
		{
			return Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin),
			                       Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
		}

		/// <summary>
		/// Cuts cut out of r: inner is the part of cut inside r, and the rest of r is returned as four
		/// rects (left and right strips of r's full height, then bottom and top between them); a
		/// side with nothing left gives an empty rect.
		/// </summary>
		public static Rect[] Substract5(this Rect r, Rect cut, out Rect inner)
		{
			inner = cut.Clamped(r);
			return new Rect[]
			{
				Rect.MinMaxRect(r.xMin, r.yMin, inner.xMin, r.yMax),
				Rect.MinMaxRect(inner.xMax, r.yMin, r.xMax, r.yMax),
				Rect.MinMaxRect(inner.xMin, r.yMin, inner.xMax, inner.yMin),
				Rect.MinMaxRect(inner.xMin, inner.yMax, inner.xMax, r.yMax),
			};
		}
	}
}
