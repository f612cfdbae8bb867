using UnityEngine;
using dradelin.Game;

namespace dradelin.Engine.Actors.PC
{
	/// <summary>
	/// The player's share of the mission objective: the data it collects.
	/// </summary>
	[AddComponentMenu("xlDev/Actors/PC/PCObjective")]
	public class PCObjective : MonoBehaviour
	{
		/// <summary>
		/// Adds the amount to the mission's collected data and scores it for this player at pos.
		/// </summary>
		public void AcquireData(int amount, Vector3 pos)
		{
			if (ObjectiveManager.instance)
			{
				ObjectiveManager.instance.dataScore += amount;
			}

			PCController pcCtrl = GetComponentInParent<PCController>();
			ScoreManager.UpdateScore(ScoreManager.ScoreType.DataHacked, pos,
				pcCtrl && pcCtrl.actions ? pcCtrl.actions.role : dradelin.Game.Networking.NetPlayer.PCRole.None, amount);
		}
	}
}
