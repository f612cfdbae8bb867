/*
 * Passive skill that lowers dataDownloadBonus by hackBonusPercent of its current value at game
 * start.
 */
using UnityEngine;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillHackingBonus")]
	 public class SkillHackingBonus : PassiveSkill {


        [Range(0.0f, 100.0f)]
        public float hackBonusPercent;

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();

        }

        public void ChangeValue()
        {
            if (!m_pcAction || m_pcAction.passiveSkillUpgrade == null) return;
            // For example, a bonus of 1.0 with 25 percent becomes 1.0 - 0.25 = 0.75, and 100
            // percent gives 0.
            float value = m_pcAction.passiveSkillUpgrade.dataDownloadBonus - m_pcAction.passiveSkillUpgrade.dataDownloadBonus * hackBonusPercent / 100.0f;

            m_pcAction.passiveSkillUpgrade.dataDownloadBonus = value;

        }
    }

}
