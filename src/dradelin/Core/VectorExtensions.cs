using UnityEngine;

namespace dradelin.Core
{
	public static class VectorExtensions
	{
		/// <summary>Each axis snapped to the nearest multiple of the same axis of unit.</summary>
		public static Vector3 Snap(this Vector3 v, Vector3 unit)
		{
			return new Vector3(v.x.Snap(unit.x), v.y.Snap(unit.y), v.z.Snap(unit.z));
		}

		/// <summary>Only the x part: (x, 0, 0).</summary>
		public static Vector3 xoo(this Vector3 v)
		{
			return new Vector3(v.x, 0f, 0f);
		}

		/// <summary>Only the z part: (0, 0, z).</summary>
		public static Vector3 ooz(this Vector3 v)
		{
			return new Vector3(0f, 0f, v.z);
		}
	}
}
