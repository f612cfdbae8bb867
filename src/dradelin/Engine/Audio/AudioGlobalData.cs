/*
 * A ScriptableObject asset, made from the editor's asset menu, that lists audio triggers, events
 * and states; each list starts empty rather than null.
 */
using System.Collections.Generic;

namespace dradelin.Engine.Audio
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "AudioGlobalData", menuName = "xlDev/Audio/AudioGlobalData", order = 1)]
    public class AudioGlobalData : ScriptableObject
    {
        public List<AudioTrigger> audioTriggers = new List<AudioTrigger>();
        public List<AudioEvent> audioEvents = new List<AudioEvent>();
        public List<AudioState> audioStates = new List<AudioState>();
    }
}
