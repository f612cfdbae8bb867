/*
 * Networked NPC brain that decides when to alert on, track and forget the stealth player, and
 * replicates those decisions to clients. Global game events (in sight, caught, escorted, jailed,
 * fled) first pass a dimension filter. They then either call Alert, which points AcquiredTarget at
 * the player, or ResetWorldState, which clears the alert flags. CheckSightingPosition merges the
 * sight and hearing senses into one ground position. Setters write only under authority, through
 * Network* properties that mark a dirty bit; OnSerialize and OnDeserialize then exchange either
 * all six fields or only the dirty ones, in one fixed order.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Level;
using dradelin.Engine.Networking;
using dradelin.Engine.PCG;
using dradelin.Game;
using dradelin.Game.Actors.NPC;
using dradelin.Game.Actors.PC;
using Object = UnityEngine.Object;

namespace dradelin.Engine.Actors.NPC
{
    // NPC AI class exposing almost everything for further customization in the inspector.
    [RequireComponent(typeof(IActorPath))]
    [AddComponentMenu("xlDev/Actors/NPC/NPC AI")]
	[ExecuteInEditMode]
    public class NPCAI : ActorAI
    {
        public enum AIState
        {
            Idle,
            Patrol,
            Chase,
            Seek,
            Aim,
            Escort,
            Suspicious,
            Check
        }

        public Transform[] patrolWayPoints;

        /// <summary>
        /// Change this through Alerted so that dirty bit 1 is set; direct writes are not
        /// replicated.
        /// </summary>
        [SyncVar, HideInInspector]
        protected bool isAlerted = false;
        [SyncVar, HideInInspector]
        protected bool isStun = false;
        [SyncVar]
        protected bool isSuspicious = false;
        [SyncVar, HideInInspector]
        protected bool targetInSight = false;

        /// <summary>
        /// Travels on the wire as a network id under dirty bit 16; clients turn it back into a
        /// local object in PreStartClient or through ReadGameObject.
        /// </summary>
        [SyncVar]
        protected GameObject acquiredTarget = null;

        /// <summary>
        /// Sent as a packed unsigned int under bit 32, so the value is cast to uint when written
        /// and back to int when read.
        /// </summary>
        [SyncVar]
        protected int wayPointIndex = 0;

        /// <summary>
        /// Seconds WaitAfterEscort waits after a jail event before clearing the chase; 0 clears it
        /// within the same frame.
        /// </summary>
        [Range(0, 10)]
        public float waitAfterEscortDuration = 1f;

        protected ActorController m_npcController = null;
        protected ActorInteraction m_npcInteraction = null;
        protected NPCGuardAgent m_npcGoapAgent = null;
        protected NPCSight sight = null;
        protected NPCHearing hearing = null;
        protected LastPlayerSighting m_lastPlayerSighting = null;

        public bool Alerted
        {
            get { return isAlerted; }

            set
            {
                // Without authority the assignment is silently dropped, so the value stays as last
                // replicated; the same holds for every setter below.
                if (hasAuthority)
                {
                    NetworkisAlerted = value;
                }        
            }
        }

        public bool Stun
        {
            get { return isStun; }

            set
            {
                if (hasAuthority)
                {
                    NetworkisStun = value;
                }
            }
        }

        public bool Suspicious
        {
            get { return isSuspicious; }

            set
            {
                if (hasAuthority)
                {
                    NetworkisSuspicious = value;
                }
            }
        }

        public bool HasTargetInSight
        {
            get { return targetInSight; }

            set
            {
                if (hasAuthority)
                {
                    NetworktargetInSight = value;
                }
            }
        }

        public GameObject AcquiredTarget
        {
            get { return acquiredTarget; }

            set
            {
                if (hasAuthority)
                {
                    NetworkacquiredTarget = value;
                }
            }
        }

        public int CurrentWaypointIndex
        {
            get { return wayPointIndex; }

            set
            {
                if (hasAuthority)
                {
                    NetworkwayPointIndex = value;
                }
            }
        }

        public NPCSight Sight { get { return sight; } }
        public NPCHearing Hearing { get { return hearing; } }

        public void SetCurrentWaitpointIndex(int _index)
        {
            CurrentWaypointIndex = _index;
        }

        public void ResetTargetPosition()
        {
            SyncChangeTargetPosition(LastPlayerSighting.InvalidPosition);
        }

        /// <summary>
        /// Prefers the fresher of the two senses and projects the result onto the ground; when
        /// neither sense has a valid sighting, InvalidPosition comes back unprojected.
        /// </summary>
        public virtual Vector3 CheckSightingPosition()
        {
            Vector3 newTargetPosition = LastPlayerSighting.InvalidPosition;

            if (sight && sight.enabled && LastPlayerSighting.IsValid(sight.PersonalLastSighting))
            {
                newTargetPosition = sight.PersonalLastSighting;
            }
            if (hearing && hearing.enabled && LastPlayerSighting.IsValid(hearing.PersonalLastSighting))
            {
                // Hearing wins when sight gave nothing or its sighting is newer: sight Timer 10.0
                // with hearing 12.5 picks hearing, while 12.5 against 12.5 keeps sight. When sight
                // gave nothing, the first test short-circuits and sight.Timer is never read.
                if (LastPlayerSighting.IsInvalid(newTargetPosition) || hearing.Timer > sight.Timer)
                {
                    newTargetPosition = hearing.PersonalLastSighting;
                }
            }
            if (LastPlayerSighting.IsValid(newTargetPosition))
            {
                return ActorPath.OnGroundPosition(newTargetPosition);
            }
            return newTargetPosition;
        }

        /// <summary>
        /// True once the NPC stands where its path stops on the way to the position: within the
        /// path's endReachedDistance of it, on the ground.
        /// </summary>
        public bool HasReached(Vector3 position)
        {
            AIPath aiPath = path as AIPath;
            // Both points are flattened with OnGroundPosition before measuring; the result is
            // false when the path component is not an AIPath.
            return aiPath != null && (ActorPath.OnGroundPosition(position) - ActorPath.OnGroundPosition(GetFeetPosition())).magnitude <= aiPath.endReachedDistance;
        }

        protected virtual void DoActionAim(AimActionParams aimParams)
        {
            if (!hasAuthority)
            {
                return;
            }
            // Aiming always raises the alert, even when no target is given.
            Alerted = true;

            if (aimParams.target != null)
            {
                // A null target keeps the target already acquired, but HasTargetInSight then
                // becomes false.
                AcquiredTarget = aimParams.target;
            }
            HasTargetInSight = aimParams.isInSight && aimParams.target != null;
        }

        public void OnInstanceSpawnFinished(object[] args)
        {
            // Without a tagged floor carrying a FloorGameZone, the NPC is neither parented nor
            // registered with any zone.
            GameObject floor = GameObject.FindGameObjectWithTag("Floor");
            if (!floor)
            {
                return;
            }
            FloorGameZone fgz = floor.GetComponent<FloorGameZone>();
            if (!fgz)
            {
                return;
            }

            // Get cell, if any
            int cellID = (int)args[0];
            // args[0] and args[1] must be boxed ints; unboxing anything else throws
            // InvalidCastException.
            int cellNodeID = (int)args[1];

            FloorGameZone zone = fgz;
            if (!zone)
            {
                return;
            }
            Cell cell = null;
            // An unknown cell ID leaves the parent unchanged, but the NPC is still registered
            // below.
            if (zone.FloorGen.CellDatabase.TryGetValue(cellID, out cell))
            {
                Transform cellTransform = cell.instance ? cell.instance.transform : null;
                if (cellTransform)
                {
                    // The node child is preferred; when it is absent, the NPC hangs directly under
                    // the cell instance.
                    Transform cellChildTransform = cellTransform ? cellTransform.Find(cellNodeID) : null;
                    if (cellChildTransform)
                    {
                        transform.parent = cellChildTransform;
                    }
                    else
                    {
                        transform.parent = cellTransform;
                    }
                }
            }

            // Find all interest management spawn zone in scene
            FindInstanceSpawnInterest();

            // Registration happens on every call; a second call for the same NPC adds it to
            // enemies again.
            zone.enemies.Add(this);

            // An NPC spawned during loading gets HandleGameLoad sent to its own GameObject's
            // components, so it catches up on load handling.
            if (GameStateManager.instance && GameStateManager.instance.state == GameStateManager.EGameState.eGameLoad)
            {
                SendMessage("HandleGameLoad");
            }
        }

        protected virtual void FindInstanceSpawnInterest()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            // These subscriptions live from Awake to OnDestroy, so the handlers run even while the
            // component is disabled.
            GameEvents.PlayerInSight += HandlePlayerInSight;
            GameEvents.PlayerCaught += HandlePlayerCaught;
            GameEvents.PlayerEscorted += HandlePlayerEscorted;
            GameEvents.PlayerInJail += HandlePlayerInJail;
            GameEvents.PlayerFlee += HandlePlayerFlee;
        }

        protected override void OnDestroy()
        {
            GameEvents.PlayerFlee -= HandlePlayerFlee;
            GameEvents.PlayerInJail -= HandlePlayerInJail;
            GameEvents.PlayerEscorted -= HandlePlayerEscorted;
            GameEvents.PlayerCaught -= HandlePlayerCaught;
            GameEvents.PlayerInSight -= HandlePlayerInSight;

            // Unsubscribes first, then lets the base tear down.
            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The GOAP agent follows this component's enabled state; on the first enable it may
            // not be cached yet, because HandleGameInit fills it.
            if (m_npcGoapAgent)
            {
                m_npcGoapAgent.enabled = true;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // A disabled NPC drops its alert, target and suspicion, but only on the authoritative
            // instance.
            ResetWorldState();

            if (m_npcGoapAgent)
            {
                m_npcGoapAgent.enabled = false;
            }
        }

        protected override void HandleGameInit()
        {
            base.HandleGameInit();
            
            // The handlers below read m_npcInteraction and m_npcController, so they depend on this
            // caching having run.
            sight = GetComponent<NPCSight>();
            hearing = GetComponent<NPCHearing>();
            m_npcController = GetComponent<ActorController>();
            m_npcInteraction = GetComponent<ActorInteraction>();
            m_npcGoapAgent = GetComponent<NPCGuardAgent>();

            // m_lastPlayerSighting stays null when there is no stealth player.
            if (PlayerData.stealth != null)
            {
				m_lastPlayerSighting = PlayerData.stealth.GetComponent<LastPlayerSighting>();
            }
        }

        protected void HandlePlayerInSight(PCController pcCtrl)
        {
            // The player must carry every dimension bit the NPC has: NPC 0b01 with player 0b11
            // passes, while NPC 0b11 with player 0b01 returns here.
            if (pcCtrl == null || (pcCtrl.actions.dimension & m_npcInteraction.dimension) != m_npcInteraction.dimension)
                return;

            // In the tutorial any sighting that passes the filter alerts; otherwise the zone rules
            // below apply, and if none matches nothing changes.
            if (dradelin.Game.PlayerAccount.IsTutorial())
            {
                Alert(pcCtrl);
            }
            else if (((int)m_npcInteraction.dimension & (int)GameTypes.GameSpaceEnum.Real) != 0
            // if NPC/target are in the same irl game zone && (current game zone contains enemies? || next game zone is empty)
            && ((pcCtrl.actions.CurrentGameZone != null && pcCtrl.actions.CurrentGameZone.enemyCtrls.Count > 0 && m_npcController.Interactions.CurrentGameZone == pcCtrl.actions.CurrentGameZone)
                || (pcCtrl.actions.CurrentGameZone != null && pcCtrl.actions.CurrentGameZone.enemyCtrls.Count == 0 && m_npcController.Interactions.CurrentGameZone == pcCtrl.actions.CurrentGameZone.nextZone))
            )
            {
                // Real-dimension NPC, either in the player's zone while that zone still has
                // enemies, or in the zone after the player's when the player's zone has none.
                Alert(pcCtrl);
            }
            else if (((int)m_npcInteraction.dimension & (int)GameTypes.GameSpaceEnum.Hack) != 0
            // if NPC/target are in the same IDS game zone (for non-multi NPCs/targets)
            && (pcCtrl.actions.CurrentGameZone != null && pcCtrl.actions.CurrentGameZone.IDS != null
                && m_npcInteraction.CurrentGameZone != null && m_npcInteraction.CurrentGameZone.IDS != null
                && pcCtrl.actions.CurrentGameZone.IDS == m_npcInteraction.CurrentGameZone.IDS)
            )
            {
                // Hack-dimension NPC whose zone shares the player's zone IDS; both zones and both
                // IDS objects must be non-null.
                Alert(pcCtrl);
            }
            else if (((int)m_npcInteraction.dimension & (int)GameTypes.GameSpaceEnum.Hack) != 0
            // if target's current game zone's next zone == NPC current game zone
            && (pcCtrl.actions.CurrentGameZone != null && pcCtrl.actions.CurrentGameZone.nextZone != null
                && m_npcInteraction.CurrentGameZone != null && pcCtrl.actions.CurrentGameZone.nextZone == m_npcInteraction.CurrentGameZone)
            )
            {
                // Hack-dimension NPC standing in the zone that follows the player's zone.
                Alert(pcCtrl);
            }
        }

        protected void Alert(PCController pcCtrl)
        {
            // This runs on every instance, before the authority check that guards the flags.
            ResetTargetPosition();
            if (hasAuthority)
            {
                // The target is acquired through the shared event, so the in-sight flag starts
                // false and suspicion gives way to a full alert.
                HasTargetInSight = false;
                Alerted = true;
                AcquiredTarget = pcCtrl.gameObject;
                Suspicious = false;
            }
        }

        protected void HandlePlayerCaught(PCController pcCtrl, ActorController npcCtrl)
        {
            // The NPC named in the event is skipped; only the other matching NPCs forget the
            // player and clear their alert.
            if (pcCtrl == null || (pcCtrl.actions.dimension & m_npcInteraction.dimension) != m_npcInteraction.dimension
                || npcCtrl == m_npcController)
                return;

            ResetTargetPosition();
            ResetWorldState();
        }

        protected void HandlePlayerEscorted(PCController pcCtrl, ActorController npcCtrl)
        {
            if (pcCtrl == null || (pcCtrl.actions.dimension & m_npcInteraction.dimension) != m_npcInteraction.dimension
                || npcCtrl == m_npcController)
                return;

            ResetTargetPosition();
            ResetWorldState();
        }

        void HandlePlayerFlee(PCController pcCtrl, ActorController npcCtrl)
        {
            if (pcCtrl == null || (pcCtrl.actions.dimension & m_npcInteraction.dimension) != m_npcInteraction.dimension) return;

            // Only the NPC the player fled from drops its target position; every matching NPC
            // clears its alert state.
            if (npcCtrl == m_npcController)
            {
                ResetTargetPosition();
            }
            ResetWorldState();

        }
        protected void HandlePlayerInJail(PCController pcCtrl)
        {
            if (pcCtrl == null || (pcCtrl.actions.dimension & m_npcInteraction.dimension) != m_npcInteraction.dimension)
                return;

            // Each jail event starts its own coroutine; none is stored, so later events do not
            // cancel earlier ones.
            StartCoroutine(WaitAfterEscort());
        }

        protected IEnumerator WaitAfterEscort()
        {
            // With a duration of 0 there is no yield, so the reset runs inside StartCoroutine
            // itself.
            if (waitAfterEscortDuration > 0f)
            {
                yield return new WaitForSeconds(waitAfterEscortDuration);
            }

            ResetTargetPosition();
            ResetWorldState();
        }

        public void ResetWorldState()
        {
            // Stun and the waypoint index are deliberately left as they are; only the pursuit
            // state is cleared.
            if (hasAuthority)
            {
                HasTargetInSight = false;
                AcquiredTarget = null;
                Alerted = false;
                Suspicious = false;
            }
        }

        void UNetVersion() { }

        /// <summary>
        /// Each Network* property owns one dirty bit: 1 alerted, 2 stun, 4 suspicious, 8 in sight,
        /// 16 target, 32 waypoint; OnSerialize and OnDeserialize test the same values.
        /// </summary>
        public bool NetworkisAlerted
        {
            get
            {
                return isAlerted;
            }
            [param: In]
            set
            {
                // SetSyncVar stores the value and marks bit 1 dirty when it differs from the
                // current one.
                SetSyncVar(value, ref isAlerted, 1u);
            }
        }
    
        public bool NetworkisStun
        {
            get
            {
                return isStun;
            }
            [param: In]
            set
            {
                SetSyncVar(value, ref isStun, 2u);
            }
        }
    
        public bool NetworkisSuspicious
        {
            get
            {
                return isSuspicious;
            }
            [param: In]
            set
            {
                SetSyncVar(value, ref isSuspicious, 4u);
            }
        }
    
        public bool NetworktargetInSight
        {
            get
            {
                return targetInSight;
            }
            [param: In]
            set
            {
                SetSyncVar(value, ref targetInSight, 8u);
            }
        }
    
        public GameObject NetworkacquiredTarget
        {
            get
            {
                return acquiredTarget;
            }
            [param: In]
            set
            {
                // Besides the object, this also records its network id in ___acquiredTargetNetId.
                SetSyncVarGameObject(value, ref acquiredTarget, 16u, ref ___acquiredTargetNetId);
            }
        }
    
        public int NetworkwayPointIndex
        {
            get
            {
                return wayPointIndex;
            }
            [param: In]
            set
            {
                SetSyncVar(value, ref wayPointIndex, 32u);
            }
        }

        /// <summary>
        /// Network id of acquiredTarget from the initial state, kept until PreStartClient can
        /// resolve it.
        /// </summary>
        private NetworkInstanceId ___acquiredTargetNetId;

    
        public override bool OnSerialize (NetworkWriter writer, bool forceAll)
        {
            bool wroteBase = base.OnSerialize(writer, forceAll);


            // The full state writes all six fields in declaration order with no mask, matching the
            // initialState branch of OnDeserialize.
            if (forceAll)
            {
                writer.Write(isAlerted);
                writer.Write(isStun);
                writer.Write(isSuspicious);
                writer.Write(targetInSight);

                writer.Write(acquiredTarget);
                writer.WritePackedUInt32((uint)wayPointIndex);
                return true;
            }
            bool wroteSyncVarDirtyBits = false;
            // The mask is written once, before the first dirty field: dirty bits 5 write 5, then
            // isAlerted, then isSuspicious.
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!wroteSyncVarDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVarDirtyBits = true;
                }
                writer.Write(isAlerted);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!wroteSyncVarDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVarDirtyBits = true;
                }
                writer.Write(isStun);
            }
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                if (!wroteSyncVarDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVarDirtyBits = true;
                }
                writer.Write(isSuspicious);
            }
            if ((base.syncVarDirtyBits & 8u) != 0u)
            {
                if (!wroteSyncVarDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVarDirtyBits = true;
                }
                writer.Write(targetInSight);
            }
            if ((base.syncVarDirtyBits & 16u) != 0u)
            {
                if (!wroteSyncVarDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVarDirtyBits = true;
                }
                writer.Write(acquiredTarget);
            }
            if ((base.syncVarDirtyBits & 32u) != 0u)
            {
                if (!wroteSyncVarDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVarDirtyBits = true;
                }
                writer.WritePackedUInt32((uint)wayPointIndex);
            }
            // When nothing is dirty the mask is still written, because OnDeserialize always reads
            // one.
            if (!wroteSyncVarDirtyBits)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteSyncVarDirtyBits | wroteBase;
        }
        
        public override void OnDeserialize (NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            // The order here must match OnSerialize's forceAll branch exactly; the target arrives
            // only as an id.
            if (initialState)
            {
                isAlerted = reader.ReadBoolean();
                isStun = reader.ReadBoolean();
                isSuspicious = reader.ReadBoolean();
                targetInSight = reader.ReadBoolean();
                ___acquiredTargetNetId = reader.ReadNetworkId();
                wayPointIndex = (int)reader.ReadPackedUInt32();
                return;
            }
            // One mask then selects the fields that follow, in the same bit order the writer used.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                isAlerted = reader.ReadBoolean();
            }
            if ((num & 2) != 0)
            {
                isStun = reader.ReadBoolean();
            }
            if ((num & 4) != 0)
            {
                isSuspicious = reader.ReadBoolean();
            }
            if ((num & 8) != 0)
            {
                targetInSight = reader.ReadBoolean();
            }
            if ((num & 16) != 0)
            {
                acquiredTarget = reader.ReadGameObject();
            }
            if ((num & 32) != 0)
            {
                wayPointIndex = (int)reader.ReadPackedUInt32();
            }
        }
    
        /// <summary>
        /// Turns the id received in the initial state into the local object; an empty id leaves the
        /// target null.
        /// </summary>
        public override void PreStartClient()
        {
            if (!___acquiredTargetNetId.IsEmpty())
            {
                NetworkacquiredTarget = ClientScene.FindLocalObject(___acquiredTargetNetId);
            }
        }
    }
}
