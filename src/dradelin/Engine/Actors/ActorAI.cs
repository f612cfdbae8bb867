using UnityEngine;
using dradelin.Game;
using dradelin.Engine.Networking;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Actors
{
	/// <summary>
	/// Base of the actors' brains (NPCAI, PCStealthAI, PCHackerAI): it steers the actor through the
	/// IActorPath on the same object by moving the path's target.
	/// </summary>
	public class ActorAI : NetBehaviour
	{
		/// <summary>
		/// The guard escorting this actor to jail; null while the actor is free.
		/// </summary>
		public ActorController escortedBy = null;

		protected IActorPath path = null;

		private float m_speed = 0f;

		/// <summary>
		/// Movement speed, handed on to the path. A value set before the path is known is applied
		/// once it is found.
		/// </summary>
		protected float speed
		{
			get { return path != null ? path.Speed : m_speed; }
			set
			{
				m_speed = value;
				if (path != null)
				{
					path.Speed = value;
				}
			}
		}

		public Transform Target
		{
			get { return path != null ? path.Target : null; }
		}

		/// <summary>
		/// Where the actor is heading; its own position when there is no path.
		/// </summary>
		public Vector3 TargetPosition
		{
			get { return path != null ? path.TargetPosition : transform.position; }
		}

		protected virtual void Awake()
		{
			GameEvents.GameInitializing += HandleGameInit;
			FindPath();
		}

		protected virtual void OnDestroy()
		{
			GameEvents.GameInitializing -= HandleGameInit;
		}

		protected virtual void OnEnable()
		{
			FindPath();
		}

		/// <summary>
		/// A switched-off brain stops its actor where it stands.
		/// </summary>
		protected virtual void OnDisable()
		{
			if (path != null && path.HasTarget())
			{
				path.TargetPosition = GetFeetPosition();
			}
		}

		protected virtual void HandleGameInit()
		{
			FindPath();
		}

		private void FindPath()
		{
			if (path != null)
			{
				return;
			}
			path = GetComponent<IActorPath>();
			if (path != null && m_speed > 0f)
			{
				path.Speed = m_speed;
			}
		}

		/// <summary>
		/// Changes the target on the peer that steers this actor (the one with authority); the
		/// others follow its moves.
		/// </summary>
		public void SyncChangeTargetPosition(Vector3 position)
		{
			if (!hasAuthority)
			{
				return;
			}
			ChangeTargetPosition(position);
		}

		/// <summary>
		/// Sends the actor to the position on this peer. An invalid sighting position holds the
		/// actor where it stands. The path's target transform is created on first use.
		/// </summary>
		public void ChangeTargetPosition(Vector3 position)
		{
			FindPath();
			if (path == null)
			{
				return;
			}

			if (LastPlayerSighting.IsInvalid(position))
			{
				position = GetFeetPosition();
			}

			if (path.HasTarget())
			{
				path.TargetPosition = position;
			}
			else
			{
				path.SetTarget(new GameObject("Target_" + name).transform, position);
			}
		}

		/// <summary>
		/// The feet position as the path computes it, or the transform position without a path.
		/// </summary>
		public Vector3 GetFeetPosition()
		{
			AIPath aiPath = path as AIPath;
			if (aiPath != null)
			{
				return aiPath.GetFeetPosition();
			}
			AILerp aiLerp = path as AILerp;
			if (aiLerp != null)
			{
				return aiLerp.GetFeetPosition();
			}
			return transform.position;
		}
	}
}
