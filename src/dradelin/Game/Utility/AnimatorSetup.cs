using UnityEngine;

namespace dradelin.Game.Utility
{
	/// <summary>
	/// Passes an actor's movement to its animator: the forward speed, and the turn angle as an
	/// angular speed (the angle to turn divided by the time to turn it), both damped.
	/// </summary>
	public class AnimatorSetup
	{
		public float speedDampTime = 0.1f;
		public float angularSpeedDampTime = 0.7f;
		/// <summary>Seconds the actor takes to turn through the angle it is given.</summary>
		public float angleResponseTime = 0.6f;

		private Animator anim;
		private HashIDs hash;

		public AnimatorSetup(Animator animator, HashIDs hashIDs)
		{
			anim = animator;
			hash = hashIDs;
		}

		/// <summary>speed in units per second; angle in radians, positive to the right.</summary>
		public void Setup(float speed, float angle)
		{
			float angularSpeed = angle / angleResponseTime;
			anim.SetFloat(hash.speedFloat, speed, speedDampTime, Time.deltaTime);
			anim.SetFloat(hash.angularSpeedFloat, angularSpeed, angularSpeedDampTime, Time.deltaTime);
		}
	}
}
