/*
 * Extends the A* AIPath follower with target management, a target-reached event and its own
 * per-frame movement. SearchPath asks the Seeker for a path from the feet position to the target.
 * Update computes a velocity along the path, rotates toward it and zeroes horizontal speed below
 * sleepVelocity. It then drives an RVO controller or a CharacterController. Without either, it
 * broadcasts DoActionMove so sibling components move and animate the actor.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using Pathfinding;
using Pathfinding.RVO;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Networking;

namespace dradelin.Engine.Actors {
	[AddComponentMenu("xlDev/Actors/ActorPath")]
	[RequireComponent(typeof(Seeker))]
	public class ActorPath : AIPath, IActorPath {
		public delegate void TargetReachedDelegate();
		public event TargetReachedDelegate onTargetReached;

		public static float speedSmoothTime = 0.2f;
		
		public int aiGraphTag = -1;
		public float sleepVelocity = 0.4f;

		#region public properties

		/// <summary>
		/// Gets or sets the speed.
		/// </summary>
		/// <value>The speed.</value>
		public float Speed {
			get {
				return speed;
			}
			set {
				speed = value;
			}
		}

		public Transform Target {
			get {
				return target;
			}
		}

		public Vector3 TargetPosition {
			get {
				// Without a target the getter falls back to the feet position, and the setter does
				// nothing.
				return target != null ? target.position : GetFeetPosition();
			}
			set {
				if(target == null) {
					return;
				}
				target.position = value;
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// newTarget must be non-null; the given transform itself is moved and renamed, so anything
		/// sharing it sees the change.
		/// </summary>
		public void SetTarget(Transform newTarget, Vector3 targetPos, string targetName = null) {
			target = newTarget;
			target.position = targetPos;
			if(!String.IsNullOrEmpty(targetName)) {
				target.name = targetName;
			}
		}

		public bool HasTarget() {
			return target != null;
		}

		public override void OnTargetReached()
		{
			base.OnTargetReached ();

			if(onTargetReached != null) {
				onTargetReached ();
			}
		}

		public override void SearchPath()
		{
            if (target == null)
            {
                // Calling this without a target throws rather than requesting a path.
                throw new InvalidOperationException("Target is null");
            }

			lastRepath = Time.time;

			var p = target.position;

			//This is where the path is requested
			canSearchAgain = false;
			// aiGraphTag goes in as the last argument of StartPath.
			seeker.StartPath (GetFeetPosition(), p, null, aiGraphTag);
		}

		/// <summary>
		/// Gets the feet position.
		/// </summary>
		/// <returns>The feet position.</returns>
		public override Vector3 GetFeetPosition()
		{
			// Feet sit half the controller height below the centre: height 2 at y 1 gives y 0.
			// Without a controller, y is flattened to 0.
			if (rvoController != null) {
				return tr.position - Vector3.up * rvoController.height*0.5f;
			}
			if (controller != null) {
				return tr.position - Vector3.up * controller.height*0.5f;
			}
			return new Vector3 (tr.position.x, 0f, tr.position.z);
		}

		/// <summary>
		/// Platsform Specific spawn code
		/// </summary>
		/// <returns>The ground position.</returns>
		/// <param name="position">Position.</param>
		public static Vector3 OnGroundPosition(Vector3 position) {
			return new Vector3(position.x, 0f, position.z);
		}

		public override void Update()
		{
			// With no target, the actor neither moves nor rotates.
			if (target == null) return;
			Vector3 moveVelocity;

			if (canMove)
			{
				Vector3 dir = CalculateVelocity(GetFeetPosition());

				//Rotate towards targetDirection (filled in by CalculateVelocity)
				RotateTowards(targetDirection);

				// Dropping y keeps motion horizontal. The squared threshold avoids a square root:
				// sleepVelocity 0.4 gives 0.16, so speed 0.3 (0.09) becomes zero.
				dir.y = 0;
				float sqrMagnitude = dir.sqrMagnitude;
				if (sqrMagnitude > sleepVelocity * sleepVelocity)
				{

				}
				else
				{
					dir = Vector3.zero;
				}

				if (rvoController != null)
				{
					rvoController.Move(dir);
					moveVelocity = rvoController.velocity;
				}
				else if (controller != null)
				{
					controller.SimpleMove(dir);
					moveVelocity = controller.velocity;
				}
				else
				{
					moveVelocity = dir;
					// SendMessage reaches every component on this GameObject with a DoActionMove
					// method, passing the current path point, the speed and a damp time of 0.
					SendMessage("DoActionMove", new MoveActionParams(this.targetPoint, moveVelocity.magnitude, 0f));
				}
			}
			else
			{
				moveVelocity = Vector3.zero;
			}
		}

		#endregion

		#region callbacks

		public void AddTargetReachedCallback (object callback) {
			// The callback must be a TargetReachedDelegate, otherwise the cast throws.
			onTargetReached += (TargetReachedDelegate)callback;
		}

		public void RemoveTargetReachedCallback (object callback) {
			onTargetReached -= (TargetReachedDelegate)callback;
        }

        #endregion

        bool IActorPath.enabled {
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }

    }
}
