using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Objects;
using dradelin.Game.Utility;

namespace dradelin.Game.AI.NPC
{
	/// <summary>
	/// The AI of a scanner, the enemy that runs along the net grid after the hacker. It knows the
	/// grid and node it is on, and its senses can be switched off while it is taken down.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/NPC/NPC Scanner AI")]
	public class NPCScannerAI : NPCAI
	{
		/// <summary>
		/// The net grid the scanner is in, set by the grid's trigger.
		/// </summary>
		[HideInInspector]
		public NetGrid currentNetGrid = null;

		/// <summary>
		/// The last net node whose trigger the scanner entered.
		/// </summary>
		public NetNode CurrentNetNode { get; protected set; }

		protected void OnTriggerEnter(Collider other)
		{
			if (other == null || !Singleton<Layers>.instance || other.gameObject.layer != Singleton<Layers>.instance.netgrid)
			{
				return;
			}

			NetNode node = other.GetComponentInParent<NetNode>();
			if (node != null)
			{
				CurrentNetNode = node;
			}
		}

		public void DisableSensors()
		{
			SetSensorsEnabled(false);
		}

		public void EnableSensors()
		{
			SetSensorsEnabled(true);
		}

		private void SetSensorsEnabled(bool active)
		{
			foreach (IActorSense sense in GetComponentsInChildren<IActorSense>(true))
			{
				sense.enabled = active;
			}
		}
	}
}
