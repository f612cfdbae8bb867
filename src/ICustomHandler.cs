using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Deriving from IEventSystemHandler lets Unity's ExecuteEvents dispatch to components that
/// implement this.
/// </summary>
public interface ICustomHandler : IEventSystemHandler
{
    void OnCustomCode(CustomEvent eventData);

}

/// <summary>
/// Custom events can contain data to be passed to subscribers
/// </summary>
public class CustomEvent : BaseEventData
{
    /// <summary>
    /// A single float payload carried to subscribers.
    /// </summary>
    public float data;

    public CustomEvent(EventSystem eventSystem) : base(eventSystem) { }
};
