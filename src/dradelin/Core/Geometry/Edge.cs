using UnityEngine;

namespace dradelin.Core.Geometry
{
	/// <summary>A side of a 2D shape, from a to b.</summary>
	public struct Edge
	{
		public Vector2 a;
		public Vector2 b;

		public Edge(Vector2 a, Vector2 b)
		{
			this.a = a;
			this.b = b;
		}
	}
}
