/*
 * Networked holder for the stealth and hacker smoke bomb prefabs, with settable properties for
 * their instances; it has no logic of its own.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Game.Networking;
using UnityEngine.Networking;

using dradelin.Engine.Networking;
using dradelin.Engine.Actors.PC;
namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/SkillFXPool")]
	 public class SkillFXPool : NetBehaviour {

		public GameObject stealthSmokeBombPrefab = null;
		public GameObject hackerSmokeBombPrefab = null;


        public GameObject stealthSmokeBombInstance { get; set; }
        public GameObject hackerSmokeBombInstance { get; set; }
    }

}
