using DG.Tweening;
using UnityEngine;

namespace dradelin.Engine.Actors
{
	/// <summary>
	/// Interface for ActorPath script. All newly created scripts for actor pathfinding, must follow this interface!
	/// </summary>
	public interface IActorPath
	{
		/// <summary>
		/// Speed of movement!
		/// </summary>
		float Speed { get; set; }

		/// <summary>
		/// Adds callback to the list of targetReached callbacks.
		/// Callback midth with signature void *(IActor) must be added or you will face NULL reference!
		/// </summary>
		/// <param name="callback">Callback.</param>
		void AddTargetReachedCallback (object callback);

		/// <summary>
		/// Removes callback from the list of targetReached callbacks.
		/// </summary>
		/// <param name="callback">Callback.</param>
		void RemoveTargetReachedCallback (object callback);

		/// <summary>
		/// Indicates if the actor is enabled.
		/// </summary>
		bool enabled { get; set; }

		/// <summary>
		/// Gets the current target.
		/// </summary>
		Transform Target { get; }

		/// <summary>
		/// Gets or sets the target position.
		/// </summary>
		Vector3 TargetPosition{ get; set; }

		/// <summary>
		/// Sets the new target.
		/// </summary>
		/// <param name="newTarget">New target.</param>
		/// <param name="targetPos">Target position.</param>
		/// <param name="targetName">Target name.</param>
		void SetTarget(Transform newTarget, Vector3 targetPos, string targetName = null);

		/// <summary>
		/// Checks if the actor has any target.
		/// </summary>
		bool HasTarget ();

		/// <summary>
		/// Called when the target is reached.
		/// </summary>
		void OnTargetReached();
	}
}
