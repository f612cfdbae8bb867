using UnityEngine;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// Marks an UI element being able to be oriented toward a target through an HudTarget component.
	/// </summary>
	[AddComponentMenu("xlDev/UI/HudTargetOrientedElement")]
	public class HudTargetOrientedElement : MonoBehaviour
	{
	}
}
