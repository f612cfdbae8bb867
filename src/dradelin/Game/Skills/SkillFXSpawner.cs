/*
 * Singleton component that only holds a SkillFXPool reference, giving other code one shared access
 * point to it.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Game.Networking;
using UnityEngine.Networking;

using dradelin.Engine.Networking;
using dradelin.Engine.Actors.PC;
namespace dradelin.Game.Skills
{
    [AddComponentMenu("xlDev/Skills/SkillFXSpawner")]
    public class SkillFXSpawner : Singleton<SkillFXSpawner>
    {
        public SkillFXPool poolFX = null;
        
    }
}
