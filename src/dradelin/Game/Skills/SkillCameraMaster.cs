/*
 * Passive skill for hacker players that passes cameraDisableBonus to the upgrade data at game
 * start; for any other actions type the cast gives null and nothing changes.
 */
using UnityEngine;

namespace dradelin.Game.Skills{
    using Actors.PC;

	 [AddComponentMenu("xlDev/Skills/SkillCameraMaster")]
	 public class SkillCameraMaster : PassiveSkill {


        [Range(0.0f, 100.0f)]
        public float cameraDisableBonus;

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            var action = m_pcAction as PCHackerAction;
            if (!action || action.passiveSkillUpgrade == null) return;

            action.passiveSkillUpgrade.SetCameraDisableBonus(cameraDisableBonus);
        }
    }

}
