/*
 * Plays the player character's sound triggers on this object. Awake subscribes to the game's
 * initializing and started events, and OnDestroy removes both handlers. On initialization it looks
 * up the sibling controller and network components, takes the object's TriggerOnAction as the
 * footstep trigger, and adds the character's action dimension to the audio manager's threat
 * dimension. The footstep, invisibility, use and minigame entry points each check their trigger
 * before playing it, so an unassigned trigger is skipped without error.
 */
using dradelin.Engine.Audio;
using dradelin.Game;
using UnityEngine;

namespace dradelin.Engine.Actors.PC
{
	//Script to handle playing sounds
	//Mostly control keeps a reference to audio assets
	[AddComponentMenu("xlDev/Actors/PC/PCAudio")]
    [RequireComponent(typeof(Animator))]
    public class PCAudio : MonoBehaviour
    {
        public TriggerOnDetectNormal    triggerDetectNormal;						//Detected in Normal mode
		public TriggerOnOpen            triggerOpenUse;								//Open container or use object
		public TriggerOnAction          triggerActionFootstep;						//Footstep sound
        public TriggerOnNotification    triggerNotifMinigame;                       //Notification tones
        public TriggerOnAction          triggerInvisibilityON;						//Invisibility audio on
		public TriggerOnAction          triggerInvisibilityOFF;						//Invisibility audio off
		
		protected PCController		m_pcController;									//Character's controller
        protected PCNetwork         m_pcNet;                                        //Character's network component

		protected void Awake()
        {
            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.GameStarted += HandleGameStart;
        }
        protected virtual void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.GameInitializing -= HandleGameInit;
        }
        public void PlayFootsteps()
        {
            if (triggerActionFootstep != null)
            {
                triggerActionFootstep.Play(gameObject);
            }
        }
		//..........................................................................//
		public void OnInvisibility(bool activated)
        {
            // Picks the on or off trigger from the flag, and each side is checked on its own, so
            // either can be left unassigned without affecting the other.
            if (activated)
            {
                if (triggerInvisibilityON != null)
                    triggerInvisibilityON.Play(gameObject);
            }
            else
            {
                if (triggerInvisibilityOFF != null)
                    triggerInvisibilityOFF.Play(gameObject);
            }
		}
        //..........................................................................//
        void DoActionWalk()
        {
        }
		//..........................................................................//        
        void DoActionRun()
        {
        }
		//..........................................................................//
		void DoActionUse(bool shout)
        {
            // The bool conversion treats an unassigned trigger as false. The flag parameter is not
            // read, so every call plays the same open/use sound.
            if ((bool)triggerOpenUse)
            {
                triggerOpenUse.Play(gameObject);
            }
		}		
        //..........................................................................//
        void HandleGameStart()
        {
            if (!m_pcNet || !m_pcNet.isLocalPlayer)
                return;
        }

        protected void HandleGameInit()
        {
            m_pcController = GetComponent<PCController>();
            m_pcNet = GetComponent<PCNetwork>();

            // Replaces whatever was assigned in the inspector with the first TriggerOnAction on
            // this object, or with null if there is none.
            triggerActionFootstep = gameObject.GetComponent<TriggerOnAction>();

            // Bitwise OR accumulates across characters: if one character's dimension has bit 1 and
            // another's has bit 2, the manager ends up with both set (3). This needs the
            // controller and its actions to be present by this point.
            Core.Singleton<AudioManager>.instance.threatDimension |= m_pcController.actions.dimension;
        }

        public void OnMinigameInput()
        {
            // Only client instances play the notification; a server-only instance returns before
            // touching the trigger.
            if (!m_pcNet.isClient)
            {
                return;
            }
            if ((bool)triggerNotifMinigame)
            {
                triggerNotifMinigame.Play(null);
            }
        }
    }
}
