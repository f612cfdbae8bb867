// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect keeping its scroll position (0 bottom, 1 top), no content layout or dragging.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] float m_VerticalNormalizedPosition = 1f;

		/// <summary>Vertical scroll position between 0 (bottom) and 1 (top).</summary>
		public float verticalNormalizedPosition
		{
			get { return m_VerticalNormalizedPosition; }
			set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
		}
	}
}
