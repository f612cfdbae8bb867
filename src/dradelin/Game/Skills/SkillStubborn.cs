/*
 * Passive skill for stealth players that sets the stubborn flag in the upgrade data at game start;
 * other actions types and missing upgrade data leave it unchanged.
 */
using UnityEngine;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillStubborn")]
	 public class SkillStubborn : PassiveSkill {

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            var action = m_pcAction as dradelin.Game.Actors.PC.PCStealthAction;
          
            if (!action || action.passiveSkillUpgrade == null) return;

            action.passiveSkillUpgrade.stubborn = true;
        }
    }

}
