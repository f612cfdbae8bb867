using UnityEngine;

namespace dradelin.Engine.Utility
{
	/// <summary>
	/// Turns its object about the vertical axis: all round (Rotating) in the clockwise direction or
	/// the other way, or back and forth between the yaw angles (y, in degrees) of SweepingWaypoint
	/// (Sweeping), at speed degrees a second.
	/// </summary>
	[AddComponentMenu("evlaVex/Utility/Rotation Movement")]
	public class RotationMovement : MonoBehaviour
	{
		public enum RotationType
		{
			Rotating,
			Sweeping,
		}

		public RotationType rotationType = RotationType.Rotating;

		/// <summary>
		/// Seen from above. While sweeping it tells the way to the next waypoint.
		/// </summary>
		public bool clockwise = true;

		public float speed = 45f;

		public Vector3[] SweepingWaypoint = new Vector3[0];

		private int m_waypointIndex = 0;

		protected void Update()
		{
			float step = speed * Time.deltaTime;
			Vector3 euler = transform.localEulerAngles;

			if (rotationType == RotationType.Rotating)
			{
				euler.y = Wrap(euler.y + (clockwise ? step : -step));
			}
			else if (rotationType == RotationType.Sweeping && SweepingWaypoint != null && SweepingWaypoint.Length > 0)
			{
				m_waypointIndex %= SweepingWaypoint.Length;
				float delta = SignedDelta(euler.y, SweepingWaypoint[m_waypointIndex].y);
				clockwise = delta > 0f;
				if (Mathf.Abs(delta) <= step)
				{
					euler.y = Wrap(SweepingWaypoint[m_waypointIndex].y);
					m_waypointIndex = (m_waypointIndex + 1) % SweepingWaypoint.Length;
				}
				else
				{
					euler.y = Wrap(euler.y + (clockwise ? step : -step));
				}
			}

			transform.localEulerAngles = euler;
		}

		private static float Wrap(float angle)
		{
			angle %= 360f;
			return angle < 0f ? angle + 360f : angle;
		}

		/// <summary>
		/// The shortest turn from one angle to the other, in -180..180.
		/// </summary>
		private static float SignedDelta(float from, float to)
		{
			float delta = Wrap(to - from);
			return delta > 180f ? delta - 360f : delta;
		}
	}
}
