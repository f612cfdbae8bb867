/*
 * Passive skill that sets the falseMistake flag in the player's upgrade data at game start, and
 * does nothing when the actions object or its upgrade data is missing.
 */
using UnityEngine;


namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillFalseMistake")]
	 public class SkillFalseMistake : PassiveSkill {
       

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            if (!m_pcAction || m_pcAction.passiveSkillUpgrade == null) return;

          
            m_pcAction.passiveSkillUpgrade.falseMistake = true;
        }
    }

}
