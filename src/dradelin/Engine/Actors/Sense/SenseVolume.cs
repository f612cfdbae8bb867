using UnityEngine;

namespace dradelin.Engine.Actors.Sense
{
	/// <summary>
	/// Trigger volume of a sense (a guard's sight or hearing, a camera's sight): hands the
	/// trigger enter, stay and exit of the colliders inside it to the sense, any component
	/// implementing IActorSense (NetViewVolume does the same for the scanners' ActorNetView).
	/// </summary>
	[AddComponentMenu("xlDev/Actors/Sense/SenseVolume")]
	public class SenseVolume : MonoBehaviour, ISenseVolume
	{
		public MonoBehaviour sensor;

		public IActorSense Sensor
		{
			get { return sensor as IActorSense; }
			// value must be a component; null disables the volume.
			set
			{
				sensor = (MonoBehaviour)value;
				enabled = sensor != null;
			}
		}

		public void OnTriggerEnter(Collider other)
		{
			IActorSense sense = Sensor;
			if (sense != null && sense.enabled)
			{
				sense.HandleTriggerEnter(other);
			}
		}

		public void OnTriggerStay(Collider other)
		{
			IActorSense sense = Sensor;
			if (sense != null && sense.enabled)
			{
				sense.HandleTriggerStay(other);
			}
		}

		/// <summary>
		/// As in NetViewVolume, exit is handed on even while the sense is disabled.
		/// </summary>
		public void OnTriggerExit(Collider other)
		{
			IActorSense sense = Sensor;
			if (sense != null)
			{
				sense.HandleTriggerExit(other);
			}
		}
	}
}
