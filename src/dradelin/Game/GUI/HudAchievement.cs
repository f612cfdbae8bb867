/*
 * HUD element for achievement feedback that fetches the Animator on its own object at Start and
 * fires its Empty trigger. Triggers are skipped when no Animator is attached.
 */
using UnityEngine;
using dradelin.Engine.GUI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudAchievement")]
    public class HudAchievement : HUDElement
    {
        private Animator animator;
        // Use this for initialization
        void Start()
        {
            animator = GetComponent<Animator>();
            TriggerEmpty();
        }

        public void TriggerPieceOfCake()
        {

        }

        public void Trigger2Move1Cup()
        {
        }

        public void TriggerEmpty()
        {
            if (animator != null)
                animator.SetTrigger("Empty");
        }
    }
}
