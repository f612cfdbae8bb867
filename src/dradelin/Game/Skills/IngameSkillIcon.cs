/*
 * Holds a skill icon's UI images and drives its Animator; both methods do nothing when no Animator
 * is assigned.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Game.Utility;
using dradelin.Engine.Actors.PC;

using XInputDotNetPure;

using UnityEngine.UI;
namespace dradelin.Game.Skills{
	 [AddComponentMenu("xlDev/Skills/IngameSkillIcon")]
	 public class IngameSkillIcon : MonoBehaviour {

		public Animator iconAnim = null;
		
        public Image background = null;
        public Image icon = null;
		public Image gradiant = null;
		

		public void SetAnimEnable(bool active)
        {
            if (!iconAnim) return;

            // "Enable" is a bool, so the icon stays in that state until it is set again, unlike
            // the one-shot "Glow" trigger below.
            iconAnim.SetBool("Enable",active);
        }

        public void SetAnimGlow()
        {
            if (!iconAnim) return;

            iconAnim.SetTrigger("Glow");

        }
	}
}
