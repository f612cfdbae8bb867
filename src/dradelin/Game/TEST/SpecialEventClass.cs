/*
 * Test component that draws an on-screen button. Clicking it sends two IRefreshHandler events to
 * this GameObject through ExecuteEvents: first RefreshWithData with a CustomEventData whose
 * publicField is 5, then RefreshWithoutData with no event data. Because the component implements
 * IRefreshHandler itself, both calls reach its own methods, which log what was invoked.
 */
namespace dradelin.Game.TEST
{
    /// <summary>
    /// Component that handles execution of predefined IRefreshHandler events.
    /// </summary>
    public class SpecialEventClass : UnityEngine.EventSystems.UIBehaviour, UnityEngine.EventSystems.IEventSystemHandler, IRefreshHandler
    {
        /// <summary>
        /// Cached event function. ValidateEventData casts the incoming base event data to
        /// CustomEventData before it is passed to the handler.
        /// </summary>
        private static readonly UnityEngine.EventSystems.ExecuteEvents.EventFunction<IRefreshHandler> s_RefreshWithData = delegate(IRefreshHandler handler, UnityEngine.EventSystems.BaseEventData data)
        {
            var cet_data = UnityEngine.EventSystems.ExecuteEvents.ValidateEventData<CustomEventData>(data);
            handler.RefreshWithData(cet_data);
        };

        void OnGUI()
        {
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(10, 10, 150, 100), "Execute Calls"))
            {
                var cetData = new CustomEventData()
                {
                    publicField = 5
                };
                // Execute calls the function on each component of this GameObject that implements
                // IRefreshHandler. Here it logs "Invoked RefreshWithData(5)".
                UnityEngine.EventSystems.ExecuteEvents.Execute(this.gameObject, cetData, s_RefreshWithData);
                // Null data is passed because the lambda never reads its second argument.
                UnityEngine.EventSystems.ExecuteEvents.Execute<IRefreshHandler>(gameObject, null, (x, y) => x.RefreshWithoutData());
            }
        }

        public void RefreshWithData(CustomEventData data)
        {
            UnityEngine.Debug.Log(string.Format("Invoked RefreshWithData({0})", data.publicField));
        }

        public void RefreshWithoutData()
        {
            UnityEngine.Debug.Log("Invoked RefreshWithoutData()");
        }
    }
}
