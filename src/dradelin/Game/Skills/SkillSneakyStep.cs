/*
 * Passive skill for stealth players that passes a speed multiplier to SetSneakyStepPercent at game
 * start.
 */
using UnityEngine;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillSneakyStep")]
	 public class SkillSneakyStep : PassiveSkill {
        [Range(0.0f, 100.0f)]
        public float sneakyStepPercent = 10.0f;

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            var action = m_pcAction as dradelin.Game.Actors.PC.PCStealthAction;
            if (!action || action.passiveSkillUpgrade == null) return;
            // The percent becomes the fraction that remains: the default 10 gives 1 - 0.1 = 0.9,
            // and 100 gives 0.
            action.passiveSkillUpgrade.SetSneakyStepPercent(action, 1.0f - sneakyStepPercent / 100.0f);
        }
    }

}
