/*
 * Passive skill that, at game start, raises the player's move speed bonus by moveSpeedPercent of
 * its current value and applies it together with the controller.
 */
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

            // Adds the percent to the current move bonus: bonus 1 and 50 percent give 1.5.
            float speed = m_pcAction.passiveSkillUpgrade.GetMoveSpeedBonus() + m_pcAction.passiveSkillUpgrade.GetMoveSpeedBonus() * moveSpeedPercent / 100f;

            // The increase builds on whatever value is current, so calling ChangeValue twice
            // applies it twice.
            m_pcAction.passiveSkillUpgrade.SetMoveSpeedBonus(m_pcCtrl, speed);
        }
    }

}
