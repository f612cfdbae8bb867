using UnityEngine;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillFastMove")]
	 public class SkillFastMove : PassiveSkill {


        [Range(0.0f, 100.0f)]
        public float moveSpeedPercent;

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            if (!m_pcAction || m_pcAction.passiveSkillUpgrade == null) return;

            // Adds a share of dataDownloadBonus to the current move bonus. For example, bonus 0,
            // dataDownloadBonus 2 and 50 percent give 1. The result depends on whether
            // SkillHackingBonus has already changed dataDownloadBonus.
            float speed = m_pcAction.passiveSkillUpgrade.GetMoveSpeedBonus() + m_pcAction.passiveSkillUpgrade.dataDownloadBonus * moveSpeedPercent / 100f;

            m_pcAction.passiveSkillUpgrade.SetMoveSpeedBonus(m_pcCtrl, speed);
        }
    }

}
