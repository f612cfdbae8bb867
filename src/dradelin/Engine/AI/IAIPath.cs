using Pathfinding;
using UnityEngine;
using dradelin.Engine.Actors;
using dradelin.Engine.Data;

namespace dradelin.Engine.AI
{
	/// <summary>
	/// Interface for the AIPath script. This interface is different from ActorPath, because this one is specific for AIPath.
	/// </summary>
	interface IAIPath
	{
		void SearchPath();

		void OnTargetReached();

		/// <summary>
		/// This matches OnPathDelegate, so it can be passed wherever that callback is expected.
		/// </summary>
		void OnPathComplete(Pathfinding.Path _p);

		Vector3 GetFeetPosition();
	}
}
