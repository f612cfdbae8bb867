/*
 * Forwards a parameterless Play call to the assigned Animation, doing nothing while none is set.
 */
using UnityEngine;

public class AnimationPlayProxy : MonoBehaviour
{
    public Animation anim;
    public void Play()
    {
        if (anim)
            anim.Play();
    }
}
