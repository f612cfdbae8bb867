using UnityEngine;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// The hacker's movement trail: PCHackerAction enables this component while the hacker runs
	/// along a link, and the effect objects follow its enabled state.
	/// </summary>
	[AddComponentMenu("evlaVex/Actors/PC/PC Hacker FX")]
	public class PCHackerFX : MonoBehaviour
	{
		public GameObject[] effects = new GameObject[0];

		protected void OnEnable()
		{
			SetEffectsActive(true);
		}

		protected void OnDisable()
		{
			SetEffectsActive(false);
		}

		private void SetEffectsActive(bool active)
		{
			foreach (GameObject effect in effects)
			{
				if (effect)
				{
					effect.SetActive(active);
				}
			}
		}
	}
}
