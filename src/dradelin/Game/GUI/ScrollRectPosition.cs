using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// Sets the position of the ScrollRect on this object, e.g. the lobby chat scrolled to its
	/// newest message.
	/// </summary>
	[AddComponentMenu("evlaVex/UI/ScrollRectPosition")]
	public class ScrollRectPosition : MonoBehaviour
	{
		public void ScrollTobottom()
		{
			ScrollRect scroll = GetComponent<ScrollRect>();

			if (scroll)
				scroll.verticalNormalizedPosition = 0f;
		}
	}
}
