using UnityEngine;

namespace dradelin.Engine.Actors
{
	/// <summary>
	/// Movement of the actors that run along the net grid (ActorNetPath): the path already hands
	/// over the exact next point on the ground plane, so the actor is placed on it instead of
	/// easing toward it, and keeps its own height.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/Actor Net Movement")]
	public class ActorNetMovement : ActorMovement
	{
		protected override void UpdatePosition()
		{
			Vector3 goTo = m_moveParams.goToPos;
			m_rigBody.position = new Vector3(goTo.x, m_rigBody.position.y, goTo.z);
		}
	}
}
