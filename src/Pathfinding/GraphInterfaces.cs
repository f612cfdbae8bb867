/*
 * Graph capability interfaces. One walks nodes through a cancelable callback. One answers
 * linecasts through overloads that add a hint node, hit info and a traced node list in turn. One
 * applies area updates and reports which threading mode an update can use.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pathfinding
{
	public interface INavmesh
	{
		void GetNodes ( GraphNodeDelegateCancelable del );
	}

	public interface IRaycastableGraph
	{
		bool Linecast ( Vector3 start, Vector3 end );

		bool Linecast ( Vector3 start, Vector3 end, GraphNode hint );

		bool Linecast ( Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit );

		bool Linecast ( Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace );
	}

	public interface IUpdatableGraph
	{
		void UpdateArea ( GraphUpdateObject o );

		void UpdateAreaInit ( GraphUpdateObject o );

		GraphUpdateThreading CanUpdateAsync ( GraphUpdateObject o );
	}
}
