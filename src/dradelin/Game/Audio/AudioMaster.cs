/*
 * Base component offering subclasses protected play, stop, pause, resume and state-setting
 * helpers, some with a fade-duration overload. Every body here, including the virtual Awake, is
 * empty, so calls made through this class have no effect; of these members only Awake can be
 * overridden, as the helpers are not virtual.
 */
using UnityEngine;

namespace dradelin.Game.Audio
{
    [AddComponentMenu("evlaVex/Audio/AudioMaster")]
    public class AudioMaster : MonoBehaviour
    {
        // == PROTECTED MEMBERS ==
        protected uint bankID;

        // === METHODS ===
        public virtual void Awake()
        {
        }

        protected void PlayEvent( string eventName, GameObject go )
        {
        }

        protected void PlayEvent( string eventName )
        {
        }

        protected void StopEvent( string eventName )
        {
        }

        protected void StopEvent( string eventName , int fadeDuration)
        {
        }

        protected void PauseEvent( string eventName )
        {
        }

        protected void PauseEvent( string eventName, int fadeDuration )
        {
        }

        protected void ResumeEvent( string eventName )
        {
        }

        protected void ResumeEvent( string eventName, int fadeDuration )
        {
        }

        protected void SetState( string stateGroupName, string state )
        {
        }
    }
}
