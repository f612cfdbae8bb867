/*
 * Carries a move goal, speed and animator damping time from the path follower to movement and
 * animation.
 */
using System;
using UnityEngine;

namespace dradelin.Engine.Actors {
	/// <summary>
	/// Parameters passed along with a move action.
	/// </summary>
	[Serializable]
	public class MoveActionParams {
		public Vector3 goToPos = Vector3.zero;
		public float Speed = 1f;
		public float DampTime = 0.1f;

		public MoveActionParams() {
			goToPos = Vector3.zero;
			// This constructor zeroes Speed and DampTime, overriding their initial values of 1 and
			// 0.1.
			Speed = 0f;
			DampTime = 0f;
		}

		public MoveActionParams(Vector3 goTo, float speed, float dampTime) {
			goToPos = goTo;
			Speed = speed;
			DampTime = dampTime;
		}
	}
}
