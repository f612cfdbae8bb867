using UnityEngine;
using dradelin.Engine.Networking;
using dradelin.Engine.Objects;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// A marker the hacker shows on a net node: the selection highlight and the held-node markers.
	/// </summary>
	public abstract class PCNodeMarker : NetBehaviour
	{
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
