/*
 * Static hub for debug-mode events. Callers raise a state change, an on event or an off event
 * through the Trigger methods. Each Trigger invokes its event only when a handler is subscribed,
 * so raising it with no listeners does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace dradelin.Engine
{
  public static class DebugEvents
  {
    public delegate void DebugStateChangeEvent(DebugManager.EDebugState newState);
    public static event DebugStateChangeEvent DebugStateChange;
    public static void TriggerChangeDebugState(DebugManager.EDebugState newState)
    {
      if (DebugStateChange != null)
        DebugStateChange(newState);
    }

    public delegate void DebugStateEvent();
    public static event DebugStateEvent DebugOn;
    public static void TriggerDebugOn()
    {
      if (DebugOn != null)
        DebugOn();
    }

    public static event DebugStateEvent DebugOff;
    public static void TriggerDebugOff()
    {
      if (DebugOff != null)
        DebugOff();
    }
  }
}
