/*
 * Passive skill for stealth players that, at game start, adds the netgrid layer to the main
 * camera's culling mask so objects on that layer render for this player.
 */
using UnityEngine;

using dradelin.Game.Actors.PC;
using dradelin.Game.Actors.NPC;

using dradelin.Core;
using dradelin.Game.Utility;

namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillLaserGlasses")]
	 public class SkillLaserGlasses : PassiveSkill {


        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            ChangeValue();
        }

        public void ChangeValue()
        {
            var action = m_pcAction as PCStealthAction;
            if (!action || action.passiveSkillUpgrade == null) return;

            if (m_pcCtrl.MainCamera)
            {
                // The layer index is masked to 0..31 before shifting, so the bit stays inside the
                // 32-bit mask, and OR keeps every layer already shown.
                m_pcCtrl.MainCamera.cullingMask |= 1 << (Singleton<Layers>.instance.netgrid & 31);
            }
            else
            {
                Debug.LogError("NO CAMERA ");
            }
        }
    }

}
