// Stand-in for the Unity engine (UnityEngine core): AudioSource and AudioClip, plain holders; no sound is played.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
    }

    public sealed class AudioClip : Object
    {
    }
}
