using dradelin.Engine.Actors.Sense;

namespace dradelin.Engine.Actors
{
	/// <summary>
	/// Interface will be used for all instances, where alerts are handled. 
	/// Indicates wheter actor did see something suspicious.
	/// </summary>
	public interface IActorSense
	{
		/// <summary>
		/// Indicates if the actor is enabled.
		/// </summary>
		bool enabled { get; set; }

		/// <summary>
		/// This is read-only here, unlike enabled, which callers can also set.
		/// </summary>
		bool delayedEnable{get;}

		/// <summary>
		/// Resets properties, triggers, to default settings. 
		/// </summary>
		void Reset();

		/// <summary>
		/// Gets the last personal sighting.
		/// </summary>
		/// <value>The last personal sighting.</value>
		UnityEngine.Vector3 PersonalLastSighting { get;}

		/// <summary>
		/// Gets the timer of the alert. 
		/// (If timer is 1 -> maximum of exposure to player visual)
		/// </summary>
		float Timer { get; }

		/// <summary>
		/// These three take the other Collider, with the same signatures as the OnTrigger methods
		/// of ISenseVolume, which holds an IActorSense as Sensor.
		/// </summary>
		void HandleTriggerStay(UnityEngine.Collider other);

		void HandleTriggerEnter(UnityEngine.Collider other);

		void HandleTriggerExit(UnityEngine.Collider other);
	}
}
