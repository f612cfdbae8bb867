using UnityEngine;
using UnityEngine.Events;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// A list of methods set in the inspector, run on demand: CharacterSelectionMenu keeps one per
	/// menu button and runs the selected one's again when the menu reopens, and the unselect ones
	/// of the other buttons.
	/// </summary>
	[AddComponentMenu("xlDev/UI/Menu/EventTriggerScript")]
	public class EventTriggerScript : MonoBehaviour
	{
		public UnityEvent methods = new UnityEvent();

		public void InvokeMethods()
		{
			methods.Invoke();
		}
	}
}
