using UnityEngine;

namespace dradelin.Core.Geometry
{
	/// <summary>A side of a 2D shape, from a to b.</summary>
	public struct Edge
	{
		public Vector2 a;
		public Vector2 b;
	}
}
