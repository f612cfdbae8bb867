using UnityEngine;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// Highlight of the net node the hacker has selected. The hacker spawns it with its own
	/// authority; it becomes the hacker's NodeSelector when that authority arrives, so a client
	/// hacker has one too, and stays hidden until a node is selected.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/PC/PC Node Selector")]
	public class PCNodeSelector : PCNodeMarker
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
	}
}
