using UnityEngine;

namespace dradelin.Engine.Objects
{
    /// <summary>
    /// The component handling the alarm an AlarmDisabler belongs to. AlarmDisabler only keeps a
    /// reference to it (AlarmDisabler.alarmHandler); nothing in the game reads members of it.
    /// </summary>
    public class AlarmHandler : MonoBehaviour
    {
    }
}
