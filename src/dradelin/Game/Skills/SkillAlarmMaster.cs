/*
 * Passive skill that sets the alarmMaster flag on the player's upgrade data once the game starts
 * and the base class has cached the actions object.
 */
using UnityEngine;


namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillAlarmMaster")]
	 public class SkillAlarmMaster : PassiveSkill {
       
        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            // Leaves everything unchanged when no actions object was found or it has no upgrade
            // data.
            if (!m_pcAction || m_pcAction.passiveSkillUpgrade == null) return;

            Debug.Log("BEFORE SkillAlarmMaster : "+ m_pcAction.passiveSkillUpgrade.alarmMaster);
            m_pcAction.passiveSkillUpgrade.alarmMaster = true;
            Debug.Log("AFTER SkillAlarmMaster : " + m_pcAction.passiveSkillUpgrade.alarmMaster);
        }
    }

}
