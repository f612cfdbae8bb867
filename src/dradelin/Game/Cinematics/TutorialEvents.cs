/*
 * Runs the tutorial's scripted events around the stealth and hacker players. Awake subscribes to
 * game-start, jail, escape and escort events, each of which fires a matching TutorialTrigger; on
 * game start a stealth tutorial switches off the hacker's Ai and actions, a hacker tutorial the
 * stealth player's, and startEvent fires a second later. Start instantiates a halo that StartHalo
 * and StopHalo show and hide, and public methods let cinematic events enable, disable and move the
 * players. Update keeps reissuing the stealth AI's target while that AI is Controlled.
 */
using UnityEngine;
using System.Collections;

using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors;
using dradelin.Game.Actors.PC;
using dradelin.Game.Actors;
using dradelin.Game.Objects;

namespace dradelin.Game.Cinematics
{
    [AddComponentMenu("evlaVex/Cinematics/TutorialEvents")]
    public class TutorialEvents : MonoBehaviour
    {
		//Events
        public TutorialTrigger startEvent;
        public TutorialTrigger stealthJailEvent;
        public TutorialTrigger stealthCaughtEvent;
        public TutorialTrigger hackerJailEvent;
        public TutorialTrigger hackerEscapeJailEvent;
        public TutorialTrigger hackerCaughtEvent;
        
        public GameObject haloGO;
        private GameObject m_halo;
        private AlarmHaloAnimation m_haloAnim;
        
        //Player
        public GameObject stealthGO { get; set; }

        /// <summary>
        /// Vector3.zero marks the two positions as unset, so a target at exactly the world origin
        /// is never reissued by Update.
        /// </summary>
        private bool saveNeeded = false;
        private Vector3 stealthPos = Vector3.zero;
        private Vector3 saveMatePos = Vector3.zero;

        public GameObject hackerGO { get; set; }

        

        void Update()
        {
            // In a stealth tutorial, or with no selected character, nothing is reissued, so
            // GoToSavePosition has no effect there and MoveStealth sends its target only once.
            if (PlayerAccount.GetSelectedCharacterLocal() == null || PlayerAccount.GetSelectedCharacterLocal().isStealthTuto)
            {
                return;
            }

            // The save position wins over the MoveStealth target each frame; after
            // StopGoToSavePosition the older stealthPos is sent again.
            if (saveNeeded && saveMatePos != Vector3.zero && PlayerData.stealth && PlayerData.stealth.Ai as PCStealthAI && (PlayerData.stealth.Ai as PCStealthAI).ActionState == PCStealthAI.AIState.Controlled)
            {
                PlayerData.stealth.Ai.ChangeTargetPosition(saveMatePos);
            }
            else if (stealthPos != Vector3.zero && PlayerData.stealth && PlayerData.stealth.Ai as PCStealthAI && (PlayerData.stealth.Ai as PCStealthAI).ActionState == PCStealthAI.AIState.Controlled)
            {
                // MoveStealth stores the same stealthPos and calls ChangeTargetPosition again,
                // once per frame.
                MoveStealth(stealthPos);
            }
        }

        void Awake()
        {
            GameEvents.GameStarted += HandleGameStarted;
            GameEvents.PlayerInJail += HandlePlayerInJail;
            GameEvents.PlayerEscaped += HandlePlayerEscaped;
            GameEvents.PlayerEscorted += HandlePlayerEscorted;
        }

        void OnDestroy()
        {
            // Removals mirror Awake so the events stop calling into this object once it is
            // destroyed.
            GameEvents.PlayerEscorted -= HandlePlayerEscorted;
            GameEvents.PlayerEscaped -= HandlePlayerEscaped;
            GameEvents.PlayerInJail -= HandlePlayerInJail;
            GameEvents.GameStarted -= HandleGameStarted;
        }

        void Start()
        {
            if (haloGO)
            {
                // The halo is a separate instance without a parent; its animation variant is
                // chosen here and again on every StartHalo.
                m_halo = Instantiate(haloGO);
                m_haloAnim = m_halo.GetComponent< AlarmHaloAnimation >();
                
                if (PlayerAccount.IsHackerTutorial())
                {
                    m_haloAnim.SetAnimHacker();
                }
                else
                {
                    m_haloAnim.SetAnimStealthAgent();
                }
            }
        }

        //FOR HACKER ESCAPED OR NOT
        void HandlePlayerEscaped(PCController player)
        {
            // Only the hacker's escape is reported; an escape by the stealth player is ignored.
            if (player == PlayerData.hacker && hackerEscapeJailEvent)
            {
                hackerEscapeJailEvent.TriggerEvent();
            }
        }

        //FOR AGENT CAPTURED 
        void HandlePlayerEscorted(PCController player, ActorController actor)
        {
            if(PlayerAccount.GetSelectedCharacterLocal() == null)
                return;

            // A hacker capture fires only in a stealth tutorial and does nothing otherwise, while
            // a stealth capture fires stealthCaughtEvent whatever tutorial is selected.
            if (PlayerAccount.IsStealthTutorial() && player == PlayerData.hacker)
            {
                if (hackerCaughtEvent)
                {
                    hackerCaughtEvent.TriggerEvent();
                }
            }
            else if (player == PlayerData.stealth)
            {
                if (stealthCaughtEvent)
                {
                    stealthCaughtEvent.TriggerEvent();
                }
            }
        }

