/*
 * Passive skill that sets the experiencedHack flag in the player's upgrade data at game start, and
 * does nothing when the actions object or its upgrade data is missing.
 */
using UnityEngine;

using dradelin.Game.Actors.PC;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillExperiencedHack")]
	 public class SkillExperiencedHack : PassiveSkill {


        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            if (!m_pcAction || m_pcAction.passiveSkillUpgrade == null) return;
         
            m_pcAction.passiveSkillUpgrade.experiencedHack = true;
        }
    }

}
