using UnityEngine;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// Marker of a net node the hacker holds. The hacker spawns a pool of them with its own
	/// authority; each one joins the hacker's free holders when that authority arrives, hidden
	/// until a node is grabbed.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/PC/PC Node Holder")]
	public class PCNodeHolder : PCNodeMarker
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
	}
}
