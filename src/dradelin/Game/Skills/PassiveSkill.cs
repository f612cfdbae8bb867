/*
 * Base for passive skills: on each GameStarted event it finds the PCController among its parents
 * and caches that controller's actions object, which subclasses then change. Subscribing in Awake
 * and unsubscribing in OnDestroy must stay paired so a destroyed skill is not called.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Engine.Actors.PC;

using dradelin.Game.Actors.PC;
namespace dradelin.Game.Skills{
	[AddComponentMenu("xlDev/Skills/PassiveSkill")]
	 public class PassiveSkill : SkillBase {

		
		protected PCController m_pcCtrl = null;
		protected PCAction m_pcAction = null;

        public enum ActorType
        {
            Stealth,
            Hacker,
            Both,
        }

        /// <summary>
        /// SkillCollection sorts passive skills into its three passive lists by this value.
        /// </summary>
        public ActorType actorType = ActorType.Both;

        public virtual void Awake()
        {
            GameEvents.GameStarted += HandleGameStarted;
        }
		public virtual void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStarted;
        }
		

        protected virtual void HandleGameStarted()
        {
            m_pcCtrl = GetComponentInParent<PCController>();

            if (m_pcCtrl)
            {
                m_pcAction = m_pcCtrl.actions;
            }
         
        }
	}

}
