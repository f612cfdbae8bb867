/*
 * Passive skill for hackers that, at game start, hands the hacker actions object and ExtraNodes (0
 * to 5 in the Inspector) to SetExtraNode on the upgrade data; other actions types are skipped.
 */
using UnityEngine;

using dradelin.Game.Actors.PC;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillExtraNode")]
	 public class SkillExtraNode : PassiveSkill {

        [Range(0, 5)]
        public int ExtraNodes = 1;


        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            var action = m_pcAction as PCHackerAction;
            if (!action || action.passiveSkillUpgrade == null) return;

            action.passiveSkillUpgrade.SetExtraNode(action, ExtraNodes);
        }

    }

}
