using UnityEngine;
using dradelin.Engine.Networking;
using dradelin.Engine.Objects;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// Highlight of the net node the hacker has selected. The hacker spawns it with its own
	/// authority; it becomes the hacker's NodeSelector when that authority arrives, so a client
	/// hacker has one too, and stays hidden until a node is selected.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/PC/PC Node Selector")]
	public class PCNodeSelector : NetBehaviour
	{
		public override void OnStartAuthority()
		{
			base.OnStartAuthority();

			PCHackerAction hackerAction = PlayerData.hacker ? PlayerData.hacker.actions as PCHackerAction : null;
			if (hackerAction == null)
			{
				return;
			}
			Deactivate();
			hackerAction.NodeSelector = this;
		}

		/// <summary>
		/// Places the highlight on the node's pin; a null node leaves it where it is.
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
