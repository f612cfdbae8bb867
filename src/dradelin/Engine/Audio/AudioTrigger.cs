/*
 * Base class for audio triggers built on AkTriggerBase: Play fires the trigger's delegate for a
 * target object, by default this component's own GameObject, and does nothing when no handler is
 * registered.
 */
using UnityEngine;

namespace dradelin.Engine.Audio
{
    public abstract class AudioTrigger : AkTriggerBase
    {
        protected AudioTrigger() : base()
        {

        }

        public virtual void Play(GameObject go = null)
        {
            if (go == null)
                go = base.gameObject;

            if (this.triggerDelegate != null)
            {
                if (go != null)
                    triggerDelegate(go);
                else
                    triggerDelegate(null);
            }
        }
    }
}
