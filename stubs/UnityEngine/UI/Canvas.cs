// Stand-in for the Unity engine (UnityEngine core UI part): Canvas, holding the camera it is drawn for. No drawing.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}
}
