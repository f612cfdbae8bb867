// Stand-in for the A* Pathfinding Project (namespace Pathfinding): graph types, paths and the tile helper.
// No navigation mesh is rebuilt: there are no graphs or nodes, and a path is the straight line from its start to its end.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
	}

	public abstract class GraphNode
	{
	}

	public abstract class NavGraph
	{
	}

	public struct GraphHitInfo
	{
	}

	public class GraphUpdateObject
	{
	}

	public struct Progress
	{
	}

	public abstract class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public PathCompleteState CompleteState { get; protected set; }
		PathState state;

		public bool error
		{
			get { return CompleteState == PathCompleteState.Error; }
		}

		public PathState GetState()
		{
			return state;
		}

		internal void SetState(PathState s)
		{
			state = s;
		}

		// Aborts the path: it counts as failed from now on.
		public void Error()
		{
			CompleteState = PathCompleteState.Error;
		}

		public float GetTotalLength()
		{
			float length = 0f;
			for (int i = 1; i < vectorPath.Count; i++)
				length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
			return length;
		}

		internal abstract void Calculate();
	}

	public class ABPath : Path
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		internal ABPath(Vector3 start, Vector3 end)
		{
			startPoint = start;
			endPoint = end;
		}

		// The straight line from the requested start to the requested end.
		internal override void Calculate()
		{
			if (CompleteState == PathCompleteState.Error)
				return;
			vectorPath.Clear();
			vectorPath.Add(startPoint);
			vectorPath.Add(endPoint);
			CompleteState = PathCompleteState.Complete;
		}
	}

	public class TileHandlerHelper : MonoBehaviour
	{
		// No navmesh cuts exist here, so there are never pending tile updates to apply.
		public void ForceUpdate()
		{
		}
	}
}
