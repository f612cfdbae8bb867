using UnityEngine;

namespace dradelin.Engine.Actors.PC
{
	/// <summary>
	/// Sits on a player and holds where the enemies last spotted that player. The senses write
	/// Position; every guard compares it with its own copy to learn of a new sighting.
	/// </summary>
	[AddComponentMenu("xlDev/Actors/PC/LastPlayerSighting")]
	public class LastPlayerSighting : MonoBehaviour
	{
		/// <summary>
		/// The "nothing seen" marker, far outside any level.
		/// </summary>
		public static readonly Vector3 InvalidPosition = new Vector3(-10000f, -10000f, -10000f);

		private Vector3 m_position = InvalidPosition;

		public Vector3 Position
		{
			get { return m_position; }
			set { m_position = value; }
		}

		public static void Invalidate(ref Vector3 position)
		{
			position = InvalidPosition;
		}

		public static bool IsValid(Vector3 position)
		{
			return position != InvalidPosition;
		}

		public static bool IsInvalid(Vector3 position)
		{
			return position == InvalidPosition;
		}
	}
}
