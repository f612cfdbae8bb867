/*
 * Runs on a smoke cloud object. While the cloud is enabled it records which player owns it. It
 * stuns guards that enter when the owner is the stealth player, and temporarily deactivates
 * scanners on virtual enemies when the owner is the hacker. Disabling the cloud releases every
 * guard it stunned.
 */
using UnityEngine;
using System.Collections.Generic;

using dradelin.Game.AI.NPC;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.NPC;


using dradelin.Game.Actors.PC;
using dradelin.Core;
using dradelin.Game.Utility;

using UnityEngine.Networking;


namespace dradelin.Game.Skills
{
	 [AddComponentMenu("xlDev/Skills/SmokeBombActivation")]
	 public class SmokeBombActivation : MonoBehaviour {
		

		public PCController pcCtrl { get; set; }

		public bool isStealth = false;

		// The guards this smoke stunned; they recover when it ends.
		private List<NPCAI> m_stunned = new List<NPCAI>();


		#region init
		
		public void OnEnable()
		{
			// The owner is read from isStealth on each enable, so the same object can be reused
			// for repeated activations.
			if(isStealth) pcCtrl = PlayerData.stealth;
			else pcCtrl = PlayerData.hacker;

            if (SoundFX)
                SoundFX.Play();
		}
		
		
		public void OnDisable()
		{
            pcCtrl = null;

            // Each guard gets its Stun flag cleared and DoStunEnd broadcast, then the list is
            // emptied so the next activation starts fresh.
            foreach (NPCAI ai in m_stunned)
            {
                ai.Stun = false;
                ai.BroadcastMessage("DoStunEnd", SendMessageOptions.DontRequireReceiver);
            }
            m_stunned.Clear();
		}
		
		#endregion
		
		
		#region Trigger

        public TriggerOnAction SoundFX = null;
		
		void OnTriggerEnter(Collider other)
		{
            // Entries are ignored while no owner is set, for example after OnDisable has cleared
            // it.
            if (pcCtrl == null || other == null) return;

			NPCAI ai = other.GetComponent<NPCAI>();
			
			
			if(pcCtrl == PlayerData.stealth && ai && other.gameObject.layer == Singleton<Layers>.instance.enemy)
			{
                ai.BroadcastMessage("SetFallStun", false, SendMessageOptions.DontRequireReceiver);

                ai.Stun = true;
                // A guard that enters again is added again, so the list can hold the same guard
                // more than once.
                m_stunned.Add(ai);

                PlayerData.stealth.actions.SetPlayerTrigger(PlayerTrigger.PlayerFlee, other.GetComponent<ActorController>().GetNetId());
                PlayerData.stealth.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscaped, NetworkInstanceId.Invalid);

			}
			else if(pcCtrl == PlayerData.hacker && ai && other.gameObject.layer == Singleton<Layers>.instance.virtualEnemy)
			{
				
				if(ai.GetComponent<NPCScannerDeactivation>())
				{
					ai.GetComponent<NPCScannerDeactivation>().DeactivateTemporarily();
				}
				
			}
			
				
		}

        void OnTriggerExit(Collider other)
        {
           
        }
		
		#endregion
	}

}
