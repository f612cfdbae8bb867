/*
 * Active skill that adds nothing to ActiveSkill beyond its component menu entry.
 */
using UnityEngine;

namespace dradelin.Game.Skills
{
    [AddComponentMenu("xlDev/Skills/SkillSuperHack")]
    public class SkillSuperHack : ActiveSkill
    {
    }

}
