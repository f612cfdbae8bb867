/*
 * Server-driven door built on Trigger. Its trigger volume counts the local stealth player and
 * "Enemy"-tagged actors, unlocking when one enters and relocking when one leaves. Only the server
 * changes state. The passer counts and the m_Forced flag replicate as sync vars, each with its own
 * dirty bit, and lock changes reach clients through RPCs. Lock, Unlock and UnlockOnce apply the
 * change directly only on a server that is not also a client. They then broadcast an RPC whose
 * handler finds the user locally and runs the same coroutine, so a host applies each change once,
 * through the RPC. locked means Trigger's TriggerOff state.
 */
using UnityEngine;
using dradelin.Game;
using dradelin.Game.Actors;
using dradelin.Game.Actors.PC;
using dradelin.Engine.Objects;
using UnityEngine.Networking;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("xlDev/Objects/Lockable")]
    public class Lockable : Trigger
    {
        public enum ETriggerState
        {
            Lock = 0, 
            Unlock, 
        }

        /// <summary>
        /// Static, so every instance shares it. It counts Awake calls across all Lockables, and no
        /// shown code lowers it.
        /// </summary>
        public static int doorNumber;

        /// <summary>
        /// When null, any qualifying player opens the door. Otherwise the player's inventory must
        /// hold this exact item, found by reference.
        /// </summary>
        public Grabbable key = null;
        /// <summary>
        /// On the server these change only through the Network* setters, which mark their dirty
        /// bits. Clients overwrite them in OnDeserialize.
        /// </summary>
        [SyncVar]
        protected bool m_Forced = false;
        [SyncVar]
        private int m_PlayerPasserbyCount = 0;
        [SyncVar]
        private int m_EnemyPasserbyCount = 0;

        public bool locked
        {
            get { return triggerState == Trigger.ETriggerState.TriggerOff; }
        }

        public bool unlocked
        {
            get { return !locked; }
        }

        protected override void Awake()
        {
            base.Awake();
            doorNumber++;
        }

        protected override void Start()
        {
            base.Start();
        }

        public void Lock(GameObject user)
        {
            if (!isServer)
            {
                return;
            }

            // HasPasserby is true only when a player and an enemy are both counted. In every other
            // case Lock adds one player pass and sets m_Forced, which IncrementPlayerPasserbyCount
            // later consumes. Example: count 0, so Lock gives count 1 with forced set. When the
            // player then enters, forced is cleared and the count stays 1.
            if (!HasPasserby())
            {
                Networkm_PlayerPasserbyCount = m_PlayerPasserbyCount + 1;
                Networkm_Forced = true;
            }

            // On a host the RPC below also runs locally, so applying the change here as well would
            // start the coroutine twice.
            if (!isClient)
            {
                _Lock(user);
            }

            // Stays Invalid for a null user or one without a NetworkIdentity. Clients then receive
            // a null user.
            NetworkInstanceId netId = NetworkInstanceId.Invalid;
            if (user && user.GetComponent<NetworkIdentity>())
            {
                netId = user.GetComponent<NetworkIdentity>().netId;
            }
            CallRpcLock(netId);
        }

        public void Unlock(GameObject user)
        {
            if (!isServer)
            {
                return;
            }

            if (!isClient)
            {
                _Unlock(user);
            }

            NetworkInstanceId netId = NetworkInstanceId.Invalid;
            if (user && user.GetComponent<NetworkIdentity>())
            {
                netId = user.GetComponent<NetworkIdentity>().netId;
            }
            CallRpcUnlock(netId);
        }

        public void UnlockOnce(GameObject user)
        {
            if (!isServer)
            {
                return;
            }

            if (!isClient)
            {
                _UnlockOnce(user);
            }

            NetworkInstanceId netId = NetworkInstanceId.Invalid;
            if (user && user.GetComponent<NetworkIdentity>())
            {
                netId = user.GetComponent<NetworkIdentity>().netId;
            }
            CallRpcUnlockOnce(netId);
        }

        protected bool HasPasserby()
        {
            return m_PlayerPasserbyCount > 0 && m_EnemyPasserbyCount > 0;
        }

        protected bool HasPlayerPasserby()
        {
            return m_PlayerPasserbyCount > 0;
        }

        protected void IncrementPlayerPasserbyCount()
        {
            // A pending forced pass stands in for the player's entry only when the count is
            // exactly 1. The flag is cleared and the count is left unchanged.
            if (m_Forced && m_PlayerPasserbyCount == 1)
            {
                Networkm_Forced = false;
            }
            else
            {
                Networkm_PlayerPasserbyCount = m_PlayerPasserbyCount + 1;
            }
        }

        protected void DecrementPlayerPasserbyCount()
        {
            // Clamped at 0, so an exit without a matching entry cannot make the count negative.
            // Any pending forced pass is also dropped.
            Networkm_PlayerPasserbyCount = Mathf.Max(0, m_PlayerPasserbyCount - 1);
            Networkm_Forced = false;
        }

        protected bool HasEnemyPasserby()
        {
            return m_EnemyPasserbyCount > 0;
        }

        protected void IncrementEnemyPasserbyCount()
        {
            Networkm_EnemyPasserbyCount = m_EnemyPasserbyCount + 1;
        }

        protected void DecrementEnemyPasserbyCount()
        {
            Networkm_EnemyPasserbyCount = Mathf.Max(0, m_EnemyPasserbyCount - 1);
            // The forced flag survives while enemies remain and is cleared once the last one
            // leaves.
            if (m_EnemyPasserbyCount == 0)
            {
                Networkm_Forced = false;
            }
        }

        protected void _Lock(GameObject user)
        {
            StartCoroutine(TriggerOff(user));
        }

        protected void _Unlock(GameObject user)
        {
            StartCoroutine(TriggerOn(user));
        }

        private void _UnlockOnce(GameObject user)
        {
            // A coroutine runs up to its first yield inside StartCoroutine. That first part
            // therefore sees changeOnce before this line sets it.
            StartCoroutine(TriggerOn(user));
            changeOnce = true;
        }

        protected override void TriggerOnSuccess()
        {
            base.TriggerOnSuccess();
            // playerUseCount and currentActor come from Trigger. The OpenDoor score, using the
            // actor's role, and the log happen only when that count is exactly 1.
            if (playerUseCount == 1 && currentActor && currentActor.actions)
            {
                ScoreManager.UpdateScore(ScoreManager.ScoreType.OpenDoor, transform.position, currentActor.actions.role, 1);
                Debug.Log("First Time Opening : " + this.gameObject.name + " " + currentActor.actions.role);
            }
        }

        protected void OnDisable()
        {
            if (!isServer)
            {
                return;
            }

            // Resets the replicated state, so a door that is enabled again starts with no passers
            // and no forced pass.
            Networkm_EnemyPasserbyCount = 0;
            Networkm_PlayerPasserbyCount = 0;
            Networkm_Forced = false;
        }

        [ClientRpc]
        protected void RpcLock(NetworkInstanceId netId)
        {
            //find the local gameObject because it exists on all clients and server
            GameObject user;
            // Invalid means the server sent no user. Any other netId is resolved to this client's
            // copy of the object.
            if (netId == NetworkInstanceId.Invalid)
            {
                user = null;
            }
            else
            {
                user = ClientScene.FindLocalObject(netId).gameObject;
            }
            _Lock(user);
        }

        [ClientRpc]
        protected void RpcUnlock(NetworkInstanceId netId)
        {
            //find the local gameObject because it exists on all clients and server
            GameObject user;
            if (netId == NetworkInstanceId.Invalid)
            {
                user = null;
            }
            else
            {
                user = ClientScene.FindLocalObject(netId).gameObject;
            }
            _Unlock(user);
        }

        [ClientRpc]
        protected void RpcUnlockOnce(NetworkInstanceId netId)
        {
            //find the local gameObject because it exists on all clients and server
            GameObject user;
            if (netId == NetworkInstanceId.Invalid)
            {
                user = null;
            }
            else
            {
                user = ClientScene.FindLocalObject(netId).gameObject;
            }
            _UnlockOnce(user);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!isServer)
            {
                return;
            }

            // Only capsule colliders count, for players and enemies alike. Other collider types on
            // the same object never change the counts.
            bool isCollidedTypeControllablePlayer = other is CapsuleCollider;
            bool isPlayer = stealthPlayer && other.gameObject == stealthPlayer.gameObject 
                && isCollidedTypeControllablePlayer; 
            bool isEnemyActor = other.gameObject.CompareTag("Enemy")
                && isCollidedTypeControllablePlayer;
            
            // On entry the player qualifies in either of two cases. The first is when this
            // component is enabled and shares a dimension bit with the player's inventory. The
            // second is when the player's AI is not in the Controlled state. Exit accepts only the
            // first case.
            bool passercheckCondition = isPlayer && ( (enabled &&
                                         (stealthPlayer.inv.Dimension & this.dimension) != 0) ||
                                         (stealthPlayer && ((PCStealthAI)stealthPlayer.Ai).ActionState != PCStealthAI.AIState.Controlled));
            if (passercheckCondition)
            {
                if (key == null || stealthPlayer.inv.FindItem(key) != null)
                {
                    IncrementPlayerPasserbyCount();
                    // After the call the player count is at least 1, so every counted player entry
                    // unlocks.
                    if (HasPlayerPasserby())
                    {
                        Unlock(other.gameObject);
                    }
                }
            }
            if (isEnemyActor)
            {
                // Tutorial mode ignores enemies. This return ends the method after the player
                // branch has already run.
                if (PlayerAccount.IsTutorial())
                    return;
                IncrementEnemyPasserbyCount();
                // After incrementing, the count is at least 1, so every counted enemy entry
                // unlocks.
                if (HasEnemyPasserby())
                {
                    Unlock(other.gameObject);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!isServer)
            {
                return;
            }

            bool isCollidedTypeControllablePlayer = other is CapsuleCollider;
            bool isPlayer = stealthPlayer && other.gameObject == stealthPlayer.gameObject 
                && isCollidedTypeControllablePlayer;
            bool isEnemyActor = other.gameObject.CompareTag("Enemy") && isCollidedTypeControllablePlayer;

            // Stricter than on entry: unless the component is enabled and the dimension matches,
            // the exit is not counted.
            bool passercheckCondition = enabled && isPlayer && (stealthPlayer.inv.Dimension & this.dimension) != 0;
            
            if (passercheckCondition)
            {
                if (key == null || stealthPlayer.inv.FindItem(key) != null)
                {
                    DecrementPlayerPasserbyCount();
                    if (!HasEnemyPasserby())
                    {
                        // Relocks unless an enemy is still inside.
                        Lock(other.gameObject);
                    }
                }
            }
            if (isEnemyActor)
            {
                if (PlayerAccount.IsTutorial())
                    return;
                DecrementEnemyPasserbyCount();
                // Locks when the last counted enemy leaves. The player count is not checked here.
                if (!HasEnemyPasserby())
                {
                    Lock(other.gameObject);
                }
            }
        }

        private void UNetVersion()
        {}

        /// <summary>
        /// The setters pass bits 8, 16 and 32, one per field. OnSerialize and OnDeserialize test
        /// the same bits, so all three places must stay in step.
        /// </summary>
        public bool Networkm_Forced
        {
            get
            {
                return this.m_Forced;
            }
            set
            {
                SetSyncVar(value, ref this.m_Forced, 8u);
            }
        }

        public int Networkm_PlayerPasserbyCount
        {
            get
            {
                return this.m_PlayerPasserbyCount;
            }
            set
            {
                SetSyncVar(value, ref this.m_PlayerPasserbyCount, 16u);
            }
        }

        public int Networkm_EnemyPasserbyCount
        {
            get
            {
                return this.m_EnemyPasserbyCount;
            }
            set
            {
                SetSyncVar(value, ref this.m_EnemyPasserbyCount, 32u);
            }
        }

        /// <summary>
        /// Handler registered in the static constructor. It reads the user netId, which is the
        /// RPC's only argument, and calls RpcLock. When no client is active it logs an error
        /// instead.
        /// </summary>
        protected static void InvokeRpcRpcLock(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcLock called on server.");
            }
            else
            {
                ((Lockable)obj).RpcLock(reader.ReadNetworkId());
            }
        }

        protected static void InvokeRpcRpcUnlock(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUnlock called on server.");
            }
            else
            {
                ((Lockable)obj).RpcUnlock(reader.ReadNetworkId());
            }
        }

        protected static void InvokeRpcRpcUnlockOnce(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUnlockOnce called on server.");
            }
            else
            {
                ((Lockable)obj).RpcUnlockOnce(reader.ReadNetworkId());
            }
        }

        /// <summary>
        /// Builds the message on the server in this order: a header, the RPC id registered in the
        /// static constructor, this object's netId so receivers can find the instance, and last the
        /// user's netId, which the handler reads.
        /// </summary>
        public void CallRpcLock(NetworkInstanceId netId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcLock called on client.");
            }
            else
            {
                NetworkWriter networkWriter = new NetworkWriter();
                networkWriter.Write((short)0);
                networkWriter.Write((short)2);
                networkWriter.WritePackedUInt32((uint)Lockable.kRpcRpcLock);
                networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
                networkWriter.Write(netId);
                this.SendRPCInternal(networkWriter, 0, "RpcLock");
            }
        }

        public void CallRpcUnlock(NetworkInstanceId netId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUnlock called on client.");
            }
            else
            {
                NetworkWriter networkWriter = new NetworkWriter();
                networkWriter.Write((short)0);
                networkWriter.Write((short)2);
                networkWriter.WritePackedUInt32((uint)Lockable.kRpcRpcUnlock);
                networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
                networkWriter.Write(netId);
                this.SendRPCInternal(networkWriter, 0, "RpcUnlock");
            }
        }

        public void CallRpcUnlockOnce(NetworkInstanceId netId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUnlockOnce called on client.");
            }
            else
            {
                NetworkWriter networkWriter = new NetworkWriter();
                networkWriter.Write((short)0);
                networkWriter.Write((short)2);
                networkWriter.WritePackedUInt32((uint)Lockable.kRpcRpcUnlockOnce);
                networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
                networkWriter.Write(netId);
                this.SendRPCInternal(networkWriter, 0, "RpcUnlockOnce");
            }
        }

        /// <summary>
        /// Binds each RPC id to its handler. The ids the CallRpc methods write must equal the ones
        /// registered here.
        /// </summary>
        static Lockable()
        {
            Lockable.kRpcRpcLock = -747699962;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Lockable), Lockable.kRpcRpcLock, new NetworkBehaviour.CmdDelegate(Lockable.InvokeRpcRpcLock));

            Lockable.kRpcRpcUnlock = -1023111073;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Lockable), Lockable.kRpcRpcUnlock, new NetworkBehaviour.CmdDelegate(Lockable.InvokeRpcRpcUnlock));

            Lockable.kRpcRpcUnlockOnce = -1818436736;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Lockable), Lockable.kRpcRpcUnlockOnce, new NetworkBehaviour.CmdDelegate(Lockable.InvokeRpcRpcUnlockOnce));

            NetworkCRC.RegisterBehaviour("Lockable", 0);
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = base.OnSerialize(writer, forceAll);
            bool result;
            // A full sync writes all three fields in a fixed order, which OnDeserialize reads back
            // in the same order.
            if (forceAll)
            {
                writer.Write(this.m_Forced);
                // Counts are written as unsigned values. The decrements clamp them at 0, so they
                // are never negative.
                writer.WritePackedUInt32((uint)this.m_PlayerPasserbyCount);
                writer.WritePackedUInt32((uint)this.m_EnemyPasserbyCount);
                result = true;
            }
            else
            {
                bool flag2 = flag;
                bool flag3 = false;
                // The dirty mask is written once, just before the first dirty field, and the dirty
                // fields follow in bit order. Example: if only the player count changed, the mask
                // with bit 16 is written, then the packed count.
                if ((base.syncVarDirtyBits & 8u) != 0u)
                {
                    if (!flag3)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        flag3 = true;
                    }
                    writer.Write(this.m_Forced);
                }
                if ((base.syncVarDirtyBits & 16u) != 0u)
                {
                    if (!flag3)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        flag3 = true;
                    }
                    writer.WritePackedUInt32((uint)this.m_PlayerPasserbyCount);
                }
                if ((base.syncVarDirtyBits & 32u) != 0u)
                {
                    if (!flag3)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        flag3 = true;
                    }
                    writer.WritePackedUInt32((uint)this.m_EnemyPasserbyCount);
                }
                // When none of these bits is dirty the mask is still written, so the reader always
                // finds one.
                if (!flag3)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                }
                // Reports whether the base class or this class wrote anything.
                result = (flag2 || flag3);
            }
            return result;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                this.m_Forced = reader.ReadBoolean();
                this.m_PlayerPasserbyCount = (int)reader.ReadPackedUInt32();
                this.m_EnemyPasserbyCount = (int)reader.ReadPackedUInt32();
            }
            else
            {
                // Reads the mask, then only the flagged fields in the writer's bit order. Fields
                // are assigned directly here, not through the Network* setters.
                int num = (int)reader.ReadPackedUInt32();
                if ((num & 8) != 0)
                {
                    this.m_Forced = reader.ReadBoolean();
                }
                if ((num & 16) != 0)
                {
                    this.m_PlayerPasserbyCount = (int)reader.ReadPackedUInt32();
                }
                if ((num & 32) != 0)
                {
                    this.m_EnemyPasserbyCount = (int)reader.ReadPackedUInt32();
                }
            }
        }

        /// <summary>
        /// Set in the static constructor.
        /// </summary>
        private static int kRpcRpcLock;

        private static int kRpcRpcUnlock;

        private static int kRpcRpcUnlockOnce;
    }
}
