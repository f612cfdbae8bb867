namespace dradelin.Engine.Actors.Sense
{
	/// <summary>
	/// Interface is provided if you decide to use trigger volumes to detect player and base enemy AI behaviours.
	/// </summary>
	public interface ISenseVolume
	{
		/// <summary>
		/// It has a setter, so the linked IActorSense can be replaced after the volume is created.
		/// </summary>
		IActorSense Sensor{ get; set; }

		void OnTriggerEnter(UnityEngine.Collider other);

		void OnTriggerStay(UnityEngine.Collider other);

		void OnTriggerExit(UnityEngine.Collider other);
	}
}