        //FOR HACKER OR AGENT INTO JAIL
        void HandlePlayerInJail(PCController player)
        {
            if (player == PlayerData.stealth && stealthJailEvent)
            {
                stealthJailEvent.TriggerEvent();
            }

            if (player == PlayerData.hacker && hackerJailEvent)
            {
                // Its object and component are switched on before TriggerEvent, unlike the stealth
                // jail trigger, which is fired as it stands.
                hackerJailEvent.gameObject.SetActive(true);
                hackerJailEvent.enabled = true;
                hackerJailEvent.TriggerEvent();
            }
        }

        //FOR THE TRIGGER "START"
        void HandleGameStarted()
        {
            //Init Player GameObject
            stealthGO = PlayerData.stealth != null ? PlayerData.stealth.gameObject : null;
            // Player objects are cached before the character check, so they are set even when no
            // character is selected.
            hackerGO = PlayerData.hacker != null ? PlayerData.hacker.gameObject : null;

            if (PlayerAccount.GetSelectedCharacterLocal() == null)
                return;

            // The two flags are checked independently: with both set both players are frozen, with
            // neither both stay active.
            if (PlayerAccount.GetSelectedCharacterLocal().isStealthTuto)
            {
                DisableHacker();
            }

            if (PlayerAccount.GetSelectedCharacterLocal().isHackerTuto)
            {
                DisableStealth();
            }
            
            // The start event follows one second of scaled game time later; with no selected
            // character the method returned above and it never fires.
            StartCoroutine(GameStartedroutine());
        }

        IEnumerator GameStartedroutine()
        {
            yield return new WaitForSeconds(1f);

            if (startEvent)
            {
                startEvent.TriggerEvent();
            }
        }
        
        public void StartHalo(Vector3 pos)
        {
            if (!m_halo || !m_haloAnim)
                return;
            
            if (PlayerAccount.IsHackerTutorial())
            {
                m_haloAnim.SetAnimHacker();
            }
            else
            {
                m_haloAnim.SetAnimStealthAgent();
            }
            
            m_halo.transform.position = pos;
            m_halo.SetActive(true);
            // Activated before the animation is switched on; StopHalo switches the animation off
            // before deactivating.
            m_haloAnim.SetAnimON_OFF(true);
        }
        
        public void StopHalo()
        {
            // Returns when the halo is already inactive, so a repeated call does nothing.
            if (!m_halo || !m_haloAnim || !m_halo.activeInHierarchy)
                return;

            m_haloAnim.SetAnimON_OFF(false);
            m_halo.SetActive(false);
        }

        //CINEMATIC CONTROLLS
        public void EnableHacker()
        {
            // Each of the four enable and disable helpers returns when its player is missing and
            // toggles Ai and actions only where they exist.
            if (!PlayerData.hacker)
                return;

            if (PlayerData.hacker.Ai)
            {
                PlayerData.hacker.Ai.enabled = true;
            }
            if (PlayerData.hacker.actions)
            {
                PlayerData.hacker.actions.enabled = true;
            }
        }

        public void DisableHacker()
        {
            if (!PlayerData.hacker)
                return;

            if (PlayerData.hacker.Ai)
            {
                PlayerData.hacker.Ai.enabled = false;
            }
            if (PlayerData.hacker.actions)
            {
                PlayerData.hacker.actions.enabled = false;
            }
        }

        public void EnableStealth()
        {
            if (!PlayerData.stealth)
                return;

            if (PlayerData.stealth.Ai)
            {
                PlayerData.stealth.Ai.enabled = true;
            }
            if (PlayerData.stealth.actions)
            {
                PlayerData.stealth.actions.enabled = true;
            }
        }

        public void DisableStealth()
        {
            if (!PlayerData.stealth)
                return;

            if (PlayerData.stealth.Ai)
            {
                PlayerData.stealth.Ai.enabled = false;
            }

            if (PlayerData.stealth.actions)
            {
                PlayerData.stealth.actions.enabled = false;
            }
        }

        public void GoToSavePosition(Vector3 pos)
        {
            if (!PlayerData.stealth || !PlayerData.stealth.Ai)
                return;

            // Only records the position; Update sends it to the AI each frame while it is
            // Controlled and the tutorial is not a stealth one.
            saveNeeded = true;
            saveMatePos = pos;
        }

        public void StopGoToSavePosition()
        {
            if (!PlayerData.stealth || !PlayerData.stealth.Ai)
                return;
            // saveMatePos is kept but unused until GoToSavePosition is called again; Update falls
            // back to the last MoveStealth target.
            saveNeeded = false;
        }

        public void MoveStealth(Vector3 pos)
        {
            if (!PlayerData.stealth || !PlayerData.stealth.Ai)
                return;

            // Stored for Update, which keeps reissuing it while the AI is Controlled; nothing in
            // this class sets it back to zero.
            stealthPos = pos;
            PlayerData.stealth.Ai.ChangeTargetPosition(pos);
        }

        public void MoveHacker(Vector3 newPos)
        {
            if (!PlayerData.hacker)
                return;

            // Ai, ActorNetPath when attached, and actions are all switched on before the new
            // target is set.
            PlayerData.hacker.Ai.enabled = true;
           
            if (PlayerData.hacker.GetComponent< ActorNetPath >())
            {
                PlayerData.hacker.GetComponent< ActorNetPath >().enabled = true;
            }

            PlayerData.hacker.actions.enabled = true;

            PlayerData.hacker.Ai.ChangeTargetPosition(newPos);
        }
    }
}
