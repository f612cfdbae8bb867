/*
 * Event-system handler contract with two refresh methods: one takes CustomEventData and one takes
 * nothing.
 */
using UnityEngine.EventSystems;

namespace dradelin.Game.TEST
{
	interface IRefreshHandler : IEventSystemHandler
	{
		void RefreshWithData (CustomEventData data);

		void RefreshWithoutData ();
	}
}
