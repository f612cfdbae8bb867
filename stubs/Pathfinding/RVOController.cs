// Stand-in for the A* Pathfinding Project (namespace Pathfinding.RVO): the local-avoidance controller. With no other agents
// to avoid, the agent moves at the velocity it is asked for.
using UnityEngine;

namespace Pathfinding.RVO
{
	public class RVOController : MonoBehaviour
	{
		public float height = 1f;

		Vector3 desiredVelocity;

		public Vector3 velocity
		{
			get { return desiredVelocity; }
		}

		public void Move(Vector3 vel)
		{
			desiredVelocity = vel;
		}

		void Update()
		{
			transform.position += desiredVelocity * Time.deltaTime;
		}
	}
}
