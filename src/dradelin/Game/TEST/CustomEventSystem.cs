/*
 * Sends a custom event through Unity's EventSystem. Whenever the EventSystem calls
 * MyInputModule.Process, it sends a CustomEvent carrying a string to each target object.
 * ExecuteEvents then calls OnCustomCode on any ICustomHandler there, such as MyCustomMB, which
 * logs the string.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace dradelin.Game.TEST
{
    public class CustomEventData : BaseEventData
    {
        public CustomEventData() : base(null)
        {
        }

        public float publicField { get; set; }
    }
}

public class CustomEvent : BaseEventData
{
    public string m_CustomData;

    public CustomEvent(EventSystem eventSystem, string customData)
        : base(eventSystem)
    {
        m_CustomData = customData;
    }

}

public static class MyCustomEvents
{
    static void Execute(ICustomHandler handler, BaseEventData eventData)
    {
        // ValidateEventData casts the base event data to CustomEvent and throws if it is of
        // another type.
        handler.OnCustomCode(ExecuteEvents.ValidateEventData<CustomEvent>(eventData));
    }

    public static ExecuteEvents.EventFunction<ICustomHandler> customEventHandler { get { return Execute; } }
}

public class MyInputModule : BaseInputModule
{
    public GameObject[] m_TargetObjects;

    public override void Process()
    {

        // With no targets assigned, nothing is sent.
        if (m_TargetObjects == null || m_TargetObjects.Length == 0)
            return;

        foreach (var target in m_TargetObjects)
        {
            ExecuteEvents.Execute<ICustomHandler>(target, new CustomEvent(this.eventSystem, "Custom Data"), MyCustomEvents.customEventHandler);
        }

    }
}



public class MyCustomMB : MonoBehaviour, IEventSystemHandler, ICustomHandler
{
    public void OnCustomCode(CustomEvent eventData)
    {
        Debug.Log(eventData.m_CustomData);
    }
}
