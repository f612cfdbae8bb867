/*
 * Passive skill for hackers that hands lessPropagationBonus (0 to 5 in the Inspector) to the
 * upgrade data at game start; the cast to PCHackerAction filters out other player types.
 */
using UnityEngine;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillLessPropagation")]
	 public class SkillLessPropagation : PassiveSkill {


        [Range(0, 5)]
        public int lessPropagationBonus;

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();

        }

        public void ChangeValue()
        {
            
            var action = m_pcAction as dradelin.Game.Actors.PC.PCHackerAction;
            if (!action || action.passiveSkillUpgrade == null) return;

            action.passiveSkillUpgrade.SetLessPropagationBonus(lessPropagationBonus);
        }
    }

}
