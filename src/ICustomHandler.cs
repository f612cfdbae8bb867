/*
 * Lets event-system receivers handle a CustomEvent through OnCustomCode when such events are sent
 * to them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ICustomHandler : IEventSystemHandler
{
    void OnCustomCode(CustomEvent eventData);

}
