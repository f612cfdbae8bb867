/*
 * Holds the skills attached to a prefab and answers lookups over them, either by ID or grouped by
 * type and, for passive skills, by actorType. Each group method builds a new list in array order,
 * so callers may change the result.
 */
using UnityEngine;
using System.Collections.Generic;
namespace dradelin.Game.Skills{
	[AddComponentMenu("xlDev/Skills/SkillCollection")]
	
	public class SkillCollection: MonoBehaviour {
        
        public SkillBase[] Skills = null;


        /// <summary>
        /// Returns the first non-null entry with this ID, or null when the array is null, empty or
        /// has no match; with duplicate IDs the earlier entry wins.
        /// </summary>
        public SkillBase GetSkillByID(int id)
        {
            if (Skills == null || Skills.Length < 1)
                return null;

            foreach (var skill in Skills)
            {
                if (skill != null && skill.skillID == id)
                {
                    return skill;
                }
            }

            return null;
        }

        /// <summary>
        /// Only passives marked Both are included; Hacker and Stealth ones come from the two
        /// methods below, so each passive skill appears in exactly one of the three lists.
        /// </summary>
        public List<SkillBase> GetSharedPassiveSkills()
        {
            var skills = new List<SkillBase>();
            foreach (var skill in Skills)
            {
                // A null entry fails the is test and is skipped.
                if (skill is PassiveSkill && (skill as PassiveSkill).actorType == PassiveSkill.ActorType.Both)
                {
                    skills.Add(skill);
                }
            }
            return skills;
        }

        public List<SkillBase> GetHackerPassiveSkills()
        {
            var skills = new List<SkillBase>();
            foreach (var skill in Skills)
            {
                if (skill is PassiveSkill && (skill as PassiveSkill).actorType == PassiveSkill.ActorType.Hacker)
                {
                    skills.Add(skill);
                }
            }
            return skills;
        }

        public List<SkillBase> GetStealthPassiveSkills()
        {
            var skills = new List<SkillBase>();
            foreach (var skill in Skills)
            {
                if (skill is PassiveSkill && (skill as PassiveSkill).actorType == PassiveSkill.ActorType.Stealth)
                {
                    skills.Add(skill);
                }
            }
            return skills;
        }

        public List<SkillBase> GetActiveSkills()
        {
            var skills = new List<SkillBase>();
            foreach (var skill in Skills)
            {
                // Also matches subclasses of ActiveSkill, such as SkillSmokeBomb and
                // SkillSuperHack.
                if (skill is ActiveSkill)
                {
                    skills.Add(skill);
                }
            }
            return skills;
        }

        public void Start()
        {
            Debug.LogError("TEST");
        }

	}

}
