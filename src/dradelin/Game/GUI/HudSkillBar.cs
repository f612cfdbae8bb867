/*
 * Fills a four-slot skill bar from the player controller's skills: one active skill and up to
 * three passive ones. When the controller becomes ready, the skills are collected from its
 * children and each icon slot is shown or hidden. Shown icons get a background colour, gradient
 * colour and sprite, chosen by skill kind and, for passives, by actor type. Activation and end
 * notifications affect only the active-skill icon.
 */
using dradelin.Core;
using dradelin.Engine.GUI;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Skills;
using UnityEngine;

namespace dradelin.Game.GUI
{		
    [AddComponentMenu("xlDev/UI/HUD/HudSkillBar")]
    public class HudSkillBar : HUDElement
    {
        public Game.Skills.IngameSkillIcon activeSkillIcon;
        public Game.Skills.IngameSkillIcon passiveSkillIcon1;
        public Game.Skills.IngameSkillIcon passiveSkillIcon2;
        public Game.Skills.IngameSkillIcon passiveSkillIcon3;

        ActiveSkill m_activeSkill;
        PassiveSkill m_passiveSkill1;
        PassiveSkill m_passiveSkill2;
        PassiveSkill m_passiveSkill3;

        [Space(4)]
        [Header("Icon colors")]
        public Color passiveSkillColor = Color.green;
        public Color passiveStealthColor = Color.blue;
        public Color passiveHackerColor = Color.magenta;
        public Color activeSkillColor = Color.red;

        [Space(4)]
        [Header("Gradiant colors")]
        public Color gradiantPassiveSkillColor = Color.green;
        public Color gradiantPassiveStealthColor = Color.blue;
        public Color gradiantPassiveHackerColor = Color.magenta;
        public Color gradiantActiveSkillColor = Color.red;

        protected override void OnPCControllerReady()
        {
            base.OnPCControllerReady();
            // Skills must be collected before the icons are activated, since ActivateIcon hides
            // any slot whose skill field is still null.
            AssignSkills();
            ActivateIcon(m_activeSkill, activeSkillIcon);
            ActivateIcon(m_passiveSkill1, passiveSkillIcon1);
            ActivateIcon(m_passiveSkill2, passiveSkillIcon2);
            ActivateIcon(m_passiveSkill3, passiveSkillIcon3);
        }

        private void AssignSkills()
        {
            if (!pcCtrl)
                return;
            // The true argument includes inactive children, so disabled skill objects still fill a
            // slot.
            m_activeSkill = pcCtrl.GetComponentInChildren<ActiveSkill>(true);
            var passives = pcCtrl.GetComponentsInChildren<PassiveSkill>(true);
            // When no passives are found, the passive fields keep whatever they held before.
            // Likewise, slots beyond the number found are left unchanged.
            if (passives == null || passives.Length < 1)
                return;
            if (passives.Length >= 1 && passives[0] != null)
                m_passiveSkill1 = passives[0];
            if (passives.Length >= 2 && passives[1] != null)
                m_passiveSkill2 = passives[1];
            if (passives.Length >= 3 && passives[2] != null)
                m_passiveSkill3 = passives[2];
        }

        public void OnSkillActivation(SkillBase skill)
        {
            // Matched by reference. Passive skills and any other active skill are ignored.
            if (!m_activeSkill || !activeSkillIcon || m_activeSkill != skill)
                return;
            activeSkillIcon.SetAnimGlow();
        }

        public void OnSkillEnd(SkillBase skill)
        {
            if (!m_activeSkill || !activeSkillIcon || m_activeSkill != skill)
                return;
            activeSkillIcon.SetAnimEnable(false);
        }

        /// <summary>
        /// A null skill hides the slot's whole object. Otherwise each visual part is updated only
        /// if it is assigned.
        /// </summary>
        private void ActivateIcon(SkillBase skill, Game.Skills.IngameSkillIcon skillIcon)
        {
            if (skillIcon == null)
                return;
            if (skill == null)
                skillIcon.gameObject.SetActive(false);
            else
            {
                skillIcon.gameObject.SetActive(true);
                if (skillIcon.background)
                    skillIcon.background.color = ChooseBackGroundColor(skill);
                if (skillIcon.gradiant)
                    skillIcon.gradiant.color = ChooseGradiantColor(skill);
                if (skillIcon.icon)
                    skillIcon.icon.sprite = skill.skillIcon;
                skillIcon.SetAnimEnable(true);
            }
        }

        private Color ChooseBackGroundColor(SkillBase skill)
        {
            // An actorType outside the three listed cases leaves the switch and falls to the white
            // default. Any other SkillBase subtype also gets white.
            if (skill is PassiveSkill)
                switch ((skill as PassiveSkill).actorType)
                {
                    case PassiveSkill.ActorType.Stealth:
                        return passiveStealthColor;
                    case PassiveSkill.ActorType.Hacker:
                        return passiveHackerColor;
                    case PassiveSkill.ActorType.Both:
                        return passiveSkillColor;
                }
            else if (skill is ActiveSkill)
                return activeSkillColor;
            return Color.white;
        }

        /// <summary>
        /// Same selection as ChooseBackGroundColor, but returns the gradient colour set.
        /// </summary>
        private Color ChooseGradiantColor(SkillBase skill)
        {
            if (skill is PassiveSkill)
                switch ((skill as PassiveSkill).actorType)
                {
                    case PassiveSkill.ActorType.Stealth:
                        return gradiantPassiveStealthColor;
                    case PassiveSkill.ActorType.Hacker:
                        return gradiantPassiveHackerColor;
                    case PassiveSkill.ActorType.Both:
                        return gradiantPassiveSkillColor;
                }
            else if (skill is ActiveSkill)
                return gradiantActiveSkillColor;
            return Color.white;
        }
    }
}
