/*
 * Spawns and despawns objects for a networked game. Prefabs that carry a NetBehaviour go through
 * the server, and all other prefabs are created locally. One InstanceManager sits in a static
 * slot. Networked spawn requests either go straight to the server as commands or, when the two
 * players are on different connections, are queued and sent in batches by CoDelaySpawn. The server
 * creates and network-spawns each object, then an RPC lets clients place it and report back
 * through CmdConfirmSpawn. CoWaitConfirmed counts those reports per object, and Ready stays false
 * while either coroutine is still running.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using dradelin.Game;
using dradelin.Game.Networking;

namespace dradelin.Engine
{
    public class InstanceManager : dradelin.Engine.Networking.NetBehaviour 
    {
        /// <summary>
        /// Shared slot used by every static entry point; Spawn and the coroutines reach the queues
        /// and dictionaries through it rather than through this.
        /// </summary>
        protected              static   InstanceManager ms_instance        = null;
        public                 static   string          poolName           = "PooledInstance";

        /// <summary>
        /// One buffered server spawn request: the identity to clone, its transform values, and the
        /// parent and group keys later passed to OnInstanceSpawnFinished.
        /// </summary>
        [System.Serializable]
        public class SpawnCommand
        {
            public NetworkIdentity      spawnId;
            public Vector3              localPos;
            public Quaternion           localRot;
            public Vector3              localScale;
            public int                  parentKey;
            public int                  groupKey;

            public SpawnCommand(NetworkIdentity _spawnId, Vector3 _localPos, Quaternion _localRot, Vector3 _localScale, int _parentKey, int _groupKey)
            {
                spawnId = _spawnId;
                localPos = _localPos;
                localRot = _localRot;
                localScale = _localScale;
                parentKey = _parentKey;
                groupKey = _groupKey;
            }
        }

        /// <summary>
        /// Confirmation tally kept by CmdConfirmSpawn: the server identity and how many confirms
        /// have arrived for it.
        /// </summary>
        [System.Serializable]
        public class SpawnResponse
        {
            public NetworkIdentity      netId;
            public int                  count;

            public SpawnResponse(NetworkIdentity _netId, int _count)
            {
                netId = _netId;
                count = _count;
            }
        }

        /// <summary>
        /// Largest number of queued commands CoDelaySpawn sends in one frame.
        /// </summary>
        public          int                                                      spawnMaxCount          = 128;
        /// <summary>
        /// Cleared by either coroutine while it works; only CoWaitConfirmed sets it back to true,
        /// once no confirmations are pending.
        /// </summary>
        protected       bool                                                     isReady                = true;
        protected Coroutine                                                      coWaitConfirmed        = null;
        protected Coroutine                                                      coDelaySpawn           = null;
        /// <summary>
        /// Requests waiting for CoDelaySpawn; filled only when the two players differ in both host
        /// id and connection id.
        /// </summary>
        protected Queue<SpawnCommand>                                            toBeSpawned            = new Queue<SpawnCommand>();
        /// <summary>
        /// Net id values already sent but not yet confirmed by enough players; CoWaitConfirmed
        /// drains and requeues it each frame.
        /// </summary>
        protected Queue<uint>                                                    toBeConfirmed          = new Queue<uint>();

        /// <summary>
        /// Keyed by net id value; each CmdConfirmSpawn for an id adds one to its count.
        /// </summary>
        protected Dictionary<uint, SpawnResponse>                                confirmedSpawns        = new Dictionary<uint, SpawnResponse>();
        /// <summary>
        /// Objects whose confirmation count reached netPlayerCount, keyed by net id value.
        /// </summary>
        protected Dictionary<uint, UnityEngine.Networking.NetworkIdentity>       spawns                 = new Dictionary<uint, UnityEngine.Networking.NetworkIdentity>();

        public static bool                                         HasInstance()                             { return ms_instance != null; }

        public static InstanceManager instance 
        {
            set
            {
                // Null is ignored, so the slot can't be cleared through this setter.
                if(value == null) return;

                // When both player entries report the same host id and connection id and the
                // candidate has a NetCharacterBase, only a candidate whose slot equals
                // characters[0]'s slot may register; a missing characters entry also rejects it.
                if(NetManager.HasInstance() && NetManager.instance.players != null && NetManager.instance.players[0] != null && 
                   NetManager.instance.players[1] != null && NetManager.instance.players[0].connectionToClient.hostId == NetManager.instance.players[1].connectionToClient.hostId &&
                   NetManager.instance.players[0].connectionToClient.connectionId == NetManager.instance.players[1].connectionToClient.connectionId &&
                   value.GetComponent<NetCharacterBase>())
                {
                    if(NetManager.instance.characters == null || NetManager.instance.characters[0] == null || NetManager.instance.characters[0].slot != value.GetComponent<NetCharacterBase>().slot)
                       return;
                }

                // The first candidate fills an empty slot; after that only a server-side candidate
                // can replace the holder.
                if(ms_instance == null)
                {
                    ms_instance = value;
                }
                else if(value.isServer)
                {
                    ms_instance = value;
                }
            }
            get { return ms_instance; }
        }

        public bool                                                              Ready                  
        {
            set 
            {if(value && (coDelaySpawn != null || coWaitConfirmed != null)) return;
             isReady = value;
            }
            get { return isReady; }
        }

        /// <summary>
        /// Registers the local player's behaviour as the shared instance, using the same
        /// shared-connection slot check and server-override rule as the instance setter.
        /// </summary>
        protected override void Start()
        {
            if(isLocalPlayer)
            {
                if(NetManager.HasInstance() && NetManager.instance.players != null && NetManager.instance.players[0] != null && 
                   NetManager.instance.players[1] != null && NetManager.instance.players[0].connectionToClient.hostId == NetManager.instance.players[1].connectionToClient.hostId &&
                   NetManager.instance.players[0].connectionToClient.connectionId == NetManager.instance.players[1].connectionToClient.connectionId &&
                   GetComponent<NetCharacterBase>())
                {
                    if(NetManager.instance.characters == null || NetManager.instance.characters[0] == null || NetManager.instance.characters[0].slot != GetComponent<NetCharacterBase>().slot)
                        return;
                }
                
                if(ms_instance == null)
                {
                    ms_instance = this;
                }
                else if(isServer)
                {
                    ms_instance = this;
                }
            }
        }

        void Update()
        {
        }


        /// <summary>
        /// Returns a transform only for prefabs without a NetBehaviour, which are instantiated
        /// here. Networked prefabs are handed to the server and return null. On a non-server local
        /// player a networked prefab causes no spawn at all. Networked prefabs need
        /// PlayerData.GetLocalPlayer().net to be set.
        /// </summary>
        public static Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Vector3 scale, int parentKey, int groupKey = 0, string name = null)
        {
            if(!prefab)
                return null;

            GameObject instance = null;
            dradelin.Engine.Networking.NetBehaviour net = prefab.GetComponent<dradelin.Engine.Networking.NetBehaviour>();

            if(net == null  || (net != null && PlayerData.GetLocalPlayer().net.isServer))
            {
                if(net != null && PlayerData.GetLocalPlayer().net.isServer)
                {
                    // if is host, buffer it
                    if(HasInstance() && NetManager.HasInstance() && NetManager.instance.players != null && NetManager.instance.players[0] != null && 
                       NetManager.instance.players[1] != null && NetManager.instance.players[0].connectionToClient.hostId != NetManager.instance.players[1].connectionToClient.hostId &&
                       NetManager.instance.players[0].connectionToClient.connectionId != NetManager.instance.players[1].connectionToClient.connectionId)
                    {
                        // Both players exist and differ in host and connection id: queue the
                        // request and start the batching coroutine only if none is running, so
                        // many calls in one frame share one coroutine.
                        ms_instance.toBeSpawned.Enqueue(new SpawnCommand(net.GetComponent<UnityEngine.Networking.NetworkIdentity>(), pos, rot, scale, parentKey, groupKey));
                        if(ms_instance.coDelaySpawn == null)
                        {
                             ms_instance.coDelaySpawn = ms_instance.StartCoroutine(ms_instance.CoDelaySpawn());
                        }
                    }
                    else if(HasInstance())
                    {
                        UnityEngine.Networking.NetworkIdentity netId = net.GetComponent<UnityEngine.Networking.NetworkIdentity>();
                        // Otherwise the command goes out at once; on a host CallCmdSpawnInstance
                        // runs the server body directly.
                        ms_instance.CallCmdSpawnInstance(netId, pos, rot, scale, parentKey, groupKey);
                    }
                }
                else
                {
                    // Local path: the object exists immediately and gets OnInstanceSpawnFinished
                    // with a two-element array, parentKey then groupKey; objects without that
                    // method are not an error.
                    instance = GameObject.Instantiate(prefab, pos, rot).gameObject;
                    instance.transform.localScale = scale;
                    if(!string.IsNullOrEmpty(name))
                        instance.name = name;

                    object [] paramv = new object[2];
                    paramv[0] = parentKey;
                    paramv[1] = groupKey;
                    instance.transform.SendMessage("OnInstanceSpawnFinished", paramv, SendMessageOptions.DontRequireReceiver);
                }
            }
            
            return instance == null ? null : instance.transform;
        }

        /// <summary>
        /// Null input is ignored. On the server a networked object is first removed through
        /// NetworkServer.Destroy; on every path the local GameObject is then destroyed.
        /// </summary>
        public static void Despawn(Transform instance)
        {
            if(instance == null)
                return;

            dradelin.Engine.Networking.NetBehaviour net = instance.GetComponent<dradelin.Engine.Networking.NetBehaviour>();
            if(net != null && PlayerData.GetLocalPlayer().net.isServer)
            {
                NetworkServer.Destroy(net.gameObject);
            }

            GameObject.Destroy(instance.gameObject);
        }


        public static void ReadyPreSpawn(Transform prefab, int amount)
        {

        }


        /// <summary>
        /// Sends buffered commands, at most spawnMaxCount per frame, only on the server and only
        /// when the players are on separate connections. Example: 300 queued with spawnMaxCount 128
        /// go out as 128, 128 and 44 over three frames, and the next frame finds the queue empty
        /// and ends.
        /// </summary>
        protected System.Collections.IEnumerator CoDelaySpawn()
        {
            if(ms_instance == null)
                yield break;

            if(!PlayerData.GetLocalPlayer().net.isServer)
                yield break;

            // Ready stays false while batches go out; only CoWaitConfirmed sets it true again.
            isReady = false;

            if(!NetManager.HasInstance() || NetManager.instance.players == null || NetManager.instance.players[0] == null || 
               NetManager.instance.players[1] == null || NetManager.instance.players[0].connectionToClient.hostId == NetManager.instance.players[1].connectionToClient.hostId &&
               NetManager.instance.players[0].connectionToClient.connectionId == NetManager.instance.players[1].connectionToClient.connectionId)
               yield break;

            // After this one-frame wait, requests queued by later Spawn calls in the same frame
            // are part of the first batch.
            yield return null;

            while(!isReady)
            {
                // The count is taken before dequeuing, so a batch is capped by both this snapshot
                // and spawnMaxCount.
                int spawnCount = ms_instance.toBeSpawned.Count;
                if(spawnCount == 0)
                {
                    // Clears the handle so the next buffered Spawn starts a fresh coroutine and
                    // the Ready setter accepts true again.
                    base.StopCoroutine(coDelaySpawn);
                    coDelaySpawn = null;
                    yield break;
                }

                for(int i = 0; i < spawnMaxCount && i < spawnCount; ++i)
                {
                    SpawnCommand command = ms_instance.toBeSpawned.Dequeue();
                    if(command == null)
                        continue;

                    // Records the net id value of the command's identity for CoWaitConfirmed
                    // before sending, and starts that coroutine on the first send.
                    ms_instance.toBeConfirmed.Enqueue(command.spawnId.netId.Value);
                    ms_instance.CallCmdSpawnInstance(command.spawnId, command.localPos, command.localRot, command.localScale, command.parentKey, command.groupKey);
                    
                    if(coWaitConfirmed == null)
                    {
                        coWaitConfirmed = base.StartCoroutine(CoWaitConfirmed());
                    }
                }

                yield return null;
            }

            // Reached when CoWaitConfirmed has set isReady true between batches.
            coDelaySpawn = null;
        }

        /// <summary>
        /// Server side: clones the identity's object, applies the values as local transform values,
        /// and network-spawns it so clients get a copy. It then sends all clients the new net id
        /// with the same values and keys.
        /// </summary>
        [Command]
        protected    void            CmdSpawnInstance(NetworkIdentity spawnId, Vector3 localPos, Quaternion localRot, Vector3 localScale, int parentKey, int groupKey)
        {
            GameObject go = GameObject.Instantiate(spawnId).gameObject;
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            go.transform.localScale = localScale;

            NetworkServer.Spawn(go);

            NetworkIdentity instanceId = go.GetComponent<NetworkIdentity>();
            if(instanceId)
            {
                // Only a clone that carries a NetworkIdentity triggers the client callback.
                CallRpcOnInstanceSpawnFinished(instanceId.netId, localPos, localRot, localScale, parentKey, groupKey);
            }
        }

        /// <summary>
        /// Runs on clients: reapplies the transform to the local copy and delivers parentKey and
        /// groupKey through OnInstanceSpawnFinished. Where this manager has authority, it sends one
        /// confirmation, adding one to the server's count.
        /// </summary>
        [ClientRpc]
        protected   void             RpcOnInstanceSpawnFinished(NetworkInstanceId netId, Vector3 localPos, Quaternion localRot, Vector3 localScale, int parentKey, int groupKey)
        {
            GameObject go = ClientScene.FindLocalObject(netId);
            // A client without a copy of the object returns without confirming, so the id stays
            // pending in CoWaitConfirmed.
            if(!go)
                return;
            
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            go.transform.localScale = localScale;

            object [] paramv = new object[2];
            paramv[0] = parentKey;
            paramv[1] = groupKey;
            go.transform.SendMessage("OnInstanceSpawnFinished", paramv, SendMessageOptions.DontRequireReceiver);
            if(hasAuthority)
            {
                CallCmdConfirmSpawn(netId);
            }
        }

        /// <summary>
        /// Server tally: a valid id found in NetworkServer.objects gets count 1 on its first
        /// confirm and one more per later confirm. Unknown, zero or invalid ids are ignored.
        /// Example: two players confirming id 7 leave confirmedSpawns[7].count at 2.
        /// </summary>
        [Command]
        protected   void             CmdConfirmSpawn(NetworkInstanceId netId)
        {
            if(!ms_instance || netId == NetworkInstanceId.Invalid)
                return;

            UnityEngine.Networking.NetworkIdentity idnet;
            if(!NetworkServer.objects.TryGetValue(netId, out idnet))
                return;

            NetworkInstanceId instanceId = idnet.netId;
            if(instanceId.Value == 0 || instanceId == NetworkInstanceId.Invalid)
                return;

            SpawnResponse existing = null;
            if(!ms_instance.confirmedSpawns.TryGetValue(instanceId.Value, out existing))
            {
                existing = new SpawnResponse(idnet, 1);
                ms_instance.confirmedSpawns[instanceId.Value] = existing;
            }
            else
            {
                existing.count++;
            }
        }

        /// <summary>
        /// Each frame it works through a snapshot count of pending ids. Ids with no tally, or with
        /// a count below netPlayerCount, go back on the queue, and the rest are stored in spawns.
        /// Example: with netPlayerCount 2, id 7 at count 1 is requeued, and the pass after a second
        /// confirm moves it into spawns. An empty queue sets isReady true and ends the coroutine.
        /// </summary>
        protected System.Collections.IEnumerator CoWaitConfirmed()
        {
            if(ms_instance == null)
                yield break;

            isReady = false;

            // Skips three frames before the first pass, so confirms arriving within them are seen
            // on the first check.
            yield return null;
            yield return null;
            yield return null;

            while(!isReady)
            {
                int toConfirmCount = ms_instance.toBeConfirmed.Count;
                if(toConfirmCount == 0)
                {
                    isReady = true;

                    base.StopCoroutine(coWaitConfirmed);
                    coWaitConfirmed = null;
                    yield break;
                }

                // Looping to the snapshot count rather than the live Count keeps requeued ids from
                // being revisited in the same frame.
                for(int i = 0; i < toConfirmCount; ++i)
                {
                    uint netInstanceId = ms_instance.toBeConfirmed.Dequeue();
                    // For a uint, <= 0 matches only zero; zero and the invalid marker are dropped
                    // without requeueing.
                    if(netInstanceId <= 0 || netInstanceId == NetworkInstanceId.Invalid.Value)
                        continue;
                    
                    SpawnResponse confirmed = null;
                    if(!ms_instance.confirmedSpawns.TryGetValue(netInstanceId, out confirmed))
                    {
                        ms_instance.toBeConfirmed.Enqueue(netInstanceId);
                    }
                    else
                    {
                        if(confirmed.count < NetManager.instance.netPlayerCount)
                        {
                            ms_instance.toBeConfirmed.Enqueue(netInstanceId);
                        }
                        else
                        {
                            ms_instance.spawns[netInstanceId] = confirmed.netId;
                        }
                    }
                }

                yield return null;
            }

            coWaitConfirmed = null;
        }


        private        void             UNetVersion()
        {
        }

        /// <summary>
        /// Server entry for a received CmdSpawnInstance message. It reads arguments in the exact
        /// order CallCmdSpawnInstance writes them, and the uint-to-int casts return negative keys
        /// unchanged.
        /// </summary>
        protected      static void      InvokeCmdCmdSpawnInstance(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"Command CmdSpawnInstance called on client.");
                return;
            }
            ((InstanceManager)obj).CmdSpawnInstance(reader.ReadNetworkIdentity(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadVector3(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Server entry for CmdConfirmSpawn; reads the single net id written by
        /// CallCmdConfirmSpawn.
        /// </summary>
        protected      static void      InvokeCmdCmdConfirmSpawn(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"Command CmdConfirmSpawn called on client.");
                return;
            }
            ((InstanceManager)obj).CmdConfirmSpawn(reader.ReadNetworkId());
        }

        /// <summary>
        /// On a host the command body runs directly. On a pure client the message is two header
        /// shorts, the command key, this object's net id, then the arguments, sent on channel 0.
        /// Any change to the write order must be matched in InvokeCmdCmdSpawnInstance.
        /// </summary>
        public         void             CallCmdSpawnInstance(NetworkIdentity spawnId, Vector3 localPos, Quaternion localRot, Vector3 localScale, int parentKey, int groupKey)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"Command function CmdSpawnInstance called on server.");
                return;
            }
            if (isServer)
            {
                CmdSpawnInstance(spawnId, localPos, localRot, localScale, parentKey, groupKey);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnInstance);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(spawnId);
            networkWriter.Write(localPos);
            networkWriter.Write(localRot);
            networkWriter.Write(localScale);
            networkWriter.WritePackedUInt32((uint)parentKey);
            networkWriter.WritePackedUInt32((uint)groupKey);
            SendCommandInternal(networkWriter, 0, "CmdSpawnInstance");
        }

        /// <summary>
        /// Same dispatch as CallCmdSpawnInstance: a direct call on a host, otherwise a message
        /// carrying this object's net id and the confirmed id.
        /// </summary>
        public         void             CallCmdConfirmSpawn(NetworkInstanceId netId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"Command function CmdConfirmSpawn called on server.");
                return;
            }
            if (isServer)
            {
                CmdConfirmSpawn(netId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdConfirmSpawn);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            SendCommandInternal(networkWriter, 0, "CmdConfirmSpawn");
        }

        /// <summary>
        /// Client entry for the RPC; the read order must match CallRpcOnInstanceSpawnFinished.
        /// </summary>
        protected      static void      InvokeRpcRpcOnInstanceSpawnFinished(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcOnInstanceSpawnFinished called on server.");
                return;
            }
            ((InstanceManager)obj).RpcOnInstanceSpawnFinished(reader.ReadNetworkId(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadVector3(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Server only: writes the RPC header, key, this object's net id and the arguments, then
        /// sends the message to clients.
        /// </summary>
        public         void             CallRpcOnInstanceSpawnFinished(NetworkInstanceId netId, Vector3 localPos, Quaternion localRot, Vector3 localScale, int parentKey, int groupKey)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"RPC Function RpcOnInstanceSpawnFinished called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcOnInstanceSpawnFinished);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            networkWriter.Write(localPos);
            networkWriter.Write(localRot);
            networkWriter.Write(localScale);
            networkWriter.WritePackedUInt32((uint)parentKey);
            networkWriter.WritePackedUInt32((uint)groupKey);
            SendRPCInternal(networkWriter, 0, "RpcOnInstanceSpawnFinished");
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Adds no state of its own; flag is always false, so the result is whatever the base
            // serializer reports.
            bool flag = default(bool);
            bool flag2 = base.OnSerialize(writer, forceAll);
            return flag || flag2;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        } 


        private static int kCmdCmdSpawnInstance = -1201109608;
        private static int kRpcRpcOnInstanceSpawnFinished = 1742644139;
        private static int kCmdCmdConfirmSpawn = -908532941;
        /// <summary>
        /// Registers the invoke handlers under the same integer keys the Call methods write, so
        /// incoming messages for this type reach them; both sides must keep the keys equal.
        /// </summary>
        static InstanceManager()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(InstanceManager), kCmdCmdSpawnInstance, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnInstance));
            kCmdCmdConfirmSpawn = -908532941;
            NetworkBehaviour.RegisterCommandDelegate(typeof(InstanceManager), kCmdCmdConfirmSpawn, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdConfirmSpawn));
            kRpcRpcOnInstanceSpawnFinished = 1742644139;
            NetworkBehaviour.RegisterRpcDelegate(typeof(InstanceManager), kRpcRpcOnInstanceSpawnFinished, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnInstanceSpawnFinished));
            NetworkCRC.RegisterBehaviour("InstanceManager", 0);
        }
    }
}
