using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Utility;
using dradelin.Engine;
using dradelin.Engine.Utility;

namespace dradelin.Engine.Actors {
	[AddComponentMenu("")]
	[RequireComponent (typeof(Animator))]
	public class ActorAnimation : MonoBehaviour {

		#region fields

		public float deadZone = 5.0f;	// The number of degrees for which the rotation is not apply.
		protected float speed;           // The speed of movement
        protected float angle;           // The horizontal angle for the nav
		protected NavMeshAgent nav;      // Reference to the nav component
		protected Animator anim;         // Reference to the Animator component
		protected HashIDs hash;          // Reference to the MonoBehaviour that holds all the refercnce hashes
		protected AnimatorSetup animSetup;	//	Record animation extra settings on the animator controller
		protected bool playerInSight;	//	Has the player been seen?

		#endregion

		#region initialize

		protected virtual void Awake() {
			GameEvents.GameInitializing += HandleGameInit;
		}

		protected virtual void OnDestroy() {
			GameEvents.GameInitializing -= HandleGameInit;
        }
		
		// Update is called once per frame
		void Update(){
			UpdateAnimSetup();
		}

		protected virtual void HandleGameInit ()
		{
			nav = GetComponent<NavMeshAgent>();
			anim = GetComponent<Animator> ();
			hash = (GameStateManager.instance).gameObject.GetComponent<HashIDs> ();
			animSetup = new AnimatorSetup (anim, hash);			

			anim.SetLayerWeight (0, 1);

			// Converts the inspector value from degrees to radians once, so it can be compared
			// with FindAngle's radian result. A second initialize event would convert it again,
			// for example 5 degrees becoming about 0.087 and then about 0.0015.
			deadZone *= Mathf.Deg2Rad;

			if(nav != null)
			{
				nav.updateRotation = true;
			}
		}

        void DoActionMove(MoveActionParams args) {
			if ((hash == null) || (anim == null)) {
				return;
			}
			anim.SetFloat(hash.speedFloat, args.Speed, args.DampTime, Time.deltaTime);
        }

		#endregion initialize

		#region private

		protected virtual void UpdateAnimSetup()
		{
			if ((nav == null) || (anim == null) || (animSetup == null)) {
				return;
			}

			// Calculate the parameters that need to be passed to the animator component
			speed = Vector3.Project(nav.desiredVelocity, transform.forward).magnitude;
			// Speed is only the part of the desired velocity along the facing direction, so
			// sideways motion adds no walking speed.
			angle = FindAngle(transform.forward, nav.desiredVelocity, transform.up);

			// If the angle is within a certain threshold...
			if (Mathf.Abs (angle) < deadZone)
			{
				// Inside the dead zone the transform snaps to face the velocity and the turn is
				// zeroed, so small corrections don't play a turning animation.
				transform.LookAt (transform.position + nav.desiredVelocity);
				angle = 0f;
			}

			animSetup.Setup (speed, angle);
		}

		/// <summary>
		/// Returns a signed angle in radians, positive when the target lies to the right around
		/// upVector. For example, 90 degrees to the right gives about +1.57. A zero target vector
		/// gives 0 instead of an undefined angle.
		/// </summary>
		protected float FindAngle (Vector3 fromVector, Vector3 toVector, Vector3 upVector)
		{
			if (toVector == Vector3.zero)
			{
				return 0f;
			}

			// Find the angle between the two vectors.
			float angle = Vector3.Angle (fromVector, toVector);

			// Find the cross product of the two vectors, which will point up if the velocity is to the right of forward.
			Vector3 normal = Vector3.Cross (fromVector, toVector);

			// The dot product of the normal with the upVector will be positive if they point in the same direction, this means if the angular velocity is positive and should be added.
			// If the normal points in the opposite direction, the angular velocity should be subtracted from forward's angle.
			angle *= Mathf.Sign (Vector3.Dot (normal, upVector));

			// Convert the angle to radians.
			angle *= Mathf.Deg2Rad;

			return angle;
		}

		#endregion

	}
}
