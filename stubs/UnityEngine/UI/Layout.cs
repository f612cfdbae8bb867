// Stand-in for the Unity engine (UnityEngine.UI): LayoutElement keeping its layout sizes, no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_PreferredWidth = -1;

		/// <summary>-1 when unset.</summary>
		public virtual float preferredWidth
		{
			get { return m_PreferredWidth; }
			set { m_PreferredWidth = value; }
		}
	}
}
