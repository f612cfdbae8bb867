/*
 * Plays randomly chosen Animator triggers for ready, win and lose reactions, plus a fixed idle
 * trigger.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HUD/MenuCharAnimReady")]
	public class MenuCharAnimReady : MonoBehaviour
    {
        public Animator         anim;
        public string[]         ReadyAnimLabels;
        public string[]         WinAnimLabels;
        public string[]         LoseAnimLabels;

        public string            idleLabel;

        public void SetReady()
        {
            if (!anim || ReadyAnimLabels == null || ReadyAnimLabels.Length == 0)
                return;
            // Random.Range with integers excludes the upper bound, so with three labels the index
            // is 0, 1 or 2; a missing animator or an empty list does nothing. SetWin and SetLose
            // work the same way.
            anim.SetTrigger(ReadyAnimLabels[Random.Range(0, ReadyAnimLabels.Length)]);
        }

        public void SetWin()
        {
            if (!anim || WinAnimLabels == null || WinAnimLabels.Length == 0)
                return;
            anim.SetTrigger(WinAnimLabels[Random.Range(0, WinAnimLabels.Length)]);
        }

        public void SetLose()
        {
            if (!anim || LoseAnimLabels == null || LoseAnimLabels.Length == 0)
                return;
            anim.SetTrigger(LoseAnimLabels[Random.Range(0, LoseAnimLabels.Length)]);
        }

        public void SetIdle()
        {
            // Fires only when an animator and a non-empty idle label are both set.
            if (anim && !string.IsNullOrEmpty(idleLabel))
                anim.SetTrigger(idleLabel);
        }
    }
}
