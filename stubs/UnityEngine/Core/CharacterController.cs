// Stand-in for the Unity engine (UnityEngine.CharacterController): the A* movement scripts (AIPath, and ActorPath through it)
// steer with one when the actor has it: SimpleMove walks at the given speed, with no ground to fall to.
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public float height { get; set; } = 2f;

		// The speed of the last move, in units per second.
		public Vector3 velocity { get; private set; }

		public bool SimpleMove(Vector3 speed)
		{
			speed.y = 0f;
			transform.position += speed * Time.deltaTime;
			velocity = speed;
			return true;
		}
	}
}
