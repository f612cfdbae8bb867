using UnityEngine;
using dradelin.Engine.Networking;
using dradelin.Engine.Objects;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// Marker of a net node the hacker holds. The hacker spawns a pool of them with its own
	/// authority; each one joins the hacker's free holders when that authority arrives, hidden
	/// until a node is grabbed.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/PC/PC Node Holder")]
	public class PCNodeHolder : NetBehaviour
	{
		private bool m_registered = false;

		public override void OnStartAuthority()
		{
			base.OnStartAuthority();

			PCHackerAction hackerAction = PlayerData.hacker ? PlayerData.hacker.actions as PCHackerAction : null;
			if (hackerAction == null || m_registered)
			{
				return;
			}
			Deactivate();
			hackerAction.RegisterNodeHolder(this);
			m_registered = true;
		}

		/// <summary>
		/// Places the marker on the node's pin; a null node leaves it where it is.
		/// </summary>
		public void MoveTo(NetNode node)
		{
			if (node == null)
			{
				return;
			}
			transform.position = node.GetNetGridPosition();
		}

		public void Activate()
		{
			SetVisible(true);
		}

		public void Deactivate()
		{
			SetVisible(false);
		}

		private void SetVisible(bool visible)
		{
			foreach (Renderer rdr in GetComponentsInChildren<Renderer>(true))
			{
				rdr.enabled = visible;
			}
		}
	}
}
