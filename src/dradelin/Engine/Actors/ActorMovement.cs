/*
 * Moves the actor's Rigidbody toward a goal position when a move action arrives. DoActionMove
 * copies the goal and speed into stored parameters, then takes one interpolation step. The
 * component adds no synchronized state.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using Pathfinding;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Engine;
using dradelin.Engine.Networking;
using dradelin.Engine.Objects;

namespace dradelin.Engine.Actors {
	[AddComponentMenu("xlDev/Actors/ActorMovement")]
	public class ActorMovement : NetBehaviour {

		#region variables

		protected Rigidbody m_rigBody;
		protected MoveActionParams m_moveParams = new MoveActionParams();

		#endregion variables

		#region update behaviour

		protected virtual void UpdatePosition() {
			// Lerp factor is Speed × deltaTime: speed 2 at deltaTime 0.02 gives 0.04, covering 4%
			// of the remaining gap per call. Steps shrink near the goal, and a factor of 1 or more
			// snaps there.
			m_rigBody.position = Vector3.Lerp(m_rigBody.position, m_moveParams.goToPos, m_moveParams.Speed * Time.deltaTime);
		}

		#endregion

		#region initialize

		protected virtual void Awake() {
			m_rigBody = GetComponent<Rigidbody>();
		}

		protected virtual void OnDestroy() {
		}

		#endregion initialize
		
		#region ActorToActor calls

		public void SetPosition (Vector3 position) {
			// Without authority the call is ignored; it moves the transform, not the Rigidbody.
			if (hasAuthority) {
				transform.position = position;
			}
		}

		#endregion ActorToActor calls

		#region private ActorToActor calls

		protected virtual void DoActionMove(MoveActionParams moveParams) {
			// A disabled movement (taken-down scanner, game end, remote copy) does not move.
			if (!enabled) {
				return;
			}
			// DampTime from the incoming parameters is not copied.
			m_moveParams.goToPos = moveParams.goToPos;
			m_moveParams.Speed = moveParams.Speed;

			UpdatePosition();
		}

		#endregion private ActorToActor calls

		#region networking

		public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
			bool wroteSyncVar = false;
			bool baseWritten = base.OnSerialize (writer, forceAll);
			return wroteSyncVar || baseWritten;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState) {
			base.OnDeserialize(reader, initialState);
		}

		// ----------------------------------------------
		void UNetVersion()   
		{
		}

		#endregion networking
	}
}
