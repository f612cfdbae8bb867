/*
 * Empty subclass of AkEvent that gives the project its own audio event type.
 */
namespace dradelin.Engine.Audio
{
    public class AudioEvent : AkEvent
    {

    }

}
