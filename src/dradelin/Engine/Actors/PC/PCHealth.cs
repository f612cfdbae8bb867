using UnityEngine;

namespace dradelin.Engine.Actors.PC
{
	/// <summary>
	/// The player's health, lowered by the guards' shots and never below zero.
	/// </summary>
	[AddComponentMenu("xlDev/Actors/PC/PCHealth")]
	public class PCHealth : MonoBehaviour
	{
		public float health = 100f;

		public void TakeDamage(float amount)
		{
			health = Mathf.Max(0f, health - amount);
		}
	}
}
