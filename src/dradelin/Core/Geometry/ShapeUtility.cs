/*
 * Geometry contracts: a 2D shape that tests whether it contains a point, a triangulator that
 * outputs edge and triangle index arrays, and an edge-hit result holding a scalar and two split
 * edges.
 */
using UnityEngine;

namespace dradelin.Core.Geometry
{
    public interface IShape2D
    {
        bool Contains(Vector2 point);
        string ToString();
    }

    public interface ITriangulator
    {
		void Fill(out int[] newEdges, out int[] newTriangles, out int[] newTriangleEdges);
    }

	public struct EdgeHit
	{
		public float scalar;
		public Edge splitA;
		public Edge splitB;
	};
}
