/*
 * Tracks, for one actor, the last position the stealth player's shared LastPlayerSighting
 * reported, and switches this sense off and on around capture, jail and flight. HandleGameInit
 * caches the stealth player's controller, actions, AI and LastPlayerSighting, then enables the
 * component. Each Update copies the shared Position into personalLastSighting only when it has
 * changed, and stamps it with Time.time. A caught event disables the sense, and OnDisable then
 * clears its sightings; a jail event re-enables it after jailSecondsBeforeSight through a
 * coroutine; a flee event enables it at once. Events about a player in the Hacker role are
 * ignored.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using dradelin.Engine.Networking;
using dradelin.Engine.Actors.PC;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;

namespace dradelin.Engine.Actors
{
    [AddComponentMenu("xlDev/Actors/ActorSight")]
    public class ActorSight : NetBehaviour, IActorSense
    {
        /// <summary>
        /// Cleared on reset, PlayerReady, jail and flee; NonSerialized keeps Unity from saving it
        /// with the scene or prefab.
        /// </summary>
        [System.NonSerialized]
        public bool playerInSight = false;

        /// <summary>
        /// Delay, in seconds, that TimeBeforeEnableSight waits after a jail event; each new jail
        /// event restarts it from zero.
        /// </summary>
        public float jailSecondsBeforeSight = 3f;

        /// <summary>
        /// ~(1 &lt;&lt; 2) selects every layer except layer 2, Unity's built-in Ignore Raycast
        /// layer; the two masks below use the same default.
        /// </summary>
        public LayerMask layerMask = ~(1 << 2);
        public LayerMask targetLayerMask = ~(1 << 2);
        public LayerMask obstacleLayerMask = ~(1 << 2);
        [Range(0,360)]
        public float viewAngle = 90f;

        protected PCStealthAction m_stealthActions = null;
        protected PCStealthAI m_stealthAI = null;
        protected LastPlayerSighting m_lastPlayerSighting = null;
        protected PCController m_stealthCtrl = null;

        /// <summary>
        /// Shared position seen on the previous Update, kept only to detect changes; starting
        /// invalid makes the first valid shared sighting count as new.
        /// </summary>
        protected Vector3 previousSighting = LastPlayerSighting.InvalidPosition;
        protected Vector3 personalLastSighting = LastPlayerSighting.InvalidPosition;
        /// <summary>
        /// Time.time of the last change copied into personalLastSighting, read through Timer.
        /// </summary>
        protected float m_LastTimer = 0.0f;

        /// <summary>
        /// Non-null only while a delayed re-enable is waiting, which is exactly what delayedEnable
        /// reports.
        /// </summary>
        private Coroutine coTimeBeforeEnabled;

        public Vector3 PersonalLastSighting { get { return personalLastSighting; } }
        public float Timer { get { return m_LastTimer; } }
        /// <summary>
        /// Gives 0.4 while the stealth player sneaks and 1.5 otherwise, including before
        /// HandleGameInit has found the player's actions.
        /// </summary>
        public float FocusHeight { get { return m_stealthActions && m_stealthActions.Sneaking ? 0.4f : 1.5f; } }

        protected IEnumerator TimeBeforeEnableSight()
        {
            // Disabling the component does not stop this wait, because Unity stops coroutines only
            // when the GameObject is deactivated.
            yield return new WaitForSeconds(jailSecondsBeforeSight);

            // Enabling runs OnEnable, which also clears the handle, so delayedEnable turns false
            // on either path.
            enabled = true;

            coTimeBeforeEnabled = null;
        }

        public virtual void Reset()
        {
            playerInSight = false;
            // With both caches invalid, Update treats the next valid shared position as new and
            // restamps the timer.
            LastPlayerSighting.Invalidate(ref previousSighting);
            LastPlayerSighting.Invalidate(ref personalLastSighting);
        }

        public bool delayedEnable
        {
            get { return coTimeBeforeEnabled != null; }
        }

        void Awake()
        {
            GameEvents.GameInitializing += HandleGameInit;

            GameEvents.PlayerReady += HandlePlayerReady;
            GameEvents.PlayerCaught += HandlePlayerCaught;
            GameEvents.PlayerInJail += HandlePlayerInJail;
            GameEvents.PlayerFlee += HandlePlayerFlee;
        }

        void OnDestroy()
        {
            GameEvents.PlayerFlee -= HandlePlayerFlee;
            GameEvents.PlayerInJail -= HandlePlayerInJail;
            GameEvents.PlayerCaught -= HandlePlayerCaught;
            GameEvents.PlayerReady -= HandlePlayerReady;

            GameEvents.GameInitializing -= HandleGameInit;
        }

        protected virtual void OnEnable()
        {
            // An explicit enable, from game init or flee, replaces any delayed enable that is
            // still pending.
            if (coTimeBeforeEnabled != null) StopCoroutine(coTimeBeforeEnabled);
            coTimeBeforeEnabled = null;
        }

        protected virtual void OnDisable()
        {
            // Wipes this sense's sightings, so an actor that has been disabled forgets the player
            // until it sees a new change.
            Reset();
        }

        void Update()
        {
            // Stays idle until HandleGameInit has found a stealth player that has a
            // LastPlayerSighting.
            if (m_stealthCtrl == null || m_lastPlayerSighting == null)
            {
                return;
            }

            // Only a change refreshes the timer: if the shared position stays at one point for ten
            // seconds, Timer keeps the time of the first report.
            if (m_lastPlayerSighting.Position != previousSighting)
            {
                personalLastSighting = m_lastPlayerSighting.Position;
                m_LastTimer = Time.time;
            }
            previousSighting = m_lastPlayerSighting.Position;
        }

        protected virtual void HandleGameInit()
        {
            if (PlayerData.stealth != null)
            {
                m_stealthCtrl = PlayerData.stealth;
                // These explicit casts throw InvalidCastException if the player's actions or AI
                // are of other types.
                m_stealthActions = (PCStealthAction)m_stealthCtrl.actions;
                m_stealthAI = (PCStealthAI)m_stealthCtrl.Ai;
                m_lastPlayerSighting = m_stealthCtrl.GetComponent<LastPlayerSighting>();
            }

            LastPlayerSighting.Invalidate(ref previousSighting);
            LastPlayerSighting.Invalidate(ref personalLastSighting);

            enabled = true;
        }

        void HandlePlayerReady()
        {
            playerInSight = false;
        }

        void HandlePlayerCaught(PCController pcCtrl, ActorController npcCtrl)
        {
            if (pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) return;

            if (coTimeBeforeEnabled != null)
            {
                StopCoroutine(coTimeBeforeEnabled);
                coTimeBeforeEnabled = null;
            }

            // Turning the component off runs OnDisable, and therefore Reset.
            enabled = false;
        }

        void HandlePlayerInJail(PCController pcCtrl)
        {
            if (pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) return;

            playerInSight = false;
            if (coTimeBeforeEnabled != null)
            {
                StopCoroutine(coTimeBeforeEnabled);
                coTimeBeforeEnabled = null;
            }
            // The handle is stored so that caught, flee or OnEnable can cancel this wait.
            coTimeBeforeEnabled = StartCoroutine(TimeBeforeEnableSight());
        }

        void HandlePlayerFlee(PCController pcCtrl, ActorController actorCtrl)
        {
            if (pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) return;

            playerInSight = false;
            if (coTimeBeforeEnabled != null)
            {
                StopCoroutine(coTimeBeforeEnabled);
                coTimeBeforeEnabled = null;
            }

            enabled = true;
        }

        /// <summary>
        /// Empty hooks; subclasses override them to react to trigger contacts.
        /// </summary>
        public virtual void HandleTriggerStay(Collider other)
        {
        }

        public virtual void HandleTriggerEnter(Collider other)
        {
        }

        public virtual void HandleTriggerExit(Collider other)
        {
        }

        /// <summary>
        /// Maps the interface's enabled onto Behaviour.enabled, so toggling through IActorSense
        /// also runs OnEnable and OnDisable.
        /// </summary>
        bool IActorSense.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        void UNetVersion() { }
    
        /// <summary>
        /// Adds no state of its own to the stream and returns only what the base wrote.
        /// </summary>
        public override bool OnSerialize (NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVarDirtyBits = false;
            bool wroteBase = base.OnSerialize(writer, forceAll);
            return wroteSyncVarDirtyBits | wroteBase;
        }
        
        public override void OnDeserialize (NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }

    [System.Serializable]
    public class AimActionParams
    {
        public GameObject target = null;
        public bool isInSight = false;
        public GameObject imprint = null;

        /// <summary>
        /// imprint defaults to null when it is omitted.
        /// </summary>
        public AimActionParams(GameObject newTarget, bool newInSight, GameObject newImprint = null)
        {
            target = newTarget;
            isInSight = newInSight;
            imprint = newImprint;
        }
    }
}
